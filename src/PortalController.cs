using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The stellar bridge: the building that ends the game. Once printed it is built in parts, one
/// stage a part, in the fixed order below:
///  1. Construction: each part needs its stage's research and is paid for in usable resources at
///     the part's construction speed while the bridge works (PortalConstructionProducer drives it
///     through UpdateConstructionManager). Missing resources pause it; the player can pause and
///     resume it.
///  2. Mining: a constructed part is activated (powered) once the collectable resource of its kind
///     reaches its target.
///  3. With every stage active the bridge waits for the population target and the creature
///     capture goal, then the player initiates it (ActivatePortal).
///  4. Active: the final battle runs while the countdown falls to zero.
/// Stages count from 1 in GetStageState/GetStaticStageState and from 0 everywhere else.
/// </summary>
public class PortalController : BuildingController
{
    /// <summary>
    /// State of one stage (part) of the bridge, latest first: activated, mining its resource,
    /// being constructed, or the state of its research.
    /// </summary>
    public enum EStageState
    {
        NotResearched,
        Researching,
        Researched,
        Constructing,
        MiningResources,
        Activated,
    }

    /// <summary>
    /// State of the whole bridge, in the order it goes through them; Count marks no state.
    /// </summary>
    public enum EStellarGateState
    {
        NotResearched,
        Researching,
        Researched,
        Constructing,
        MiningResources,
        PopulationGrowth,
        CreatureCapture,
        Ready,
        Activated,
        Count,
    }

    /// <summary>
    /// Seconds a part takes at most while the super user's fast portal construction is on.
    /// </summary>
    public const float FAST_PART_CONSTRUCTION_TIME = 3.0f;

    /// <summary>
    /// Research each stage needs before its part can be constructed, stage 1 first.
    /// </summary>
    static readonly EResearch[] STAGE_RESEARCH = new EResearch[]
    {
        EResearch.MassTransferUnit,
        EResearch.AntimatterBattery,
        EResearch.ParticleReactor,
        EResearch.WarpRing,
    };

    /// <summary>
    /// Resource amounts below this count as paid.
    /// </summary>
    const float COST_EPSILON = 0.0001f;

    [Header("Portal")]
    [Tooltip("Models of the parts, by part index; a part's model shows once the part is constructed.")]
    [SerializeField]
    private GameObject[] _partModels = new GameObject[0];

    #region State

    private int _partsConstructed;
    /// <summary>
    /// What the part under construction has been paid so far.
    /// </summary>
    private UsableResources _partCostPaid = UsableResources.zero;
    private bool _constructionEnabled = true;
    private bool[] _partActivated = new bool[0];
    private bool _portalActive;
    private float _activeCountdown;
    private float _activeMaxCountdown;
    private bool _pausedInsufficientResourceA;
    private bool _pausedInsufficientResourceB;
    private float _missingResourcesTime;
    private bool _invulnerable;

    private PortalConstructionProducer _constructionManager = new PortalConstructionProducer();
    private bool _registeredInConstructionManager;
    private bool _subscribedToResources;
    private EStageState[] _lastStageStates;
    private PortalSettings.Part[] _parts;

    #endregion

    #region Events

    /// <summary>
    /// Raised once every part of a bridge is constructed.
    /// </summary>
    public static event System.Action OnStellarBridgeAllPartsConstructed;

    public event Action<PortalController> OnPartConstructed;
    public event Action<PortalController> OnActivated;
    public event Action<PortalController> OnActiveCountdownUpdated;
    /// <summary>
    /// Raised after each construction step.
    /// </summary>
    public event Action<PortalController> OnConstructionUpdated;
    /// <summary>
    /// A stage (counted from 0) changed its state.
    /// </summary>
    public event Action<int, EStageState> OnStageStateChanged;
    /// <summary>
    /// Construction paused or resumed for lack of the usable resource A or B.
    /// </summary>
    public event Action<GameResources.ResourceType, bool> OnPausedInsufficientResourcesChanged;

    #endregion

    #region Properties

    public PortalSettings portalSettings { get { return structureSettings as PortalSettings; } }

