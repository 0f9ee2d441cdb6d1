using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// The game's debug tools, as a developer reaches them: the unit spawner shown from the terminal of the running game,
/// and the save system's debug canvas, which the release scenes leave out (their SaveLoadManager has no
/// DebugCanvasPrefab), in the start's debug scene opened beside the program's.
/// </summary>
public class DebugToolJobTests
{
    [Fact]
    public void TheSpawnerShownFromTheTerminalPlacesTheChosenTowerWhereTheTerrainIsClicked()
    {
        GameLogic game = GameJobTests.NewGameDeployed();
        Session.Do("key BackQuote", "frames 5", "type ui spawner show", "key Return", "frames 5", "key BackQuote", "frames 5",
            "set GameUI/UIManager/UISpawner/rctTowers/tglTemplateTower(Clone)#2 true");
        UnitSettings chosen = Object.FindObjectsOfType<UISpawnerUnitToggle>().Single(t => t.isOn).unitSettings;
        Assert.IsType<TowerDronesSettings>(chosen);
        Vector3 point = game.player.structures.hq.transform.position + new Vector3(40f, 0f, 0f);
        // The pointer over that point of the terrain, then a left click.
        Session.Do("point " + Session.At(point), "key Mouse0", "frames 90");
        TowerController tower = Object.FindObjectsOfType<TowerController>().Single();
        Assert.Same(chosen, tower.settings);
        Assert.True(Vector3.Distance(point, tower.transform.position) < 0.1f);
        Assert.True(tower.IsOnGround());
    }

    [Fact]
    public void TheSaveDebugCanvasSavesLoadsAndReadsTheFileNamedInItsField()
    {
        const string Canvas = "SaveLoadDebugCanvas(Clone)/";
        Session.Start();
        Session.Do("scene SaveSystemDebug");
        PlayerResources resources = Session.Find<Player>().resources;
        resources.AddUsableResources(new UsableResources(100, 0, 0));
        string file = Path.Combine(TestWorld.Home, "debug.save");
        Session.Do("set " + Canvas + "InputField " + file, "click " + Canvas + "ButtonSave");
        Assert.True(File.Exists(file));
        TMP_Text output = GameObject.Find(Canvas + "Output").GetComponent<TMP_Text>();
        Assert.Contains("Number of saved objects", output.text);

        resources.AddUsableResources(new UsableResources(50, 0, 0));
        Session.Do("click " + Canvas + "ButtonLoad", "frames 2");
        Assert.Contains("Load complete", output.text);
        Assert.Equal(new UsableResources(100, 0, 0), Session.Find<Player>().resources.usableResources);

        Session.Do("click " + Canvas + "ButtonReadSave");
        Assert.Contains("--- Object List ----", output.text);
        Assert.Contains("PlayerResources", output.text);
        Session.Do("click " + Canvas + "ButtonHide");
        Assert.Null(GameObject.Find(Canvas + "Output"));
    }
}
