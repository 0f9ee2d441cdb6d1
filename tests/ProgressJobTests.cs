using System.Linq;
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
        // A second research chosen meanwhile is queued: its leaf shows its place, the queue's first slot its icon.
        const string driller = UIRoot + "UIResearchWindow/ResearchTree/Root/DrillerUpgrade/Leaf/";
        Session.Do("click " + driller + "btnResearch", "frames 10");
        Assert.Equal(EResearchState.Queued, game.ResearchManager.GetResearchNode(EResearch.DrillerUpgrade).State);
        Assert.True(Shown(driller + "pnlQueuePosition"));
        Assert.Equal("2", Text(driller + "txtQueuePosition"));
        Assert.True(Shown(UIRoot + "UIResearchWindow/Queue/QueueSlot0/Icon"));
        Assert.False(Shown(UIRoot + "UIResearchWindow/Queue/QueueSlot0/Number"));
        Session.Do("frames 120");
        Assert.Equal(EResearchState.Researched, capacity.State);
        Assert.Equal("1", Text(UIRoot + "UIResearchWindow/txtResearched"));
        Assert.Equal(EResearchState.Researching, game.ResearchManager.GetResearchNode(EResearch.DrillerUpgrade).State);
        Assert.True(Shown(UIRoot + "UIResearchWindow/Queue/QueueSlot0/Number"));
        // The pointer over a research that needs more people than there are: its pop-up shows the number, blinking.
        Session.Do("click " + UIRoot + "UIResearchWindow/ResearchTree/Root/Capacity1/Capacity2/Leaf/btnResearch", "frames 5");
        const string required = UIRoot + "UIResearchWindow/pnlPopUp/PopulationRequired/txtPopulationRequired";
        Assert.Equal(game.ResearchManager.GetResearchNode(EResearch.Capacity2).populationRequired.ToString(), Text(required));
        Assert.True(GameObject.Find(required).GetComponent<UIBlink>().enabled);
        // The asteroid belt's population reveals the radarbot's research; once researched, the HQ prints the radarbot
        // (its button in the second tab of the print menu).
        Session.Do("key BackQuote", "frames 5", "type population add 50100", "key Return", "frames 60", "key BackQuote", "frames 5");
        StandInPlayer.SetField(game.ResearchManager.GetResearchNode(EResearch.DrillerUpgrade), "_researchTime", 3);
        StandInPlayer.SetField(game.ResearchManager.GetResearchNode(EResearch.Radarbot), "_researchTime", 3);
        Session.Do("click " + UIRoot + "UIResearchWindow/ResearchTree/Root/Radarbot/Leaf/btnResearch", "frames 240");
        Assert.Equal(EResearchState.Researched, game.ResearchManager.GetResearchNode(EResearch.Radarbot).State);
        const string print = UIRoot + "UIUnitControlManager/UIBuildingPrintList/";
        Session.Do("click " + UIRoot + "UIActionBarManager/tglResearch", "frames 30", "key H", "frames 5", "click " + print + "tglSecondTab", "frames 5");
        Assert.True(Shown(print + "grpPrintButtons/PrintButton3/btnPrint"));
        Assert.Same(game.gameSettings.Building(EStructure.Radarbot), GameObject.Find(print + "grpPrintButtons/PrintButton3").GetComponent<UIPrintButton>().StructureSettings);
    }

    /// <summary>Clicks a toggle of the action bar; a help page shown on its first opening is closed.</summary>
    static void Open(string toggle)
    {
        Session.Do("click " + UIRoot + "UIActionBarManager/" + toggle, "frames 30");
        if (Shown(UIRoot + "UIIHeadWindow"))
            Session.Do("click " + UIRoot + "UIIHeadWindow/BtnClose", "frames 30");
    }

    [Fact]
    public void TheStatisticsWindowGraphsThePopulationSampledEachMinute()
    {
        GameLogic game = GameJobTests.NewGameDeployed();
        Open("tglStatistics");
        Assert.True(Shown(UIRoot + "UIProgressWindow/pnlPopulation/StatisticsGraph"));
        Statistics statistics = game.player.Statistics;
        int sampled = statistics.dataCount;
        game.player.resources.AddPopulation(1234);
        for (int i = 0; i < 40 && statistics.dataCount == sampled; i++)
            Session.Do("frames 60");
        Assert.Equal(sampled + 1, statistics.dataCount);
        Session.Do("frames 2");
        WMG_Series population = GameObject.Find(UIRoot + "UIProgressWindow/pnlPopulation/StatisticsGraph/PopulationSeries").GetComponent<WMG_Series>();
        Assert.Equal(new Vector2(statistics.dataCount, game.player.resources.population), population.pointValues.Last());
        Assert.Equal(population.pointValues.Count, population.getPoints().Count);
        // The population bar shows the share of the population target reached.
        Assert.Equal(Mathf.RoundToInt(100f * game.player.resources.population / game.player.resources.populationTarget),
            GameObject.Find(UIRoot + "UIProgressWindow/sliPopulation").GetComponent<UnityEngine.UI.Slider>().value);
        // The towers' tab shows a panel a tower type. One tab is always on: a click on the open tab keeps it, a click on
        // another turns it off.
        Session.Do("click " + UIRoot + "UIProgressWindow/TglTowers", "frames 5", "click " + UIRoot + "UIProgressWindow/TglTowers", "frames 5");
        Assert.True(Shown(UIRoot + "UIProgressWindow/pnlTowers/Column/pnlBlaster"));
        Assert.False(Shown(UIRoot + "UIProgressWindow/pnlPopulation"));
        Session.Do("click " + UIRoot + "UIProgressWindow/TglEnemies", "frames 5");
        Assert.False(Shown(UIRoot + "UIProgressWindow/pnlTowers"));
        Assert.True(Shown(UIRoot + "UIProgressWindow/pnlEnemies"));
    }

    [Fact]
    public void ADrillerThatMinesItsDepositOutEarnsTheMinerAchievement()
    {
        GameLogic game = GameJobTests.NewGameDeployed();
        Achievement miner = AchievementManager.instance.AchievementDictionary[EAchievement.Miner];
        StandInPlayer.SetField(miner, "_goalAmount", 1);
        Vector3 hq = game.player.structures.hq.transform.position;
        Sector sector = game.sectorManager.sectors.Where(s => s.hasUsableResources)
            .OrderBy(s => Vector3.Distance(s.sectorResource.transform.position, hq)).First();
        // A deposit nearly mined out.
        StandInPlayer.SetField(sector, "_usableResources", sector.usableResources * 0.01f);
        Landed(game, "Mine", sector.sectorResource.transform.position - hq);
        for (int i = 0; i < 30 && !miner.IsCompleted; i++)
            Session.Do("frames 60");
        Assert.Equal(1, miner.CurrentAmount);
        Assert.True(SteamManager.StatsAndAchievements.IsAchievementUnlocked("acMiner"));
    }

    [Fact]
    public void TheTutorialGuidesThroughTheRelayToThePurifierAndTheHelpOpensTheDatabase()
    {
        GameLogic game = GameJobTests.NewGameDeployed();
        // No help page at the start (the stellar bridge's opens with its panel), and the collectable resources shown.
        Assert.False(Shown(UIRoot + "UIIHeadWindow"));
        Assert.True(Shown(UIRoot + "UIResourcesManager/pnlCollectableResources"));
        Assert.False(Shown(UIRoot + "UIResourcesManager/pnlStellarBridgeStages"));
        Assert.Equal("Tutorial/TutorialStageRelayPrint", Text(UIRoot + "UIGuide/txtGuide"));
        // A relay as the HQ prints it, out of the HQ's energy as the guide asks, then landed.
        Landed(game, "Power_Generator", new Vector3(60f, 0f, 60f));
        Assert.Equal("Tutorial/TutorialStageRelayLand", Text(UIRoot + "UIGuide/txtGuide"));
        Session.Do("frames 300");
        Assert.Equal("Tutorial/TutorialStagePurifierPrint", Text(UIRoot + "UIGuide/txtGuide"));
        Assert.True(Shown(UIRoot + "UIIHeadWindow/TutorialPanels/IHeds/PurifierGuide"));
        Session.Do("click " + UIRoot + "UIIHeadWindow/BtnClose", "frames 30");
        Assert.False(Shown(UIRoot + "UIIHeadWindow"));
        // The help toggle: the database's own help page first, then, closed, the database at its home.
        Session.Do("click " + UIRoot + "UIActionBarManager/tglHelp", "frames 30");
        Assert.True(Shown(UIRoot + "UIIHeadWindow/TutorialPanels/IHeds/Database"));
        Session.Do("click " + UIRoot + "UIIHeadWindow/BtnClose", "frames 60");
        const string database = UIRoot + "UIIHeadWindow/DatabasePanel/";
        Assert.True(Shown(database + "HomeDBPanel"));
        // A category from the home, an entry of it (the breadcrumbs name both), the home again from its breadcrumb.
        Session.Do("click " + database + "HomeDBPanel/BtnBuildings", "frames 60");
        Assert.False(Shown(database + "HomeDBPanel"));
        Assert.Equal("Common/Buildings", Text(UIRoot + "UIIHeadWindow/TxtBreadcrumbs2"));
        Session.Do("click " + database + "Buildings/Items/Power_Generator/BtnItem", "frames 60");
        Assert.Equal("Descriptions/Relay", Text(database + "DBEntryPanel/TxtDescription"));
        Assert.Equal(game.gameSettings.Building("Power_Generator").localizedName, Text(UIRoot + "UIIHeadWindow/TxtBreadcrumbs3"));
        Session.Do("click " + UIRoot + "UIIHeadWindow/BtnBreadcrumbs1", "frames 60");
        Assert.True(Shown(database + "HomeDBPanel"));
        Assert.False(Shown(database + "DBEntryPanel"));
        // The tutorial's pages by group; the Database key closes the database and opens it at its home.
        Session.Do("click " + database + "HomeDBPanel/BtnTutorial", "frames 60");
        Assert.True(Shown(database + "UIIHedTutorial/tutorialNavigator/PurifierGuide"));
        Session.Do("key I", "frames 60");
        Assert.False(Shown(UIRoot + "UIIHeadWindow"));
        Session.Do("key I", "frames 60");
        Assert.True(Shown(database + "HomeDBPanel"));
    }

    [Fact]
    public void TheHiddenSquirrelClickedPaysAndEarnsHuh()
    {
        GameLogic game = GameJobTests.NewGameDeployed();
        var squirrel = Session.Find<NevidnaVevericaController>();
        Assert.NotNull(squirrel);
        Session.Find<RtsCamera>().SetPointOfInterestPosition(squirrel.transform.position);
        Session.Do("frames 30");
        UsableResources before = game.player.resources.usableResources;
        Session.Do("point " + Session.At(squirrel.transform.position), "frames 1", "key Mouse0", "frames 5");
        Assert.False(squirrel.gameObject.activeSelf);
        Assert.True(game.player.resources.usableResources.AnyBiggerThan(before));
        Assert.Equal(1, game.NevidnaVevericaManager.ClickCount);
        Assert.True(SteamManager.StatsAndAchievements.IsAchievementUnlocked("acHuh"));
    }

    [Fact]
    public void TipsonsWalkInTheMothershipsAirAndTheirMascotCanBePutAway()
    {
        GameLogic game = GameJobTests.NewGameDeployed();
        HQController hq = game.player.structures.hq;
        float air = hq.GetInfluenceOut(StructureInfluenceType.Air).radius;
        TipsonController[] walking = new TipsonController[0];
        for (int i = 0; i < 30 && walking.Length == 0; i++)
        {
            Session.Do("frames 60");
            walking = Object.FindObjectsOfType<TipsonController>().Where(t => t.enabled && !t.isTeleportingOut).ToArray();
        }
        Assert.NotEmpty(walking);
        Assert.All(walking, t => Assert.True(Vector3.Distance(t.transform.position, hq.transform.position) <= air));
        // The population display's toggle puts the mascot away, and the profile keeps it so.
        Assert.True(game.uiTipsonManager.gameObject.activeSelf);
        Session.Do("click " + UIRoot + "UIActionBarManager/tglPopulationDisplay", "frames 5");
        Assert.False(game.uiTipsonManager.gameObject.activeSelf);
        Assert.True(game.Profile.disableTipson);
    }

    [Fact]
    public void TheStellarBridgeInitiatedOpensTheFinalBattleWhoseCountdownLeadsToTheOutro()
    {
        GameLogic game = GameJobTests.NewGameDeployed();
        // A techshroom researches the stages (all at once by the cheat, once the population allows them), the
        // creatures to capture count as captured; resources build the parts, the collectable resources power them; a cheat shortens each part's construction.
        Landed(game, "Research", new Vector3(30f, 0f, 30f));
        Session.Do("frames 300", "key BackQuote", "frames 5");
        foreach (string command in new[] { "cheats on", "cheats enable fast_portal_construction", "population set 100000",
            "research all", "capture all", "resources usable add 10000 10000 0", "resources collectable set 1000 1000 1000 1000" })
            Session.Do("type " + command, "key Return", "frames 5");
        Session.Do("key BackQuote", "frames 5");
        var bridge = (PortalController)Landed(game, "Portal", new Vector3(-40f, 0f, 40f));
        for (int i = 0; i < 30 && !bridge.areAllStagesActive; i++)
            Session.Do("frames 60");
        Assert.True(bridge.areAllStagesActive);
        // Its parts built, the bridge's stages panel opens, and with it (the first time) the bridge's help page.
        Assert.True(Shown(UIRoot + "UIResourcesManager/pnlStellarBridgeStages"));
        Assert.True(Shown(UIRoot + "UIIHeadWindow/TutorialPanels/IHeds/StellarBridgePanel"));
        Session.Do("click " + UIRoot + "UIIHeadWindow/BtnClose", "frames 30");
        // The final battle's countdown, shortened; the bridge selected (B), its panel's button initiates it.
        StandInPlayer.SetField(bridge.portalSettings, "_activeCountdownInSec", 10f);
        Session.Do("key B", "frames 5", "click " + UIRoot + "UIUnitControlManager/UIPortalInfo/btnInitiatePortal", "frames 5");
        Assert.Equal(GameLogic.GameState.FinalBattle, game.gameState);
        Session.Do("frames 180");
        Assert.Equal(GameLogic.GameState.Outro, game.gameState);
        Assert.True(Shown(UIRoot + "UIOutroCountdown"));
        for (int i = 0; i < 30 && Session.Find<OutroManager>() == null; i++)
            Session.Do("frames 30");
        Assert.NotNull(Session.Find<OutroManager>());
        Assert.True(SteamManager.StatsAndAchievements.IsAchievementUnlocked("acEscape"));
    }

    [Fact]
    public void AFossilClickedCountsForThePaleontologist()
    {
        GameJobTests.NewGameDeployed();
        Achievement paleontologist = AchievementManager.instance.AchievementDictionary[EAchievement.Paleontologist];
        Transform fossil = GameObject.Find("World/Fossil1").transform;
        Session.Find<RtsCamera>().SetPointOfInterestPosition(fossil.position);
        Session.Do("frames 30");
        Session.Do("point World/Fossil1", "frames 1", "key Mouse0", "frames 5");
        Assert.Equal(1, paleontologist.CurrentAmount);
    }
}
