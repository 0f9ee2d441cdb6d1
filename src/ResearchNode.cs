/*
 * Holds one node of the research tree: its base time, cost and population requirement, its
 * research id and state, and the event raised when it completes. Init scales the cost by
 * difficulty and binds the node to the game's research manager. The time, cost and progress
 * properties read that manager's shared values for researched time, resources used and speed. Save
 * and load keep the state, plus the queue position when the node is queued.
 */
using System;
using UnityEngine;
using I2.Loc;

public class ResearchNode : BaseResearchNode, ISaveLoad
{
    public enum ConnectionType
    {
        ST,
        STR,
        SBR,
        SB,
        SBL,
        STL,
        CT,
        CTR,
        CBR,
        CB,
        CBL,
        CTL,
        CTRM,
        CBRM,
        CBM,
        CBLM,
        CTLM,
        CTM
    }

    [SerializeField]
    [Tooltip("Time in seconds it takes for this research to complete at 100% research speed.")]
    private int _researchTime;
    [SerializeField]
    private int _researchCost;
    [SerializeField]
    private int _populationRequired;
    [SerializeField]
    private EResearch _Research;
    [SerializeField]
    private EResearchState _State = EResearchState.Locked;
    [SerializeField]
    [Tooltip("Type of event to be triggered when this research is done.")]
    private EResearchEvent _ResearchEvent;

    /// <summary>
    /// Only meaningful while the node is Queued, and only saved in that state.
    /// </summary>
    private int _positionInQueue;
    private ResearchManager _ResearchManager;
    private UIResearchLeaf _uiLeaf;

    public ResearchNode Parent { get; set; }
    public int unscaledResearchTime { get { return _researchTime; } }
    /// <summary>
    /// Divides the base time by the manager's speed. For example, 60 s at speed 1.5 gives 40; a
    /// speed of 0 returns the unscaled 60.
    /// </summary>
    public int scaledResearchTime {
        get {
            return _ResearchManager.researchSpeed != 0? (int)(_researchTime / _ResearchManager.researchSpeed) : _researchTime;
        }
    }

    /// <summary>
    /// Uses the manager's researched time, not a per-node value. For example, 60 s with 20 s
    /// researched at speed 2 gives 20; a speed of zero or below counts as 1.
    /// </summary>
    public int remainingTime {
        get {
            return (int)((_researchTime - _ResearchManager.researchedTime) / (_ResearchManager.researchSpeed <= 0? 1 : _ResearchManager.researchSpeed));
        }
    }

    /// <summary>
    /// Stays 0 until Init sets it from the difficulty-scaled serialized cost.
    /// </summary>
    public int researchCost { get; private set; }
    public int remainingCost { get { return researchCost - _ResearchManager.resourcesUsed; } }
    public int populationRequired { get { return _populationRequired; } }
    public EResearch Research { get { return _Research; } private set { _Research = value; } }
    /// <summary>
    /// Localization keys are built from the research enum name, for example
    /// "UnitNames/&lt;name&gt;" and "Descriptions/&lt;name&gt;".
    /// </summary>
    public string LocalizedName {
        get {
            return ScriptLocalization.Get(String.Format("UnitNames/{0}", _Research.ToString()));
        }
    }

    public string LocalizedDescription {
        get {
            return ScriptLocalization.Get(String.Format("Descriptions/{0}", _Research.ToString()));
        }
    }
    public EResearchEvent ResearchEvent { get { return _ResearchEvent; } private set { _ResearchEvent = value; } }
    public float progress { get { return _ResearchManager.researchedTime / unscaledResearchTime; } }
    public int positionInQueue { get { return _positionInQueue; } set { _positionInQueue = value; } }
    public EResearchState State { get { return _State; } set { _State = value; } }
    /// <summary>
    /// Caches the first direct child that has a UIResearchLeaf; deeper descendants are not
    /// searched, and when none is found the search runs again on each access.
    /// </summary>
    public UIResearchLeaf UILeaf {
        get {
            if (_uiLeaf == null) {
                for (int i = 0; i < transform.childCount; i++) {
                    _uiLeaf = transform.GetChild(i).GetComponent<UIResearchLeaf>();
                    if (_uiLeaf != null) {
                        break;
                    }
                }
            }
            return _uiLeaf;
        }
    }

    public Sprite normalIcon;

    public Sprite disabledIcon;

    public Sprite smallIcon;

    public ConnectionType connectionType;

    /// <summary>
    /// Requires the global game logic to exist. Cost is rounded with Mathf.RoundToInt: 100 × 1.25
    /// gives 125, and 10 × 0.25 = 2.5 rounds to the even value 2.
    /// </summary>
    public override void Init(GamePlayerSettings.Difficulty Difficulty) {
        base.Init(Difficulty);
        researchCost = Mathf.RoundToInt(_researchCost * Difficulty.ResearchCost);
        _ResearchManager = GameLogic.instance.ResearchManager;
    }

    /// <summary>
    /// In the editor, renames the GameObject to the research id whenever values change.
    /// </summary>
    private void OnValidate() {
        gameObject.name = _Research.ToString();
    }

    #region Save/Load
    /// <summary>
    /// The queue position is written only when the node is Queued, and LoadGame reads it under the
    /// same condition, so the two sides stay matched.
    /// </summary>
    public void SaveGame(ISaveLoadContext ctx) {
        ctx.Custom("_State", _State);
        
        if (_State == EResearchState.Queued) {
            ctx.Custom("_positionInQueue", _positionInQueue);
        }
    }

    /// <summary>
    /// When the loaded state is not Queued, the queue position keeps whatever value it already had.
    /// </summary>
    public void LoadGame(ISaveLoadContext ctx) {
        _State = (EResearchState)ctx.Custom("_State");
        
        if (_State == EResearchState.Queued) {
            _positionInQueue = (int)ctx.Custom("_positionInQueue");
        }
    }
    #endregion
}
