/*
 * Writes a semicolon-delimited log of gameplay events and periodic counts to a file in a
 * GameplayLogs folder. Init builds the path, copies any save-specific log onto a base name, and
 * opens that file for appending. It then caches the game subsystems from GameLogic.instance,
 * subscribes handlers to their events, and starts a coroutine that writes a snapshot of counts at
 * each whole minute of play time. Every line goes through LogLine, which prefixes the truncated
 * play time and an event ID. SaveGame flushes the writer and copies the current file to a name
 * carrying the save ID.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;


public class GameplayLog : MonoBehaviour
{
    private const string GAMEPLAY_LOG_FOLDER = "GameplayLogs";
    private const string FILENAME_DELIMITER = "_";
    private const string FILENAME_EXTENSION = ".log";
    /// <summary>
    /// Separates the fields within each line; public so code reading the log can split on it.
    /// </summary>
    public const char DELIMITER              = ';';
	/// <summary>
	/// Joins the parts of an event ID, so RESOURCE with ADDED gives "RESOURCE_ADDED".
	/// </summary>
	private const string ID_DELIMITER        = "_";
	private const string CLICKED             = "CLICKED";
	private const string ADDED               = "ADDED";
	private const string REMOVED             = "REMOVED";
    private const string COUNT               = "COUNT";
	private const string TOTAL               = "TOTAL";
	private const string UNLOCKED            = "UNLOCKED";
	private const string DESTROYED           = "DESTROYED";
	private const string START               = "START";
	private const string IMPACT              = "IMPACT";
	private const string COMPLETE            = "COMPLETE";
    private const string DEAD                = "DEAD";
    private const string POPULATION          = "POPULATION";
    private const string STRUCTURE           = "STRUCTURE";
    private const string BUILDING            = "BUILDING";
    private const string TOWER               = "TOWER";
    private const string RESOURCE            = "RESOURCE";
    private const string USABLE              = "USABLE";
    private const string COLLECTABLE         = "COLLECTABLE";
    private const string ENEMY               = "ENEMY";
    private const string STAGE               = "STAGE";

    private const string GAME_START          = "GAME_START";
    private const string HIVE                = "HIVE";
    private const string LAIR                = "LAIR";
    private const string SPRING              = "SPRING";
    private const string METEOR              = "METEOR";
    private const string FLOOD               = "FLOOD";
    private const string CREATURE_CAPTURE    = "CREATURE_CAPTURE";
    private const string VOLCANIC_ROCK       = "VOLCANIC_ROCK";
    private const string STORM               = "STORM";
    private const string RESEARCH            = "RESEARCH";
    private const string WARTIME             = "WARTIME";
    private const string PEACE               = "PEACE";
    private const string CORROSION           = "CORROSION";
    private const string WAVE                = "WAVE";
    private const string FINAL_BATTLE        = "FINAL_BATTLE";
    private const string NEVIDNA_VEVERICA    = "NEVIDNA_VEVERICA";
    private const string RELIC               = "RELIC";


    /// <summary>
    /// Null until Init opens it; Init, SaveGame and OnDestroy all test it to tell whether the log
    /// has been set up.
    /// </summary>
    private StreamWriter _file;
    /// <summary>
    /// Full path of the file being written, folder and ".log" included; NewFilename and SaveGame
    /// both parse it by position.
    /// </summary>
    private string       _filename;

    /// <summary>
    /// References cached once in Init; every handler and the minute snapshot read through them.
    /// </summary>
    private PlayerResources      _Resources;
    private PlayerStructures     _Structures;
    private GameSettings         _Settings;
    private EnemyManager         _EnemyManager;
    private PlayerCreatureCapture _CreatureCapture;
    private PlayerEnemies        _Enemies;
    private HiveManager          _HiveManager;
    private MeteorManager        _MeteorManager;
    private ResearchManager      _ResearchManager;
    private NevidnaVevericaManager _NevidnaVevericaManager;
    private ArtifactManager      _ArtifactManager;


    public static string GameplayLogFolder      { get { return Log.gameFolder + "/" + GAMEPLAY_LOG_FOLDER; } }

    /// <summary>
    /// Each ID property concatenates its parts on every call rather than storing the string.
    /// </summary>
    public static string ResourcesAdded         { get { return RESOURCE     + ID_DELIMITER +   ADDED; } }
    
    public static string PopulationCount        { get { return POPULATION   + ID_DELIMITER +   COUNT; } }
    
    public static string StructureCount         { get { return STRUCTURE    + ID_DELIMITER +   COUNT; } }
    public static string BuildingCount          { get { return BUILDING     + ID_DELIMITER +   COUNT; } }
    public static string TowerCount             { get { return TOWER        + ID_DELIMITER +   COUNT; } }
    
    public static string UsableResourceCount    { get { return USABLE       + ID_DELIMITER + RESOURCE + ID_DELIMITER + COUNT; } }
    public static string CollectableResourceCount { get { return COLLECTABLE + ID_DELIMITER + RESOURCE + ID_DELIMITER + COUNT; } }

    /// <summary>
    /// Differs from EnemyUnlocked: this ID heads the per-minute count, that one heads each single
    /// unlock event.
    /// </summary>
    public static string EnemyUnlockedCount     { get { return ENEMY        + ID_DELIMITER +   UNLOCKED     + ID_DELIMITER + COUNT; } }
    
    public static string EnemyCount             { get { return ENEMY        + ID_DELIMITER +   COUNT; } }

    public static string StageCount             { get { return STAGE        + ID_DELIMITER +   COUNT; } }

    public static string LairCount              { get { return LAIR         + ID_DELIMITER +   COUNT; } }
    public static string HiveCount              { get { return HIVE         + ID_DELIMITER +   COUNT; } }
    
    public static string GameStart              { get { return GAME_START; } }
    
    public static string StructureAdded         { get { return  STRUCTURE   + ID_DELIMITER +   ADDED; } }
    public static string StructureRemoved       { get { return  STRUCTURE   + ID_DELIMITER +   REMOVED; } }
    
    public static string WaveStart              { get { return WAVE         + ID_DELIMITER +   START; } }
    public static string WaveDead               { get { return WAVE         + ID_DELIMITER +   DEAD; } }
    
    public static string SpringStart            { get { return SPRING       + ID_DELIMITER +   START; } }
    
    public static string MeteorStart            { get { return METEOR       + ID_DELIMITER +   START; } }
    
    public static string CreatureCaptureStart   { get { return CREATURE_CAPTURE + ID_DELIMITER + START; } }
    public static string EnemyUnlocked          { get { return ENEMY        + ID_DELIMITER +   UNLOCKED; } }

    public static string ResearchComplete       { get { return RESEARCH     + ID_DELIMITER +   COMPLETE; } }

    public static string MeteorImpact           { get { return METEOR       + ID_DELIMITER +   IMPACT; } }
    
    public static string FloodStart             { get { return FLOOD        + ID_DELIMITER +   START; } }
    
    public static string VolcanicRockImpact     { get { return VOLCANIC_ROCK + ID_DELIMITER +  IMPACT; } }
    public static string Storm                  { get { return STORM; } }
    
    public static string PeaceStart             { get { return PEACE        + ID_DELIMITER +   START; } }
    public static string WartimeStart           { get { return WARTIME      + ID_DELIMITER +   START; } }
    public static string FinalBattleStart       { get { return FINAL_BATTLE + ID_DELIMITER +   START; } }

    public static string LairDestroyed          { get { return LAIR         + ID_DELIMITER +   DESTROYED; } }
    public static string HiveDestroyed          { get { return HIVE         + ID_DELIMITER +   DESTROYED; } }
    public static string Corrosion              { get { return CORROSION; } }

    public static string NevidnaVevericaClicked { get { return NEVIDNA_VEVERICA + ID_DELIMITER + CLICKED; } }
    public static string RelicClicked           { get { return RELIC            + ID_DELIMITER + CLICKED; } }


    public string Filename { get { return _filename; } }


    public void Init(string fileName)
    {
        // A second call only warns; the first file, subscriptions and coroutine stay in place, so
        // no handler is attached twice.
        if (_file != null)
        {
            Log.LogWarning("Trying to initialized the same GameplayLog multiple times.");
            return;
        }

        // A fileName of "abc_s2" gives GameplayLogFolder + "/abc_s2.log"; the directory is created
        // first so the copy and the writer below can open files in it.
        _filename = GameplayLogFolder + "/" + fileName + FILENAME_EXTENSION;
        Directory.CreateDirectory(Path.GetDirectoryName(_filename));

        // With an empty ID, NewFilename drops everything from the first "_" after the folder, so
        // "abc_s2.log" becomes "abc.log"; a name with no "_" maps to itself and nothing is copied.
        string newFilename = NewFilename(string.Empty);

        if (_filename != newFilename)
        {
            if (File.Exists(_filename))
            {
                // Overwrites the base file with the save's log, so the writer continues from that
                // save's history while the save's own copy is left unchanged.
                File.Copy(_filename, newFilename, true);
            }
            else
            {
                // Even when the source is missing, _filename still switches to the base name
                // below, so the writer appends to whatever base file already exists or creates a
                // new one.
                Log.LogWarning("Trying to copy a nonexistent gameplay log '" + _filename + "'.");
            }

            _filename = newFilename;
        }


        // Append mode keeps the copied lines and adds new ones after them.
        _file = new StreamWriter(_filename, true);

        _Resources     = GameLogic.instance.player.resources;
        _Structures    = GameLogic.instance.player.structures;
        _Settings      = GameLogic.instance.gameSettings;
        _EnemyManager  = GameLogic.instance.enemyManager;
        _CreatureCapture = GameLogic.instance.player.CreatureCapture;
        _Enemies       = GameLogic.instance.player.Enemies;
        _HiveManager   = GameLogic.instance.hiveManager;
        _MeteorManager = GameLogic.instance.MeteorManager;
        _ResearchManager = GameLogic.instance.ResearchManager;
        _NevidnaVevericaManager = GameLogic.instance.NevidnaVevericaManager;
        _ArtifactManager = GameLogic.instance.ArtifactManager;


        // OneTimeEvents runs before the coroutine starts, so on a new game GAME_START and
        // RESOURCE_ADDED come before the first snapshot.
        OneTimeEvents();
        OnEvents();

        // The coroutine belongs to this component and stops when the component is destroyed.
        StartCoroutine(LogEveryMinuteOnTheMinuteCoroutine());
    }


    /// <summary>
    /// Flushing before Close writes out any event lines still buffered since the last snapshot.
    /// </summary>
    private void OnDestroy()
    {
        if (_file != null)
        {
            _file.Flush();
            _file.Close();
        }
    }


    public string SaveGame(string saveGameID)
    {
        if (_file == null)
        {
            Log.LogWarning("Trying to save gameplay log when there isn't one.");
            return string.Empty;
        }

        if (string.IsNullOrEmpty(saveGameID))
        {
            Log.LogWarning("Trying to save gameplay log with empty save game id.");
            return string.Empty;
        }

        // Flushing first makes the copy include every line written so far.
        _file.Flush();

        // With _filename ".../GameplayLogs/abc.log" and ID "s2" this gives
        // ".../GameplayLogs/abc_s2.log".
        string newFilename = NewFilename(saveGameID);
        File.Copy(_filename, newFilename, true);

        // The name is cut to the part between the folder and ".log": for
        // ".../GameplayLogs/abc_s2.log" it returns "abc_s2", which is the form Init takes back as
        // fileName. endIndex is a length for Substring, not an end position.
        int startIndex = (GameplayLogFolder + "/").Length;
        int endIndex   = newFilename.IndexOf(FILENAME_EXTENSION) - startIndex;
        return newFilename.Substring(startIndex, endIndex);
    }


    void OneTimeEvents()
    {
        // Play time of zero marks a new game; a loaded game skips the start line and the resource
        // layout.
        if (GameLogic.instance.playTime == 0)
        {
            LogLine(GameStart);
            
            // One x;z;type triple is appended for each sector that has a resource, and the
            // trailing delimiter is trimmed.
            StringBuilder resourcesAdded = new StringBuilder();
            foreach (Sector Sector in GameLogic.instance.sectorManager.sectors)
            {
                if (Sector.sectorResource != null)
                    resourcesAdded.Append(Sector.sectorResource.transform.position.x.ToString() + DELIMITER + Sector.sectorResource.transform.position.z + DELIMITER + Sector.sectorResource.resourceSettings.resourceType  + DELIMITER);
            }
            // Guarded because a map may have no sector resources; the line is then logged with an
            // empty value and ends in ";".
            if (0 < resourcesAdded.Length) resourcesAdded.Remove(resourcesAdded.Length - 1, 1);
            LogLine(ResourcesAdded, resourcesAdded.ToString());
        }
        
        // The HQ is logged once, when it deploys, and is skipped by the landed-structure handler
        // in OnEvents. A deployed HQ is not subscribed, since its placement was logged in an
        // earlier session; with no HQ yet, every later change to an undeployed HQ attaches the
        // handler.
        if (_Structures.hq != null)
        {
            if (!_Structures.hq.deployed)
            {
                _Structures.hq.OnDeployed += AddedStructure;
            }
        }
        else
        {
            _Structures.hqChanged += (arg1, arg2) =>
            {
                if (_Structures.hq != null && !_Structures.hq.deployed)
                {
                    _Structures.hq.OnDeployed += AddedStructure;
                }
            };
        }

        // Spring, the asteroid belt and creature capture are subscribed only if they have not
        // begun yet, so a game loaded after one of them started does not listen for it.
        if (!_EnemyManager.IsSpring)
        {
            _EnemyManager.OnSpringEntered += (arg1) => LogLine(SpringStart);
        }

        if (!_MeteorManager.asteroidBeltEntered)
        {
            _MeteorManager.OnAsteroidBeltEntered += () => LogLine(MeteorStart);
        }

        if (!_CreatureCapture.IsCaptureActive)
        {
            _CreatureCapture.OnStartCaptureEvent += () => LogLine(CreatureCaptureStart);
        }

        // Unlock and research handlers are attached on every Init, new or loaded game alike.
        _EnemyManager.OnEnemyTypeUnlocked += (arg1, Enemy) => LogLine(EnemyUnlocked, Enemy.EnemyType.ToString());
        
        _ResearchManager.OnResearched += (Research) => LogLine(ResearchComplete, Research.Research.ToString());
    }


    IEnumerator LogEveryMinuteOnTheMinuteCoroutine()
    {
        // Initial log only at the start of a game
        if (GameLogic.instance.playTime == 0)
        {
            LogEveryMinute();
        }

        while (GameLogic.instanceExists)
        {
            // Waits until the next multiple of 60 seconds of play time: at 125.4 the remainder is
            // 5.4, so it waits 54.6 seconds and lands near 180.
            yield return new WaitForSeconds((float)(60 - GameLogic.instance.playTime % 60));

            // A snapshot due during a load or save is held until that finishes, then written.
            if (GameLogic.isLoadingSaving)
            {
                yield return new WaitWhileLoadingSaving();
            }

            LogEveryMinute();
        }
    }


    /// <summary>
    /// Writes one snapshot line per category, then flushes. Each group builder assumes its list
    /// yields at least one entry, since Remove at Length - 1 on an empty builder throws.
    /// </summary>
    void LogEveryMinute()
    {
        LogLine(PopulationCount, _Resources.population.ToString());

        // Fields after the ID are current structures, then structures lost.
        LogLine(StructureCount, _Structures.structuresCount.ToString(), _Structures.StructuresLostCount.ToString());

        StringBuilder buildings = new StringBuilder();
        foreach (BuildingSettings Building in _Settings.Buildings())
        {
            // One type;count pair per building type, after the totals of current and lost
            // buildings.
            buildings.Append(Building.StructureType.ToString() + DELIMITER + _Structures.GetStructuresCount(Building) + DELIMITER);
        }
        buildings.Remove(buildings.Length - 1, 1);
        LogLine(BuildingCount, _Structures.buildingsCount.ToString(), _Structures.BuildingsLostCount.ToString(), buildings.ToString());

        StringBuilder towers = new StringBuilder();
        foreach (TowerSettings Tower in _Settings.Towers())
        {
            towers.Append(Tower.StructureType.ToString() + DELIMITER + _Structures.GetStructuresCount(Tower) + DELIMITER);
        }
        towers.Remove(towers.Length - 1, 1);
        LogLine(TowerCount, _Structures.towersCount.ToString(), _Structures.TowersLostCount.ToString(), towers.ToString());


        StringBuilder usable = new StringBuilder();
        foreach (GameResourceSettings Settings in _Settings.Resources())
        {
            if (Settings.IsUsableResource())
            {
                // Each usable resource gives type;current;total.
                usable.Append(Settings.resourceType.ToString() 
                                                   + DELIMITER + GameResources.GetUsableResource(_Resources.usableResources, Settings.resourceType)
                                                   + DELIMITER +  GameResources.GetUsableResource(_Resources.TotalUsableResources, Settings.resourceType)
                                                   + DELIMITER);
            }
        }
        usable.Remove(usable.Length - 1, 1);
        LogLine(UsableResourceCount, usable.ToString());

        StringBuilder collectable = new StringBuilder();
        foreach (GameResourceSettings Settings in _Settings.Resources())
        {
            if (Settings.IsCollectableResource())
            {
                collectable.Append(Settings.resourceType.ToString() + DELIMITER + GameResources.GetCollectableResource(_Resources.collectableResources, Settings.resourceType) + DELIMITER);
            }
        }
        collectable.Remove(collectable.Length - 1, 1);
        LogLine(CollectableResourceCount, collectable.ToString());

        LogLine(EnemyUnlockedCount, _EnemyManager.unlockedEnemyCount.ToString());

        StringBuilder enemyCounts = new StringBuilder();
        // Covers every value of the EEnemy enum, giving name;killed;captured for each, after the
        // total killed and total captured.
        foreach (EEnemy Enemy in System.Enum.GetValues(typeof(EEnemy)))
        {
            enemyCounts.Append(Enemy.ToString() + DELIMITER +
                     _Enemies.GetEnemiesKilledCount(Enemy)  + DELIMITER +
                     _CreatureCapture.GetCreatureCaptureCount(Enemy)   + DELIMITER);
        }
        enemyCounts.Remove(enemyCounts.Length - 1, 1);
        LogLine(EnemyCount, _Enemies.TotalEnemiesKilledCount.ToString(), _CreatureCapture.TotalCreatureCaptureCount.ToString(), enemyCounts.ToString());


        // Without a portal both stage fields are written as 0 so the line always has the same
        // column count.
        if (_Structures.Portal == null)
        {
            LogLine(StageCount, "0", "0");
        }
        else
        {
            LogLine(StageCount, 
                    _Structures.Portal.partsConstructed.ToString(), 
                    _Structures.Portal.activeStagesCount.ToString());
        }


        int lairCount = 0;
        int activeLairCount = 0;
        int readyLairCount = 0;
        int hiveCount = 0;
        int activeHiveCount = 0;
        int readyHiveCount = 0;


        // TreeHive instances count as hives and all other Hive types as lairs. An active state
        // also counts as ready, and ready counts toward the total; states not listed are not
        // counted. One ActiveIdle and one Sleeping tree hive give total 2, active 1, ready 1.
        foreach (Hive Hive in _HiveManager.onSceneHives)
        {
            if (Hive is TreeHive)
            {
                switch(Hive.state)
                {
                    case Hive.State.ActiveIdle:
                    case Hive.State.ActiveAttacking: activeHiveCount++; readyHiveCount++; hiveCount++; break;
                    case Hive.State.Ready          :                    readyHiveCount++; hiveCount++; break;
                    case Hive.State.Sleeping       :                                      hiveCount++; break;
                }
            }
            else
            {
                switch(Hive.state)
                {
                    case Hive.State.ActiveIdle:
                    case Hive.State.ActiveAttacking: activeLairCount++; readyLairCount++; lairCount++; break;
                    case Hive.State.Ready          :                    readyLairCount++; lairCount++; break;
                    case Hive.State.Sleeping       :                                      lairCount++; break;
                }
            }
        }

        // Columns are total, active, ready, then destroyed as tracked by the hive manager.
        LogLine(LairCount, lairCount.ToString(), activeLairCount.ToString(), readyLairCount.ToString(), _HiveManager.destroyedLairCount.ToString());
        LogLine(HiveCount, hiveCount.ToString(), activeHiveCount.ToString(), readyHiveCount.ToString(), _HiveManager.destroyedHiveCount.ToString());
        // Event lines written since the last flush may stay buffered until here, SaveGame or
        // OnDestroy.
        _file.Flush();
    }


    void OnEvents()
    {
        _MeteorManager.OnMeteoriteImpact += (Vector3 impact) => LogLine(MeteorImpact, impact.x.ToString(), impact.z.ToString());
        GameLogic.instance.Flood.OnFloodStarted += (float duration) => LogLine(FloodStart, duration.ToString());
        GameLogic.instance.Volcano.OnVolcanicRockImpact += (Vector3 impact) => LogLine(VolcanicRockImpact, impact.x.ToString(), impact.z.ToString());
        GameLogic.instance.ElectricStorm.OnStormSpawned += (Vector3 startPosition) => LogLine(Storm, startPosition.x.ToString(), startPosition.z.ToString());


        // A change to active writes WARTIME_START and a change to inactive writes PEACE_START.
        _HiveManager.warStatus.activeChanged += (arg1, active) => LogLine(active ? WartimeStart : PeaceStart);

        // Only the move into the final battle is logged; its end writes nothing.
        _HiveManager.OnFinalBattleInProgressChanged += (arg1, finalBattleInProgress) => { if (finalBattleInProgress) LogLine(FinalBattleStart); };
        // A destroyed TreeHive writes HIVE_DESTROYED and any other hive LAIR_DESTROYED, each with
        // its x and z position.
        _HiveManager.OnHiveDestroyed += (Hive Lair) => LogLine(Lair is TreeHive ? HiveDestroyed : LairDestroyed, Lair.transform.position.x.ToString(), Lair.transform.position.z.ToString());

        // Wave handlers go only on non-tree hives that have a wave status at this moment; hives
        // without one are skipped.
        foreach (Hive Hive in _HiveManager.onSceneHives)
        {
            if (Hive is TreeHive) continue;
            if (Hive.waveStatus == null) continue;

            Hive.waveStatus.waveActiveChanged += OnWaveActiveChanged_Handler;
        }


        // The HQ is left out here because its placement is logged through OnDeployed in
        // OneTimeEvents.
        _Structures.landedStructuresStructureAdded += (arg1, arg2, Structure, arg4) => 
        {
            if (!(Structure is HQController)) AddedStructure(Structure);
        };

        _Structures.landedStructuresStructureRemoved += (arg1, arg2, Structure, arg4) => RemovedStructure(Structure);

        GameLogic.instance.maintenanceManager.OnCorrosion += OnCorrosion_Handler;


        _NevidnaVevericaManager.OnNevidnaVevericaClicked += () => LogLine(NevidnaVevericaClicked, _NevidnaVevericaManager.ClickCount.ToString());
        // Logs the running collected count, not which artifact was collected.
        _ArtifactManager.OnArtifactCollected += (ArtifactController arg0) => LogLine(RelicClicked, _ArtifactManager.CollectedCount.ToString());
    }


    void AddedStructure(StructureController Structure)
    {
        // Fields are the settings name, x, z, then the y rotation in degrees.
        LogLine(StructureAdded, Structure.structureSettings.name, Structure.transform.position.x.ToString(), Structure.transform.position.z.ToString(), Structure.transform.rotation.eulerAngles.y.ToString());
    }


    void RemovedStructure(StructureController Structure)
    {
        LogLine(StructureRemoved, Structure.structureSettings.name, Structure.transform.position.x.ToString(), Structure.transform.position.z.ToString(), Structure.transform.rotation.eulerAngles.y.ToString());
    }


    void OnCorrosion_Handler(StructureController Structure)
    {
        LogLine(Corrosion, Structure.transform.position.x.ToString(), Structure.transform.position.z.ToString());
    }


    /// <summary>
    /// On activation, counts how often each configured enemy type appears in this wave plus a
    /// supporting hive's wave. Wave [A, A, B] with support [B] gives "A;2;B;2", and every other
    /// type gets 0. The supporting hive's x;z is appended when present. On deactivation it logs
    /// whether the wave breached and whether its target structure was destroyed.
    /// </summary>
    void OnWaveActiveChanged_Handler(IHiveWaveStatus WaveStatus, bool isActive)
    {
        if (isActive)
        {
            StringBuilder enemyCounts = new StringBuilder();
            foreach (EnemySettings Enemy in _Settings.Enemies())
            {
                int count = 0;
                foreach (EnemySettings EnemyInWave in WaveStatus.waveDef.Enemies)
                {
                    if (Enemy == EnemyInWave)
                        count++;
                }

                if (WaveStatus.isSupported)
                    foreach (EnemySettings EnemyInWave in WaveStatus.supportingHiveWaveStatus.waveDef.Enemies)
                    {
                        if (Enemy == EnemyInWave)
                            count++;
                    }

                enemyCounts.Append(Enemy.EnemyType.ToString() + DELIMITER + count + DELIMITER);
            }
            enemyCounts.Remove(enemyCounts.Length - 1, 1);

            if (WaveStatus.isSupported)
            {
                // Starting with DELIMITER.ToString() makes the + chain string concatenation; a
                // bare char added to a float would be summed as a number.
                enemyCounts.Append(DELIMITER.ToString() + WaveStatus.supportingHiveWaveStatus.hive.transform.position.x + DELIMITER +
                    WaveStatus.supportingHiveWaveStatus.hive.transform.position.z);
            }

            // Fields are hive x, hive z, wave count, wave power, then the per-type counts.
            LogLine(WaveStart, WaveStatus.hive.transform.position.x.ToString(), WaveStatus.hive.transform.position.z.ToString(), WaveStatus.hive.waveStatus.waveDef.Count.ToString(), WaveStatus.hive.waveStatus.waveDef.WavePower.ToString(), enemyCounts.ToString());
        }
        else
        {
            LogLine(WaveDead, WaveStatus.hive.transform.position.x.ToString(), WaveStatus.hive.transform.position.z.ToString(),
                                    WaveStatus.hive.WaveBreached.ToString(),
                                    WaveStatus.hive.TargetStructureDestroyed.ToString());
        }
    }


    /// <summary>
    /// Each line reads "time;ID;v1;v2…", or "time;ID" with no values. A play time of 61.9 is
    /// written as 61 because the cast truncates. Values may already contain ';', so grouped fields
    /// become inline columns.
    /// </summary>
    void LogLine(string ID, params string[] values)
    {
        // Once GameLogic is gone, late events are dropped instead of reading its play time.
        if (!GameLogic.instanceExists)
            return;

        int playTime = (int)GameLogic.instance.playTime;

		if (0 < values.Length)
		{
			_file.WriteLine(playTime.ToString() + DELIMITER + ID + DELIMITER + string.Join(DELIMITER.ToString(), values));
		} 
		else 
		{
			_file.WriteLine(playTime.ToString() + DELIMITER + ID);
		}
    }


    /// <summary>
    /// Builds a log path from the text before the first "_" after the log folder, or before ".log"
    /// if there is no "_". A non-empty save ID is joined with "_": stem "abc" with ID "s2" gives
    /// "abc_s2.log".
    /// </summary>
    private string NewFilename(string saveGameID)
    {
        // The search starts after the folder prefix, so a "_" anywhere in the folder path is not
        // taken as the stem's end.
        int endIndex = _filename.IndexOf(FILENAME_DELIMITER, (GameplayLogFolder + "/").Length);
        if (endIndex < 0)
        {
            endIndex = _filename.IndexOf(FILENAME_EXTENSION);
        }

        if (string.IsNullOrEmpty(saveGameID))
        {
            return _filename.Substring(0, endIndex) + FILENAME_EXTENSION;
        }
        else
        {
            return _filename.Substring(0, endIndex) + FILENAME_DELIMITER + saveGameID + FILENAME_EXTENSION;
        }
    }
}
