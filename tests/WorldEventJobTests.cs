using System;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// The world's events in a deployed game: the population thresholds starting theirs, the hives' waves, meteors,
/// the other disasters, prison traps and neutral creatures, driven through the terminal and frames passing.
/// </summary>
public class WorldEventJobTests
{
    const string UIRoot = "GameUI/UIManager/UIRoot/";

    static string Terminal(params string[] commands)
    {
        Session.Do("key BackQuote", "frames 5");
        foreach (string command in commands)
            Session.Do("type " + command, "key Return", "frames 5");
        string output = GameObject.Find(UIRoot + "Terminal/Output/Text").GetComponent<TMP_Text>().text;
        Session.Do("key BackQuote", "frames 5");
        return output;
    }

    [Fact]
    public void CrossingThePopulationThresholdsStartsTheirEvents()
    {
        GameLogic game = GameJobTests.NewGameDeployed();
        Assert.False(game.maintenanceManager.EventStarted);
        Terminal("population add 25000");
        Session.Do("frames 60");
        Assert.True(game.maintenanceManager.EventStarted);
        Assert.False(game.enemyManager.IsSpring);
        Terminal("population add 50000");
        Session.Do("frames 60");
        Assert.True(game.enemyManager.IsSpring);
        Assert.Contains(game.gameSettings.Enemy(EEnemy.SpitFly), game.enemyManager.unlockedEnemyTypes);
        Assert.True(game.MeteorManager.asteroidBeltEntered);
        Assert.True(game.moleEsterManager.EventStarted);
        Assert.True(game.player.CreatureCapture.IsCaptureActive);
    }

    [Fact]
    public void AWaveFromAWokenLairHeadsForTheStructuresAndTheWarStatusShowsIt()
    {
        GameLogic game = GameJobTests.NewGameDeployed();
        Vector3 hq = game.player.structures.hq.transform.position;
        // The level's tuning made seconds: the AI wakes the lair nearest the structures every three to five minutes
        // (restarted from the terminal so that it takes the new window), and a wave comes two minutes after its war.
        StandInPlayer.SetField(game.hiveManager.aiHivesSettings, "_minMaxTryNextHiveWakeUpInMin", new Vector2(0.1f, 0.2f));
        StandInPlayer.SetField(game.hiveManager.aiHivesSettings, "_countdownTimeInSec", 5);
        Terminal("hives ai disable", "hives ai enable");
        Hive[] hives = UnityEngine.Object.FindObjectsOfType<Hive>();
        for (int i = 0; i < 30 && !hives.Any(h => h.state == Hive.State.Ready); i++)
            Session.Do("frames 30");
        Assert.Contains("war", Terminal("hives war start", "hives state"));
        Hive lair = hives.Single(h => h.state == Hive.State.ActiveAttacking);
        EnemyController enemy = null;
        for (int i = 0; i < 20 && enemy == null; i++)
        {
            Session.Do("frames 30");
            enemy = Session.Find<EnemyController>();
        }
        Assert.NotNull(enemy);
        float distance = Vector3.Distance(enemy.transform.position, hq);
        Session.Do("frames 90");
        Assert.True(Vector3.Distance(enemy.transform.position, hq) < distance - 2f);
        // The war light blinks red and the lair's wave has its panel.
        var warStatus = Session.Find<UIWarStatus>();
        Assert.Equal(1f, warStatus.GetComponentInChildren<UIBlink>().imgBlink.color.r);
        UIHiveWaveStatus panel = warStatus.GetComponentsInChildren<UIHiveWaveStatus>().Single();
        Assert.Same(lair.waveStatus, panel.hiveWaveStatus);
    }
}
