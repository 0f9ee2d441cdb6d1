/// <summary>
/// State of a ResearchNode. Locked nodes wait for their parent, Unlocked ones can be started, and
/// Queued, Researching and Researched follow. The InsufficientPopulation variants hold the node
/// until the highest population reached meets its requirement; the Hidden variants keep it out of
/// the tree (shown as a question mark) until ShowHiddenResearch reveals it.
/// </summary>
public enum EResearchState
{
    Locked,
    Unlocked,
    Queued,
    Researching,
    Researched,
    LockedInsufficientPopulation,
    UnlockedInsufficientPopulation,
    HiddenLocked,
    HiddenUnlocked,
    HiddenLockedInsufficientPopulation,
    HiddenUnlockedInsufficientPopulation
}
