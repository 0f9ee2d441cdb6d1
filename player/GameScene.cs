using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.PostProcessing;
using VolumetricFogAndMist;

/// <summary>
/// The game scene as its scene file would hold it: the planet (terrain and the fly, ground and placement planes, the
/// sectors the resources lie in), the RTS camera, the game settings and level data, GameLogic with its managers, and
/// the game UI (GameSceneUI.cs).
/// The settings, units and effects it references are prefabs (GameSceneSettings.cs). Values are the level's tuning;
/// what happens when the scene starts is the game's own code.
/// </summary>
public static class GameScene
{
    public const string Name = "Scene_Game";

    // The planet: a flat terrain of this size, the level's playable square in its middle.
    const float TerrainSize = 1000f;
    const float TerrainHeight = 200f;
    const float LevelSize = 800f;
    const float FlyHeight = 30f;
    static readonly Vector3 LevelCenter = new Vector3(TerrainSize / 2f, 0f, TerrainSize / 2f);
    // The lowland's water, which the floods raise, and how wide it lies.
    public static readonly Vector3 FloodWaterPosition = LevelCenter + new Vector3(-250f, -2f, -150f);
    public const float FloodWaterSize = 200f;

    public static void Build()
    {
        GameScenePrefabs prefabs = null;
        StandInPlayer.BuildPrefabs(() => prefabs = new GameScenePrefabs());

        Planet();
        Sectors();
        Hives(prefabs);
        RtsCamera rtsCamera = MainCamera();
        GameSettings settings = GameSceneSettings.Build(prefabs);
        GameLevelData levelData = LevelData();
        GameLogic gameLogic = Logic(prefabs);
        UIManager ui = GameSceneUI.Build(prefabs);
        Holograms(prefabs);

        var controller = SceneKit.Object("GameSceneController").AddComponent<GameSceneController>();
        controller.gameLogic = gameLogic;
        controller.userInterface = ui;
    }

    // ---------------------------------------------------------------- the planet

    static void Planet()
    {
        GameObject world = SceneKit.Object("World");

        var data = new TerrainData { name = "PlanetTerrain", size = new Vector3(TerrainSize, TerrainHeight, TerrainSize) };
        GameObject terrainObject = SceneKit.Object("Terrain", world.transform);
        terrainObject.layer = LayerMask.NameToLayer(NavigationManager.TERRAIN_LAYER_NAME);
        var terrain = terrainObject.AddComponent<Terrain>();
        terrain.terrainData = data;
        terrainObject.AddComponent<TerrainCollider>().terrainData = data;

        // The flat planes the navigation meshes lie on, found by tag.
        Plane(world.transform, "FlyPlane", NavigationManager.FLY_PLANE_TAG, FlyHeight);
        Plane(world.transform, "GroundPlane", NavigationManager.GROUND_PLANE_TAG, 0f);
        Plane(world.transform, "PlacementPlane", NavigationManager.PLACEMENT_PLANE_TAG, 0.5f);

        // The lowland's water (tag FloodWater), which the floods raise.
        GameObject water = SceneKit.Object("FloodWater", world.transform);
        water.tag = "FloodWater";
        water.transform.position = FloodWaterPosition;
        GameScenePrefabs.Model(water.transform, "Water", new Vector3(FloodWaterSize, 0.1f, FloodWaterSize));

        // The fossils half buried about the level: each found (selected) counts towards the paleontologist's
        // achievement; the pointer finds them on the UI interaction layer.
        for (int i = 0; i < 3; i++)
        {
            GameObject fossil = SceneKit.Object("Fossil" + (i + 1), world.transform);
            fossil.layer = LayerMask.NameToLayer(WorldUtils.UI_INTERACTION_LAYER_NAME);
            fossil.transform.position = LevelCenter + Quaternion.Euler(0f, 120f * i, 0f) * new Vector3(0f, 0f, 140f);
            fossil.AddComponent<SphereCollider>().radius = 2f;
            GameScenePrefabs.Model(fossil.transform, "Model", new Vector3(3f, 1f, 2f));
            fossil.AddComponent<PaleontologistAchievement>();
        }

        GameObject sun = SceneKit.Object("DirectionalLight", world.transform);
        sun.transform.rotation = Quaternion.Euler(50f, -30f, 0f);
        sun.AddComponent<Light>().type = LightType.Directional;
    }

