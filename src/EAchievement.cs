/// <summary>
/// Steam stats and achievements. The stat is named after the value and the achievement is "ac"
/// plus the value (see Achievement); AchievementManager keeps one Achievement per value.
/// </summary>
public enum EAchievement
{
    ForScience,
    GoFixycoilGo,
    SpringtimeForHaya,
    Ruination,
    Escape,
    StillHere,
    OneLessToWorryAbout,
    TheCleaner,
    GetReadyForCraters,
    Miner,
    Moleester,
    Huh,
    What,
    Paleontologist,
    ItsATrapper,
    StandingYourGround,
    DontTreadOnMe,
    SpreadOut,
    PopulationGrowth,
    PopulationStability,
    ZappsWhereItsAt,
    OhNo,
    ManifestColony,
    ThePeoplesChampion,
    TheBestDefenseIsAGoodDefense,
    HotNCold,
    FlySwatter
}