    private PortalSettings.Part[] parts
    {
        get
        {
            if (_parts == null)
            {
                // Not kept before the settings are known, so an early call doesn't fix an empty
                // list.
                PortalSettings settings = portalSettings;
                if (settings == null || settings.parts == null)
                {
                    return new PortalSettings.Part[0];
                }
                _parts = settings.parts.ToArray();
            }
            return _parts;
        }
    }

    public int partsCount { get { return parts.Length; } }

    public int partsConstructed { get { return _partsConstructed; } }

    public bool constructionFinished { get { return _partsConstructed >= partsCount; } }

    /// <summary>
    /// Index of the part being constructed; partsCount once all are.
    /// </summary>
    public int constructingPartIndex { get { return _partsConstructed; } }

    /// <summary>
    /// The part being constructed, or the last one once all are.
    /// </summary>
    public PortalSettings.Part partSettings
    {
        get { return partsCount == 0 ? null : parts[Mathf.Min(_partsConstructed, partsCount - 1)]; }
    }

    /// <summary>
    /// True once construction has taken anything: the bridge then stays where it is.
    /// </summary>
    public bool constructionStarted
    {
        get { return _partsConstructed > 0 || _partCostPaid.AnyBiggerThan(UsableResources.zero); }
    }

    /// <summary>
    /// True while construction goes on: enabled, parts left, the next stage researched and the
    /// bridge working.
    /// </summary>
    public bool constructing
    {
        get { return _constructionEnabled && !constructionFinished && IsAlive() && isOperational && IsNextStageResearched(); }
    }

    public bool pausedInsufficientResourceA { get { return _pausedInsufficientResourceA; } }

    public bool pausedInsufficientResourceB { get { return _pausedInsufficientResourceB; } }

    public UsableResources partConstructionCostLeft
    {
        get
        {
            if (constructionFinished)
            {
                return UsableResources.zero;
            }
            return UsableResources.EachMax(UsableResources.zero, parts[_partsConstructed].constructionCost - _partCostPaid);
        }
    }

    /// <summary>
    /// Seconds of construction left on the current part at its construction speed: the resource
    /// that takes longest decides.
    /// </summary>
    public float partConstructionTimeLeft
    {
        get { return constructionFinished ? 0f : TimeFor(partConstructionCostLeft, parts[_partsConstructed]); }
    }

    /// <summary>
    /// Share of the current part done, from 0 to 1; 1 once every part is constructed.
    /// </summary>
    public float partConstructionRatioDone
    {
        get
        {
            if (constructionFinished)
            {
                return 1f;
            }
            PortalSettings.Part part = parts[_partsConstructed];
            float totalTime = TimeFor(part.constructionCost, part);
            if (totalTime <= 0f)
            {
                return 1f;
            }
            return Mathf.Clamp01(1f - partConstructionTimeLeft / totalTime);
        }
    }

    public int activeStagesCount
    {
        get
        {
            int count = 0;
            for (int i = 0; i < _partActivated.Length; i++)
            {
                if (_partActivated[i])
                {
                    count++;
                }
            }
            return count;
        }
    }

    public bool areAllStagesActive
    {
        get { return constructionFinished && partsCount > 0 && activeStagesCount >= partsCount; }
    }

    public bool isPopulationTargetReached
    {
        get { return player != null && player.resources.IsPopulationTargetReached(); }
    }

    public bool isCreatureCaptureComplete
    {
        get { return player != null && player.CreatureCapture != null && player.CreatureCapture.AllCreaturesCaptured; }
    }

    public bool isPortalActive { get { return _portalActive; } }

    /// <summary>
    /// Seconds left of the final battle once the bridge is active.
    /// </summary>
    public float activeCountdown { get { return _activeCountdown; } }

    /// <summary>
    /// Length of the final battle countdown; never zero, so it can divide.
    /// </summary>
    public float activeMaxCountdown { get { return _activeMaxCountdown > 0f ? _activeMaxCountdown : 1f; } }

    #endregion

    #region Parts and stages

    public PortalSettings.Part GetPartSettings(int partIndex)
    {
        if (partIndex < 0 || partIndex >= partsCount)
        {
            return null;
        }
        return parts[partIndex];
    }

    public bool IsPartActivated(int partIndex)
    {
        return 0 <= partIndex && partIndex < _partActivated.Length && _partActivated[partIndex];
    }