    // The sectors: a square grid over the middle of the level, the landing site in the middle one.
    const int SectorsPerSide = 9;
    const float SectorSize = 80f;

    /// <summary>
    /// The planet's sectors, each a flat mesh collider on the sector layer with the placeholder its resource comes
    /// on. Eight sectors at the edges and corners are the collectable resources' sites (one a spawn definition); the
    /// landing site's sector has none; every other sector (a checkerboard: the landing site's four neighbours among
    /// them) can hold a usable resource. Neighbours share an edge.
    /// </summary>
    static void Sectors()
    {
        GameObject root = SceneKit.Object("Sectors");
        int last = SectorsPerSide - 1, middle = SectorsPerSide / 2;
        var collectableSites = new Dictionary<int, Sector.CollectableResourceSpawnDefinition>
        {
            { Site(0, 0), Sector.CollectableResourceSpawnDefinition.CollectableResourceA1 },
            { Site(last, last), Sector.CollectableResourceSpawnDefinition.CollectableResourceB1 },
            { Site(0, last), Sector.CollectableResourceSpawnDefinition.CollectableResourceC1 },
            { Site(last, 0), Sector.CollectableResourceSpawnDefinition.CollectableResourceD1 },
            { Site(0, middle), Sector.CollectableResourceSpawnDefinition.CollectableResourceA2 },
            { Site(last, middle), Sector.CollectableResourceSpawnDefinition.CollectableResourceB2 },
            { Site(middle, 0), Sector.CollectableResourceSpawnDefinition.CollectableResourceC2 },
            { Site(middle, last), Sector.CollectableResourceSpawnDefinition.CollectableResourceD2 },
        };
        int sectorLayer = LayerMask.NameToLayer(NavigationManager.SECTOR_LAYER_NAME);
        var sectors = new Sector[SectorsPerSide, SectorsPerSide];
        for (int x = 0; x < SectorsPerSide; x++)
        {
            for (int z = 0; z < SectorsPerSide; z++)
            {
                GameObject go = SceneKit.Object("Sector_" + x + "_" + z, root.transform);
                go.layer = sectorLayer;
                go.transform.position = LevelCenter + new Vector3((x - middle) * SectorSize, 0f, (z - middle) * SectorSize);
                var area = go.AddComponent<MeshCollider>();
                area.sharedMesh = new Mesh { name = go.name, bounds = new Bounds(Vector3.zero, new Vector3(SectorSize, 0.2f, SectorSize)) };
                var sector = go.AddComponent<Sector>();
                int site = Site(x, z);
                if (collectableSites.ContainsKey(site))
                {
                    SceneKit.Set(sector, "collectableResourcePlaceholder", SceneKit.Object("CollectableResource", go.transform).transform);
                    SceneKit.Set(sector, "_collectableResourceType", collectableSites[site]);
                }
                else if ((x + z) % 2 == 1)
                {
                    SceneKit.Set(sector, "usableResourcePlaceholder", SceneKit.Object("UsableResource", go.transform).transform);
                }
                sectors[x, z] = sector;
            }
        }
        for (int x = 0; x < SectorsPerSide; x++)
        {
            for (int z = 0; z < SectorsPerSide; z++)
            {
                var neighbours = new List<Sector>();
                if (x > 0) neighbours.Add(sectors[x - 1, z]);
                if (x < last) neighbours.Add(sectors[x + 1, z]);
                if (z > 0) neighbours.Add(sectors[x, z - 1]);
                if (z < last) neighbours.Add(sectors[x, z + 1]);
                SceneKit.Set(sectors[x, z], "_NeighbourArray", neighbours.ToArray());
                SceneKit.Set(sectors[x, z], "_NeighbourUsableArray", neighbours.FindAll(n => n.canHaveUsableResource).ToArray());
            }
        }
    }

