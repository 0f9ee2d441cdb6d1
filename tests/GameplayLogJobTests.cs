using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The gameplay log of a played game and the developer's viewer of such logs. The release scenes hold neither and
/// nothing calls GameplayLog.Init, so the test opens the log in the running game as a developer build would; the
/// viewer is the start's developer scene, opened beside the game.
/// </summary>
public class GameplayLogJobTests
{
    const string Viewer = "GameplayLogViewer/";

    [Fact]
    public void TheViewerGraphsALoggedGameAndSpawnsItsStructuresAgain()
    {
        GameLogic game = GameJobTests.NewGameDeployed();
        // The log opened for the running game, as a developer build opens it; a tower landed and people arrive.
        var log = new GameObject("GameplayLog").AddComponent<GameplayLog>();
        log.Init("session");
        TowerSettings settings = game.gameSettings.Towers().First();
        Vector3 point = game.player.structures.hq.transform.position + new Vector3(40f, 0f, 0f);
        TowerController tower = game.structureManager.SpawnTower(game.player, settings, point, Quaternion.identity);
        Session.Do("frames 5");
        Assert.True(tower.Land());
        game.player.resources.AddPopulation(840);
        // Past the next whole minute of play, when the log writes its statistics.
        Session.Do("frames " + (int)((60 - game.playTime % 60) * 30 + 30));

        // The viewer beside the game: the session's log picked, then its population statistic graphed.
        Session.Do("scene GameplayLogViewer", "frames 1", "click " + Viewer + "LogsContent/TglLogTemplate(Clone)", "click " + Viewer + "BtnStatistics",
            "set " + Viewer + "StatisticsContent/StatisticsTemplate(Clone)/TglStatistics true");
        WMG_Axis_Graph graph = GameObject.Find(Viewer + "LineGraph").GetComponent<WMG_Axis_Graph>();
        WMG_Series series = graph.lineSeries.Single().GetComponent<WMG_Series>();
        Assert.Contains(new Vector2(1f, 1f), series.pointValues);
        Assert.Equal(840f, GameObject.Find(Viewer + "StatisticsContent/StatisticsTemplate(Clone)").GetComponent<GPLStatistics>().Max);

        // A press at the end of the time selector picks the log's last time to spawn from.
        Session.Do("press " + Viewer + "LineGraph/TimeSelector 1 0.5");
        Assert.Equal(graph.xAxis.AxisMaxValue.ToString(), GameObject.Find(Viewer + "InpSpawnTime").GetComponent<InputField>().text);
        Session.Do("click " + Viewer + "BtnSpawnStructures", "frames 30");
        // The player's structures removed (the tower taken off the map), then the logged ones spawned in their places.
        TowerController spawned = Object.FindObjectsOfType<TowerController>().Single(t => Vector3.Distance(point, t.transform.position) < 0.1f);
        Assert.NotSame(tower, spawned);
        Assert.Same(settings, spawned.settings);
    }
}
