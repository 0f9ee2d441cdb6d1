/*
 * Builds the runtime registry of game settings under this object. Init first turns each settings
 * instantiator into a live settings instance and initializes each one with the prefab-to-instance
 * map. It then finds common settings at fixed child paths and collects name-keyed and type-keyed
 * dictionaries. Next it gives every entry its common settings and difficulty, and finally links
 * towers, tech-center amplifications and prison-trap colours. All lookups return null or empty
 * results until Init has run. Name lookups ignore a trailing "_pfb".
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Extensions.UnityEngine;

public class GameSettings: MonoBehaviour {
    public const string GAME_SETTINGS_TAG_NAME = "GameSettings";
    
    /// <summary>
    /// Passed to every instantiator; when false, the override prefabs are ignored and the plain
    /// prefabs are used.
    /// </summary>
    [SerializeField]
    private bool _useOverrides = true;

    /// <summary>
    /// Null until Init. Resolve uses it to turn a settings prefab reference into its live instance.
    /// </summary>
    private Dictionary<BaseSettings, BaseSettings> prefabToInstanceDict;

    /// <summary>
    /// Keyed by the GameObject name of each settings component. When two components share a name,
    /// the first one found is kept.
    /// </summary>
    private Dictionary<string, HiveSettings> hiveSettingsDict = new Dictionary<string, HiveSettings>();
    private Dictionary<string, BuildingSettings> buildingSettingsDict = new Dictionary<string, BuildingSettings>();
    private Dictionary<string, TowerSettings> towerSettingsDict = new Dictionary<string, TowerSettings>();
    private Dictionary<string, EnemySettings> enemySettingsDict = new Dictionary<string, EnemySettings>();
    private Dictionary<string, BaseSettings> attachmentSettingsDict = new Dictionary<string, BaseSettings>();

    /// <summary>
    /// Built from the building and tower dictionaries after they are filled; each structure or
    /// enemy type maps to the first settings found for it.
    /// </summary>
    private Dictionary<EStructure, StructureSettings> structureSettingsByTypeDict = new Dictionary<EStructure, StructureSettings>();
    private Dictionary<EEnemy, EnemySettings> enemySettingsByTypeDict = new Dictionary<EEnemy, EnemySettings>();
    private Dictionary<GameResources.ResourceType, GameResourceSettings> resourceSettingsDict = new Dictionary<GameResources.ResourceType, GameResourceSettings>();

    /// <summary>
    /// Child paths relative to this object's transform, used by the lookups in Init.
    /// </summary>
    private const string UNITS = "Units";
    private const string HIVES = "Units/Hives";
    private const string STRUCTURES = "Units/Structures";
    private const string MULTIPLE_STRUCTURES = "Units/MultipleStructures";
    private const string BUILDINGS = "Units/Structures/Buildings";
    private const string TOWERS = "Units/Structures/Towers";
    private const string CHARACTERS = "Units/Characters";
    private const string ENEMIES = "Units/Characters/Enemies";
    private const string TIPSON = "Units/Characters/Tipsons";
    private const string BULLET = "Bullet";
    private const string PLAYER = "Player";
    private const string SUPER_USER = "SuperUser";
    private const string RESOURCES = "Resources";
    private const string INFLUENCES = "Influences";
    private const string AI = "AI";
    private const string AI_HIVES = "AI/Hives";

    private const string ATTACHMENTS = "Attachments";

    private const string PREFAB_ENDING = "_pfb";

    public CommonUnitSettings unit { get; private set; }
    public CommonStructureSettings structure { get; private set; }
    public MultipleStructuresSettings multipleStructures { get; private set; }
    public CommonEnemySettings enemy { get; private set; }
    public TipsonSettings tipson { get; private set; }
    public CommonHiveSettings hive { get; private set; }
    public BulletSettings bullet { get; private set; }
    public GamePlayerSettings player { get; private set; }
    public SuperUserSettings superUser { get; private set; }
    public CommonInfluencesSettings influences { get; private set; }
    public AIHivesSettings aiHives { get; private set; }

    /// <summary>
    /// Instantiation comes first: each instance takes its instantiator's place and sibling index,
    /// and the instantiator is detached from the hierarchy, so the path lookups below find the
    /// instances.
    /// </summary>
    public void Init() {
        prefabToInstanceDict = InstantiateSettings();

        // Every instance is initialized with the complete map before any lookup, so each one can
        // resolve references to other settings prefabs no matter which instance was created first.
        foreach (var item in prefabToInstanceDict.Values) {
            item.Init(prefabToInstanceDict);
        }
        
        unit = this.FindComponent<CommonUnitSettings>(UNITS);
        enemy = this.FindComponent<CommonEnemySettings>(ENEMIES);
        tipson = this.FindComponent<TipsonSettings>(TIPSON);
        structure = this.FindComponent<CommonStructureSettings>(STRUCTURES);
        multipleStructures = this.FindComponent<MultipleStructuresSettings>(MULTIPLE_STRUCTURES);
        hive = this.FindComponent<CommonHiveSettings>(HIVES);
        bullet = this.FindComponent<BulletSettings>(BULLET);
        player = this.FindComponent<GamePlayerSettings>(PLAYER);

        superUser = this.FindComponent<SuperUserSettings>(SUPER_USER);
        influences = this.FindComponent<CommonInfluencesSettings>(INFLUENCES);

        // Each group holds every active component of that type in the subtree at the path, the
        // group object included; a missing path gives an empty dictionary.
        hiveSettingsDict = this.FindSettingsGroup<HiveSettings>(HIVES);
        enemySettingsDict = this.FindSettingsGroup<EnemySettings>(ENEMIES);
        towerSettingsDict = this.FindSettingsGroup<TowerSettings>(TOWERS);
        buildingSettingsDict = this.FindSettingsGroup<BuildingSettings>(BUILDINGS);
        // Resource settings are keyed by their resource type rather than by name.
        resourceSettingsDict = FindResourceSettings(RESOURCES);
        aiHives = this.FindComponent<AIHivesSettings>(AI_HIVES);
        
        // Attachments of any settings type share one dictionary; Drone and PrisonTrap cast the
        // entry on lookup.
        attachmentSettingsDict = this.FindSettingsGroup<BaseSettings>(ATTACHMENTS);

        // These must run after the building, tower and enemy dictionaries are filled, because they
        // index those entries by type.
        FillStructureSettingsByTypeDict();
        FillEnemySettingsByTypeDict();

        // Tipson settings are optional; the step is skipped when nothing exists at that path.
        if (tipson != null) {
            tipson.SetCommonUnitSettings(unit);
        }

        // Difficulty comes from the global game logic, so that instance and its difficulty
        // settings must already exist when Init runs.
        foreach (var item in resourceSettingsDict.Values) {
            item.SetCommonUnitSettings(unit);
            item.SetDifficulty(GameLogic.instance.difficultySettings);
        }

        foreach (var item in enemySettingsDict.Values) {
            item.SetCommonUnitSettings(unit);
            item.SetCommonEnemySettings(enemy);
            item.SetDifficulty(GameLogic.instance.difficultySettings);
        }

        foreach (var item in towerSettingsDict.Values) {
            item.SetCommonUnitSettings(unit);
            item.SetCommonStructureSettings(structure);
        }

        foreach (var item in buildingSettingsDict.Values) {
            item.SetCommonUnitSettings(unit);
            item.SetCommonStructureSettings(structure);

            // Only Driller and Excavator buildings get difficulty pushed into their mine
            // subsettings; buildings of those types without the subsettings are left as they are.
            if (item.StructureType == EStructure.Driller || item.StructureType == EStructure.Excavator) {
                var mineSubsettings = item.GetSubsettings<MineSubsettings>();
                
                if (mineSubsettings != null) {
                    mineSubsettings.SetDifficulty(GameLogic.instance.difficultySettings);
                }
            }
        }

        foreach (var item in hiveSettingsDict.Values) {
            item.SetCommonUnitSettings(unit);
            item.SetCommonHiveSettings(hive);
        }
        
        // Runs after every entry has received its common settings, so the tower levels and
        // amplification data below are built from fully configured settings.
        CrossInitSettings();
        
        CheckSettings();
    }

    private void CrossInitSettings() {
        foreach (var item in towerSettingsDict.Values) {
            // Each tower's prefab controller builds its level data from that tower's settings.
            var controller = item.prefab.GetComponent<TowerController>();
            
            controller.PrefabInitializeLevels(item);
        }

        // Searches the whole subtree of this object, so the tech-center subsettings can sit on any
        // child settings object.
        var techCenterSubsettings = GetComponentInChildren<TechCenterSubsettings>();
        
        if (techCenterSubsettings != null) {
            // Every structure is reset first, so structures not listed in any amplification entry
            // end up with None.
            foreach (var structureSettings in Structures()) {
                structureSettings._RequireAmplification = ETechCenterAmplification.None;
            }
            
            // Every entry is checked, so a structure listed in several entries keeps the last
            // matching one. For example, if it appears under Amplification A and then B, it ends
            // up requiring B.
            foreach (var structureSettings in Structures()) {
                foreach (var item in techCenterSubsettings.amplificationsData) {
                    if (item.Structures.Contains(structureSettings)) {
                        structureSettings._RequireAmplification = item.Amplification;
                    }
                }
            }
        } else {
            // Without tech-center data, no structure requires an amplification.
            foreach (StructureSettings structureSettings in Structures()) {
                structureSettings._RequireAmplification = ETechCenterAmplification.None;
            }
        }
        
        // Only prison-trap attachments get a colour, taken from the common structure settings;
        // other attachments are left unchanged.
        foreach (var item in attachmentSettingsDict.Values) {
            var prisonTrapSettings = item as PrisonTrapSettings;
            
            if (prisonTrapSettings != null) {
                prisonTrapSettings.MiniMapIconColor = structure.MiniMapIconPrisonTrapColor;
            }
        }
    }

    private void CheckSettings() {
    }
    
    /// <summary>
    /// Null instances are skipped. When several instantiators share a prefab, only the first
    /// instance is stored in the map, so Init initializes only that one.
    /// </summary>
    private Dictionary<BaseSettings, BaseSettings> InstantiateSettings() {
        var dict = new Dictionary<BaseSettings, BaseSettings>();

        foreach (SettingsInstantiator instantiator in transform.GetComponentsInChildren<SettingsInstantiator>()) {
            BaseSettings instance = instantiator.InstantiateSettings(_useOverrides);

            if (instance != null && !dict.ContainsKey(instantiator.settingsPrefab)) {
                dict.Add(instantiator.settingsPrefab, instance);
            }
        }

        return dict;
    }

    private TSettings FindComponent<TSettings>(string path) where TSettings : BaseSettings {
        var result = transform.FindComponent<TSettings>(path);
        return result;
    }

    /// <summary>
    /// Returns an empty array, never null, when the path does not exist.
    /// </summary>
    private TSettings[] FindComponents<TSettings>(string path) where TSettings : BaseSettings {
        TSettings[] result = new TSettings[0];
        Transform group = transform.FindComponent<Transform>(path);

        if (group != null) {
            result = group.GetComponentsInChildren<TSettings>();
        }

        return result;
    }

    /// <summary>
    /// Uses Transform.Find on the exact path; a missing path gives an empty dictionary.
    /// </summary>
    private Dictionary<string, TSettings> FindSettingsGroup<TSettings>(string path) where TSettings : BaseSettings {
        var result = new Dictionary<string, TSettings>();
        var group = transform.Find(path);

        if (group != null) {
            var settings = group.GetComponentsInChildren<TSettings>();

            foreach (var item in settings) {
                if (!result.ContainsKey(item.name)) {
                    result.Add(item.name, item);
                }
            }
        }

        return result;
    }

    private Dictionary<GameResources.ResourceType, GameResourceSettings> FindResourceSettings(string path) {
        var result = new Dictionary<GameResources.ResourceType, GameResourceSettings>();
        var resourceSettings = this.FindComponents<GameResourceSettings>(path);

        if (resourceSettings != null) {
            foreach (var item in resourceSettings) {
                if (!result.ContainsKey(item.resourceType)) {
                    result.Add(item.resourceType, item);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Buildings come before towers, so a building keeps the entry when a building and a tower
    /// share a structure type. Entries of type None are never indexed.
    /// </summary>
    private void FillStructureSettingsByTypeDict() {
        var all = buildingSettingsDict.Values.OfType<StructureSettings>().Concat(towerSettingsDict.Values.OfType<StructureSettings>());

        foreach(var item in all) {
            if (item.StructureType != EStructure.None && !structureSettingsByTypeDict.ContainsKey(item.StructureType)) {
                structureSettingsByTypeDict.Add(item.StructureType, item);
            }
        }
    }

    private void FillEnemySettingsByTypeDict() {
        foreach (var item in enemySettingsDict.Values) {
            if (!enemySettingsByTypeDict.ContainsKey(item.EnemyType)) {
                enemySettingsByTypeDict.Add(item.EnemyType, item);
            }
        }
    }

    /// <summary>
    /// Strips the prefab suffix, then looks up the key; a name that is not found gives null.
    /// </summary>
    private TSettings Settings<TSettings>(Dictionary<string, TSettings> dict, string path, string name, bool reportError = true) where TSettings : MonoBehaviour {
        string trueName = FilterOutSettingsName(name);
        TSettings result = null;

        dict.TryGetValue(trueName, out result);

        return result;
    }

    /// <summary>
    /// Cuts at the last "_pfb" wherever it occurs. For example, "Tower_pfb" gives "Tower", "Tower"
    /// stays "Tower", "a_pfb_pfb" gives "a_pfb", and "Tower_pfbX" also gives "Tower".
    /// </summary>
    private string FilterOutSettingsName(string name) {
        int endIndex = name.LastIndexOf(PREFAB_ENDING);

        return name.Substring(0, endIndex >= 0 ? endIndex : name.Length);
    }

    /// <summary>
    /// Gives null when the prefab is null, when it is not a key in the map, or when its instance is
    /// not of type TSettings.
    /// </summary>
    public static TSettings Resolve<TSettings>(Dictionary<BaseSettings, BaseSettings> prefabToInstanceDict, TSettings prefab, UnityEngine.Object context = null) where TSettings : BaseSettings {
        if (prefab != null) {
            BaseSettings settings = null;
            prefabToInstanceDict.TryGetValue(prefab, out settings);
            TSettings tSettings = settings as TSettings;

            return tSettings;
        }

        return null;
    }
    
    /// <summary>
    /// Uses the map built by Init, so it can only be called after Init has run.
    /// </summary>
    public TSettings Resolve<TSettings>(TSettings prefab) where TSettings : BaseSettings {
        return Resolve(prefabToInstanceDict, prefab);
    }

    public HiveSettings Hive(string name) {
        var result = Settings(hiveSettingsDict, HIVES, name);

        return result;
    }

    /// <summary>
    /// Buildings are checked first, so a name used by both a building and a tower returns the
    /// building.
    /// </summary>
    public StructureSettings Structure(string name) {
        var building = Settings(buildingSettingsDict, BUILDINGS, name, false);

        if (building == null) {
            var tower = Settings(towerSettingsDict, TOWERS, name, false);

            return tower;
        }

        return building;
    }

    public StructureSettings Structure(EStructure structureType) {
        StructureSettings settings = null;
        structureSettingsByTypeDict.TryGetValue(structureType, out settings);

        return settings;
    }

    public BuildingSettings Building(string name) {
        var result = Settings(buildingSettingsDict, BUILDINGS, name);

        return result;
    }

    /// <summary>
    /// Gives null when the type maps to a tower or to nothing.
    /// </summary>
    public BuildingSettings Building(EStructure structureType) {
        var structure = Structure(structureType);
        var building = structure as BuildingSettings;

        return building;
    }

    public TowerSettings Tower(string name) {
        var result = Settings(towerSettingsDict, TOWERS, name);

        return result;
    }

    /// <summary>
    /// Gives null when the type maps to a building or to nothing.
    /// </summary>
    public TowerSettings Tower(EStructure structureType) {
        var structure = Structure(structureType);
        var tower = structure as TowerSettings;

        return tower;
    }

    public EnemySettings Enemy(string name) {
        var result = Settings(enemySettingsDict, ENEMIES, name);

        return result;
    }

    public EnemySettings Enemy(EEnemy enemyType) {
        EnemySettings result = null;
        enemySettingsByTypeDict.TryGetValue(enemyType, out result);

        return result;
    }

    public GameResourceSettings Resource(GameResources.ResourceType type) {
        GameResourceSettings result = null;
        resourceSettingsDict.TryGetValue(type, out result);

        return result;
    }

    /// <summary>
    /// Gives null when the name maps to an attachment that is not a drone.
    /// </summary>
    public DroneSettings Drone(string name) {
        var result = Settings(attachmentSettingsDict, ATTACHMENTS, name);

        return result as DroneSettings;
    }
    
    /// <summary>
    /// Gives null when the name maps to an attachment that is not a prison trap.
    /// </summary>
    public PrisonTrapSettings PrisonTrap(string name) {
        var result = Settings(attachmentSettingsDict, ATTACHMENTS, name);

        return result as PrisonTrapSettings;
    }

    public IEnumerable<HiveSettings> Hives() {
        return hiveSettingsDict.Values;
    }

    /// <summary>
    /// Buildings are listed first and then towers, read lazily from the live dictionaries each time
    /// the result is enumerated.
    /// </summary>
    public IEnumerable<StructureSettings> Structures() {
        return buildingSettingsDict.Values.Select(x => (StructureSettings)x).Concat(towerSettingsDict.Values.Select(x => (StructureSettings)x));
    }

    public IEnumerable<BuildingSettings> Buildings() {
        return buildingSettingsDict.Values;
    }

    public IEnumerable<TowerSettings> Towers() {
        return towerSettingsDict.Values;
    }

    public IEnumerable<EnemySettings> Enemies() {
        return enemySettingsDict.Values;
    }

    public IEnumerable<GameResourceSettings> Resources() {
        return resourceSettingsDict.Values;
    }

    public IEnumerable<string> HiveNames() {
        return hiveSettingsDict.Keys;
    }

    /// <summary>
    /// Names follow the same order as Structures: buildings first, then towers.
    /// </summary>
    public IEnumerable<string> StructureNames() {
        return buildingSettingsDict.Keys.Concat(towerSettingsDict.Keys);
    }

    public IEnumerable<string> BuildingNames() {
        return buildingSettingsDict.Keys;
    }

    public IEnumerable<string> TowerNames() {
        return towerSettingsDict.Keys;
    }

    public IEnumerable<string> EnemyNames() {
        return enemySettingsDict.Keys;
    }

    /// <summary>
    /// Picks the object to spawn for a saved entry by its recorded type. Structure and enemy
    /// subtypes are found by prefab name, player settings match only by exact type, and any other
    /// type gives null.
    /// </summary>
    public GameObject GetLoadingInstance(SaveLoadContextManager ctx) {
        if (typeof(StructureSettings).IsAssignableFrom(ctx.ObjectData.ObjectType)) {
            return Structure(ctx.ObjectData.PrefabName).gameObject;
        }
        
        if (typeof(EnemySettings).IsAssignableFrom(ctx.ObjectData.ObjectType)) {
            return Enemy(ctx.ObjectData.PrefabName).gameObject;
        }

        if (ctx.ObjectData.ObjectType == typeof(GamePlayerSettings)) {
            return player.gameObject;
        }

        return null;
    }
}