    /// <summary>A sector's place in the grid as one number.</summary>
    static int Site(int x, int z)
    {
        return x * SectorsPerSide + z;
    }

    /// <summary>The creatures' lairs around the landing site, and a tree hive.</summary>
    static void Hives(GameScenePrefabs prefabs)
    {
        GameObject hives = SceneKit.Object("Hives");
        Vector3[] places = { new Vector3(-280f, 0f, 220f), new Vector3(300f, 0f, 150f), new Vector3(-100f, 0f, -320f), new Vector3(250f, 0f, -260f) };
        foreach (Vector3 place in places)
        {
            GameObject hive = UnityEngine.Object.Instantiate(prefabs.lairHive, LevelCenter + place, Quaternion.identity);
            hive.name = prefabs.lairHive.name;
            hive.transform.SetParent(hives.transform, true);
        }
        TreeHive(prefabs, hives.transform);
    }

    /// <summary>A tree hive, its eggs about its trunk, beyond the lairs to the north of the landing site.</summary>
    static void TreeHive(GameScenePrefabs prefabs, Transform hives)
    {
        GameObject tree = UnityEngine.Object.Instantiate(prefabs.treeHive, LevelCenter + new Vector3(40f, 0f, 330f), Quaternion.identity);
        tree.name = prefabs.treeHive.name;
        tree.transform.SetParent(hives, true);
    }

    static void Plane(Transform parent, string name, string tag, float height)
    {
        GameObject plane = SceneKit.Object(name, parent);
        plane.tag = tag;
        plane.transform.position = new Vector3(LevelCenter.x, height, LevelCenter.z);
    }

    // ---------------------------------------------------------------- camera

    static RtsCamera MainCamera()
    {
        // The camera sits under a rig: RtsCamera builds its point of interest and container beside itself.
        GameObject rig = SceneKit.Object("CameraRig");
        GameObject go = SceneKit.Object("MainCamera", rig.transform);
        go.tag = "MainCamera";
        go.transform.position = LevelCenter + new Vector3(0f, 200f, -150f);
        go.transform.rotation = Quaternion.Euler(55f, 0f, 0f);
        var camera = go.AddComponent<Camera>();
        camera.farClipPlane = 3000f;
        go.AddComponent<AudioListener>();
        go.AddComponent<VolumetricFog>();
        // The game renders with the post-processing profile the options window switches (an asset the main menu
        // shares; a profile of its own when the scene is started alone).
        var ppp = ScriptableObject.CreateInstance<PostProcessingProfile>();
        MainMenuLogic menu = UnityEngine.Object.FindObjectOfType<MainMenuLogic>();
        if (menu != null && StandInField(menu, "_PPP") != null)
            ppp = (PostProcessingProfile)StandInField(menu, "_PPP");
        go.AddComponent<PostProcessingBehaviour>().profile = ppp;
        // Impacts shake the camera through its shaker (RtsCamera.ShakeCamera), those in its sight at any of its heights
        // (from 150 up: a shake reaching 100 away, the code's default, never reached it).
        go.AddComponent<CameraShaker>();
        var rtsCamera = go.AddComponent<RtsCamera>();
        rtsCamera.maxCameraShakeDistance = 400f;
        rtsCamera.layerMask = LayerMask.GetMask(NavigationManager.TERRAIN_LAYER_NAME);
        rtsCamera.MinimapIndicator = SceneKit.Object("MinimapIndicator", rig.transform).transform;
        return rtsCamera;
    }

