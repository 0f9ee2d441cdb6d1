using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs of the player's structures in a deployed game: printing from the HQ's and the armory's print menus, relocating
/// and landing, towers shooting creatures, the printamp's amplification, and the actions of the selection panel, driven
/// as a user does (keys, the panel's buttons, the mouse on the planet).
/// </summary>
public class StructureJobTests
{
    const string Panel = "GameUI/UIManager/UIRoot/UIUnitControlManager/";

    static T Structure<T>(GameLogic game, EStructure type) where T : StructureController
    {
        return game.player.structures.structures.OfType<T>().FirstOrDefault(s => s.structureSettings.StructureType == type);
    }

    [Fact]
    public void TheHQsPrintMenuPrintsARelayThatFliesOutAndIsLandedWhereTheUserClicks()
    {
        GameLogic game = GameJobTests.NewGameDeployed();
        PlayerResources resources = game.player.resources;
        UsableResources before = resources.usableResources;
        // The tutorial opens the relay first: its button is the relay's slot of the first tab.
        Session.Do("key H", "frames 5", "click " + Panel + "UIBuildingPrintList/grpPrintButtons/PrintButton0/btnPrint", "frames 5");
        UsableResources cost = game.gameSettings.Structure(EStructure.Relay).printCost;
        Assert.Equal(before.resourceA - cost.resourceA, resources.usableResources.resourceA);
        Assert.Null(Structure<BuildingController>(game, EStructure.Relay));
        Session.Do("frames 400");
        BuildingController relay = Structure<BuildingController>(game, EStructure.Relay);
        Assert.NotNull(relay);
        Assert.False(relay.IsOnGround());
        // Select the flying structure, relocate it, and click a free spot beside the HQ.
        Vector3 spot = game.player.structures.hq.transform.position + new Vector3(45f, 0f, 0f);
        Session.Do("key F", "frames 5", "click " + Panel + "UIStructureActions/btnRelocate", "frames 2");
        Session.ClickOn(spot);
        Session.Do("frames 600");
        Assert.True(relay.IsOnGround());
        Assert.True(Vector3.Distance(relay.transform.position, spot) < 10f);
        // An armory beyond the HQ's energy, fed by the relay, is given two blasters to print: the first prints, the
        // second waits. The relay destroyed, the armory stops and keeps both, paid, giving nothing back; destroyed,
        // it gives back both.
        var armory = Landed<BuildingPrintControllerBase>(game, EStructure.Armory, spot + new Vector3(85f, 0f, 0f));
        Session.Do("key BackQuote", "frames 5", "type unlock structure Blaster", "key Return", "frames 5",
            "type resources usable set 5000 5000 5000", "key Return", "frames 5", "key BackQuote", "frames 150");
        Assert.True(armory.isOperational);
        Session.ClickOn(armory.transform.position);
        Session.Do("click " + Panel + "UIBuildingPrintList/grpPrintButtons/PrintButton0/btnPrint", "frames 2",
            "click " + Panel + "UIBuildingPrintList/grpPrintButtons/PrintButton0/btnPrint", "frames 30");
        Assert.Equal(2, armory.printQueue.Count());
        UsableResources queued = resources.usableResources;
        relay.Damage(relay.HealthValue(), null);
        Session.Do("frames 5");
        Assert.False(armory.isOperational);
        Assert.Equal(queued, resources.usableResources);
        Assert.Equal(2, armory.printQueue.Count());
        armory.Damage(armory.HealthValue(), null);
        Session.Do("frames 5");
        UsableResources blaster = game.gameSettings.Structure(EStructure.Blaster).printCost;
        Assert.Equal(queued + blaster + blaster, resources.usableResources);
    }