    /// <summary>
    /// Collected and target amounts of the collectable resource that activates the part.
    /// </summary>
    public void GetPartResources(int partIndex, out float collected, out float target)
    {
        collected = 0f;
        target = 0f;
        PortalSettings.Part part = GetPartSettings(partIndex);
        if (part == null || player == null)
        {
            return;
        }
        collected = GameResources.GetCollectableResource(player.resources.collectableResources, part.resourceType);
        target = GameResources.GetCollectableResource(player.resources.collectableResourcesTarget, part.resourceType);
    }

    public void GetPopulation(out float current, out float target)
    {
        current = 0f;
        target = 0f;
        if (player == null)
        {
            return;
        }
        current = player.resources.population;
        target = player.resources.populationTarget;
    }

    /// <summary>
    /// Whether the research of the part to construct next is done; false once all are constructed.
    /// </summary>
    public bool IsNextStageResearched()
    {
        if (constructionFinished)
        {
            return false;
        }
        return GetStaticStageState(_partsConstructed + 1) == EStageState.Researched;
    }

    /// <summary>
    /// State of a stage of this bridge, stage counted from 1.
    /// </summary>
    public EStageState GetStageState(int stage)
    {
        int partIndex = stage - 1;
        if (IsPartActivated(partIndex))
        {
            return EStageState.Activated;
        }
        if (0 <= partIndex && partIndex < _partsConstructed)
        {
            return EStageState.MiningResources;
        }
        if (partIndex == _partsConstructed && partIndex < partsCount && (constructing || _partCostPaid.AnyBiggerThan(UsableResources.zero)))
        {
            return EStageState.Constructing;
        }
        return GetStaticStageState(stage);
    }

    /// <summary>
    /// State of a stage while no bridge exists: the state of its research, stage counted from 1.
    /// </summary>
    public static EStageState GetStaticStageState(int stage)
    {
        if (stage < 1 || stage > STAGE_RESEARCH.Length || !GameLogic.instanceExists)
        {
            return EStageState.NotResearched;
        }
        ResearchManager researchManager = GameLogic.instance.ResearchManager;
        if (researchManager == null)
        {
            return EStageState.NotResearched;
        }
        ResearchNode node = researchManager.GetResearchNode(STAGE_RESEARCH[stage - 1]);
        if (node == null)
        {
            return EStageState.NotResearched;
        }
        switch (node.State)
        {
            case EResearchState.Researched:
                return EStageState.Researched;
            case EResearchState.Researching:
                return EStageState.Researching;
            default:
                return EStageState.NotResearched;
        }
    }

    public EStellarGateState GetStellarGateState()
    {
        if (_portalActive)
        {
            return EStellarGateState.Activated;
        }
        if (areAllStagesActive)
        {
            if (!isPopulationTargetReached)
            {
                return EStellarGateState.PopulationGrowth;
            }
            if (!isCreatureCaptureComplete)
            {
                return EStellarGateState.CreatureCapture;
            }
            return EStellarGateState.Ready;
        }
        if (constructionFinished && partsCount > 0)
        {
            return EStellarGateState.MiningResources;
        }
        if (constructionStarted || constructing)
        {
            return EStellarGateState.Constructing;
        }
        return GetStaticStellarGateState();
    }

    /// <summary>
    /// State of the bridge while none exists: the state of the first stage's research.
    /// </summary>
    public static EStellarGateState GetStaticStellarGateState()
    {
        switch (GetStaticStageState(1))
        {
            case EStageState.Researched:
                return EStellarGateState.Researched;
            case EStageState.Researching:
                return EStellarGateState.Researching;
            default:
                return EStellarGateState.NotResearched;
        }
    }

    /// <summary>
    /// Seconds the part takes to be paid the given amount at its construction speed (faster with
    /// the super user's fast construction).
    /// </summary>
    private float TimeFor(UsableResources amount, PortalSettings.Part part)
    {
        UsableResources speed = ConstructionSpeed(part);
        float time = 0f;
        if (amount.resourceA > COST_EPSILON && speed.resourceA > 0f)
        {
            time = Mathf.Max(time, amount.resourceA / speed.resourceA);
        }
        if (amount.resourceB > COST_EPSILON && speed.resourceB > 0f)
        {
            time = Mathf.Max(time, amount.resourceB / speed.resourceB);
        }
        if (amount.resourceC > COST_EPSILON && speed.resourceC > 0f)
        {
            time = Mathf.Max(time, amount.resourceC / speed.resourceC);
        }
        return time;
    }