    /// <summary>
    /// The IHed window's hologram: a camera of its own (tag HologramCamera) filming the models (tag HologramModels),
    /// one model a kind of hologram, turning on their rotation offset.
    /// </summary>
    static void Holograms(GameScenePrefabs prefabs)
    {
        GameObject root = SceneKit.Object("IHedHologram");
        root.transform.position = new Vector3(0f, -500f, 0f);
        GameObject camera = SceneKit.Object("HologramCamera", root.transform);
        camera.tag = "HologramCamera";
        camera.AddComponent<Camera>();
        camera.transform.localPosition = new Vector3(0f, 0f, -10f);
        GameObject models = SceneKit.Object("HologramModels", root.transform);
        models.tag = "HologramModels";
        models.AddComponent<ScaleGameObjectUnscaledTime>();
        var holograms = models.AddComponent<UIIHeadHolograms>();
        GameObject offset = SceneKit.Object("RotationOffset", models.transform);
        SceneKit.Set(holograms, "_RotationOffset", offset);
        Type entryType = typeof(UIIHeadHolograms).GetNestedType("IHedHologramPrefab", BindingFlags.NonPublic);
        var kinds = (EIHedHologram[])Enum.GetValues(typeof(EIHedHologram));
        Array entries = Array.CreateInstance(entryType, kinds.Length);
        for (int i = 0; i < kinds.Length; i++)
        {
            object entry = System.Activator.CreateInstance(entryType, true);
            entryType.GetField("inspectorName").SetValue(entry, kinds[i].ToString());
            entryType.GetField("HologramPrefab").SetValue(entry, prefabs.holograms[i]);
            entryType.GetField("Type").SetValue(entry, kinds[i]);
            entryType.GetField("scale").SetValue(entry, Vector3.one);
            entries.SetValue(entry, i);
        }
        SceneKit.Set(holograms, "_HologramPrefabArray", entries);
    }

    // ---------------------------------------------------------------- level

    static GameLevelData LevelData()
    {
        GameObject go = SceneKit.Object("GameLevelData");
        go.tag = "GameLevelData";
        var level = go.AddComponent<GameLevelData>();
        SceneKit.Set(level, "_levelName", "Planet");
        SceneKit.Set(level, "_levelStartPoint", new Vector2(LevelCenter.x, LevelCenter.z));
        SceneKit.Set(level, "_levelBoundary", Boundary("LevelBoundary", go.transform, LevelSize));
        SceneKit.Set(level, "_cameraBoundary", Boundary("CameraBoundary", go.transform, LevelSize - 100f));
        SceneKit.Set(level, "_miniMapSmallPicture", new Texture2D(256, 256) { name = "MiniMapSmall" });
        SceneKit.Set(level, "_miniMapBigPicture", new Texture2D(1024, 1024) { name = "MiniMapBig" });
        // A real level: the HQ is spawned and lands, the tutorial follows the new game window's choice.
        SceneKit.Set(level, "_levelDebug", false);
        SceneKit.Set(level, "_disableTutorial", false);
        SceneKit.Set(level, "_disableHQLandingAnimation", false);
        SceneKit.Set(level, "_addSceneStructuresToGame", false);
        SceneKit.Set(level, "_addSceneEnemiesToGame", false);
        return level;
    }

    /// <summary>A square lying flat on the planet (rotated 90 on x), its sizeDelta spanning world x and z.</summary>
    static RectTransform Boundary(string name, Transform parent, float size)
    {
        var rect = SceneKit.UI(name, parent).GetComponent<RectTransform>();
        rect.rotation = Quaternion.Euler(90f, 0f, 0f);
        rect.position = LevelCenter;
        rect.sizeDelta = new Vector2(size, size);
        return rect;
    }

    // ---------------------------------------------------------------- game logic and its managers

    /// <summary>The creatures the prisons are to capture, and how many of each (the level's capture goals).</summary>
    static void CreatureGoals(PlayerCreatureCapture capture)
    {
        Type statsType = typeof(PlayerCreatureCapture).GetNestedType("CreatureStats", BindingFlags.NonPublic);
        var goals = new[] { EEnemy.Kamikaze, EEnemy.SpitFly };
        Array creatures = Array.CreateInstance(statsType, goals.Length);
        for (int i = 0; i < goals.Length; i++)
        {
            object stats = System.Activator.CreateInstance(statsType, true);
            SceneKit.Set(stats, "_CreatureType", goals[i]);
            SceneKit.Set(stats, "_goalNumber", 5);
            creatures.SetValue(stats, i);
        }
        SceneKit.Set(capture, "_CreatureArray", creatures);
    }

