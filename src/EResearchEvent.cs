/// <summary>
/// What completing a ResearchNode triggers in ResearchManager (each value raises the event of the
/// same name). None triggers no event; such researches act through their completion handlers
/// only (e.g. the capacity levels).
/// </summary>
public enum EResearchEvent
{
    None,
    StructureUnlock,
    BuildingUpgrade,
    TowerUpgrade,
    RadarbotUpgrade,
    StellarBridgeStageUnlocked
}