    [Fact]
    public void AStructureIsRelocatedWhereTheUserClicksButNotOntoTheHQAndTheHQsRallyPointIsSet()
    {
        GameLogic game = GameJobTests.NewGameDeployed();
        Vector3 hq = game.player.structures.hq.transform.position;
        BuildingController relay = game.structureManager.SpawnBuilding(game.player, game.gameSettings.Building(EStructure.Relay),
            hq + new Vector3(45f, 0f, 0f), Quaternion.identity);
        Session.Do("frames 5");
        Assert.True(relay.Land());
        Session.Do("frames 120");
        // Click the relay to select it, Relocate (its key, the pointer on the planet: the relay's energy reach is shown
        // about the pointer's destination), then click the spot it goes to: it lifts, flies there and lands.
        Session.ClickOn(relay.transform.position);
        Assert.Same(relay, UIManager.instance.selectedUnit);
        Vector3 spot = hq + new Vector3(0f, 0f, 50f);
        Session.PointAt(spot);
        Session.Do("key M", "frames 2");
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<StructureInfluenceOutEffect>(), e => e.GetComponentInParent<UIPointerMoveDestination>() != null);
        Session.ClickOn(spot);
        Session.Do("frames 30");
        Assert.False(relay.IsOnGround());
        Session.Do("frames 600");
        Assert.True(relay.IsOnGround());
        Assert.True(Vector3.Distance(relay.transform.position, spot) < 10f);
        // Sent onto the HQ, it stays where it is: nothing lands on a structure.
        Session.ClickOn(relay.transform.position);
        Session.Do("click " + Panel + "UIStructureActions/btnRelocate", "frames 2");
        Session.ClickOn(hq);
        Session.Do("frames 450");
        Assert.True(relay.IsOnGround());
        Assert.True(Vector3.Distance(relay.transform.position, spot) < 10f);
        // The HQ's rally point: Set Rally Point, then the click on the planet.
        Vector3 rally = hq + new Vector3(-50f, 0f, 0f);
        Session.Do("key H", "frames 5", "click " + Panel + "UIStructureActions/btnSetRallyPoint", "frames 2");
        Session.ClickOn(rally);
        Vector3? point = game.player.structures.hq.RallyPoint;
        Assert.True(point.HasValue);
        Assert.True(Vector3.Distance(point.Value, rally) < 5f);
    }

    static T Landed<T>(GameLogic game, EStructure type, Vector3 position) where T : StructureController
    {
        var structure = (T)(StructureController)game.structureManager.SpawnBuilding(game.player, game.gameSettings.Building(type), position, Quaternion.identity);
        Session.Do("frames 5");
        Assert.True(structure.Land());
        return structure;
    }

    [Fact]
    public void TheRepairButtonHasAFixycoilMendAStructureAndARecyclerRelocatedOntoStructuresGivesBackPartOfTheirCost()
    {
        GameLogic game = GameJobTests.NewGameDeployed();
        PlayerResources resources = game.player.resources;
        Vector3 hq = game.player.structures.hq.transform.position;
        var fixycoil = Landed<RepairController>(game, EStructure.Fixycoil, hq + new Vector3(0f, 0f, 50f));
        var relay = Landed<BuildingController>(game, EStructure.Relay, hq + new Vector3(45f, 0f, 35f));
        var recycler = Landed<RecycleController>(game, EStructure.Recycler, hq + new Vector3(-45f, 0f, 35f));
        Session.Do("frames 150");
        relay.Damage(relay.MaxHealthValue() / 2f, null);
        // Select the damaged relay and press Repair: the fixycoil mends it, paid out of the resources.
        UsableResources before = resources.usableResources;
        Session.ClickOn(relay.transform.position);
        Assert.Same(relay, UIManager.instance.selectedUnit);
        Session.Do("click " + Panel + "UIStructureActions/btnRepair", "frames 10");
        Assert.True(relay.isBeingRepaired);
        Session.Do("frames 390");
        Assert.Equal(relay.MaxHealthValue(), relay.HealthValue());
        Assert.True(resources.usableResources.resourceA < before.resourceA);
        // Select the recycler, Relocate, and click the relay: the recycler lands on it and recycles it.
        before = resources.usableResources;
        Session.ClickOn(recycler.transform.position);
        Assert.Same(recycler, UIManager.instance.selectedUnit);
        Session.Do("click " + Panel + "UIStructureActions/btnRelocate", "frames 2");
        Session.ClickOn(relay.transform.position);
        Session.Do("frames 900");
        Assert.True(relay == null);
        Assert.True(recycler.IsOnGround());
        Assert.True(resources.usableResources.resourceA > before.resourceA);
        // Done, it recycles again: relocated onto the fixycoil, it takes it too.
        Session.ClickOn(recycler.transform.position);
        Session.Do("click " + Panel + "UIStructureActions/btnRelocate", "frames 2");
        Session.ClickOn(fixycoil.transform.position);
        Session.Do("frames 900");
        Assert.True(fixycoil == null);
        Assert.True(recycler.IsOnGround());
    }

    static string Warning()
    {
        return GameObject.Find("GameUI/UIManager/UIRoot/UIWarningBox/txtBody").GetComponent<TMPro.TMP_Text>().text;
    }

    [Fact]
    public void APrintShortOfResourcesAndARepairOfAnUndamagedStructureAreRefusedWithTheirWarning()
    {
        GameLogic game = GameJobTests.NewGameDeployed();
        HQController hq = game.player.structures.hq;
        Session.Do("key BackQuote", "frames 5", "type resources usable set 10 10 10", "key Return", "frames 5", "key BackQuote", "frames 5");
        UsableResources shortOf = game.player.resources.usableResources;
        Session.Do("key H", "frames 5", "click " + Panel + "UIBuildingPrintList/grpPrintButtons/PrintButton0/btnPrint", "frames 5");
        Assert.Equal("Dialog/MissingResources", Warning());
        Assert.Empty(hq.printQueue);
        Assert.Equal(shortOf, game.player.resources.usableResources);
        // The repair key on the undamaged HQ.
        Session.Do("key R", "frames 5");
        Assert.Equal("Dialog/FixFull", Warning());
        Assert.False(hq.isBeingRepaired);
    }

    /// <summary>
    /// A tower printed from the print menu of an armory beside the HQ (unlocked at the terminal, the button of its slot
    /// there), then selected in flight, relocated and landed where the user clicks at the edge of the HQ's energy, and
    /// working.
    /// </summary>
    static TowerController OperationalTower(GameLogic game, EStructure type, int slot)
    {
        Vector3 hq = game.player.structures.hq.transform.position;
        var armory = Landed<BuildingPrintControllerBase>(game, EStructure.Armory, hq + new Vector3(-50f, 0f, 0f));
        Session.Do("key BackQuote", "frames 5", "type unlock structure " + type, "key Return", "frames 5", "key BackQuote", "frames 150");
        Session.ClickOn(armory.transform.position);
        Assert.Same(armory, UIManager.instance.selectedUnit);
        Session.Do("click " + Panel + "UIBuildingPrintList/grpPrintButtons/PrintButton" + slot + "/btnPrint", "frames 480");
        TowerController tower = Structure<TowerController>(game, type);
        Assert.NotNull(tower);
        Assert.Empty(armory.printQueue);
        Vector3 spot = hq + new Vector3(90f, 0f, 0f);
        Session.Do("key F", "frames 5", "click " + Panel + "UIStructureActions/btnRelocate", "frames 2");
        Session.ClickOn(spot);
        Session.Do("frames 750");
        Assert.True(tower.IsOnGround());
        Assert.True(tower.isOperational);
        return tower;
    }

    /// <summary>
    /// The tower selected, its Upgrade button slides in the panel with the next level's cost, and its Confirm takes the
    /// cost and upgrades the tower, which then reaches as far as that level.
    /// </summary>
    static void UpgradedThroughThePanel(GameLogic game, TowerController tower)
    {
        const string Upgrade = Panel + "UIStructureActions/uiSlidingBlock/";
        Session.ClickOn(tower.transform.position);
        Assert.Same(tower, UIManager.instance.selectedUnit);
        TowerController.LevelData next = tower.nextLevelData;
        UsableResources resources = game.player.resources.usableResources;
        Session.Do("click " + Panel + "UIStructureActions/btnUpgrade", "frames 30");
        Assert.Equal(((int)next.cost.resourceA).ToString(),
            GameObject.Find(Upgrade + "upgradeResources/txtUsableResourceA").GetComponent<TMPro.TMP_Text>().text);
        Session.Do("click " + Upgrade + "btnConfirm", "frames 5");
        Assert.True(tower.isUpgrading);
        Assert.Equal(resources - next.cost, game.player.resources.usableResources);
        Session.Do("frames " + (next.upgradeTime * 30 + 30));
        Assert.Equal(1, tower.level);
        Assert.Equal(next.attackRangeRadius, tower.levelData.attackRangeRadius);
    }

    [Fact]
    public void ABlasterShootsDeadACreatureThatComesInItsRange()
    {
        GameLogic game = GameJobTests.NewGameDeployed();
        Vector3 hq = game.player.structures.hq.transform.position;
        // At the edge of the HQ's energy; the creature comes from beyond the reach of the HQ's own drones.
        TowerController blaster = OperationalTower(game, EStructure.Blaster, 0);
        EnemyController creature = game.enemyManager.SpawnEnemy(null, game.gameSettings.Enemy("Kamikaze"), hq + new Vector3(145f, 0f, 0f), Quaternion.identity);
        int killed = game.player.Enemies.TotalEnemiesKilledCount;
        Session.Do("frames 150");
        Assert.False(creature.IsAlive());
        Assert.Equal(killed + 1, game.player.Enemies.TotalEnemiesKilledCount);
        // It fell on its way, before it could reach the tower and blow up on it.
        Assert.True(Vector3.Distance(creature.transform.position, blaster.transform.position) > 20f);
        Assert.Equal(blaster.MaxHealthValue(), blaster.HealthValue());
        UpgradedThroughThePanel(game, blaster);
        // The armory's other towers, unlocked, have their print buttons after the blaster's and the droner's. Each,
        // landed at the edge of the HQ's energy (a fifth of a turn from the last), hits a creature coming at it with its
        // own shot before the HQ's drones could: the frostyfier's slows it, the others' kill it.
        var armory = Structure<BuildingPrintControllerBase>(game, EStructure.Armory);
        EStructure[] kinds = { EStructure.Flamatron, EStructure.Frostyfier, EStructure.Plasmator, EStructure.Mortizer };
        Session.Do("key BackQuote", "frames 5", "type unlock structure all", "key Return", "frames 5", "key BackQuote", "frames 5");
        Session.ClickOn(armory.transform.position);
        for (int i = 0; i < kinds.Length; i++)
        {
            Assert.NotNull(GameObject.Find(Panel + "UIBuildingPrintList/grpPrintButtons/PrintButton" + (2 + i) + "/btnPrint"));
            Vector3 direction = Quaternion.Euler(0f, 72f * (i + 1), 0f) * Vector3.right;
            TowerController tower = game.structureManager.SpawnTower(game.player, game.gameSettings.Tower(kinds[i]), hq + direction * 90f, Quaternion.identity);
            Session.Do("frames 5");
            Assert.True(tower.Land());
            Session.Do("frames 150");
            Assert.True(tower.isOperational);
            creature = game.enemyManager.SpawnEnemy(null, game.gameSettings.Enemy("Kamikaze"), hq + direction * 145f, Quaternion.identity);
            Session.Do("frames 150");
            if (kinds[i] == EStructure.Frostyfier)
                Assert.True(creature.IsEnemyFrozen && creature.speedRatio < 1f);
            else
                Assert.False(creature.IsAlive());
        }
    }

    [Fact]
    public void ADronersDronesFlyOutAtACreatureInItsRangeKillItAndComeBackToTheirDocks()
    {
        GameLogic game = GameJobTests.NewGameDeployed();
        Vector3 hq = game.player.structures.hq.transform.position;
        // The droner needs the defense amplification: a printamp beside the HQ, clicked, its panel's defense button
        // pressed and the deploy panel's Confirm.
        var printamp = Landed<TechCenterController>(game, EStructure.Printamp, hq + new Vector3(0f, 0f, 50f));
        Session.Do("frames 150");
        Session.ClickOn(printamp.transform.position);
        Assert.Same(printamp, UIManager.instance.selectedUnit);
        Session.Do("press " + Panel + "UIAmplification/pnlUndeployed/btnAmpDefense 0.5 0.5", "frames 30",
            "click " + Panel + "UIAmplification/uiSlidingBlock/btnConfirm", "frames 5");
        Assert.Equal(TechCenterController.EDeployState.Deploying, printamp.DeployState);
        Session.Do("frames 600");
        Assert.Equal(TechCenterController.EDeployState.Deployed, printamp.DeployState);
        TowerController droner = OperationalTower(game, EStructure.Droner, 1);
        DroneManager drones = droner.GetComponent<DroneManager>();
        Assert.Equal(2, drones.drones.Count());
        Assert.True(drones.dronesDocked);
        EnemyController creature = game.enemyManager.SpawnEnemy(null, game.gameSettings.Enemy("Kamikaze"), hq + new Vector3(145f, 0f, 0f), Quaternion.identity);
        int killed = game.player.Enemies.TotalEnemiesKilledCount;
        Session.Do("frames 30");
        Assert.False(drones.dronesDocked);
        Session.Do("frames 120");
        Assert.False(creature.IsAlive());
        Assert.Equal(killed + 1, game.player.Enemies.TotalEnemiesKilledCount);
        Assert.Equal(droner.MaxHealthValue(), droner.HealthValue());
        Session.Do("frames 150");
        Assert.True(drones.dronesDocked);
        // Its upgrade opens with its research, which the spring reveals; a techshroom makes it for 2,000 people.
        Assert.False(game.player.structures.IsTowerUpgradeUnlocked(EStructure.Droner));
        game.enemyManager.EnterSpringTime();
        Landed<ResearchController>(game, EStructure.Techshroom, hq + new Vector3(0f, 0f, -50f));
        Session.Do("frames 150", "key BackQuote", "frames 5", "type population add 2000", "key Return", "frames 5",
            "type research all", "key Return", "frames 5", "key BackQuote", "frames 5");
        UpgradedThroughThePanel(game, droner);
    }

    [Fact]
    public void PauseAndResumeStopAndRestartADrillersMiningAConfirmedSelfDestructDestroysItAndAMissilesBlastWipesACreature()
    {
        GameLogic game = GameJobTests.NewGameDeployed();
        Vector3 hq = game.player.structures.hq.transform.position;
        Sector sector = game.sectorManager.sectors.Where(s => s.hasUsableResources)
            .OrderBy(s => Vector3.Distance(s.sectorResource.transform.position, hq)).First();
        var driller = Landed<MineController>(game, EStructure.Driller, sector.sectorResource.transform.position);
        Session.Do("frames 150");
        Assert.True(driller.isMining);
        Session.ClickOn(driller.transform.position);
        Assert.Same(driller, UIManager.instance.selectedUnit);
        Session.Do("click " + Panel + "UIStructureActions/btnPause", "frames 5");
        Assert.False(driller.isMining);
        PlayerResources resources = game.player.resources;
        UsableResources paused = resources.usableResources;
        Session.Do("frames 60");
        Assert.False(resources.usableResources.AnyBiggerThan(paused));
        Session.Do("click " + Panel + "UIStructureActions/btnResume", "frames 60");
        Assert.True(driller.isMining);
        Assert.True(resources.usableResources.AnyBiggerThan(paused));
        // Self-destruct asks first; the confirmation destroys it.
        Session.Do("click " + Panel + "UIStructureActions/btnSelfDestruct", "frames 5");
        Assert.True(driller.IsAlive());
        Assert.Equal("Dialog/ConfirmSelfDestroy", GameObject.Find("GameUI/UIManager/UIRoot/UIMessageBox/txtBody").GetComponent<TMPro.TMP_Text>().text);
        Session.Do("click GameUI/UIManager/UIRoot/UIMessageBox/btnConfirm", "frames 5");
        Assert.False(driller.IsAlive());
        // An obliterator's missile, built from its panel and launched at a point of the planet (Deploy, then the
        // click): the blast wipes a creature it reaches as it grows.
        var obliterator = Landed<ObliteratorController>(game, EStructure.Obliterator, hq + new Vector3(-45f, 0f, 35f));
        Session.Do("frames 150");
        Session.ClickOn(obliterator.transform.position);
        Session.Do("click " + Panel + "UIObliterator/btnBake", "frames 1000");
        Assert.Equal(ObliteratorController.EState.ReadyToLaunch, obliterator.obliteratorState);
        GameObject blast = obliterator.GetComponentInChildren<MissileController>().transform.Find("ExplosionCollider").gameObject;
        Session.Do("click " + Panel + "UIObliterator/btnDeploy", "frames 2");
        Session.ClickOn(hq + new Vector3(150f, 0f, 0f));
        for (int i = 0; i < 600 && !blast.activeSelf; i++)
            Session.Do("frames 1");
        Vector3 ground = blast.transform.position;
        EnemyController creature = game.enemyManager.SpawnEnemy(null, game.gameSettings.Enemy("Kamikaze"), new Vector3(ground.x, 0f, ground.z), Quaternion.identity);
        Session.Do("frames 15");
        Assert.False(creature.IsAlive());
    }
}
