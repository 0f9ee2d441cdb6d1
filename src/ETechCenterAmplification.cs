/// <summary>
/// Amplifications a tech center (printamp) can deploy. Each one unlocks printing of a group of
/// structures (TechCenterAmplificationData lists them; GameSettings marks every listed structure
/// with its amplification through StructureSettings.RequireAmplification). None is the value of
/// structures that need no amplification and of a tech center that has deployed nothing; it is
/// never deployed itself. PlayerStructures keeps a count for every other value, so all of them are
/// walked with Enum.GetValues.
/// </summary>
public enum ETechCenterAmplification
{
    None,
    /// <summary>Production and mining structures.</summary>
    Industry,
    /// <summary>Population and comfort structures.</summary>
    Habitat,
    /// <summary>Towers and defensive structures.</summary>
    Defense,
    /// <summary>Repair, maintenance and other support structures.</summary>
    Support,
}
