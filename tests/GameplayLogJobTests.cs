using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The gameplay log of a played game and the developer's viewer of such logs. The release scenes hold neither and
/// nothing calls GameplayLog.Init (GameVersion's ALGameplayLog is off), so the test places them as a developer build
/// would: the log opened in the running game, the viewer in a scene of its own loaded beside the game.
/// </summary>
public class GameplayLogJobTests
{
    const string Viewer = "GameplayLogViewer/";

    /// <summary>The viewer: its panels and buttons, the list of logs and of statistics (each cloned from its
    /// template), the line graph and the three bar graphs with their axes.</summary>
    static void ViewerScene()
    {
        GameObject root = SceneKit.UI("GameplayLogViewer");
        GameplayLogManager manager = root.AddComponent<GameplayLogManager>();
        Transform logs = SceneKit.UI("LogsContent", root.transform).transform;
        GameObject logTemplate = SceneKit.UI("TglLogTemplate", logs);
        logTemplate.AddComponent<Toggle>().targetGraphic = logTemplate.AddComponent<Image>();
        SceneKit.UI("Label", logTemplate.transform).AddComponent<Text>();
        Transform statistics = SceneKit.UI("StatisticsContent", root.transform).transform;
        GPLStatistics statisticTemplate = SceneKit.UI("StatisticsTemplate", statistics).AddComponent<GPLStatistics>();
        GameObject statisticToggle = SceneKit.UI("TglStatistics", statisticTemplate.transform);
        statisticToggle.AddComponent<Toggle>().targetGraphic = statisticToggle.AddComponent<Image>();
        SceneKit.UI("Label", statisticToggle.transform).AddComponent<Text>();
        SceneKit.Set(statisticTemplate, "_TglStatistics", statisticToggle.GetComponent<Toggle>());
        SceneKit.Widgets(statisticTemplate);
        SceneKit.Set(manager, "_LogsContent", logs.gameObject);
        SceneKit.Set(manager, "_TglLogTemplate", logTemplate.GetComponent<Toggle>());
        SceneKit.Set(manager, "_StatisticsContent", statistics.gameObject);
        SceneKit.Set(manager, "_StatisticsTemplate", statisticTemplate);
        foreach (string name in new[] { "LineGraph", "BarGraph1", "BarGraph2", "BarGraph3" })
        {
            WMG_Axis_Graph graph = SceneKit.UI(name, root.transform).AddComponent<WMG_Axis_Graph>();
            graph.xAxis = SceneKit.UI("XAxis", graph.transform).AddComponent<WMG_Axis>();
            graph.yAxis = SceneKit.UI("YAxis", graph.transform).AddComponent<WMG_Axis>();
            typeof(GameplayLogManager).GetField(name).SetValue(manager, graph);
        }
        SceneKit.Widgets(manager);
    }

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
        StandInPlayer.RegisterScene("GameplayLogViewer", ViewerScene);
        StandInPlayer.LoadScene("GameplayLogViewer", UnityEngine.SceneManagement.LoadSceneMode.Additive);
        Session.Do("frames 2", "click " + Viewer + "LogsContent/TglLogTemplate(Clone)", "click " + Viewer + "BtnStatistics",
            "set " + Viewer + "StatisticsContent/StatisticsTemplate(Clone)/TglStatistics true");
        WMG_Series series = GameObject.Find(Viewer + "LineGraph").GetComponent<WMG_Axis_Graph>().lineSeries.Single().GetComponent<WMG_Series>();
        Assert.Contains(new Vector2(1f, 1f), series.pointValues);
        Assert.Equal(840f, GameObject.Find(Viewer + "StatisticsContent/StatisticsTemplate(Clone)").GetComponent<GPLStatistics>().Max);

        Session.Do("set " + Viewer + "InpSpawnTime 20", "click " + Viewer + "BtnSpawnStructures", "frames 30");
        // The player's structures removed (the tower taken off the map), then the logged ones spawned in their places.
        TowerController spawned = Object.FindObjectsOfType<TowerController>().Single(t => Vector3.Distance(point, t.transform.position) < 0.1f);
        Assert.NotSame(tower, spawned);
        Assert.Same(settings, spawned.settings);
    }
}
