using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game settings of the game scene: the GameSettings object (tag GameSettings) and its tree of settings
/// instantiators, laid out on the paths GameSettings looks them up by ("Units/Structures/Buildings", "Player",
/// "AI/Hives"...), each pointing at a settings prefab. The prefabs hold the level's tuning: the player's start and
/// difficulties, the HQ and what it prints, the hives' AI.
/// </summary>
public static class GameSceneSettings
{
    /// <summary>The settings prefabs (made with the other prefabs, by StandInPlayer.BuildPrefabs).</summary>
    public class Prefabs
    {
        public readonly Dictionary<string, BaseSettings> byPath = new Dictionary<string, BaseSettings>();
        public readonly List<string> buildings = new List<string>();

        public Prefabs(GameScenePrefabs units)
        {
            byPath["Units"] = Common<CommonUnitSettings>("Units");
            byPath["Units/Hives"] = CommonHives();
            byPath["Units/Structures"] = CommonStructures();
            // A multiple selection is a unit of its own: the selection panel shows its unit type's blocks.
            var multipleStructures = new GameObject("MultipleStructures").AddComponent<MultipleStructuresSettings>();
            Unit(multipleStructures, null, UnitType.UNIT, "MultipleStructures");
            byPath["Units/MultipleStructures"] = multipleStructures;
            byPath["Units/Characters/Enemies"] = Common<CommonEnemySettings>("Enemies");
            byPath["Bullet"] = Bullet();
            byPath["Player"] = Player();
            byPath["SuperUser"] = Common<SuperUserSettings>("SuperUser");
            byPath["Influences"] = Influences();
            var kamikaze = Kamikaze(units);
            byPath["Units/Characters/Enemies/Kamikaze"] = kamikaze;
            byPath["Units/Characters/Enemies/SpitFly"] = SpitFly(units);
            byPath["Units/Characters/Enemies/MoleEster"] = MoleEster(units);
            // The tipsons walking about the structures' air.
            var tipson = new GameObject("Tipsons").AddComponent<TipsonSettings>();
            Unit(tipson, units.tipson, UnitType.UNIT, "Tipson");
            byPath["Units/Characters/Tipsons"] = tipson;
            List<AIHivesSettings.EnemyData> hiveCreatures = HiveCreatures(this, units);
            byPath["Units/Hives/Hive_Lair"] = Lair(units, hiveCreatures);
            byPath["Units/Hives/Hive_Tree"] = Tree(units, hiveCreatures);
            byPath["AI/Hives"] = AIHives(hiveCreatures);
            // The structures the mothership prints first (the tutorial's order), then the armory's tower.
            var purifier = Structure<BuildingSettings>(units, "Terraformer", "Purifier", EStructure.Purifier, UnitType.BUILDING_WITH_INFLUENCE, 50, 20, 0, 10f,
                new[] { StructureInfluenceType.Energy }, Out(StructureInfluenceType.Air, 100));
            var relay = Structure<BuildingSettings>(units, "Power_Generator", "Relay", EStructure.Relay, UnitType.BUILDING_WITH_INFLUENCE, 50, 20, 0, 10f,
                new[] { StructureInfluenceType.Air }, Out(StructureInfluenceType.Energy, 120));
            var driller = Structure<BuildingSettings>(units, "Mine", "Driller", EStructure.Driller, UnitType.BUILDING_WITH_MINING, 60, 20, 0, 15f,
                new[] { StructureInfluenceType.Air, StructureInfluenceType.Energy });
            var mining = driller.gameObject.AddComponent<MineSubsettings>();
            SceneKit.Set(mining, "_usableResourcesProductionPerSecond", new UsableResources(2f, 1f, 0.5f));
            SceneKit.Set(mining, "_upgradedUsableResourcesProductionPerSecond", new UsableResources(3f, 1.5f, 0.75f));
            SceneKit.Set(mining, "_mineTargetEffect", new GameObject("MineTargetEffect"));
            // The excavator digs the collectable resources (unlocked later; the HQ looks at its size when landing by one).
            var excavator = Structure<BuildingSettings>(units, "Excavator", "Excavator", EStructure.Excavator, UnitType.BUILDING_WITH_MINING, 80, 40, 20, 20f,
                new[] { StructureInfluenceType.Air, StructureInfluenceType.Energy });
            var digging = excavator.gameObject.AddComponent<MineSubsettings>();
            SceneKit.Set(digging, "_collectableResourcesProductionPerSecond", new CollectableResources(1f));
            SceneKit.Set(digging, "_upgradedCollectableResourcesProductionPerSecond", new CollectableResources(1.5f));
            SceneKit.Set(digging, "_mineTargetEffect", new GameObject("MineTargetEffect"));
            var crib = Structure<BuildingSettings>(units, "Residential", "Crib", EStructure.Crib, UnitType.BUILDING_WITH_POPULATION, 40, 30, 10, 15f,
                new[] { StructureInfluenceType.Air, StructureInfluenceType.Energy });
            var population = crib.gameObject.AddComponent<PopulationProducerSubsettings>();
            SceneKit.Set(population, "_nonessentialPopulationModifiers", new[]
            {
                new PopulationProducerSubsettings.PopulationModifier { type = StructureInfluenceType.Population, size = 100, growth = 10f },
                new PopulationProducerSubsettings.PopulationModifier { type = StructureInfluenceType.Health, size = 100, growth = 10f },
            });
            SceneKit.Set(crib, "_nonessentialInfluencesIn", new[] { StructureInfluenceType.Repair, StructureInfluenceType.Maintenance, StructureInfluenceType.Population,
                StructureInfluenceType.Health });
            var hydrator = Modifier(units, "Hydrator", EStructure.Hydrator, StructureInfluenceType.Population, crib);
            var grubHut = Modifier(units, "GrubHut", EStructure.GrubHut, StructureInfluenceType.Health, crib);
            var techshroom = Structure<BuildingSettings>(units, "Research", "Techshroom", EStructure.Techshroom, UnitType.BUILDING_WITH_RESEARCH, 80, 40, 20, 20f,
                new[] { StructureInfluenceType.Air, StructureInfluenceType.Energy });
            var armory = Structure<BuildingWithPrintingSettings>(units, "Armory", "Armory", EStructure.Armory, UnitType.BUILDING_WITH_PRINTING, 80, 60, 20, 20f,
                new[] { StructureInfluenceType.Air, StructureInfluenceType.Energy });
            PrinterSounds(armory);

            var blaster = Structure<TowerGunsSettings>(units, "Blaster", "Blaster", EStructure.Blaster, UnitType.TOWER, 40, 40, 0, 15f,
                new[] { StructureInfluenceType.Air, StructureInfluenceType.Energy });
            SceneKit.Set(blaster, "_attackTargetTags", new[] { "Enemy", "Hive" });
            SceneKit.Set(blaster, "_onFireSound", Sound("blaster_fire"));
            SceneKit.Set(blaster, "_upgradedIcon", Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), Vector2.zero));
            SceneKit.Set(blaster, "_progressDisabledIcon", Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), Vector2.zero));
            // No research names the gun towers' upgrades: they are open from the start.
            SceneKit.Set(blaster, "_startTowerUpgradeUnlocked", true);
            byPath["Units/Structures/Towers/Blaster"] = blaster;
            // The droner's drones (an attachment the tower's settings name): two levels, as the tower has.
            var attackDrone = new GameObject("AttackDrone").AddComponent<AttackDroneSettings>();
            SceneKit.Set(attackDrone, "_prefab", units.attackDrone);
            SceneKit.Set(attackDrone, "_flyingSound", Sound("drone_flying"));
            SceneKit.Set(attackDrone, "_attackDroneLevels", new List<AttackDroneSettings.AttackDroneLevelData>
            {
                new AttackDroneSettings.AttackDroneLevelData { bulletPrefab = units.droneShot },
                new AttackDroneSettings.AttackDroneLevelData { bulletPrefab = units.droneShot },
            });
            byPath["Attachments/AttackDrone"] = attackDrone;
            var droner = Structure<TowerDronesSettings>(units, "Droner", "Droner", EStructure.Droner, UnitType.TOWER, 50, 50, 10, 15f,
                new[] { StructureInfluenceType.Air, StructureInfluenceType.Energy });
            SceneKit.Set(droner, "_attackTargetTags", new[] { "Enemy", "Hive" });
            SceneKit.Set(droner, "_upgradedIcon", Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), Vector2.zero));
            SceneKit.Set(droner, "_progressDisabledIcon", Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), Vector2.zero));
            SceneKit.Set(droner.prefab.GetComponent<TowerDronesController>(), "attackDroneSettings", attackDrone);
            byPath["Units/Structures/Towers/Droner"] = droner;
            Prints(armory, ArmoryTowers(this, units, blaster, droner));

            // The radarbot (a comet detector) gives warning of the meteors sooner and nearer their impact.
            var radarbot = Structure<BuildingSettings>(units, "Radarbot", "Radarbot", EStructure.Radarbot, UnitType.BUILDING_WITH_METEOR_DETECTION,
                60, 40, 20, 15f, new[] { StructureInfluenceType.Air, StructureInfluenceType.Energy });
            Building("Radarbot", radarbot);

            // The fixycoil mends the damaged structures around it, at a share of their print cost; the recycler lands
            // on a structure and gives back a share of its cost; the printamp deploys the amplifications some
            // structures need before they can be printed (none in this level).
            var fixycoil = Structure<RepairSettings>(units, "Repair", "Fixycoil", EStructure.Fixycoil, UnitType.BUILDING_WITH_INFLUENCE, 60, 40, 10, 15f,
                new[] { StructureInfluenceType.Air, StructureInfluenceType.Energy }, Out(StructureInfluenceType.Repair, 80));
            SceneKit.Set(fixycoil, "_activeSound", Sound("repair_active"));
            SceneKit.Set(fixycoil, "_repairPerSec", 30f);
            SceneKit.Set(fixycoil, "_repairPerSecUpgraded", 60f);
            var recycler = Structure<RecycleSettings>(units, "Recycle", "Recycler", EStructure.Recycler, UnitType.BUILDING, 60, 40, 10, 15f,
                new[] { StructureInfluenceType.Air, StructureInfluenceType.Energy });
            SceneKit.Set(recycler, "_recyclingSound", Sound("recycling"));
            SceneKit.Set(recycler, "_antimatterBallSound", Sound("antimatter_ball"));
            // The antimatter ball that swallows the recycled structure (shrinking it after a second, gone in three).
            var recycleEffect = new GameObject("RecycleEffect").AddComponent<RecycleEffect>();
            GameScenePrefabs.Model(recycleEffect.transform, "AntimatterBall", Vector3.one);
            SceneKit.Set(recycleEffect, "recycleTime", 3f);
            SceneKit.Set(recycleEffect, "startStructureScaleTime", 1f);
            SceneKit.Set(recycler, "recycleEffectPrefab", recycleEffect);
            // The obliterator builds a missile (at a cost, in a while) and launches it at a point of the planet; the
            // vigilant (a radar) sees the creatures and hives in its range, and the resources once upgraded.
            var obliterator = Structure<BuildingSettings>(units, "Obliterator", "Obliterator", EStructure.Obliterator, UnitType.OBLITERATOR, 150, 100, 50, 30f,
                new[] { StructureInfluenceType.Air, StructureInfluenceType.Energy });
            var silo = obliterator.gameObject.AddComponent<ObliteratorSubsettings>();
            SceneKit.Set(silo, "_missileCost", new UsableResources(100f, 100f, 50f));
            SceneKit.Set(silo, "_missileBuildTime", 30f);
            SceneKit.Set(silo, "_missileRangeEffect", new GameObject("MissileRangeEffect").AddComponent<GenericEffect>());
            var vigilant = Structure<BuildingSettings>(units, "Radar", "Vigilant", EStructure.Vigilant, UnitType.BUILDING, 60, 40, 20, 15f,
                new[] { StructureInfluenceType.Air, StructureInfluenceType.Energy });
            var radar = vigilant.gameObject.AddComponent<RadarSubsettings>();
            SceneKit.Set(radar, "_radarRange", 120);
            SceneKit.Set(radar, "_rangeEffect", new GameObject("RadarRangeEffect").AddComponent<RadarRangeEffect>());
            var printamp = Structure<BuildingSettings>(units, "TechCenter", "Printamp", EStructure.Printamp, UnitType.BUILDING_WITH_AMPLIFICATION, 80, 60, 20, 20f,
                new[] { StructureInfluenceType.Air, StructureInfluenceType.Energy });
            // The printamp's amplifications: the defense one lets the droner and the obliterator be printed, the
            // support one the vigilant; the others hold nothing of this level.
            SceneKit.Set(printamp.gameObject.AddComponent<TechCenterSubsettings>(), "_amplificationsData", new[]
            {
                Amplification(units, ETechCenterAmplification.Industry),
                Amplification(units, ETechCenterAmplification.Habitat),
                Amplification(units, ETechCenterAmplification.Defense, droner, obliterator),
                Amplification(units, ETechCenterAmplification.Support, vigilant),
            });

            // The stellar bridge: built in four parts after their research, each powered by a collectable resource;
            // initiated, it opens the final battle.
            var bridge = Structure<PortalSettings>(units, "Portal", "StellarBridge", EStructure.StellarBridge, UnitType.PORTAL, 400, 300, 100, 30f,
                new[] { StructureInfluenceType.Air, StructureInfluenceType.Energy });
            var parts = new PortalSettings.Part[4];
            for (int i = 0; i < parts.Length; i++)
            {
                parts[i] = new PortalSettings.Part();
                SceneKit.Set(parts[i], "_resourceType", (GameResources.CollectableResourceType)i);
                SceneKit.Set(parts[i], "_icon", Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), Vector2.zero));
                SceneKit.Set(parts[i], "_localizationKey", "StellarBridgePart" + (i + 1));
                SceneKit.Set(parts[i], "_constructionCost", new UsableResources(1500f, 1000f, 0f));
                parts[i]._constructionTimeInSec = 120;
            }
            SceneKit.Set(bridge, "_parts", parts);

            var prison = Prison(this, units);
            var maintainer = Maintainer(this, units);
            BuildingSettings[] people = PeoplesBuildings(this, units);
            ResearchUnlocks(radarbot, prison, droner, maintainer);
            var hq = HQ(units);
            // The mothership defends itself with the same attack drones, docked on it.
            SceneKit.Set(hq, "_attackDrone", attackDrone);
            // The mothership prints every building, in the order of their kinds (EStructure).
            Prints(hq, relay, purifier, hydrator, grubHut, crib, driller, excavator, techshroom, armory, prison, printamp, maintainer, vigilant, radarbot,
                people[0], people[1], people[2], people[3], people[4], fixycoil, recycler, obliterator, bridge);
            Building("HQ", hq);
            foreach (BuildingSettings building in new BuildingSettings[] { purifier, relay, driller, excavator, crib, hydrator, grubHut, techshroom, armory, fixycoil, recycler, printamp, bridge, obliterator, vigilant })
                Building(building.name, building);
            // The resources the sectors hold: the three usable ones the drillers mine, the four collectable ones.
            foreach (GameResources.ResourceType type in System.Enum.GetValues(typeof(GameResources.ResourceType)))
                byPath["Resources/" + type] = Resource(units, type);
            // The mothership is the first to send air and energy.
            foreach (InfluenceSettings influence in (InfluenceSettings[])Field(byPath["Influences"], "influencesSettings"))
            {
                if (influence.type == StructureInfluenceType.Air || influence.type == StructureInfluenceType.Energy)
                    influence.PrimaryProducer = hq;
                else if (influence.type == StructureInfluenceType.Repair)
                    influence.PrimaryProducer = fixycoil;
                else if (influence.type == StructureInfluenceType.Population)
                    influence.PrimaryProducer = hydrator;
                else if (influence.type == StructureInfluenceType.Health)
                    influence.PrimaryProducer = grubHut;
            }
        }

        void Building(string name, BuildingSettings settings)
        {
            byPath["Units/Structures/Buildings/" + name] = settings;
            buildings.Add(name);
        }
    }

    /// <summary>
    /// The prison and its trap's settings (under "Attachments"): the trap lures the first creature that comes within
    /// its range (none missed), a hologram of the targeted creature over it once upgraded.
    /// </summary>
    static BuildingSettings Prison(Prefabs prefabs, GameScenePrefabs units)
    {
        var trap = Common<PrisonTrapSettings>("PrisonTrap");
        SceneKit.Set(trap, "_prefab", GameScenePrefabs.PrisonTrapPrefab());
        SceneKit.Set(trap, "_trapRange", 40f);
        SceneKit.Set(trap, "_captureRange", Vector2.zero);
        SceneKit.Set(trap, "_targetedCaptureRange", Vector2.zero);
        System.Type entryType = typeof(PrisonTrapSettings).GetNestedType("EnemyHologramStruct", System.Reflection.BindingFlags.NonPublic);
        var enemies = new[] { "Units/Characters/Enemies/Kamikaze", "Units/Characters/Enemies/SpitFly" };
        System.Array holograms = System.Array.CreateInstance(entryType, enemies.Length);
        for (int i = 0; i < enemies.Length; i++)
        {
            object entry = System.Activator.CreateInstance(entryType, true);
            var hologram = new GameObject("Hologram_" + enemies[i].Substring(enemies[i].LastIndexOf('/') + 1));
            GameScenePrefabs.Model(hologram.transform, "Model", new Vector3(2f, 2f, 2f));
            entryType.GetField("enemy").SetValue(entry, prefabs.byPath[enemies[i]]);
            entryType.GetField("hologramPrefab").SetValue(entry, hologram);
            holograms.SetValue(entry, i);
        }
        SceneKit.Set(trap, "_EnemyHologramPrefabs", holograms);
        prefabs.byPath["Attachments/PrisonTrap"] = trap;
        var prison = Structure<BuildingSettings>(units, "Prison", "Prison", EStructure.Prison, UnitType.PRISON, 60, 40, 10, 15f,
            new[] { StructureInfluenceType.Air, StructureInfluenceType.Energy });
        SceneKit.Set(prison.gameObject.AddComponent<PrisonSubsettings>(), "_trapSettings", trap);
        prefabs.byPath["Units/Structures/Buildings/Prison"] = prison;
        prefabs.buildings.Add("Prison");
        return prison;
    }

    /// <summary>
    /// The structures a research unlocks (Player.ResearchManager_OnStructureUnlock_Handler): locked at the start, printable
    /// once the research the population events reveal is done.
    /// </summary>
    static void ResearchUnlocks(StructureSettings radarbot, StructureSettings prison, StructureSettings droner, StructureSettings maintainer)
    {
        var unlocks = new Dictionary<StructureSettings, EResearch>
        {
            { radarbot, EResearch.Radarbot },
            { prison, EResearch.Trapper },
            { droner, EResearch.Droner },
            { maintainer, EResearch.Maintainer },
        };
        foreach (KeyValuePair<StructureSettings, EResearch> unlock in unlocks)
        {
            SceneKit.Set(unlock.Key, "_startUnlocked", false);
            SceneKit.Set(unlock.Key, "_researchUnlock", unlock.Value);
        }
        // The droner's upgrade opens with its own research (Player.ResearchManager_OnTowerUpgrade_Handler).
        SceneKit.Set(droner, "_researchUnlockTowerUpgrade", EResearch.DronerUpgrade);
    }

    /// <summary>
    /// What the armory prints: the towers given, then the flamatron, frostyfier, plasmator and mortizer, gun towers
    /// each with its own shot (GameScenePrefabs.GunTower), in the order of their kinds. No research names them (nor
    /// their upgrades, open from the start) and no amplification of the code does, so, as the blaster, they need
    /// neither (a printamp's amplification panels show five structures at most, and the defense one already holds the
    /// droner and the obliterator). The frostyfier's shot only slows (its freeze passes over hives), so it aims at creatures only; it
    /// slows them along the creatures' common freeze curve, at full strength as it hits, worn off by its end.
    /// </summary>
    static StructureSettings[] ArmoryTowers(Prefabs prefabs, GameScenePrefabs units, params StructureSettings[] first)
    {
        var towers = new List<StructureSettings>(first);
        var kinds = new[] { EStructure.Flamatron, EStructure.Frostyfier, EStructure.Plasmator, EStructure.Mortizer };
        for (int i = 0; i < kinds.Length; i++)
        {
            string name = kinds[i].ToString();
            var tower = Structure<TowerGunsSettings>(units, name, name, kinds[i], UnitType.TOWER, 50 + 10 * i, 40 + 10 * i, 10 + 5 * i, 15f,
                new[] { StructureInfluenceType.Air, StructureInfluenceType.Energy });
            SceneKit.Set(tower, "_attackTargetTags", kinds[i] == EStructure.Frostyfier ? new[] { "Enemy" } : new[] { "Enemy", "Hive" });
            SceneKit.Set(tower, "_upgradedIcon", Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), Vector2.zero));
            SceneKit.Set(tower, "_progressDisabledIcon", Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), Vector2.zero));
            SceneKit.Set(tower, "_startTowerUpgradeUnlocked", true);
            prefabs.byPath["Units/Structures/Towers/" + name] = tower;
            towers.Add(tower);
        }
        SceneKit.Set(prefabs.byPath["Units/Characters/Enemies"], "_freezeEffectAffectRatio", AnimationCurve.Linear(0f, 1f, 1f, 0f));
        return towers.ToArray();
    }

    /// <summary>
    /// The maintainer: its maintenance keeps the structures it reaches from corroding once the maintenance event has
    /// begun (the event reveals its research, which unlocks it). It is the maintenance's producer in the influence panel.
    /// </summary>
    static BuildingSettings Maintainer(Prefabs prefabs, GameScenePrefabs units)
    {
        var maintainer = Structure<BuildingSettings>(units, "Maintenance", "Maintainer", EStructure.Maintainer, UnitType.BUILDING_WITH_INFLUENCE, 60, 40, 10, 15f,
            new[] { StructureInfluenceType.Air, StructureInfluenceType.Energy }, Out(StructureInfluenceType.Maintenance, 80));
        foreach (InfluenceSettings influence in (InfluenceSettings[])Field(prefabs.byPath["Influences"], "influencesSettings"))
        {
            if (influence.type == StructureInfluenceType.Maintenance)
                influence.PrimaryProducer = maintainer;
        }
        prefabs.byPath["Units/Structures/Buildings/Maintenance"] = maintainer;
        prefabs.buildings.Add("Maintenance");
        return maintainer;
    }

    /// <summary>
    /// The people's buildings, in the order of their kinds: the educator, relaxyfier, healthshack and sanctum, and the
    /// gunk vat, a booster of the cribs' health (the selection panel shows its reach and bonus as a booster's) which
    /// makes usable resources out of the colony's waste once its upgrade is researched. The achievement of the people's
    /// champion counts them by these names.
    /// </summary>
    static BuildingSettings[] PeoplesBuildings(Prefabs prefabs, GameScenePrefabs units)
    {
        var airAndEnergy = new[] { StructureInfluenceType.Air, StructureInfluenceType.Energy };
        var people = new[]
        {
            Structure<BuildingSettings>(units, "Education", "Educator", EStructure.Educator, UnitType.BUILDING, 60, 40, 20, 15f, airAndEnergy),
            Structure<BuildingSettings>(units, "Entertainment", "Relaxyfier", EStructure.Relaxyfier, UnitType.BUILDING, 60, 40, 20, 15f, airAndEnergy),
            Structure<BuildingSettings>(units, "Hospital", "Healthshack", EStructure.Healthshack, UnitType.BUILDING, 60, 40, 20, 15f, airAndEnergy),
            Structure<BuildingSettings>(units, "Temple", "Sanctum", EStructure.Sanctum, UnitType.BUILDING, 60, 40, 20, 15f, airAndEnergy),
            Modifier(units, "Waste", EStructure.GunkVat, StructureInfluenceType.Health, null),
        };
        SceneKit.Set(people[4], "_localizationKey", "GunkVat");
        SceneKit.Set(people[4].gameObject.AddComponent<WasteSubsettings>(), "_usableResourcesProductionPerSecond", new UsableResources(1f, 0.5f, 0.25f));
        foreach (BuildingSettings building in people)
        {
            prefabs.byPath["Units/Structures/Buildings/" + building.name] = building;
            prefabs.buildings.Add(building.name);
        }
        return people;
    }

    /// <summary>The GameSettings object: one instantiator a settings prefab, on the prefab's path.</summary>
    public static GameSettings Build(GameScenePrefabs prefabs)
    {
        GameObject go = SceneKit.Object("GameSettings");
        go.tag = GameSettings.GAME_SETTINGS_TAG_NAME;
        var settings = go.AddComponent<GameSettings>();
        // Parents before children: a group whose settings are instantiated keeps its children.
        var paths = new List<string>(prefabs.settings.byPath.Keys);
        paths.Sort((a, b) => a.Split('/').Length - b.Split('/').Length);
        foreach (string path in paths)
        {
            Transform parent = Group(go.transform, path.Substring(0, System.Math.Max(0, path.LastIndexOf('/'))));
            string name = path.Substring(path.LastIndexOf('/') + 1);
            Transform existing = parent.Find(name);
            GameObject node = existing != null ? existing.gameObject : SceneKit.Object(name, parent);
            node.AddComponent<SettingsInstantiator>().settingsPrefab = prefabs.settings.byPath[path];
        }
        return settings;
    }

    /// <summary>The group object at a path under the settings (made when missing).</summary>
    static Transform Group(Transform root, string path)
    {
        Transform t = root;
        if (path.Length == 0)
            return t;
        foreach (string name in path.Split('/'))
        {
            Transform child = t.Find(name);
            t = child != null ? child : SceneKit.Object(name, t).transform;
        }
        return t;
    }

    // ---------------------------------------------------------------- settings prefabs

    /// <summary>Settings of a kind shared by all units of a kind, their effects and health bars blank prefabs.</summary>
    static T Common<T>(string name) where T : BaseSettings
    {
        var settings = new GameObject(name).AddComponent<T>();
        GameScenePrefabs.PrefabFill(settings);
        return settings;
    }

    /// <summary>The influences structures send one another, one settings entry a kind (the influence panel shows them).</summary>
    static CommonInfluencesSettings Influences()
    {
        var influences = Common<CommonInfluencesSettings>("Influences");
        var types = (StructureInfluenceType[])System.Enum.GetValues(typeof(StructureInfluenceType));
        var entries = new InfluenceSettings[types.Length];
        for (int i = 0; i < types.Length; i++)
        {
            entries[i] = new InfluenceSettings();
            SceneKit.Set(entries[i], "_type", types[i]);
            SceneKit.Set(entries[i], "_localizationKey", types[i].ToString());
            foreach (string icon in new[] { "_icon", "_disabledIcon", "_influenceIcon" })
                SceneKit.Set(entries[i], icon, Sprite.Create(new Texture2D(32, 32), new Rect(0, 0, 32, 32), Vector2.zero));
        }
        SceneKit.Set(influences, "influencesSettings", entries);
        return influences;
    }

    static object Field(object owner, string name)
    {
        return owner.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(owner);
    }

    static CommonHiveSettings CommonHives()
    {
        var hives = Common<CommonHiveSettings>("Hives");
        SceneKit.Set(hives, "_ExplosionDecalPrefab", ExplosionDecal());
        SceneKit.Set(hives, "_availableColors", new List<Color> { Color.red, new Color(1f, 0.5f, 0f), Color.magenta, Color.yellow });
        return hives;
    }

    static CommonStructureSettings CommonStructures()
    {
        var structures = Common<CommonStructureSettings>("Structures");
        SceneKit.Set(structures, "_ExplosionDecalPrefab", ExplosionDecal());
        SceneKit.Set(structures, "_liftCost", new UsableResources(0f));
        SceneKit.Set(structures, "_repairPrintCostTakeRatio", new UsableResources(0.5f));
        SceneKit.Set(structures, "_recyclePrintCostReturnRatio", new UsableResources(0.5f));
        // The area each influence reaches about its sender: shown while the sender is selected or moved, and on the
        // influence layer.
        var types = (StructureInfluenceType[])System.Enum.GetValues(typeof(StructureInfluenceType));
        System.Type entryType = typeof(CommonStructureSettings).GetNestedType("InfluenceOutEffectData", System.Reflection.BindingFlags.NonPublic);
        System.Array effects = System.Array.CreateInstance(entryType, types.Length);
        for (int i = 0; i < types.Length; i++)
        {
            object entry = System.Activator.CreateInstance(entryType);
            SceneKit.Set(entry, "influenceType", types[i]);
            SceneKit.Set(entry, "selectedInfluenceOutEffect", InfluenceArea("Selected" + types[i] + "Area"));
            SceneKit.Set(entry, "layerInfluenceOutEffect", InfluenceArea(types[i] + "Area"));
            effects.SetValue(entry, i);
        }
        SceneKit.Set(structures, "_influenceOutEffects", effects);
        return structures;
    }

    /// <summary>An influence's area: a decal on the ground about the sender, as wide as the influence reaches.</summary>
    static GameObject InfluenceArea(string name)
    {
        var area = new GameObject(name).AddComponent<StructureInfluenceOutEffect>();
        var decal = new GameObject("Decal").AddComponent<ch.sycoforge.Decal.EasyDecal>();
        decal.transform.SetParent(area.transform, false);
        decal.DecalMaterial = GameScenePrefabs.Blank(name);
        decal.DecalMaterial.SetFloat("_Radius", 1f);
        return area.gameObject;
    }

    /// <summary>The scorch a destroyed unit leaves on the ground.</summary>
    static GameObject ExplosionDecal()
    {
        var decal = new GameObject("ExplosionDecal");
        decal.AddComponent<ch.sycoforge.Decal.EasyDecal>();
        return decal;
    }

    static BulletSettings Bullet()
    {
        var bullet = Common<BulletSettings>("Bullet");
        SceneKit.Set(bullet, "_hitLayerMask", (LayerMask)LayerMask.GetMask(NavigationManager.TERRAIN_LAYER_NAME,
            NavigationManager.BUILDING_LAYER_NAME, NavigationManager.TOWER_LAYER_NAME, NavigationManager.ENEMY_LAYER_NAME));
        return bullet;
    }

    /// <summary>The player's start, the population at which the game's events begin, and the four difficulties.</summary>
    static GamePlayerSettings Player()
    {
        var player = Common<GamePlayerSettings>("Player");
        SceneKit.Set(player, "_startingPopulation", 0);
        SceneKit.Set(player, "_populationTarget", 100000);
        SceneKit.Set(player, "_startingUsableResources", new UsableResources(500f, 300f, 100f));
        SceneKit.Set(player, "_startingCollectableResources", CollectableResources.zero);
        SceneKit.Set(player, "_collectableResourcesTarget", new CollectableResources(1000f));
        SceneKit.Set(player, "_DifficultyArray", new[]
        {
            new GamePlayerSettings.Difficulty(1.5f, 1.5f, 0.75f, 1.5f, 0.75f, 0.9f, 0.75f, 2, 0.5f, 0.5f),
            new GamePlayerSettings.Difficulty(1f, 1f, 1f, 1f, 1f, 1f, 1f, 1, 1f, 1f),
            new GamePlayerSettings.Difficulty(0.8f, 0.8f, 1.25f, 0.8f, 1.25f, 1.1f, 1.25f, 0, 1.5f, 1.5f),
            new GamePlayerSettings.Difficulty(0.6f, 0.6f, 1.5f, 0.6f, 1.5f, 1.2f, 1.5f, 0, 2f, 2f),
        });
        SceneKit.Set(player, "_LegendarySettings", new GamePlayerSettings.ExtraLegendarySettings
        {
            EnergyCapacityPerLevel = new[] { 0.6f, 0.6f, 0.6f, 0.6f, 0.6f, 0.6f },
            UsableResourceSpawn = new GamePlayerSettings.LegendaryResourceSpawn[0],
        });
        SceneKit.Set(player, "_PopulationWarningSound", Sound("voice.warning.population"));
        SceneKit.Set(player, "_BoosterWarningSound", Sound("voice.warning.booster"));
        SceneKit.Set(player, "_GameOverSound", Sound("game_over"));
        SceneKit.Set(player, "_TrapperWarningSound", Sound("voice.warning.trapper"));
        return player;
    }

    /// <summary>The hives' AI: the creatures the hives breed, each with its rules (see HiveCreatures).</summary>
    static AIHivesSettings AIHives(List<AIHivesSettings.EnemyData> hiveCreatures)
    {
        var go = new GameObject("Hives");
        go.AddComponent<AIHivesFinalBattleSubsettings>();
        var ai = go.AddComponent<AIHivesSettings>();
        SceneKit.Set(ai, "_enemyList", hiveCreatures);
        // A wave may hold every kind the lairs and a tree hive supporting them breed (the elite comes on top of them).
        SceneKit.Set(ai, "_maxWaveEnemyTypes", hiveCreatures.FindAll(c => !c.enemySettings.isElite).Count);
        return ai;
    }

    static EnemySettings Kamikaze(GameScenePrefabs units)
    {
        var settings = new GameObject("Kamikaze").AddComponent<EnemySettings>();
        Unit(settings, units.kamikaze, UnitType.ENEMY, "Kamikaze");
        SceneKit.Set(settings, "_EnemyType", EEnemy.Kamikaze);
        SceneKit.Set(settings, "_targetTag", "Enemy");
        return settings;
    }

    /// <summary>
    /// The creature the spring unlocks, which the tree hives breed: it flies. Its own body is not among the game's
    /// classes: it has the body the level's creatures share (see GameScenePrefabs.HiveCreatures).
    /// </summary>
    static EnemySettings SpitFly(GameScenePrefabs units)
    {
        var settings = new GameObject("SpitFly").AddComponent<FlyingEnemySettings>();
        Unit(settings, units.hiveCreatures[EEnemy.SpitFly], UnitType.ENEMY, "SpitFly");
        SceneKit.Set(settings, "_EnemyType", EEnemy.SpitFly);
        SceneKit.Set(settings, "_targetTag", "Enemy");
        return settings;
    }

    /// <summary>
    /// The creatures the hives breed and the AI's rules for each (their settings go beside the kamikaze's): the
    /// kamikaze from the start; the boney, the hammer, the rhino and the elite pixer (a wave takes one elite, on top of
    /// the others) unlocked one after the other as the play time or the waves' power grows, each in peace once a war
    /// has been fought; the spitfly when the spring comes (EnemyManager.EnterSpringTime), never by time or power. The
    /// lairs breed the walking ones, the tree hives the flying one.
    /// </summary>
    static List<AIHivesSettings.EnemyData> HiveCreatures(Prefabs prefabs, GameScenePrefabs units)
    {
        var boney = HiveCreature(prefabs, units, EEnemy.Boney, 0.8f);
        var hammer = HiveCreature(prefabs, units, EEnemy.Hammer, 2f);
        var rhino = HiveCreature(prefabs, units, EEnemy.Rhino, 3f);
        rhino.gameObject.AddComponent<RhinoSubsetting>();
        var pixer = HiveCreature(prefabs, units, EEnemy.Pixer, 6f);
        SceneKit.Set(pixer, "_isElite", true);
        return new List<AIHivesSettings.EnemyData>
        {
            new AIHivesSettings.EnemyData { enemySettings = (EnemySettings)prefabs.byPath["Units/Characters/Enemies/Kamikaze"],
                startUnlocked = true, minMaxWaveCount = new Vector2(3f, 12f) },
            new AIHivesSettings.EnemyData { enemySettings = boney, minMaxUnlockTimeInMin = new Vector2(6f, 8f),
                minMaxUnlockWavePowerRatio = new Vector2(0.05f, 0.1f), minMaxWaveCount = new Vector2(2f, 10f) },
            new AIHivesSettings.EnemyData { enemySettings = hammer, minMaxUnlockTimeInMin = new Vector2(10f, 14f),
                minMaxUnlockWavePowerRatio = new Vector2(0.1f, 0.2f), minMaxWaveCount = new Vector2(1f, 8f) },
            new AIHivesSettings.EnemyData { enemySettings = rhino, minMaxUnlockTimeInMin = new Vector2(16f, 20f),
                minMaxUnlockWavePowerRatio = new Vector2(0.2f, 0.3f), minMaxWaveCount = new Vector2(1f, 6f) },
            new AIHivesSettings.EnemyData { enemySettings = pixer, minMaxUnlockTimeInMin = new Vector2(24f, 30f),
                minMaxUnlockWavePowerRatio = new Vector2(0.3f, 0.4f), minMaxWaveCount = new Vector2(1f, 1f) },
            new AIHivesSettings.EnemyData { enemySettings = (EnemySettings)prefabs.byPath["Units/Characters/Enemies/SpitFly"],
                ignoreUnlock = true, minMaxWaveCount = new Vector2(2f, 10f) },
        };
    }

    /// <summary>A creature a hive breeds: its settings on its prefab, its strength in a wave's power.</summary>
    static EnemySettings HiveCreature(Prefabs prefabs, GameScenePrefabs units, EEnemy kind, float combatStrength)
    {
        string name = kind.ToString();
        var settings = new GameObject(name).AddComponent<EnemySettings>();
        Unit(settings, units.hiveCreatures[kind], UnitType.ENEMY, name);
        SceneKit.Set(settings, "_EnemyType", kind);
        SceneKit.Set(settings, "_targetTag", "Enemy");
        SceneKit.Set(settings, "_combatStrength", combatStrength);
        prefabs.byPath["Units/Characters/Enemies/" + name] = settings;
        return settings;
    }

    /// <summary>The mole of the mole event: no hive breeds it, the mole manager brings it up near the structures.</summary>
    static EnemySettings MoleEster(GameScenePrefabs units)
    {
        var settings = new GameObject("MoleEster").AddComponent<EnemySettings>();
        Unit(settings, units.mole, UnitType.ENEMY, "MoleEster");
        SceneKit.Set(settings, "_EnemyType", EEnemy.MoleEster);
        SceneKit.Set(settings, "_targetTag", "Enemy");
        return settings;
    }

    /// <summary>The lairs' settings: they breed the walking creatures.</summary>
    static HiveSettings Lair(GameScenePrefabs units, List<AIHivesSettings.EnemyData> hiveCreatures)
    {
        var settings = new GameObject("Hive_Lair").AddComponent<HiveSettings>();
        Unit(settings, units.lairHive, UnitType.HIVE, "Lair");
        SceneKit.Set(settings, "_availableEnemies", hiveCreatures.ConvertAll(c => c.enemySettings).FindAll(c => !(c is FlyingEnemySettings)));
        return settings;
    }

    /// <summary>The tree hives' settings: they breed the flying creatures (and stay hidden until one is unlocked).</summary>
    static HiveSettings Tree(GameScenePrefabs units, List<AIHivesSettings.EnemyData> hiveCreatures)
    {
        var settings = new GameObject("Hive_Tree").AddComponent<HiveSettings>();
        Unit(settings, units.treeHive, UnitType.HIVE, "Tree");
        SceneKit.Set(settings, "_availableEnemies", hiveCreatures.ConvertAll(c => c.enemySettings).FindAll(c => c is FlyingEnemySettings));
        return settings;
    }

    /// <summary>The mothership: lands at the level's start, sends air and energy around it, prints the first structures.</summary>
    static HQSettings HQ(GameScenePrefabs units)
    {
        var hq = new GameObject("HQ").AddComponent<HQSettings>();
        Unit(hq, units.hq, UnitType.BUILDING_WITH_PRINTING, "Mothership");
        SceneKit.Set(hq, "_StructureType", EStructure.Mothership);
        SceneKit.Set(hq, "_structurePowerDrain", 0);
        SceneKit.Set(hq, "_structureCountLimit", 1);
        SceneKit.Set(hq, "_canBeRecycled", false);
        SceneKit.Set(hq, "_flyingSpeed", 10f);
        SceneKit.Set(hq, "_essentialInfluencesIn", new StructureInfluenceType[0]);
        SceneKit.Set(hq, "_nonessentialInfluencesIn", new[] { StructureInfluenceType.Repair });
        SceneKit.Set(hq, "_influencesOut", new[]
        {
            new StructureInfluenceOut { type = StructureInfluenceType.Air, radius = 150 },
            new StructureInfluenceOut { type = StructureInfluenceType.Energy, radius = 100 },
        });
        SceneKit.Set(hq, "_onSelectSound", Sound("voice.select.mothership"));
        PrinterSounds(hq);
        SceneKit.Set(hq, "_powerUpSound", Sound("mothership_power_up"));
        SceneKit.Set(hq, "_enteringAtmosphereSound", Sound("mothership_entering_atmosphere"));
        return hq;
    }

    /// <summary>A printer's sounds and its rally point: the marker, the line to it and the effect while it is set.</summary>
    static void PrinterSounds(BuildingWithPrintingSettings printer)
    {
        var line = new GameObject("RallyPointLine").AddComponent<LineRenderer>();
        SceneKit.Set(printer, "_rallyPointLine", line);
        SceneKit.Set(printer, "_rallyPointEffect", new GameObject("RallyPointEffect").AddComponent<GenericEffect>());
        SceneKit.Set(printer, "_assigningRallyPointEffect", new GameObject("AssigningRallyPointEffect").AddComponent<GenericEffect>());
        SceneKit.Set(printer, "_startPrintingSound", Sound("printing_start"));
        SceneKit.Set(printer, "_printingSound", Sound("printing"));
        SceneKit.Set(printer, "_addToQueueSound", Sound("add_to_queue"));
    }

    /// <summary>
    /// What a printer prints: its structures, each in the print menu's slot of its place in the list (the menu shows
    /// three tabs of ten slots).
    /// </summary>
    static void Prints(BuildingWithPrintingSettings printer, params StructureSettings[] structures)
    {
        SceneKit.Set(printer, "_availableStructures", new List<StructureSettings>(structures));
        for (int i = 0; i < structures.Length; i++)
        {
            SceneKit.Set(structures[i], "_uiPrintIndex", i);
            SceneKit.Set(structures[i], "_uiConsolePrintIndex", i);
        }
    }

    static StructureInfluenceOut[] Out(StructureInfluenceType type, int radius)
    {
        return new[] { new StructureInfluenceOut { type = type, radius = radius } };
    }

    /// <summary>
    /// A structure the player prints: its settings (type, cost, print time, the influences it needs and sends) and
    /// its prefab, a blank model with the controller its kind takes. The settings and the prefab go by the
    /// project's name for the structure (the game looks some up by it: "Research", "Mine", "Power_Generator"...);
    /// the player sees the name of its localization key.
    /// </summary>
    static T Structure<T>(GameScenePrefabs units, string name, string localizationKey, EStructure type, UnitType unitType, float costA,
        float costB, float costC, float printTime, StructureInfluenceType[] essentialIn, StructureInfluenceOut[] influencesOut = null)
        where T : StructureSettings
    {
        var settings = new GameObject(name).AddComponent<T>();
        Unit(settings, units.Structure(name, unitType), unitType, localizationKey);
        SceneKit.Set(settings, "_StructureType", type);
        SceneKit.Set(settings, "_printCost", new UsableResources(costA, costB, costC));
        SceneKit.Set(settings, "_printTimeInSeconds", printTime);
        SceneKit.Set(settings, "_essentialInfluencesIn", essentialIn);
        // Each takes a maintainer's influence (the maintenance keeps it from corroding while it reaches it).
        SceneKit.Set(settings, "_nonessentialInfluencesIn", new[] { StructureInfluenceType.Repair, StructureInfluenceType.Maintenance });
        SceneKit.Set(settings, "_influencesOut", influencesOut ?? new StructureInfluenceOut[0]);
        if (settings is BuildingSettings)
            SceneKit.Set(settings, "_onSelectSound", Sound("voice.select.structure"));
        return settings;
    }

    /// <summary>
    /// A resource: its deposit prefab and the amounts a sector gets of it. The usable ones share the usable sectors
    /// evenly; a collectable sector holds at least the player's target of its resource.
    /// </summary>
    static GameResourceSettings Resource(GameScenePrefabs units, GameResources.ResourceType type)
    {
        string name = type.ToString();
        var settings = new GameObject(name).AddComponent<GameResourceSettings>();
        Unit(settings, units.Deposit(name), UnitType.UNIT, name);
        SceneKit.Set(settings, "_resourceType", type);
        SceneKit.Set(settings, "_minSpawn", 300f);
        SceneKit.Set(settings, "_maxSpawn", 600f);
        SceneKit.Set(settings, "_spawnProbability", 1f / 3f);
        SceneKit.Set(settings, "_regenPerSecond", 0.2f);
        return settings;
    }

    /// <summary>A booster of the cribs' population: sends its influence, which the cribs count as a modifier.</summary>
    static BuildingSettings Modifier(GameScenePrefabs units, string name, EStructure type, StructureInfluenceType influence, BuildingSettings crib)
    {
        var settings = Structure<BuildingSettings>(units, name, name, type, UnitType.BUILDING_WITH_POPULATION_MODIFIER, 40, 20, 10, 12f,
            new[] { StructureInfluenceType.Air, StructureInfluenceType.Energy }, Out(influence, 80));
        var modifier = settings.gameObject.AddComponent<PopulationProducerModifierSubsettings>();
        SceneKit.Set(modifier, "_influenceType", influence);
        SceneKit.Set(modifier, "_populationProducerSettings", crib);
        return settings;
    }

    /// <summary>An amplification a printamp deploys (its model stands on the printamp) and the structures it lets
    /// be printed.</summary>
    static TechCenterAmplificationData Amplification(GameScenePrefabs units, ETechCenterAmplification type, params StructureSettings[] structures)
    {
        var data = new TechCenterAmplificationData();
        var model = new GameObject("Amplification" + type);
        GameScenePrefabs.Model(model.transform, "Model", new Vector3(8f, 6f, 8f));
        SceneKit.Set(data, "_Amplification", type);
        SceneKit.Set(data, "_prefab", model);
        SceneKit.Set(data, "_icon", Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), Vector2.zero));
        SceneKit.Set(data, "_smallIcon", Sprite.Create(new Texture2D(32, 32), new Rect(0, 0, 32, 32), Vector2.zero));
        SceneKit.Set(data, "_localizationKey", type.ToString());
        SceneKit.Set(data, "_deploymentCost", new UsableResources(60f, 40f, 20f));
        SceneKit.Set(data, "_deploymentTimeInSec", 20f);
        SceneKit.Set(data, "_StructuresList", structures);
        return data;
    }

    /// <summary>What every unit's settings hold: its prefab, type, icons and name key.</summary>
    static void Unit(UnitSettings settings, GameObject prefab, UnitType type, string localizationKey)
    {
        SceneKit.Set(settings, "_prefab", prefab);
        SceneKit.Set(settings, "_unitType", type);
        SceneKit.Set(settings, "_localizationKey", localizationKey);
        foreach (string icon in new[] { "_icon", "_smallIcon", "_disabledIcon", "_disabledSmallIcon", "_DatabaseIcon" })
            SceneKit.Set(settings, icon, Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), Vector2.zero));
    }

    // The clips the settings here name.
    static readonly string[] namedSounds =
    {
        "voice.warning.population", "voice.warning.booster", "game_over", "voice.warning.trapper", "voice.select.mothership",
        "printing_start", "printing", "add_to_queue", "mothership_power_up", "mothership_entering_atmosphere",
        "voice.select.structure", "ihed_open", "blaster_fire", "flood_warning", "repair_active", "recycling", "antimatter_ball", "drone_flying",
        "ReadyToLaunchSound", "ReadyToLaunchVoice", "MissilePrintingSound", "HatchOpeningSound", "LaunchSound", "FlyingSound",
        "TerrainImpactSound", "ExplosionSound", "ShockWaveSound",
    };

    /// <summary>
    /// The clips the game scene names for the sound manager (in Scene_Main), which plays them by name: the ones set
    /// here, and the blank ones the prefabs' and managers' sound fields get, named after their fields.
    /// </summary>
    public static readonly string[] SoundEffects = AllSoundEffects();

    static string[] AllSoundEffects()
    {
        var names = new List<string>(namedSounds);
        var types = new[]
        {
            typeof(CommonStructureSettings), typeof(CommonHiveSettings), typeof(CommonUnitSettings), typeof(MineSubsettings),
            typeof(ResearchManager), typeof(MoleEsterManager), typeof(MeteorManager), typeof(UIIHeadWindow), typeof(PrisonTrapSettings),
            typeof(MaintenanceManager),
        };
        foreach (System.Type type in types)
        {
            foreach (var field in type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
            {
                string name = field.Name.TrimStart('_');
                if (field.FieldType == typeof(AudioClip) && !names.Contains(name))
                    names.Add(name);
            }
        }
        return names.ToArray();
    }

    static AudioClip Sound(string name)
    {
        return AudioClip.Create(name, 44100, 1, 44100, false);
    }
}
