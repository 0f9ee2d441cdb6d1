using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Decides when an IHed message (tutorial or help page) is shown and raises OnShowIHead for the
/// IHed window. The starting structures tutorial calls the Show* methods at its steps, the UI
/// reports the first opening of its windows, and the terrain areas report when a structure of the
/// player lands in them. With the tutorial off nothing is shown. A message is shown once (the
/// player profile remembers it across games) unless it is marked always-show; tutorial steps are
/// shown once per game.
/// </summary>
public class IHeadManager : MonoBehaviour, ISaveLoad
{
    /// <summary>
    /// A circle on the terrain (centre given as world x and z) with the IHed message about it.
    /// </summary>
    [Serializable]
    public class IHeadTerrainArea
    {
        [SerializeField]
        private EIHeadType _IHeadType;
        [Tooltip("World x and z of the centre.")]
        [SerializeField]
        private Vector2 _Center;
        [SerializeField]
        private float _Radius;

        public EIHeadType IHeadType { get { return _IHeadType; } }
        public Vector2 Center { get { return _Center; } }
        public float SqrRadius { get { return _Radius * _Radius; } }

        /// <summary>
        /// Horizontal test: the height is ignored.
        /// </summary>
        public bool Contains(Vector3 position)
        {
            float dx = position.x - _Center.x;
            float dz = position.z - _Center.y;
            return dx * dx + dz * dz < SqrRadius;
        }
    }

    [SerializeField]
    private IHeadTerrainArea[] _IHeadTerrainAreaArray;

    [Tooltip("The relay step of the tutorial ends when a relay works this far from the HQ, in HQ energy radii.")]
    [SerializeField]
    private float _relayHQDistanceGuide = 0.75f;

    [Tooltip("The purifier step of the tutorial ends when a relay-powered purifier works this far from the HQ, in HQ energy radii.")]
    [SerializeField]
    private float _purifierHQDistanceGuide = 1f;

    [Tooltip("Seconds between the checks of the terrain areas.")]
    [SerializeField]
    private float _terrainAreaCheckInterval = 1f;

    public event Action<IHed> OnShowIHead;

    /// <summary>
    /// Null when the scene defines no terrain areas.
    /// </summary>
    public IEnumerable<IHeadTerrainArea> IHeadTerrainAreaList { get { return _IHeadTerrainAreaArray; } }

    public float relayHQDistanceGuide { get { return _relayHQDistanceGuide; } }
    public float purifierHQDistanceGuide { get { return _purifierHQDistanceGuide; } }

    private StartingStructuresTutorial _tutorial;
    /// <summary>
    /// Whether the level has a tutorial at all; without it the tutorial can't be turned on.
    /// </summary>
    private bool _tutorialAvailable;
    private bool _tutorialOn;

    private readonly Dictionary<EIHeadType, IHed> _IHedDictionary = new Dictionary<EIHeadType, IHed>();
    private bool _IHedDictionaryFilled;
    /// <summary>
    /// Types shown in this game; saved with the game and copied to IHedData.ShownThisGame.
    /// </summary>
    private readonly HashSet<EIHeadType> _shownThisGame = new HashSet<EIHeadType>();
    /// <summary>
    /// Messages asked for before the IHed window listens; shown as soon as it does.
    /// </summary>
    private readonly List<IHed> _pendingIHeads = new List<IHed>();
    private float _terrainAreaCheckTime;

    private PlayerProfile Profile
    {
        get { return GameLogic.instanceExists ? GameLogic.instance.Profile : null; }
    }

    /// <summary>
    /// Called by GameLogic before a saved game is loaded (LoadGame then restores the state). The
    /// tutorial is on when the level has one and the new game window did not turn it off. The
    /// starting structures tutorial starts (or, with the tutorial off, completes) once the game
    /// has finished initializing or loading.
    /// </summary>
    public void Init(StartingStructuresTutorial tutorial, bool doTutorial, bool? showTutorialOverride)
    {
        _tutorial = tutorial;
        _tutorialAvailable = doTutorial;
        _tutorialOn = doTutorial && (!showTutorialOverride.HasValue || showTutorialOverride.Value);
        _shownThisGame.Clear();
        _pendingIHeads.Clear();
        _terrainAreaCheckTime = 0f;

        StopAllCoroutines();
        StartCoroutine(StartTutorialWhenReady());
    }