    static GameLogic Logic(GameScenePrefabs prefabs)
    {
        GameObject go = SceneKit.Object("GameLogic");
        go.tag = GameLogic.SINGLETON_GAME_OBJECT_TAG;
        go.AddComponent<Statistics>();
        CreatureGoals(go.AddComponent<PlayerCreatureCapture>());
        var gameLogic = go.AddComponent<GameLogic>();
        go.AddComponent<SuperUserTerminalCommands>();
        // Loading a game makes the saved units again through GameLogic.
        go.AddComponent<SaveLoadInstantiator>();
        SceneKit.Set(gameLogic, "_hqLandingPrefab", prefabs.hqLanding);
        SceneKit.Set(gameLogic, "_miniMapRendererPrefab", prefabs.miniMapRenderer);
        SceneKit.Set(gameLogic, "_detachedAttachmentsRoot", SceneKit.Object("DetachedAttachments").transform);
        SceneKit.Set(gameLogic, "_unsavedDetachedAttachmentsRoot", SceneKit.Object("UnsavedDetachedAttachments").transform);
        SceneKit.Set(gameLogic, "_directionalLight", GameObject.Find("World/DirectionalLight").GetComponent<Light>());

        Transform t = go.transform;
        var navigation = SceneKit.Add<NavigationManager>("NavigationManager", t);
        SceneKit.Set(navigation, "flyHeight", FlyHeight);
        SceneKit.Add<StructureManager>("StructureManager", t);
        var sectorManager = SceneKit.Add<SectorManager>("SectorManager", t);
        SceneKit.Set(sectorManager, "_sectorProjectorPrefab", prefabs.sectorProjector);
        SceneKit.Add<TipsonManager>("TipsonManager", t);
        SceneKit.Add<HiveManager>("HiveManager", t);
        SceneKit.Add<EnemyManager>("EnemyManager", t);
        MoleEster(SceneKit.Add<MoleEsterManager>("MoleEsterManager", t));
        SceneKit.Add<FogManager>("FogManager", t);
        SceneKit.Add<MaintenanceManager>("MaintenanceManager", t);
        SceneKit.Add<HealthBarManager>("HealthBarManager", t);
        SceneKit.Add<ResearchManager>("ResearchManager", t);
        SceneKit.Add<ArtifactManager>("ArtifactManager", t);
        // The hidden squirrel roams the middle of the level.
        var squirrel = SceneKit.Add<NevidnaVevericaManager>("NevidnaVevericaManager", t);
        SceneKit.Set(squirrel, "_NevidnaVevericaPrefab", prefabs.squirrel);
        GameObject squirrelArea = SceneKit.Object("SquirrelArea", squirrel.transform);
        squirrelArea.transform.position = LevelCenter + new Vector3(120f, 0f, -80f);
        SceneKit.Set(squirrel, "_AreaCenter", squirrelArea);
        SceneKit.Set(squirrel, "_areaRadius", 150f);
        SceneKit.Add<IHeadManager>("IHeadManager", t);

        // Disasters: each comes in its handler prefab; their areas lie in the level.
        var meteors = SceneKit.Add<MeteorManager>("MeteorManager", t);
        SceneKit.Set(meteors, "_MeteorHandlerPrefab", prefabs.meteorHandler);
        SceneKit.Set(meteors, "_planeWidth", LevelSize);
        SceneKit.Set(meteors, "_planeDepth", LevelSize);
        // The impact plane starts at its corner.
        SceneKit.Set(meteors, "_planePosition", LevelCenter - new Vector3(LevelSize / 2f, 0f, LevelSize / 2f));
        SceneKit.Set(meteors, "_MeteorImpactAreaEffect", prefabs.meteorImpactArea);
        // A shower every few minutes once the colony is in the asteroid belt.
        SceneKit.Set(meteors, "_minSpawnRate", 150f);
        SceneKit.Set(meteors, "_maxSpawnRate", 300f);
        // A shower: three meteors, a little apart and a little after one another.
        SceneKit.Set(meteors, "_ImpactShiftArray", new[] { Vector2.zero, new Vector2(15f, 10f), new Vector2(-12f, 14f) });
        SceneKit.Set(meteors, "_ImpactTimeArray", new[] { 0f, 0.7f, 1.5f });
        // The volcano throws its rocks from its crater, out in the level, a minute or so apart.
        var volcano = SceneKit.Add<Volcano>("Volcano", t);
        SceneKit.Set(volcano, "_RockHandlerPrefab", prefabs.rockHandler);
        GameObject crater = SceneKit.Object("Crater", volcano.transform);
        crater.transform.position = LevelCenter + new Vector3(250f, 30f, -200f);
        SceneKit.Set(volcano, "_SpawnPoint", crater.transform);
        SceneKit.Set(volcano, "_minSpawnRate", 30f);
        SceneKit.Set(volcano, "_maxSpawnRate", 90f);
        SceneKit.Set(volcano, "_minDistance", 60f);
        SceneKit.Set(volcano, "_maxDistance", 180f);
        SceneKit.Set(volcano, "_minScale", 0.8f);
        SceneKit.Set(volcano, "_maxScale", 1.3f);
        var flood = SceneKit.Add<Flood>("Flood", t);
        SceneKit.Set(flood, "_FloodWatersDamagerPrefab", prefabs.floodWatersDamager);
        SceneKit.Set(flood, "_floodHeight", 4f);
        SceneKit.Set(flood, "_floodRisingSpeed", 0.5f);
        SceneKit.Set(flood, "_minFloodDuration", 20f);
        SceneKit.Set(flood, "_maxFloodDuration", 40f);
        SceneKit.Set(flood, "_minBetweenFloodTime", 900f);
        SceneKit.Set(flood, "_maxBetweenFloodTime", 1500f);
        SceneKit.Set(flood, "_damageFloodHeight", 1f);
        SceneKit.Set(flood, "_FloodMessageLocation", GameObject.Find("World/FloodWater").transform);
        SceneKit.Set(flood, "_FloodingWarningSound", AudioClip.Create("flood_warning", 44100, 1, 44100, false));
        var storm = SceneKit.Add<ElectricStorm>("ElectricStorm", t);
        SceneKit.Set(storm, "_StormHandlerPrefab", prefabs.stormHandler);
        SceneKit.Set(storm, "_stormAreaCenter", LevelCenter + new Vector3(200f, 0f, 200f));
        SceneKit.Set(storm, "_stormAreaRadius", 100f);
        SceneKit.Set(storm, "_minStormCalm", 900f);
        SceneKit.Set(storm, "_maxStormCalm", 1500f);
        SceneKit.Set(storm, "_minStormDuration", 30f);
        SceneKit.Set(storm, "_maxStormDuration", 60f);
        // The stormnado wanders: legs of up to 60 metres, each at a walking pace of its own.
        SceneKit.Set(storm, "_maxStormDistance", 60f);
        SceneKit.Set(storm, "_minStormSpeed", 3f);
        SceneKit.Set(storm, "_maxStormSpeed", 8f);

        // Found by tag.
        GameObject neutral = SceneKit.Object("NeutralEnemiesManager");
        neutral.tag = "NeutralEnemiesManager";
        var neutralEnemies = SceneKit.On<NeutralEnemiesManager>(neutral);
        SceneKit.Set(neutralEnemies, "_NeutralEnemy", prefabs.neutralEnemy);
        SceneKit.Set(neutralEnemies, "_NeutralEnemyModelArray", new[] { new NeutralEnemiesManager.NeutralEnemyModel { Model = prefabs.neutralEnemyModel, speed = 3f } });
        // Their zone: a meadow off the landing site (the prefab placed in the scene keeps its name).
        GameObject zone = UnityEngine.Object.Instantiate(prefabs.neutralEnemyZone, neutral.transform);
        zone.name = prefabs.neutralEnemyZone.name;
        zone.transform.position = LevelCenter + new Vector3(170f, 0f, 0f);

        GameObject messages = SceneKit.Object("MessageManager");
        messages.tag = MessageManager.SINGLETON_GAME_OBJECT_TAG;
        messages.AddComponent<MessageManager>();

        return gameLogic;
    }