    private UsableResources ConstructionSpeed(PortalSettings.Part part)
    {
        UsableResources speed = part.constructionSpeedPerSec;
        if (player != null && player.structures != null && player.structures.UseFastPortalPartConstructionTime && part.constructionTime > FAST_PART_CONSTRUCTION_TIME)
        {
            speed = speed * (part.constructionTime / FAST_PART_CONSTRUCTION_TIME);
        }
        return speed;
    }

    #endregion

    #region Construction

    public void EnableConstruction()
    {
        if (_constructionEnabled)
        {
            return;
        }
        _constructionEnabled = true;
        ResetMissingResourcesAlert();
        UpdateConstructionRegistration();
        RefreshActionStates();
        RefreshStageStates(true);
    }

    public void DisableConstruction()
    {
        if (!_constructionEnabled)
        {
            return;
        }
        _constructionEnabled = false;
        SetPausedInsufficientResources(false, false);
        UpdateConstructionRegistration();
        RefreshActionStates();
        RefreshStageStates(true);
    }

    /// <summary>
    /// Called by GameLogic with the play time since the last call: runs the construction manager,
    /// which advances the construction of this bridge.
    /// </summary>
    public void UpdateConstructionManager(float deltaTime)
    {
        _constructionManager.Update(deltaTime);
    }

    /// <summary>
    /// One construction step of deltaTime seconds (PortalConstructionProducer). The step's share of
    /// the part's cost is taken from the player at once or not at all; without enough resources the
    /// construction waits and the player is told, at most once every missingResourcesAlertTime
    /// seconds.
    /// </summary>
    public void UpdatePortal(float deltaTime)
    {
        if (!constructing)
        {
            SetPausedInsufficientResources(false, false);
            RefreshStageStates(true);
            return;
        }

        PortalSettings.Part part = parts[_partsConstructed];
        UsableResources costLeft = partConstructionCostLeft;
        UsableResources step = UsableResources.EachMin(costLeft, ConstructionSpeed(part) * deltaTime);

        if (player.resources.RequestUsableResources(step))
        {
            SetPausedInsufficientResources(false, false);
            ResetMissingResourcesAlert();
            _partCostPaid += step;

            UsableResources left = costLeft - step;
            if (left.resourceA <= COST_EPSILON && left.resourceB <= COST_EPSILON && left.resourceC <= COST_EPSILON)
            {
                PartConstructed();
            }
            else
            {
                RefreshStageStates(true);
            }

            if (OnConstructionUpdated != null)
            {
                OnConstructionUpdated(this);
            }
        }
        else
        {
            UsableResources available = player.resources.usableResources;
            SetPausedInsufficientResources(available.resourceA < step.resourceA, available.resourceB < step.resourceB);

            _missingResourcesTime += deltaTime;
            int alertTime = portalSettings != null ? portalSettings.missingResourcesAlertTime : 0;
            if (_missingResourcesTime >= alertTime)
            {
                _missingResourcesTime = 0f;
                if (MessageManager.instanceExists)
                {
                    MessageManager.instance.AddMessage(I2.Loc.ScriptLocalization.Get("Alerts/StellarBridgeSuspendedHeader"),
                        I2.Loc.ScriptLocalization.Get("Alerts/StellarBridgeSuspendedResourcesBody"), gameObject, part.icon);
                }
            }
        }
    }

    private void SetPausedInsufficientResources(bool pausedA, bool pausedB)
    {
        if (_pausedInsufficientResourceA != pausedA)
        {
            _pausedInsufficientResourceA = pausedA;
            if (OnPausedInsufficientResourcesChanged != null)
            {
                OnPausedInsufficientResourcesChanged(GameResources.ResourceType.UsableResourceA, pausedA);
            }
        }
        if (_pausedInsufficientResourceB != pausedB)
        {
            _pausedInsufficientResourceB = pausedB;
            if (OnPausedInsufficientResourcesChanged != null)
            {
                OnPausedInsufficientResourcesChanged(GameResources.ResourceType.UsableResourceB, pausedB);
            }
        }
    }

