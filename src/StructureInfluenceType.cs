/// <summary>
/// Kinds of influence a structure sends to the structures around it and needs from them (the
/// defaults of StructureSettings need Air and Energy and welcome Repair). PlayerStructures keeps a
/// set of influencing structures for every value.
/// </summary>
public enum StructureInfluenceType
{
    Air,
    Energy,
    Repair,
    Maintenance,
    Population,
    Health,
    Riftborn,
}
