/*
 * Follows one new game's player resources as zapps are earned and refunded and as population rises
 * and falls, and checks two achievements' counts, completion and the Steam stat and unlock they
 * report.
 */
using UnityEngine;
using Xunit;

public class AchievementRulesTests
{
    [Fact]
    public void AchievementsCountWhatThePlayerEarnedAndCompleteOnceAtTheirGoal()
    {
        TestWorld.Reset();
        PlayerResources resources = RulesWorld.NewGame().player.resources;
        Achievement zapps = AchievementManager.instance.AchievementDictionary[EAchievement.ZappsWhereItsAt];
        Achievement growth = AchievementManager.instance.AchievementDictionary[EAchievement.PopulationGrowth];
        // Goals are set through the field _goalAmount: 3 zapps, and -1 for population, which the
        // later asserts treat as having no goal.
        StandInPlayer.SetField(zapps, "_goalAmount", 3);
        StandInPlayer.SetField(growth, "_goalAmount", -1);

        // Zapps count in whole units as they add up; refunds are not income.
        resources.AddUsableResources(new UsableResources(0, 0, 0.4f));
        Assert.Equal(0, zapps.CurrentAmount);
        resources.AddUsableResources(new UsableResources(0, 0, 0.7f));
        // 0.4 and then 0.7 make 1.1, which counts as 1.
        Assert.Equal(1, zapps.CurrentAmount);
        resources.ReturnUsableResources(new UsableResources(0, 0, 5));
        AchievementManager.instance.AddAmount(EAchievement.ZappsWhereItsAt, -5);
        Assert.Equal(1, zapps.CurrentAmount);
        Assert.Equal(1, SteamManager.StatsAndAchievements.GetStatValue("ZappsWhereItsAt"));

        resources.AddUsableResources(new UsableResources(0, 0, 2f));
        // 1.1 + 2 makes 3.1, which reaches the goal of 3; further income leaves the count at 3.
        Assert.True(zapps.IsCompleted);
        Assert.True(SteamManager.StatsAndAchievements.IsAchievementUnlocked("acZappsWhereItsAt"));
        resources.AddUsableResources(new UsableResources(0, 0, 5f));
        Assert.Equal(3, zapps.CurrentAmount);

        // Without a goal the stat follows the highest population and the achievement never completes.
        resources.AddPopulation(100);
        resources.SubtractPopulation(50);
        Assert.Equal(100, growth.CurrentAmount);
        Assert.False(growth.IsCompleted);
    }
}