    private IEnumerator StartTutorialWhenReady()
    {
        yield return new WaitWhileLoadingSaving();

        if (_tutorial != null)
        {
            if (_tutorialOn)
            {
                _tutorial.StartTutorial();
            }
            else
            {
                _tutorial.EndTutorial();
            }
        }
    }

    /// <summary>
    /// Indexes the IHed messages found on the direct children of the parent by their type (the
    /// last one of a type wins) and hides them. Each takes over whether it was ever shown (from
    /// the profile) and whether it was shown in this game.
    /// </summary>
    public void FillIHedDictionary(Transform parent)
    {
        _IHedDictionary.Clear();
        if (parent != null)
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                IHed head = parent.GetChild(i).GetComponent<IHed>();
                if (head == null || head.Data == null)
                {
                    continue;
                }
                _IHedDictionary[head.Data.Type] = head;
                head.HideAllPages();
            }
        }
        _IHedDictionaryFilled = true;
        RefreshShownFlags();
    }

    private void RefreshShownFlags()
    {
        PlayerProfile profile = Profile;
        foreach (KeyValuePair<EIHeadType, IHed> pair in _IHedDictionary)
        {
            IHedData data = pair.Value.Data;
            data.ShownThisGame = _shownThisGame.Contains(pair.Key);
            data.IHeadShown = profile != null && FindProfileRecord(profile, pair.Key) != null;
        }
    }

    private static IHedData FindProfileRecord(PlayerProfile profile, EIHeadType type)
    {
        if (profile.IHedList == null)
        {
            return null;
        }
        return profile.IHedList.FirstOrDefault(x => !ReferenceEquals(x, null) && x.Type == type && x.IHeadShown);
    }

    #region Tutorial on and off

    public bool IsTutorialOn()
    {
        return _tutorialOn;
    }

    /// <summary>
    /// Stops all messages and completes the starting structures tutorial (every starting structure
    /// is unlocked).
    /// </summary>
    public void TurnTutorialOff()
    {
        _tutorialOn = false;
        _pendingIHeads.Clear();
        if (_tutorial != null)
        {
            _tutorial.EndTutorial();
        }
    }

    /// <summary>
    /// Turns the tutorial back on and forgets which messages were ever shown, so each shows again;
    /// the next game plays the starting structures tutorial again.
    /// </summary>
    public void ResetTutorial()
    {
        _tutorialOn = _tutorialAvailable;

        PlayerProfile profile = Profile;
        if (profile != null && profile.IHedList != null && profile.IHedList.Count > 0)
        {
            profile.IHedList.Clear();
            profile.Save();
        }
        foreach (IHed head in _IHedDictionary.Values)
        {
            head.Data.IHeadShown = false;
        }

        if (_tutorial != null)
        {
            _tutorial.ResetTutorial();
        }
    }

    #endregion

    #region Tutorial steps

    public void ShowPurifierGuide()
    {
        ShowIHead(EIHeadType.PurifierGuide, true);
    }

    public void ShowDrillerGuide()
    {
        ShowIHead(EIHeadType.DrillerGuide, true);
    }

    public void ShowResidentialTutorial()
    {
        ShowIHead(EIHeadType.Residential, true);
    }

    public void ShowArmoryTutorial()
    {
        ShowIHead(EIHeadType.Armory, true);
    }

    public void ShowResearchTutorial()
    {
        ShowIHead(EIHeadType.Research, true);
    }

    public void ShowMissionObjectivesTutorial()
    {
        ShowIHead(EIHeadType.MissionObjectives, true);
    }

    #endregion

    #region Windows and actions

    public void DatabaseWindowOpened()
    {
        ShowIHead(EIHeadType.Database, false);
    }

    public void InfluencePanelOpened()
    {
        ShowIHead(EIHeadType.InfluencePanel, false);
    }

    public void MessagePanelOpened()
    {
        ShowIHead(EIHeadType.MessagePanel, false);
    }

    public void OnStellarBridgePanelOpened()
    {
        ShowIHead(EIHeadType.StellarBridgePanel, false);
    }

    public void ProgressWindowOpened()
    {
        ShowIHead(EIHeadType.ProgressWindow, false);
    }

    public void ResearchCenterOpened()
    {
        ShowIHead(EIHeadType.ResearchCenter, false);
    }

    public void RallyPointSet()
    {
        ShowIHead(EIHeadType.RallyPoint, false);
    }

    #endregion

    /// <summary>
    /// Shows the message of the type if the tutorial is on and the message may be shown: always
    /// for an always-show message, else once per game for a tutorial step and once ever for the
    /// others. Returns whether it was shown (or queued for the window).
    /// </summary>
    private bool ShowIHead(EIHeadType type, bool tutorialStep)
    {
        if (!_tutorialOn)
        {
            return false;
        }

        IHed head;
        if (!_IHedDictionary.TryGetValue(type, out head) || head == null || head.Data == null)
        {
            if (_IHedDictionaryFilled)
            {
                Log.LogWarning("IHead " + type + " can't be shown since it doesn't exist.");
            }
            return false;
        }

        IHedData data = head.Data;
        if (!data.AlwaysShow && (data.ShownThisGame || (!tutorialStep && data.IHeadShown)))
        {
            return false;
        }

        data.ShownThisGame = true;
        _shownThisGame.Add(type);
        if (!data.IHeadShown)
        {
            data.IHeadShown = true;
            RecordShownInProfile(type);
        }

        if (OnShowIHead != null)
        {
            OnShowIHead(head);
        }
        else
        {
            _pendingIHeads.Add(head);
        }
        return true;
    }

    private void RecordShownInProfile(EIHeadType type)
    {
        PlayerProfile profile = Profile;
        if (profile == null)
        {
            return;
        }
        if (profile.IHedList == null)
        {
            profile.IHedList = new List<IHedData>();
        }
        if (FindProfileRecord(profile, type) == null)
        {
            IHedData record = new IHedData(type);
            record.IHeadShown = true;
            profile.IHedList.Add(record);
            profile.Save();
        }
    }

    private void Update()
    {
        if (GameLogic.isLoadingSaving || !GameLogic.instanceExists)
        {
            return;
        }

        if (_pendingIHeads.Count > 0 && OnShowIHead != null)
        {
            IHed[] pending = _pendingIHeads.ToArray();
            _pendingIHeads.Clear();
            foreach (IHed head in pending)
            {
                if (head != null)
                {
                    OnShowIHead(head);
                }
            }
        }

        _terrainAreaCheckTime += Time.deltaTime;
        if (_terrainAreaCheckTime >= _terrainAreaCheckInterval)
        {
            _terrainAreaCheckTime = 0f;
            CheckTerrainAreas();
        }
    }

    /// <summary>
    /// Shows the message of each terrain area, once a game, when a structure of the player stands
    /// landed in it during play.
    /// </summary>
    private void CheckTerrainAreas()
    {
        if (!_tutorialOn || _IHeadTerrainAreaArray == null || _IHeadTerrainAreaArray.Length == 0)
        {
            return;
        }
        GameLogic gameLogic = GameLogic.instance;
        if (gameLogic.gameState != GameLogic.GameState.Game || gameLogic.player == null || gameLogic.player.structures == null)
        {
            return;
        }

        var landed = gameLogic.player.structures.landedStructures;
        foreach (IHeadTerrainArea area in _IHeadTerrainAreaArray)
        {
            if (area == null || _shownThisGame.Contains(area.IHeadType))
            {
                continue;
            }
            for (int i = 0; i < landed.Count; i++)
            {
                if (landed[i] != null && area.Contains(landed[i].transform.position))
                {
                    ShowIHead(area.IHeadType, false);
                    // Marked even when the message was seen in an earlier game, so the area is
                    // not checked again.
                    _shownThisGame.Add(area.IHeadType);
                    break;
                }
            }
        }
    }

    #region Save/Load

    public void SaveGame(ISaveLoadContext ctx)
    {
        ctx.Custom("_tutorialOn", _tutorialOn);
        ctx.Custom("_shownThisGame", _shownThisGame.Select(x => (int)x).ToArray());
    }

    /// <summary>
    /// The tutorial stays off on a level without one, whatever the save says.
    /// </summary>
    public void LoadGame(ISaveLoadContext ctx)
    {
        _tutorialOn = (bool)ctx.Custom("_tutorialOn") && _tutorialAvailable;

        _shownThisGame.Clear();
        int[] shown = ctx.Custom("_shownThisGame") as int[];
        if (shown != null)
        {
            foreach (int type in shown)
            {
                _shownThisGame.Add((EIHeadType)type);
            }
        }
        if (_IHedDictionaryFilled)
        {
            RefreshShownFlags();
        }
    }

    #endregion
}