    /// <summary>
    /// After a paid step or a resume, the next shortage is reported at once.
    /// </summary>
    private void ResetMissingResourcesAlert()
    {
        if (portalSettings != null)
        {
            _missingResourcesTime = portalSettings.missingResourcesAlertTime;
        }
    }

    private void PartConstructed()
    {
        int partIndex = _partsConstructed;
        _partsConstructed++;
        _partCostPaid = UsableResources.zero;

        RefreshPartModels();
        PlaySound(StageCompleteSound(partIndex));

        if (OnPartConstructed != null)
        {
            OnPartConstructed(this);
        }

        if (constructionFinished)
        {
            SetPausedInsufficientResources(false, false);
            UpdateConstructionRegistration();
            if (OnStellarBridgeAllPartsConstructed != null)
            {
                OnStellarBridgeAllPartsConstructed();
            }
        }

        RefreshPartsActivation();
        RefreshStageStates(true);
        RefreshActionStates();
    }

    /// <summary>
    /// The bridge is in its construction manager while parts are left to construct and it lives.
    /// </summary>
    private void UpdateConstructionRegistration()
    {
        bool register = !constructionFinished && IsAlive() && !isBeingPrinted;
        if (register && !_registeredInConstructionManager)
        {
            _constructionManager.RegisterProducer(this);
            _registeredInConstructionManager = true;
        }
        else if (!register && _registeredInConstructionManager)
        {
            _constructionManager.DeregisterProducer(this);
            _registeredInConstructionManager = false;
        }
    }

    private void RefreshPartModels()
    {
        if (_partModels == null)
        {
            return;
        }
        for (int i = 0; i < _partModels.Length; i++)
        {
            if (_partModels[i] != null)
            {
                bool show = i < _partsConstructed;
                if (_partModels[i].activeSelf != show)
                {
                    _partModels[i].SetActive(show);
                }
            }
        }
    }

    #endregion

    #region Activation

    /// <summary>
    /// Activates every constructed part whose collectable resource reached its target.
    /// </summary>
    private void RefreshPartsActivation()
    {
        if (player == null)
        {
            return;
        }
        EnsurePartActivatedArray();
        bool anyActivated = false;
        for (int i = 0; i < _partsConstructed && i < partsCount; i++)
        {
            if (!_partActivated[i] && player.resources.IsCollectableResourceTargetReached(parts[i].resourceType))
            {
                _partActivated[i] = true;
                anyActivated = true;
                PlaySound(StagePoweredSound(i));
            }
        }
        if (anyActivated)
        {
            if (areAllStagesActive && portalSettings != null)
            {
                PlaySound(portalSettings.stagePoweredSound);
            }
            RefreshStageStates(true);
            RefreshActionStates();
        }
    }

    private void EnsurePartActivatedArray()
    {
        if (_partActivated == null || _partActivated.Length != partsCount)
        {
            bool[] partActivated = new bool[partsCount];
            if (_partActivated != null)
            {
                Array.Copy(_partActivated, partActivated, Mathf.Min(_partActivated.Length, partActivated.Length));
            }
            _partActivated = partActivated;
        }
    }

    private void PlayerResources_collectableResourcesChanged(PlayerResources resources, CollectableResources collectableResources)
    {
        RefreshPartsActivation();
    }

    /// <summary>
    /// The bridge can be initiated once every stage is active, the population target is reached
    /// and the creatures are captured, while it stands working.
    /// </summary>
    public bool CanActivatePortal()
    {
        return !_portalActive && IsAlive() && isOperational && areAllStagesActive && isPopulationTargetReached && isCreatureCaptureComplete;
    }

    /// <summary>
    /// Initiates the bridge: it takes its activated influences, and the final battle countdown
    /// starts.
    /// </summary>
    public void ActivatePortal()
    {
        if (!CanActivatePortal())
        {
            return;
        }

        _portalActive = true;
        _activeMaxCountdown = portalSettings != null ? portalSettings.activeCountdown : 0f;
        _activeCountdown = _activeMaxCountdown;

        AddActivatedInfluences();
        if (portalSettings != null)
        {
            PlaySound(portalSettings.portaActiveSound);
        }
        RefreshActionStates();

        if (OnActivated != null)
        {
            OnActivated(this);
        }
        if (OnActiveCountdownUpdated != null)
        {
            OnActiveCountdownUpdated(this);
        }
    }

