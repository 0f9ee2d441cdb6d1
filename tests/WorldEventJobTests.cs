using System;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// The world's events in a deployed game: the population thresholds starting theirs, the hives' waves, meteors,
/// the other disasters, prison traps and neutral creatures, driven through the terminal and frames passing.
/// </summary>
public class WorldEventJobTests
{
    const string UIRoot = "GameUI/UIManager/UIRoot/";

    static string Terminal(params string[] commands)
    {
        Session.Do("key BackQuote", "frames 5");
        foreach (string command in commands)
            Session.Do("type " + command, "key Return", "frames 5");
        string output = GameObject.Find("GameUI/UIManager/Terminal/Output/Text").GetComponent<TMP_Text>().text;
        Session.Do("key BackQuote", "frames 5");
        return output;
    }

    [Fact]
    public void CrossingThePopulationThresholdsStartsTheirEvents()
    {
        GameLogic game = GameJobTests.NewGameDeployed();
        // The researches the events reveal are hidden until then.
        EResearch[] revealed = { EResearch.Maintainer, EResearch.Droner, EResearch.Radarbot, EResearch.Trapper };
        foreach (EResearch research in revealed)
            Assert.Equal(EResearchState.HiddenUnlocked, game.ResearchManager.GetResearchNode(research).State);
        Assert.False(game.maintenanceManager.EventStarted);
        Terminal("population add 25000");
        Session.Do("frames 60");
        Assert.True(game.maintenanceManager.EventStarted);
        Assert.Equal(EResearchState.Unlocked, game.ResearchManager.GetResearchNode(EResearch.Maintainer).State);
        Assert.Equal(EResearchState.HiddenUnlocked, game.ResearchManager.GetResearchNode(EResearch.Droner).State);
        Assert.False(game.enemyManager.IsSpring);
        Terminal("population add 50000");
        Session.Do("frames 60");
        Assert.True(game.enemyManager.IsSpring);
        Assert.Contains(game.gameSettings.Enemy(EEnemy.SpitFly), game.enemyManager.unlockedEnemyTypes);
        Assert.True(game.MeteorManager.asteroidBeltEntered);
        Assert.True(game.moleEsterManager.EventStarted);
        Assert.True(game.player.CreatureCapture.IsCaptureActive);
        foreach (EResearch research in revealed)
            Assert.Equal(EResearchState.Unlocked, game.ResearchManager.GetResearchNode(research).State);
        Assert.Equal(EResearchState.Locked, game.ResearchManager.GetResearchNode(EResearch.DronerUpgrade).State);
        // The maintainer is locked until its research (which the maintenance event revealed) is done. Then it keeps
        // a crib in its reach from corroding while one out of it corrodes (the level's half hour of protection and
        // of corrosion made seconds).
        BuildingSettings maintainer = game.gameSettings.Building(EStructure.Maintainer);
        Assert.False(game.player.structures.IsStructureUnlocked(maintainer));
        Assert.False(game.player.structures.IsTowerUpgradeUnlocked(EStructure.Droner));
        Terminal("research all");
        Assert.True(game.player.structures.IsStructureUnlocked(maintainer));
        // The droner's upgrade research opened its upgrade.
        Assert.True(game.player.structures.IsTowerUpgradeUnlocked(EStructure.Droner));
        StandInPlayer.SetField(game.maintenanceManager, "_printedProtectionTime", 10);
        StandInPlayer.SetField(game.maintenanceManager, "_protectionTimeOneStructure", 10);
        Vector3 hq = game.player.structures.hq.transform.position;
        BuildingController kept = game.structureManager.SpawnBuilding(game.player, game.gameSettings.Building("Residential"),
            hq + new Vector3(0f, 0f, -90f), Quaternion.identity);
        BuildingController left = game.structureManager.SpawnBuilding(game.player, game.gameSettings.Building("Residential"),
            hq + new Vector3(0f, 0f, 90f), Quaternion.identity);
        BuildingController keeper = game.structureManager.SpawnBuilding(game.player, maintainer, hq + new Vector3(0f, 0f, -50f), Quaternion.identity);
        Session.Do("frames 5");
        Assert.True(kept.Land() && left.Land() && keeper.Land());
        for (int i = 0; i < 60 && !game.maintenanceManager.CorrodingList.Contains(left); i++)
            Session.Do("frames 30");
        Assert.Contains(left, game.maintenanceManager.CorrodingList);
        // Run on for longer than the others left unprotected need: the maintainer itself (not in its own reach) has
        // corroded, the crib in its reach has not.
        Session.Do("frames 1200");
        Assert.Contains(keeper, game.maintenanceManager.CorrodingList);
        Assert.DoesNotContain(kept, game.maintenanceManager.CorrodingList);
    }