    // ---------------------------------------------------------------- helpers

    /// <summary>
    /// Whether a referenced component is a part a panel holds (a widget, a fader...), not settings or a unit, which
    /// a scene references and does not make beneath a panel.
    /// </summary>
    /// <summary>
    /// The mole event's tuning: the spots about the landing site where a molehill can come up (grounded by the
    /// manager), preferably 30 to 80 metres from the nearest structure, the first five minutes after the event's
    /// notice, and the waits before a new mole and before one that burrowed away comes up elsewhere.
    /// </summary>
    static void MoleEster(MoleEsterManager moles)
    {
        var spots = new Vector3[12];
        for (int i = 0; i < spots.Length; i++)
            spots[i] = LevelCenter + Quaternion.Euler(0f, 30f * i, 0f) * new Vector3(0f, 0f, i % 2 == 0 ? 60f : 110f);
        SceneKit.Set(moles, "_SpawnPositionArray", spots);
        SceneKit.Set(moles, "_preferredDistance", new Vector2(30f, 80f));
        SceneKit.Set(moles, "_startWaitTime", 300f);
        SceneKit.Set(moles, "_newMoleSpawnTime", 120f);
        SceneKit.Set(moles, "_respawnTime", 30f);
    }

    public static bool IsPart(Type type)
    {
        return !typeof(BaseSettings).IsAssignableFrom(type) && !typeof(BaseSubsettings).IsAssignableFrom(type)
            && !typeof(StructureController).IsAssignableFrom(type) && !typeof(EnemyController).IsAssignableFrom(type)
            && !typeof(Hive).IsAssignableFrom(type);
    }

