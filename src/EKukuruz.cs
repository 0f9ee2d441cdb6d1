/// <summary>
/// Enum of the save system's test component MyClassA, saved as an enum value.
/// </summary>
public enum EKukuruz
{
    beli
}
