using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs played in the game scene: a new game from the menu through the intro, the HQ landing and deploy, then the
/// terminal and the quick save, as a user drives them through the start's typed commands.
/// </summary>
public class GameJobTests
{
    const string UIRoot = "GameUI/UIManager/UIRoot/";

    internal static GameLogic NewGameDeployed()
    {
        Session.Start();
        Session.Do("frames 5", "click MainMenuCanvas/MainMenu/TglNewGame", "frames 10",
            "click MainMenuCanvas/MainMenu/NewGameWindow/BtnPlay", "frames 1800",
            "click " + UIRoot + "UIHQDeploy/btnHQLand", "frames 5",
            "click " + UIRoot + "UIHQDeploy/btnConfirm", "frames 600");
        return GameLogic.instance;
    }

    static string Terminal(params string[] commands)
    {
        Session.Do("key BackQuote", "frames 5");
        foreach (string command in commands)
            Session.Do("type " + command, "key Return", "frames 5");
        return GameObject.Find("GameUI/UIManager/Terminal/Output/Text").GetComponent<TMP_Text>().text;
    }

    [Fact]
    public void TheHQLandsAndDeploysAndTheGameBegins()
    {
        GameLogic game = NewGameDeployed();
        Assert.Equal(GameLogic.GameState.Game, game.gameState);
        Assert.NotNull(game.player.structures.hq);
        Assert.True(game.player.structures.hq.IsOnGround());
    }

    [Fact]
    public void TerminalCommandsRunAndAMisspeltOneIsNamed()
    {
        GameLogic game = NewGameDeployed();
        int population = game.player.resources.population;
        string output = Terminal("population add 5000", "populaton add 5000", "hives state");
        Assert.Equal(population + 5000, game.player.resources.population);
        Assert.Contains("Unknown command 'populaton'", output);
        Assert.Contains("peace", output);
        // The terminal (still open) stays up when the UI is hidden, so the UI can be shown again from it.
        Session.Do("type ui hide", "key Return", "frames 5");
        Assert.False(UIManager.instance.isShown);
        Session.Do("type ui show", "key Return", "frames 5");
        Assert.True(UIManager.instance.isShown);
    }

    [Fact]
    public void ACribBesideTheHQBreedsADrillerOnADepositMinesAndAGunkVatProducesOnceUpgraded()
    {
        GameLogic game = NewGameDeployed();
        PlayerResources resources = game.player.resources;
        Vector3 hq = game.player.structures.hq.transform.position;
        Sector sector = game.sectorManager.sectors.Where(s => s.hasUsableResources)
            .OrderBy(s => Vector3.Distance(s.sectorResource.transform.position, hq)).First();
        UsableResources deposit = sector.usableResources, usable = resources.usableResources;
        int population = resources.population;
        // The player's structures as the HQ prints them (in the air) and they land: a crib in the HQ's air and
        // energy, a driller on the nearest deposit.
        BuildingController crib = game.structureManager.SpawnBuilding(game.player, game.gameSettings.Building("Residential"),
            hq + new Vector3(30f, 0f, 30f), Quaternion.identity);
        var driller = (MineController)game.structureManager.SpawnBuilding(game.player, game.gameSettings.Building("Mine"),
            sector.sectorResource.transform.position, Quaternion.identity);
        // A gunk vat, one of the people's buildings (the achievement counts them).
        var gunkVat = (WasteController)game.structureManager.SpawnBuilding(game.player, game.gameSettings.Building("Waste"),
            hq + new Vector3(-30f, 0f, -30f), Quaternion.identity);
        Assert.True(SteamManager.StatsAndAchievements.GetStatValue("ThePeoplesChampion") > 0);
        // Only the kind standing counts, not the four others that can merely be printed.
        Assert.Equal(1, SteamManager.StatsAndAchievements.GetStatValue("ThePeoplesChampion"));
        Session.Do("frames 5");
        Assert.True(crib.Land() && driller.Land() && gunkVat.Land());
        Session.Do("frames 900");
        Assert.True(driller.isMining);
        Assert.True(resources.population > population);
        Assert.True(resources.usableResources.AnyBiggerThan(usable));
        Assert.True(sector.usableResources.AnyLowerThan(deposit));
        // Working, the gunk vat makes all three usable resources only once its upgrade is researched.
        Assert.True(gunkVat.isOperational);
        Assert.False(gunkVat.isProducingResources);
        Terminal("research all");
        Session.Do("key BackQuote", "frames 5");
        Assert.True(gunkVat.isProducingResources);
        usable = resources.usableResources;
        Session.Do("frames 90");
        Assert.True(resources.usableResources.AllBiggerThan(usable));
        // Over a minute of play it makes its full rate a minute, beside what the driller takes from its deposit.
        usable = resources.usableResources;
        deposit = sector.usableResources;
        Session.Do("frames 1800");
        UsableResources made = resources.usableResources - usable - (deposit - sector.usableResources);
        Assert.Equal(gunkVat.usableResourcesProductionPerSecond.resourceA * 60f, made.resourceA, 2);
        Assert.Equal(gunkVat.usableResourcesProductionPerSecond.resourceC * 60f, made.resourceC, 2);
        // Selected, it shows what it makes a minute.
        Session.ClickOn(gunkVat.transform.position);
        Assert.Equal((gunkVat.usableResourcesProductionPerSecond.resourceA * 60).ToString("N0"),
            GameObject.Find(UIRoot + "UIUnitControlManager/UIRowDataManager/pnlResources/txtOmnifoam").GetComponent<TMP_Text>().text);
    }

