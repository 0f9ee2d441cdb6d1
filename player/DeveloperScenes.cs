using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The developers' scenes, which the release scenes leave out and a developer opens beside them (`scene NAME`): the
/// save system's debug scene and the gameplay log viewer.
/// </summary>
public static class DeveloperScenes
{
    public const string SaveSystemDebug = "SaveSystemDebug";
    public const string GameplayLogViewer = "GameplayLogViewer";

    /// <summary>The save system's debug scene: a SaveLoadManager in full debug mode with its debug canvas (a file name
    /// field, the save, load, read and hide buttons and the readout), and the player, whose resources it saves.</summary>
    public static void BuildSaveSystemDebug()
    {
        GameObject canvas = null;
        StandInPlayer.BuildPrefabs(() =>
        {
            canvas = new GameObject("SaveLoadDebugCanvas", typeof(RectTransform), typeof(Canvas));
            foreach (string name in new[] { "ButtonSave", "ButtonLoad", "ButtonReadSave", "ButtonHide" })
                SceneKit.UI(name, canvas.transform).AddComponent<Button>();
            SceneKit.UI("InputField", canvas.transform).AddComponent<InputField>();
            SceneKit.UI("Output", canvas.transform).AddComponent<TextMeshProUGUI>();
        });
        var manager = new GameObject("SaveLoadManager").AddComponent<SaveLoadManager>();
        manager.contextVersion = 9;
        manager.fullDebugMode = true;
        manager.DebugCanvasPrefab = canvas;
        new GameObject("Player", typeof(Player));
    }

    /// <summary>The gameplay log viewer: its panels and buttons, the list of logs and of statistics (each cloned from
    /// its template), the line graph with its time selector and the three bar graphs with their axes.</summary>
    public static void BuildGameplayLogViewer()
    {
        GameObject root = SceneKit.UI(GameplayLogViewer);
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

        // The time selector along the line graph (its rectangle starts at its left edge): a press picks the spawn time.
        GameObject selector = SceneKit.UI("TimeSelector", manager.LineGraph.transform);
        ((RectTransform)selector.transform).pivot = new Vector2(0f, 0.5f);
        selector.AddComponent<Image>();
        var timeSelector = selector.AddComponent<GPLSelectorController>();
        SceneKit.Set(timeSelector, "_Selector", selector.transform);
        SceneKit.Set(timeSelector, "_Graph", manager.LineGraph);
        SceneKit.Set(timeSelector, "_InpSpawnTime", root.transform.Find("InpSpawnTime").GetComponent<InputField>());
        SceneKit.Widgets(timeSelector);
    }
}
