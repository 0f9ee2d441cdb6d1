using System;

/// <summary>
/// One influence a structure sends: its kind and its reach. With fullOverlap a receiver counts
/// only when it lies wholly inside the radius, otherwise touching it is enough; influenceSelf makes
/// the sender receive its own influence too. Kept in settings and in saves.
/// </summary>
[Serializable]
public struct StructureInfluenceOut
{
    public StructureInfluenceType type;
    public int radius;
    public bool fullOverlap;
    public bool influenceSelf;
}