    [Fact]
    public void TheQuickSaveKeyWritesQuickSave()
    {
        NewGameDeployed();
        Session.Do("key F5", "frames 60");
        string saves = Directory.GetDirectories(TestWorld.Home, "SaveGames", SearchOption.AllDirectories).Single();
        Assert.True(File.Exists(Path.Combine(saves, "quick.save")));
    }

    [Fact]
    public void QuickLoadBringsBackTheQuickSavedResources()
    {
        GameLogic game = NewGameDeployed();
        UsableResources start = game.player.resources.usableResources;
        Terminal("resources usable add 100 100 100");
        // The quick save is made while the shell of a mortizer at the edge of the HQ's energy flies at a creature, after
        // an earlier shell has burst.
        Vector3 hq = game.player.structures.hq.transform.position;
        TowerController mortizer = game.structureManager.SpawnTower(game.player, game.gameSettings.Tower(EStructure.Mortizer),
            hq + new Vector3(-90f, 0f, 0f), Quaternion.identity);
        Session.Do("key BackQuote", "frames 5");
        Assert.True(mortizer.Land());
        Session.Do("frames 150");
        game.enemyManager.SpawnEnemy(null, game.gameSettings.Enemy("Kamikaze"), hq + new Vector3(-185f, 0f, 0f), Quaternion.identity);
        game.enemyManager.SpawnEnemy(null, game.gameSettings.Enemy("Kamikaze"), hq + new Vector3(-180f, 0f, 40f), Quaternion.identity);
        for (int i = 0; i < 600 && !(Shells().Any(s => s.SkipOnLoad()) && Shells().Any(s => !s.SkipOnLoad())); i++)
            Session.Do("frames 1");
        Assert.Contains(Shells(), s => s.SkipOnLoad());
        Assert.Contains(Shells(), s => !s.SkipOnLoad());
        Session.Do("key F5", "frames 60");
        UsableResources saved = game.player.resources.usableResources;
        Assert.NotEqual(start, saved);
        Terminal("resources usable add 100 100 100");
        Session.Do("key BackQuote", "frames 5");
        Assert.NotEqual(saved, game.player.resources.usableResources);
        var errors = new System.Collections.Generic.List<string>();
        Application.logMessageReceived += (message, stack, type) => { if (type == LogType.Error) errors.Add(message); };
        Session.Do("key F9");
        for (int i = 0; i < 600 && (GameLogic.instance == game || GameLogic.instance.GameLoading); i++)
            Session.Do("frames 1");
        // The saved shell flies on in the loaded game.
        Vector3 shell = Shell().transform.position;
        Session.Do("frames 5");
        Assert.NotEqual(shell, Shell().transform.position);
        Session.Do("frames 600");
        Assert.Empty(errors);
        Assert.NotSame(game, GameLogic.instance);
        Assert.Equal(GameLogic.GameState.Game, GameLogic.instance.gameState);
        Assert.Equal(saved, GameLogic.instance.player.resources.usableResources);
        // The loaded HQ's drones fly out at a creature that comes near it and kill it.
        game = GameLogic.instance;
        EnemyController creature = game.enemyManager.SpawnEnemy(null, game.gameSettings.Enemy("Kamikaze"),
            game.player.structures.hq.transform.position + new Vector3(100f, 0f, 0f), Quaternion.identity);
        int killed = game.player.Enemies.TotalEnemiesKilledCount;
        Session.Do("frames 240");
        Assert.False(creature.IsAlive());
        Assert.Equal(killed + 1, game.player.Enemies.TotalEnemiesKilledCount);
    }

    static BulletCurveMoverProjectile Shell()
    {
        return Object.FindObjectOfType<BulletCurveMoverProjectile>();
    }

    static BulletControllerProjectile[] Shells()
    {
        return Object.FindObjectsOfType<BulletControllerProjectile>();
    }
}