    private void AddActivatedInfluences()
    {
        PortalSettings settings = portalSettings;
        StructureInfluences influences = GetComponent<StructureInfluences>();
        if (settings == null || influences == null)
        {
            return;
        }
        foreach (var type in settings.activatedEssentialInfluencesIn.Concat(settings.activatedNonessentialInfluencesIn))
        {
            if (!influences.HasInflueceIn(type))
            {
                influences.AddInfluenceIn(type);
            }
        }
        foreach (var influenceOut in settings.activatedInfluencesOut)
        {
            if (!influences.HasInflueceOut(influenceOut.type))
            {
                influences.AddInfluenceOut(influenceOut.type, influenceOut.radius, influenceOut.fullOverlap, influenceOut.influenceSelf);
            }
        }
    }

    /// <summary>
    /// Called when the outro begins: nothing can destroy the bridge any more.
    /// </summary>
    public void MakeInvulnerable()
    {
        _invulnerable = true;
        Health health = GetComponent<Health>();
        if (health != null)
        {
            health.isInvulnerable = true;
        }
    }

    private void Update()
    {
        if (GameLogic.isLoadingSaving)
        {
            return;
        }
        if (_portalActive && _activeCountdown > 0f)
        {
            _activeCountdown = Mathf.Max(0f, _activeCountdown - Time.deltaTime);
            if (OnActiveCountdownUpdated != null)
            {
                OnActiveCountdownUpdated(this);
            }
        }
    }

    #endregion

    #region Stage states

    /// <summary>
    /// Recomputes the state of every stage and, with notify, reports the ones that changed.
    /// </summary>
    private void RefreshStageStates(bool notify)
    {
        int count = Mathf.Max(partsCount, STAGE_RESEARCH.Length);
        if (_lastStageStates == null || _lastStageStates.Length != count)
        {
            _lastStageStates = new EStageState[count];
            for (int i = 0; i < count; i++)
            {
                _lastStageStates[i] = GetStageState(i + 1);
            }
            return;
        }
        for (int i = 0; i < count; i++)
        {
            EStageState state = GetStageState(i + 1);
            if (_lastStageStates[i] != state)
            {
                _lastStageStates[i] = state;
                if (notify && OnStageStateChanged != null)
                {
                    OnStageStateChanged(i, state);
                }
            }
        }
    }

    private string StageCompleteSound(int partIndex)
    {
        PortalSettings settings = portalSettings;
        if (settings == null)
        {
            return null;
        }
        switch (partIndex)
        {
            case 0: return settings.stage1CompleteSound;
            case 1: return settings.stage2CompleteSound;
            case 2: return settings.stage3CompleteSound;
            case 3: return settings.stage4CompleteSound;
        }
        return null;
    }

    private string StagePoweredSound(int partIndex)
    {
        PortalSettings settings = portalSettings;
        if (settings == null)
        {
            return null;
        }
        switch (partIndex)
        {
            case 0: return settings.stage1PoweredSound;
            case 1: return settings.stage2PoweredSound;
            case 2: return settings.stage3PoweredSound;
            case 3: return settings.stage4PoweredSound;
        }
        return null;
    }

    private void PlaySound(string soundName)
    {
        if (!string.IsNullOrEmpty(soundName) && AL.SoundManager.SoundManager.instanceExists)
        {
            AL.SoundManager.SoundManager.instance.PlaySoundEffect(soundName, transform.position);
        }
    }

    #endregion

    #region Structure

    public override void Init(bool gameLoading, Player player, NavigationManager navigationManager, SectorManager sectorManager, StructureSettings settings, bool isBeingPrinted)
    {
        _parts = null;
        base.Init(gameLoading, player, navigationManager, sectorManager, settings, isBeingPrinted);

        EnsurePartActivatedArray();
        SubscribeToResources();
        if (!gameLoading)
        {
            ResetMissingResourcesAlert();
            RefreshPartModels();
            UpdateConstructionRegistration();
            RefreshPartsActivation();
            RefreshStageStates(false);
            RefreshActionStates();
        }
    }

    private void SubscribeToResources()
    {
        if (!_subscribedToResources && player != null && player.resources != null)
        {
            player.resources.collectableResourcesChanged += PlayerResources_collectableResourcesChanged;
            _subscribedToResources = true;
        }
    }