    static object StandInField(object owner, string name)
    {
        FieldInfo f = owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        return f != null ? f.GetValue(owner) : null;
    }

    /// <summary>
    /// Fills a component's null serialized references the way SceneKit does for widgets, and those to the game's own
    /// components with new children holding them (filled in turn), as a designer would have laid out a panel.
    /// </summary>
    public static void Fill(Component component, int depth = 3)
    {
        // A fader fades the canvas group of its own object (and hides that object at zero).
        if (component is UIFader && component.GetComponent<CanvasGroup>() == null)
            SceneKit.Set(component, "canvasGroup", component.gameObject.AddComponent<CanvasGroup>());
        SceneKit.Widgets(component);
        if (depth <= 0)
            return;
        Assembly game = typeof(GameLogic).Assembly;
        for (Type t = component.GetType(); t != null && t.Assembly == game; t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
                    continue;
                // An array sized by its declaration (one slot a column, a stage...) gets its slots filled.
                var slots = f.GetValue(component) as Array;
                Type element = f.FieldType.IsArray ? f.FieldType.GetElementType() : null;
                if (slots != null && element != null && typeof(MonoBehaviour).IsAssignableFrom(element) && !element.IsAbstract && element.Assembly == game)
                {
                    for (int i = 0; i < slots.Length; i++)
                    {
                        if (slots.GetValue(i) as UnityEngine.Object != null)
                            continue;
                        var slot = (Component)SceneKit.UI(f.Name.TrimStart('_') + i, component.transform).AddComponent(element);
                        slots.SetValue(slot, i);
                        Fill(slot, depth - 1);
                    }
                    continue;
                }
                if (!typeof(MonoBehaviour).IsAssignableFrom(f.FieldType) || f.FieldType.IsAbstract || f.FieldType.Assembly != game || !IsPart(f.FieldType))
                    continue;
                if (f.GetValue(component) as UnityEngine.Object != null)
                    continue;
                var child = (Component)SceneKit.UI(f.Name.TrimStart('_'), component.transform).AddComponent(f.FieldType);
                f.SetValue(component, child);
                Fill(child, depth - 1);
            }
        }
    }
}
