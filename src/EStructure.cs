/// <summary>
/// Kinds of structures. Each StructureSettings names its kind, and GameSettings finds the
/// settings of a kind (None is the settings without a kind, which no lookup returns).
/// </summary>
public enum EStructure
{
    None,

    // Buildings
    Mothership,
    Relay,
    Purifier,
    Hydrator,
    GrubHut,
    Crib,
    Driller,
    Excavator,
    Techshroom,
    Armory,
    Prison,
    Printamp,
    Maintainer,
    Vigilant,
    Radarbot,
    Educator,
    Relaxyfier,
    Healthshack,
    Sanctum,
    GunkVat,
    Fixycoil,
    Recycler,
    Obliterator,
    StellarBridge,

    // Towers
    Blaster,
    Flamatron,
    Frostyfier,
    Plasmator,
    Mortizer,
    Droner,
}