    [Fact]
    public void AWaveFromAWokenLairHeadsForTheStructuresTheWarStatusShowsItAndAQuitThenEndsCleanly()
    {
        GameLogic game = GameJobTests.NewGameDeployed();
        Vector3 hq = game.player.structures.hq.transform.position;
        // The level's tuning made seconds: the AI wakes the lair nearest the structures every three to five minutes
        // (restarted from the terminal so that it takes the new window), and a wave comes two minutes after its war.
        StandInPlayer.SetField(game.hiveManager.aiHivesSettings, "_minMaxTryNextHiveWakeUpInMin", new Vector2(0.1f, 0.2f));
        StandInPlayer.SetField(game.hiveManager.aiHivesSettings, "_countdownTimeInSec", 5);
        Terminal("hives ai disable", "hives ai enable");
        Hive[] hives = UnityEngine.Object.FindObjectsOfType<Hive>();
        for (int i = 0; i < 30 && !hives.Any(h => h.state == Hive.State.Ready); i++)
            Session.Do("frames 30");
        Assert.Contains("war", Terminal("hives war start", "hives state"));
        Hive lair = hives.Single(h => h.state == Hive.State.ActiveAttacking);
        EnemyController enemy = null;
        for (int i = 0; i < 20 && enemy == null; i++)
        {
            Session.Do("frames 30");
            enemy = Session.Find<EnemyController>();
        }
        Assert.NotNull(enemy);
        float distance = Vector3.Distance(enemy.transform.position, hq);
        Session.Do("frames 90");
        Assert.True(Vector3.Distance(enemy.transform.position, hq) < distance - 2f);
        // The war light blinks red and the lair's wave has its panel.
        var warStatus = Session.Find<UIWarStatus>();
        Assert.Equal(1f, warStatus.GetComponentInChildren<UIBlink>().imgBlink.color.r);
        UIHiveWaveStatus panel = warStatus.GetComponentsInChildren<UIHiveWaveStatus>().Single();
        Assert.Same(lair.waveStatus, panel.hiveWaveStatus);
        // The war stopped and the population past the spring (which unlocks the spitfly and shows the tree hive), the
        // waves' grown power unlocks the other creatures one after the other, once the war's last creatures are gone.
        AIHivesSettings ai = game.hiveManager.aiHivesSettings;
        EnemySettings[] kinds = ai.enemyList.Select(data => data.enemySettings).ToArray();
        Assert.Equal(6, kinds.Select(kind => kind.EnemyType).Distinct().Count());
        Terminal("hives war stop", "population add 40000");
        for (int i = 0; i < 100 && !kinds.All(game.enemyManager.unlockedEnemyTypes.Contains); i++)
            Session.Do("frames 30");
        Assert.All(kinds, kind => Assert.Contains(kind, game.enemyManager.unlockedEnemyTypes));
        TreeHive tree = hives.OfType<TreeHive>().Single();
        Assert.False(tree.hiddenFromGame);
        // The next war's first wave, at its full power with an elite on top, holds every kind: the lair's walking ones,
        // and the flying one from the tree hive supporting it, which comes out at its eggs and flies. Each reaches the
        // HQ and attacks it (the HQ's drones holding their fire: its attack range off).
        game.player.structures.hq.transform.Find("Attack_Range").gameObject.SetActive(false);
        StandInPlayer.SetField(ai, "_maxActiveHives", 1);
        StandInPlayer.SetField(ai, "_supportSelectProbability", 1f);
        StandInPlayer.SetField(ai, "_wavePowerStartRatio", 1f);
        var spawned = new System.Collections.Generic.List<EnemyController>();
        var eggSpawns = new System.Collections.Generic.List<Vector3>();
        foreach (Hive hive in hives)
            hive.GetComponentInChildren<HiveEnemySpawner>().spawned += (spawner, creature) =>
            {
                spawned.Add(creature);
                if (spawner.hive == tree)
                    eggSpawns.Add(creature.transform.position);
            };
        var attackers = new System.Collections.Generic.HashSet<EEnemy>();
        game.player.structures.hq.healthValueChanged += (structure, value) => attackers.UnionWith(
            UnityEngine.Object.FindObjectsOfType<EnemyController>().Where(creature => creature.targetStructureInRange).Select(creature => creature.enemySettings.EnemyType));
        float flown = 0f;
        Terminal("hives war start");
        for (int i = 0; i < 120 && attackers.Count < kinds.Length; i++)
        {
            Session.Do("frames 30");
            foreach (EnemyController creature in spawned.Where(creature => creature.enemySettings.EnemyType == EEnemy.SpitFly && creature.IsAlive()))
                flown = Mathf.Max(flown, creature.transform.position.y);
        }
        Assert.Equal(kinds.Select(kind => kind.EnemyType).OrderBy(kind => kind), spawned.Select(creature => creature.enemySettings.EnemyType).Distinct().OrderBy(kind => kind));
        Assert.NotEmpty(eggSpawns);
        Assert.All(eggSpawns, at => Assert.Contains(tree.GetComponentsInChildren<TreeHiveEgg>(), egg => Vector3.Distance(egg.spawnTransform.position, at) < 0.1f));
        Assert.True(flown > 20f);
        Assert.Equal(kinds.Length, attackers.Count);
        // Quit in the middle of it with the HQ selected, the world (the attacking lair, the neutral creatures, the
        // selection...) is torn down without an error.
        Session.Do("point GameLogic/StructureManager/HQ", "key Mouse0", "frames 2");
        Assert.Same(game.player.structures.hq, UIManager.instance.selectedUnit);
        var exceptions = new System.Collections.Generic.List<string>();
        Application.logMessageReceived += (message, stack, type) => { if (type == LogType.Exception) exceptions.Add(message); };
        Session.Do("quit");
        Assert.True(StandInPlayer.HasQuit);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void TheVolcanoAndTheFloodHurtAStructureInTheirWayTheStormMovesAndTheHQNeverCorrodes()
    {
        GameLogic game = GameJobTests.NewGameDeployed();
        // Testing, the volcano throws its next rocks a second apart to one spot beside its crater.
        Vector3 target = game.Volcano.GetSpawnPoint().position + new Vector3(-40f, 0f, 200f);
        BuildingController crib = game.structureManager.SpawnBuilding(game.player, game.gameSettings.Building("Residential"),
            new Vector3(target.x, 0f, target.z), Quaternion.identity);
        Session.Do("frames 5");
        Assert.True(crib.Land());
        Session.Do("frames 300");
        float health = crib.HealthValue();
        var impacts = new System.Collections.Generic.List<Vector3>();
        game.Volcano.OnVolcanicRockImpact += impacts.Add;
        // The camera over the spot: a rock's impact there shakes it.
        Session.Find<RtsCamera>().SetPointOfInterestPosition(target);
        CameraShaker shaker = Camera.main.GetComponent<CameraShaker>();
        float shaken = 0f;
        Assert.Contains("volcano on", Terminal("volcano on"));
        for (int i = 0; i < 660 && crib.HealthValue() == health; i++)
        {
            Session.Do("frames 5");
            shaken = Mathf.Max(shaken, shaker.CurrentMagnitude);
        }
        Assert.True(crib.HealthValue() < health);
        Assert.True(shaken > 0f);
        Vector3 impact = impacts.Last();
        Assert.True(new Vector2(impact.x - target.x, impact.z - target.z).magnitude < 10f);
        // A structure standing in the lowland's water: the flood (due in seconds, not the level's quarter of an hour)
        // warns of it and, risen, hurts it.
        Vector3 water = GameObject.FindWithTag("FloodWater").transform.position;
        BuildingController flooded = game.structureManager.SpawnBuilding(game.player, game.gameSettings.Building("Residential"),
            new Vector3(water.x + 30f, 0f, water.z - 40f), Quaternion.identity);
        Session.Do("frames 5");
        Assert.True(flooded.Land());
        Session.Do("frames 150");
        health = flooded.HealthValue();
        StandInPlayer.SetField(game.Flood, "_betweenFloodTime", 12f);
        Session.Do("frames 600");
        Assert.True(flooded.HealthValue() < health);
        Assert.True(game.Flood.WasStructureDamagedByFlood);
        // The electric storm (due at once) wanders about its area.
        StandInPlayer.SetField(game.ElectricStorm, "_stormTimer", 0.1f);
        Session.Do("frames 30");
        float travelled = 0f;
        for (int i = 0; i < 15; i++)
        {
            Vector3 storm = game.ElectricStorm.StormPosition;
            Session.Do("frames 10");
            travelled += Vector3.Distance(storm, game.ElectricStorm.StormPosition);
        }
        Assert.True(travelled > 5f);
        // Minutes on (the game sped up), the HQ, in its own air, has not corroded in the fog.
        Terminal("speed 10");
        Session.Do("frames 450");
        Terminal("speed 1");
        Assert.DoesNotContain(game.player.structures.hq, game.maintenanceManager.CorrodingList);
        Session.Do("key L", "frames 5");
        Assert.Contains(GameObject.Find(UIRoot + "UIMessageLog").GetComponentsInChildren<TMP_Text>(), t => t.text == "Alerts/FloodHeader");
    }


    [Fact]
    public void AMeteorShowerFallsOnTheColonyAndTheRadarbotShowsItsCountdown()
    {
        GameLogic game = GameJobTests.NewGameDeployed();
        HQController hq = game.player.structures.hq;
        BuildingController radarbot = game.structureManager.SpawnBuilding(game.player, game.gameSettings.Building("Radarbot"),
            hq.transform.position + new Vector3(40f, 0f, -40f), Quaternion.identity);
        Session.Do("frames 5");
        Assert.True(radarbot.Land());
        for (int i = 0; i < 20 && !radarbot.isOperational; i++)
            Session.Do("frames 30");
        Session.ClickAt(radarbot.transform.position);
        Assert.Same(radarbot, UIManager.instance.selectedUnit);
        // The level's tuning: the showers come seconds apart, on the HQ's square.
        MeteorManager meteors = game.MeteorManager;
        StandInPlayer.SetField(meteors, "_minSpawnRate", 20f);
        StandInPlayer.SetField(meteors, "_maxSpawnRate", 20f);
        StandInPlayer.SetField(meteors, "_planePosition", hq.transform.position - new Vector3(40f, 0f, 40f));
        StandInPlayer.SetField(meteors, "_planeWidth", 80f);
        StandInPlayer.SetField(meteors, "_planeDepth", 80f);
        float health = hq.HealthValue();
        var impacts = new System.Collections.Generic.List<Vector3>();
        meteors.OnMeteoriteImpact += impacts.Add;
        // The asteroid belt's population (50000, give or take 50): with the radarbot the alert comes a minute ahead,
        // so at once.
        Terminal("population add 50100");
        Session.Do("frames 60");
        const string info = UIRoot + "UIUnitControlManager/UIMeteorInfo/";
        Assert.NotNull(GameObject.Find(info + "pnlCountdown"));
        Assert.Null(GameObject.Find(info + "pnlPlaceholder"));
        Assert.Equal(meteors.TimeUntilImpact.SecondsToDigitime(), GameObject.Find(info + "txtCountdown").GetComponent<TMP_Text>().text);
        Assert.True(meteors.TimeUntilImpact > 10);
        for (int i = 0; i < 40 && impacts.Count < 3; i++)
            Session.Do("frames 30");
        Assert.Equal(3, impacts.Count);
        Assert.True(hq.HealthValue() < health);
    }

    [Fact]
    public void NeutralCreaturesWalkTheirZoneUntilAWorkingStructureComesIntoIt()
    {
        GameLogic game = GameJobTests.NewGameDeployed();
        NeutralEnemyZone zone = Session.Find<NeutralEnemyZone>();
        NeutralEnemyController[] creatures = zone.GetComponentsInChildren<NeutralEnemyController>();
        Assert.Equal(2, creatures.Length);
        Vector3[] start = creatures.Select(c => c.transform.position).ToArray();
        Session.Do("frames 150");
        for (int i = 0; i < creatures.Length; i++)
        {
            Assert.NotEqual(start[i], creatures[i].transform.position);
            Vector3 offset = creatures[i].transform.position - zone.transform.position;
            Assert.True(new Vector2(offset.x, offset.z).magnitude <= zone.WalkableAreaRadius + 1f);
        }
        // A relay landed at the zone's edge, in the HQ's air (its help page, shown the first time, closed): the zone
        // goes, and its creatures walk off to the nearest lair.
        BuildingController relay = game.structureManager.SpawnBuilding(game.player, game.gameSettings.Building("Power_Generator"),
            zone.transform.position - new Vector3(22f, 0f, 0f), Quaternion.identity);
        Session.Do("frames 5");
        Assert.True(relay.Land());
        Session.Do("frames 300");
        Assert.True(relay.isOperational);
        if (GameObject.Find(UIRoot + "UIIHeadWindow") != null)
            Session.Do("click " + UIRoot + "UIIHeadWindow/BtnClose");
        Session.Do("frames 30");
        Assert.True(zone == null);
        Vector3 lair = UnityEngine.Object.FindObjectsOfType<HiveEnemySpawner>().Select(s => s.transform.position)
            .OrderBy(p => Vector3.Distance(p, creatures[0].transform.position)).First();
        float distance = Vector3.Distance(creatures[0].transform.position, lair);
        Session.Do("frames 150");
        Assert.True(Vector3.Distance(creatures[0].transform.position, lair) < distance - 5f);
    }
}
