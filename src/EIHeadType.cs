/// <summary>
/// The IHed messages (tutorial and help pages shown by IHeadManager). The tutorial steps, the
/// first opening of a window or panel, and the terrain areas each have one; MinimapLegend has no
/// message of its own and opens the minimap legend in the database instead. Localization terms
/// are built from the name ("Tutorial/" + type + "H1").
/// </summary>
public enum EIHeadType
{
    // Starting structures tutorial steps.
    PurifierGuide,
    DrillerGuide,
    Residential,
    Armory,
    Research,
    MissionObjectives,

    // The first opening of a window or panel, or the first use of an action.
    Database,
    InfluencePanel,
    MessagePanel,
    StellarBridgePanel,
    ProgressWindow,
    ResearchCenter,
    RallyPoint,

    // Terrain areas (IHeadManager.IHeadTerrainAreaList).
    Volcano,
    Swamp,
    Drylands,
    Hills,
    Gardens,
    Islands,
    Floodplain,
    Static,

    MinimapLegend
}
