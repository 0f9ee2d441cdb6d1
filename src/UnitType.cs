/// <summary>
/// Kind of unit as its settings asset names it. UIUnitControlManager shows the control blocks
/// listed for the selected unit's type, and BuildingSettings picks the stats it shows by it (the
/// BUILDING_WITH_* kinds; any other kind shows health only). UNIT, the default, is a unit with no
/// blocks of its own.
/// </summary>
public enum UnitType
{
    UNIT,
    BUILDING,
    BUILDING_WITH_POPULATION,
    BUILDING_WITH_POPULATION_MODIFIER,
    BUILDING_WITH_INFLUENCE,
    BUILDING_WITH_MINING,
    BUILDING_WITH_PRINTING,
    BUILDING_WITH_RESEARCH,
    BUILDING_WITH_AMPLIFICATION,
    BUILDING_WITH_METEOR_DETECTION,
    PRISON,
    OBLITERATOR,
    PORTAL,
    TOWER,
    HIVE,
    ENEMY
}
