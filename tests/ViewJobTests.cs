using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using TMPro;
using Xunit;

/// <summary>
/// Jobs of the player's view in a deployed game: the camera moved by its keys and its map positions saved and
/// recalled, structures selected by click, drag and control group, the fog cleared around the HQ and the minimap
/// moving the camera, the game's messages and notifications, and the screenshot mode hiding the UI; driven through
/// the start's typed commands and the engine's mouse input.
/// </summary>
public class ViewJobTests
{
    const string UIRoot = "GameUI/UIManager/UIRoot/";


    [Fact]
    public void CameraKeysMoveTheViewAndAMapPositionIsSavedAndRecalled()
    {
        GameLogic game = GameJobTests.NewGameDeployed();
        Transform view = game.mainCamera.PointOfInterest.transform;
        Vector3 start = view.position;
        Session.Do("hold W", "frames 10", "release W", "frames 15");
        Assert.True(view.position.z > start.z + 20f);
        Vector3 saved = view.position;
        Session.Do("hold LeftControl", "key F1", "release LeftControl", "hold D", "frames 10", "release D", "frames 15");
        Assert.True(view.position.x > saved.x + 20f);
        Session.Do("key F1", "frames 1");
        Assert.Equal(saved.x, view.position.x, 1);
        Assert.Equal(saved.z, view.position.z, 1);
    }

    [Fact]
    public void AClickedStructureIsSelectedKeptInAControlGroupAndADragSelectsSeveral()
    {
        GameLogic game = GameJobTests.NewGameDeployed();
        UIManager ui = UIManager.instance;
        HQController hq = game.player.structures.hq;
        Session.ClickAt(hq.transform.position);
        Assert.Same(hq, ui.selectedUnit);
        Session.Do("hold LeftControl", "key Alpha1", "release LeftControl", "frames 1");
        Assert.True(GameObject.Find(UIRoot + "UIControlGroupManager/ControlGroup1/imgStructure").GetComponent<Image>().enabled);
        // A click on empty ground lets the selection go; the group's key brings it back.
        Session.ClickAt(hq.transform.position + new Vector3(-60f, 0f, -60f));
        Assert.Null(ui.selectedUnit);
        Session.Do("key Alpha1", "frames 1");
        Assert.Same(hq, ui.selectedUnit);

        // Two cribs landed beside the HQ, and a box dragged over them (not over the HQ) selects both.
        Vector3 at = hq.transform.position;
        BuildingController left = game.structureManager.SpawnBuilding(game.player, game.gameSettings.Building("Residential"), at + new Vector3(-30f, 0f, 40f), Quaternion.identity);
        BuildingController right = game.structureManager.SpawnBuilding(game.player, game.gameSettings.Building("Residential"), at + new Vector3(30f, 0f, 40f), Quaternion.identity);
        BuildingController relay = game.structureManager.SpawnBuilding(game.player, game.gameSettings.Building("Power_Generator"), at + new Vector3(0f, 0f, -50f), Quaternion.identity);
        Session.Do("frames 5");
        Assert.True(left.Land() && right.Land() && relay.Land());
        Session.Do("frames 150");
        // A crib clicked: the selection panel's stat rows show its growth, and its capacity block the capacity it takes.
        Session.ClickAt(left.transform.position);
        Assert.Same(left, ui.selectedUnit);
        Assert.Equal("Common/Growth", Text(UIRoot + "UIUnitControlManager/UIRowDataManager/grpRows/Row0/txtName"));
        Assert.Equal(((ResidentialController)left).populationProductionPerMinute.PerMinute(), Text(UIRoot + "UIUnitControlManager/UIRowDataManager/grpRows/Row0/txtValue"));
        Assert.Equal("<sprite=\"Capacity\" index=0>1", Text(UIRoot + "UIUnitControlManager/UICapacityInfo/txtCapacity"));
        // A relay clicked next has no stat rows: none of the crib's are left.
        Session.ClickAt(relay.transform.position);
        Assert.Same(relay, ui.selectedUnit);
        Assert.Null(GameObject.Find(UIRoot + "UIUnitControlManager/UIRowDataManager/grpRows/Row0"));
        Session.Do("point " + Session.At(at + new Vector3(-60f, 0f, 70f)), "hold Mouse0", "frames 2",
            "point " + Session.At(at + new Vector3(60f, 0f, 20f)), "frames 1", "release Mouse0", "frames 2");
        Assert.NotNull(ui.selectedMultipleStructures);
        Assert.Equal(new StructureController[] { left, right }, ui.selectedMultipleStructures.structures.OrderBy(s => s.transform.position.x));
        // The selection panel shows the multiple selection: a cell a structure.
        GameObject panel = GameObject.Find(UIRoot + "UIUnitControlManager/UIMultipleStructures");
        Assert.NotNull(panel);
        Assert.Same(ui.selectedMultipleStructures, panel.GetComponent<UIMultipleStructures>().MultipleStructuresUnit);
        Assert.Equal(2, panel.GetComponentsInChildren<UIMultipleStructuresCell>().Length);
    }

