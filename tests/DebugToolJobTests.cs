using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The game's debug tools, as a developer reaches them in the running game: the unit spawner shown from the terminal.
/// </summary>
public class DebugToolJobTests
{
    const string UIRoot = "GameUI/UIManager/UIRoot/";

    [Fact]
    public void TheSpawnerShownFromTheTerminalPlacesTheChosenTowerWhereTheTerrainIsClicked()
    {
        GameLogic game = GameJobTests.NewGameDeployed();
        Session.Do("key BackQuote", "frames 5", "type ui spawner show", "key Return", "frames 5", "key BackQuote", "frames 5",
            "set " + UIRoot + "UISpawner/rctTowers/tglTemplateTower(Clone) true");
        UnitSettings chosen = Object.FindObjectsOfType<UISpawnerUnitToggle>().Single(t => t.isOn).unitSettings;
        Vector3 point = game.player.structures.hq.transform.position + new Vector3(40f, 0f, 0f);
        // The pointer over that point of the terrain, then a left click.
        StandInPlayer.SetMousePosition(Camera.main.WorldToScreenPoint(point));
        Session.Do("key Mouse0", "frames 90");
        TowerController tower = Object.FindObjectsOfType<TowerController>().Single();
        Assert.Same(chosen, tower.settings);
        Assert.True(Vector3.Distance(point, tower.transform.position) < 0.1f);
        Assert.True(tower.IsOnGround());
    }
}
