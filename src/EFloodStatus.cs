/// <summary>
/// Phase of a Flood hazard. The flood cycles Normal, Flooding, Flooded, Receding and back to
/// Normal; Normal is 0, which Flood tests for ("any status other than Normal" means a flood is on).
/// </summary>
public enum EFloodStatus
{
    Normal = 0,
    Flooding = 1,
    Flooded = 2,
    Receding = 3,
}