    [Fact]
    public void TheFogClearsAroundTheHQAndAPressOnTheMinimapMovesTheCamera()
    {
        GameLogic game = GameJobTests.NewGameDeployed();
        // The scene's tuning: the cleared area opens fast.
        StandInPlayer.SetField(game.fogManager, "clearAndFillSpeed", 200f);
        Session.Do("frames 120");
        var fog = Object.FindObjectOfType<VolumetricFogAndMist.VolumetricFog>();
        Texture2D texture = game.fogManager.FogOfWarTexture;
        Vector3 hq = game.player.structures.hq.transform.position;
        Vector3 corner = fog.fogOfWarCenter - fog.fogOfWarSize / 2f;
        int x = (int)((hq.x - corner.x) / fog.fogOfWarSize.x * texture.width), y = (int)((hq.z - corner.z) / fog.fogOfWarSize.z * texture.height);
        Assert.Equal(0f, texture.GetPixel(x, y).a);
        Assert.Equal(1f, texture.GetPixel(1, 1).a);

        // A press three quarters right and a quarter up the map brings the camera there.
        Session.Do("press " + UIRoot + "UIMiniMapManager/MapImage 0.75 0.25");
        RectTransform level = game.gameLevelData.levelBoundary;
        Vector3 view = game.mainCamera.PointOfInterest.transform.position;
        Assert.Equal(level.position.x + level.sizeDelta.x * 0.25f, view.x, 1);
        Assert.Equal(level.position.z - level.sizeDelta.y * 0.25f, view.z, 1);
    }

    [Fact]
    public void TheHQLandingMessageIsShownAndLoggedAndADamagedHQIsNotified()
    {
        GameLogic game = GameJobTests.NewGameDeployed();
        HQController hq = game.player.structures.hq;
        hq.Damage(hq.HealthValue() / 4f, null);
        Session.Do("frames 30");
        Assert.Equal("1", Notifications("txtDamagedCount").GetComponent<TMP_Text>().text);
        Assert.True(Notifications("pnlDamagedStructures").GetComponent<UIPanelSlide>().IsAtEndPosition);
        // Its health bar stands over it, three quarters full.
        HealthBar bar = game.healthBarManager.GetComponentInChildren<HealthBar>();
        Assert.Equal(0.75f, bar.ratio, 2);
        Assert.Equal(hq.transform.Find("HealthBarTarget").position, bar.transform.position);

        // The landing's message came up on the alert strip (its time there is over by now) and is in the log.
        Assert.Equal("Alerts/HQLandHeader", GameObject.Find(UIRoot + "UIMessageAlert/TxtTitle").GetComponent<TMP_Text>().text);
        Session.Do("key L", "frames 5");
        Assert.Contains(GameObject.Find(UIRoot + "UIMessageLog").GetComponentsInChildren<TMP_Text>(), t => t.text == "Alerts/HQLandHeader");
    }

    static string Text(string path)
    {
        return GameObject.Find(path).GetComponent<TMP_Text>().text;
    }

    static GameObject Notifications(string part)
    {
        return GameObject.Find(UIRoot + "UINotifications/" + part);
    }

    [Fact]
    public void TheScreenshotKeyOpensScreenshotModeWhoseUIToggleHidesTheUI()
    {
        GameJobTests.NewGameDeployed();
        UIManager ui = UIManager.instance;
        Session.Do("key F10", "frames 2");
        ScreenshotMode mode = Session.Find<ScreenshotMode>();
        Assert.NotNull(mode);
        Session.Do("set " + Path(mode) + "/tglUI false", "frames 2");
        Assert.False(ui.isShown);
        Assert.NotNull(Session.Find<ScreenshotMode>());
        // Leaving the mode puts the UI back.
        Session.Do("key F10", "frames 2");
        Assert.Null(Session.Find<ScreenshotMode>());
        Assert.True(ui.isShown);
    }

    static string Path(Component component)
    {
        string path = component.name;
        for (Transform t = component.transform.parent; t != null; t = t.parent)
            path = t.name + "/" + path;
        return path;
    }
}