    private void UnsubscribeFromResources()
    {
        if (_subscribedToResources && player != null && player.resources != null)
        {
            player.resources.collectableResourcesChanged -= PlayerResources_collectableResourcesChanged;
        }
        _subscribedToResources = false;
    }

    protected override void OnPrintedInternal()
    {
        base.OnPrintedInternal();
        UpdateConstructionRegistration();
        RefreshPartsActivation();
        RefreshStageStates(true);
        RefreshActionStates();
    }

    /// <summary>
    /// Once construction has started the bridge can't be moved.
    /// </summary>
    public override ECanLiftReason CanLiftReason()
    {
        ECanLiftReason reason = base.CanLiftReason();
        if (constructionStarted || _portalActive)
        {
            reason |= ECanLiftReason.PortalConstructionStarted;
        }
        return reason;
    }

    /// <summary>
    /// Pause and resume switch the construction while parts are left to construct.
    /// </summary>
    public override void RefreshActionStates()
    {
        if (actionStates != null)
        {
            if (!IsAlive() || isBeingPrinted || constructionFinished)
            {
                actionStates[(int)EAction.Pause] = ActState.Hidden;
                actionStates[(int)EAction.Resume] = ActState.Hidden;
            }
            else if (_constructionEnabled)
            {
                actionStates[(int)EAction.Pause] = ActState.Enabled;
                actionStates[(int)EAction.Resume] = ActState.Hidden;
            }
            else
            {
                actionStates[(int)EAction.Pause] = ActState.Hidden;
                actionStates[(int)EAction.Resume] = ActState.Enabled;
            }
        }
        base.RefreshActionStates();
    }

    protected override void OnIsOperationalChanged(bool isOperational)
    {
        base.OnIsOperationalChanged(isOperational);
        RefreshStageStates(true);
    }

    protected override void OnDied()
    {
        base.OnDied();
        UpdateConstructionRegistration();
        UnsubscribeFromResources();
    }

    protected override void OnDestroy()
    {
        UnsubscribeFromResources();
        if (_registeredInConstructionManager)
        {
            _constructionManager.DeregisterProducer(this);
            _registeredInConstructionManager = false;
        }
        base.OnDestroy();
    }

    #endregion

    #region Save / Load

    protected override void DoSaveGame(ISaveLoadContext ctx)
    {
        base.DoSaveGame(ctx);
        ctx.Custom("_partsConstructed", _partsConstructed);
        ctx.Custom("_partCostPaid", _partCostPaid);
        ctx.Custom("_constructionEnabled", _constructionEnabled);
        ctx.Custom("_partActivated", _partActivated);
        ctx.Custom("_portalActive", _portalActive);
        ctx.Custom("_activeCountdown", _activeCountdown);
        ctx.Custom("_activeMaxCountdown", _activeMaxCountdown);
        ctx.Custom("_missingResourcesTime", _missingResourcesTime);
        ctx.Custom("_invulnerable", _invulnerable);
    }

    protected override void DoLoadGame(ISaveLoadContext ctx)
    {
        base.DoLoadGame(ctx);
        _partsConstructed = (int)ctx.Custom("_partsConstructed");
        _partCostPaid = (UsableResources)ctx.Custom("_partCostPaid");
        _constructionEnabled = (bool)ctx.Custom("_constructionEnabled");
        _partActivated = (bool[])ctx.Custom("_partActivated", _partActivated);
        _portalActive = (bool)ctx.Custom("_portalActive");
        _activeCountdown = (float)ctx.Custom("_activeCountdown");
        _activeMaxCountdown = (float)ctx.Custom("_activeMaxCountdown");
        _missingResourcesTime = (float)ctx.Custom("_missingResourcesTime");
        _invulnerable = (bool)ctx.Custom("_invulnerable");
    }

    protected override void DoOnLoadFinished()
    {
        base.DoOnLoadFinished();
        EnsurePartActivatedArray();
        SubscribeToResources();
        if (_invulnerable)
        {
            MakeInvulnerable();
        }
        RefreshPartModels();
        UpdateConstructionRegistration();
        RefreshPartsActivation();
        RefreshStageStates(false);
    }

    #endregion
}
