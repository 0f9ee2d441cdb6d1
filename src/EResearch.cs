/// <summary>
/// Research ids: one per ResearchNode of the research tree (the node's GameObject is named after
/// it). None stands for "no research", e.g. a mine without a research upgrade.
/// </summary>
public enum EResearch
{
    None,

    // Structure capacity levels (each raises the structures capacity limit).
    Capacity1,
    Capacity2,
    Capacity3,
    Capacity4,
    Capacity5,

    // Building upgrades.
    DrillerUpgrade,
    VigilantUpgrade,
    RadarbotUpgrade,
    FixycoilUpgrade,
    GunkVatUpgrade,
    TrapperUpgrade,
    DronerUpgrade,
    FlightLogistics1,
    FlightLogistics2,
    FasterFlying,

    // Researches shown only once an event reveals them (ShowHiddenResearch).
    Radarbot,
    Trapper,
    Droner,
    Maintainer,

    // Stellar bridge stages.
    WarpRing,
    ParticleReactor,
    AntimatterBattery,
    MassTransferUnit
}
