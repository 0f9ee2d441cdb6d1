using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs of a game's progress played in a deployed game: research through its window, the statistics graph,
/// achievements reached from game events, the tutorial and help database, tipsons, the easter eggs, and the
/// stellar bridge's final battle leading to the outro, driven through the start's typed commands.
/// </summary>
public class ProgressJobTests
{
    const string UIRoot = "GameUI/UIManager/UIRoot/";

    static bool Shown(string path)
    {
        return GameObject.Find(path) != null;
    }

    static string Text(string path)
    {
        return GameObject.Find(path).GetComponent<TMP_Text>().text;
    }

    /// <summary>A building of the player's as the HQ prints it (in the air) beside the HQ, landed.</summary>
    static BuildingController Landed(GameLogic game, string building, Vector3 offset)
    {
        BuildingController structure = game.structureManager.SpawnBuilding(game.player, game.gameSettings.Building(building),
            game.player.structures.hq.transform.position + offset, Quaternion.identity);
        Session.Do("frames 5");
        Assert.True(structure.Land());
        return structure;
    }

    [Fact]
    public void AResearchChosenInTheResearchWindowIsResearched()
    {
        GameLogic game = GameJobTests.NewGameDeployed();
        Landed(game, "Research", new Vector3(30f, 0f, 30f));
        game.player.resources.AddUsableResources(new UsableResources(0, 0, 500));
        // The first opening shows the research help page; closing it leaves the window.
        Session.Do("frames 300", "click " + UIRoot + "UIActionBarManager/tglResearch", "frames 30",
            "click " + UIRoot + "UIIHeadWindow/BtnClose", "frames 30");
        Assert.True(Shown(UIRoot + "UIResearchWindow"));
        ResearchNode capacity = game.ResearchManager.GetResearchNode(EResearch.Capacity1);
        StandInPlayer.SetField(capacity, "_researchTime", 3);
        Session.Do("click " + UIRoot + "UIResearchWindow/ResearchTree/Root/Capacity1/Leaf/btnResearch", "frames 10");
        Assert.Equal(EResearchState.Researching, capacity.State);
        Assert.Equal(capacity.LocalizedName, Text(UIRoot + "UIResearchWindow/txtInResearch"));
        Session.Do("frames 120");
        Assert.Equal(EResearchState.Researched, capacity.State);
        Assert.Equal("1", Text(UIRoot + "UIResearchWindow/txtResearched"));
    }
}
