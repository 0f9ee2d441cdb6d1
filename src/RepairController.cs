/*
 * Heals nearby structures over time and charges the player resources in proportion to each
 * structure's print cost. StartRepair and StartRepairAll put structures into structuresToRepair
 * and register this building with the player as a repair producer. Produce is then called with a
 * frame delta. It splits or focuses the heal according to repairStrategy, scales it down to what
 * the player can afford, adds or removes beam targets on the active emitter manager, and keeps one
 * looping sound. It drops entries that go unrepaired for repairStopTime. List changes set a dirty
 * flag that NotifyIfStructuresToRepairChanged turns into events, so a batch of changes raises each
 * event once. Upgrade switches to the upgraded rate and emitter manager when the FixycoilUpgrade
 * research completes.
 */
using AL.SoundManager;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RepairController : BuildingController
{
    /// <summary>
    /// Health restored per second before the upgrade, copied from repairSettings in Init;
    /// repairPerSecUpgraded is used instead once IsUpgraded is true.
    /// </summary>
    public float repairPerSec { get; private set; }
    public float repairPerSecUpgraded { get; private set; }

    [SerializeField]
    private CurveEmitterManager curveEmitterManager;
    [SerializeField]
    private CurveEmitterManager upgradedCurveEmitterManager;

    /// <summary>
    /// Set to true only by Upgrade and restored on load; it selects both the repair rate and which
    /// emitter manager draws the beams.
    /// </summary>
    public bool IsUpgraded { get; private set; }

    public float currentRepairPerSec
    {
        get
        {
            return IsUpgraded ? repairPerSecUpgraded : repairPerSec;
        }
    }

    public RepairSettings repairSettings { get { return settings as RepairSettings; } }
    /// <summary>
    /// A deferred LINQ projection over the live list, so listeners see the current contents when
    /// they enumerate, and the list must not change while they do.
    /// </summary>
    public System.Collections.Generic.IEnumerable<StructureController> StructuresBeingRepairedEnumerable { get { return structuresToRepair.Select(x => { return x.structure; }); } }
    public int structuresBeingRepairedCount { get { return structuresToRepair.Count; } }

    public event System.Action<RepairController, bool> OnIsUpgradedChanged;
    public event System.Action<RepairController, int> OnStructuresBeingRepairedCountChanged;
    public event System.Action<RepairController, System.Collections.Generic.IEnumerable<StructureController>> OnStructuresBeingRepairedEnumerableChanged;

    /// <summary>
    /// A value type, so every change to a copy taken from the list must be written back with
    /// structuresToRepair[i] = ... or it is lost. effectEmitting records whether a beam target was
    /// added for the structure, and lastRepairTime is the play time of its last successful heal or
    /// of its registration.
    /// </summary>
    private struct RegisteredStructureData
    {
        public StructureController structure;
        public bool effectEmitting;
        public float lastRepairTime;
    }

    /// <summary>
    /// This default is replaced by the settings value in Init.
    /// </summary>
    private RepairSettings.RepairStrategy repairStrategy = RepairSettings.RepairStrategy.WirelessAll;
    private List<RegisteredStructureData> structuresToRepair = new List<RegisteredStructureData>();

    /// <summary>
    /// Dirty flag set by add and remove and cleared by NotifyIfStructuresToRepairChanged, so
    /// several changes raise one pair of events.
    /// </summary>
    private bool _structuresToRepairChanged;
    /// <summary>
    /// Mirrors whether this building is registered with the player as a repair producer, so
    /// RegisterProducing and DeregisterProducing call the player only on a real change.
    /// </summary>
    private bool _isProducing;
    private CurveEmitterManager currentCurveEmitterManager { get { return IsUpgraded ? upgradedCurveEmitterManager : curveEmitterManager; } }

    /// <summary>
    /// The looping repair sound; null when it is not playing, which StartActiveSound uses to avoid
    /// starting a second one.
    /// </summary>
    private AudioSource _ActiveAudioSource;


    /// <summary>
    /// Fix is enabled only while the building is operational and the player's usable resources pass
    /// AAndBBiggerOrEqual(1f). Both Fix and Remove are disabled while it is not operational.
    /// </summary>
    public override void RefreshActionStates()
    {
        if (isOperational)
        {
            if (player.resources.usableResources.AAndBBiggerOrEqual(1f))
                actionStates[(int)BuildingAction.Fix] = StructureController.ActState.Enabled;
            else
                actionStates[(int)BuildingAction.Fix] = StructureController.ActState.Disabled;

            // remove button
            actionStates[(int)BuildingAction.Remove] = StructureController.ActState.Enabled;
        }
        else
        {
            actionStates[(int)BuildingAction.Fix] = StructureController.ActState.Disabled;
            actionStates[(int)BuildingAction.Remove] = StructureController.ActState.Disabled;
        }

        base.RefreshActionStates();
    }

    protected override void Awake()
    {
        if (awaked)
            return;

        base.Awake();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Stops the looping sound so it does not outlive the building.
        StopActiveSound();
    }

    public override void Init(bool gameLoading, Player player, NavigationManager navigationManager, SectorManager sectorManager, StructureSettings settings, bool isBeingPrinted)
    {
        base.Init(gameLoading, player, navigationManager, sectorManager, settings, isBeingPrinted);

        repairStrategy = repairSettings.repairStrategy;
        repairPerSec = repairSettings.repairPerSec;
        repairPerSecUpgraded = repairSettings.repairPerSecUpgraded;

        // When a game is loading, the upgrade subscription is made in DoOnLoadFinished instead,
        // and only if the building is not already upgraded.
        if (!gameLoading)
        {
            // upgrade fixycoils
            if (player.researchManager.IsResearchComplete(EResearch.FixycoilUpgrade))
                Upgrade();
            else
                player.researchManager.RegisterOnResearchCompletedHandler(EResearch.FixycoilUpgrade, ResearchManager_OnResearchCompleted);
        }
    }

    /// <summary>
    /// Called once per update for each registered producer. It heals the listed structures, charges
    /// the cost, updates beams, and times out idle entries. It deregisters itself once the list is
    /// empty.
    /// </summary>
    public void Produce(float deltaTime)
    {
        if (0 < structuresToRepair.Count)
        {
            float repairStopTime = repairSettings.repairStopTime;
            float curTime = (float)GameLogic.instance.playTime;
            float repairRatePerStructure;
            switch (repairStrategy)
            {
                // PhysicalOnly does no wireless healing: it stops production but leaves the list
                // untouched.
                case RepairSettings.RepairStrategy.PhysicalOnly:
                    DeregisterProducing();
                    return;
                case RepairSettings.RepairStrategy.WirelessFirst:
                    // WirelessFirst gives the whole frame's budget to the first entry only,
                    // because the loop breaks after one pass.
                    repairRatePerStructure = currentRepairPerSec * deltaTime;
                    break;
                case RepairSettings.RepairStrategy.WirelessAll:
                    // WirelessAll splits the budget evenly. For example, at 10 per second, a 0.1 s
                    // frame and 4 structures, each gets 0.25 health.
                    repairRatePerStructure = currentRepairPerSec * deltaTime / structuresToRepair.Count;
                    break;
                default:
                    DeregisterProducing();
                    return;
            }
            // i advances only when the entry at i is kept. After a removal, the same index already
            // holds the next entry.
            for (int i = 0; i < structuresToRepair.Count;)
            {
                RegisteredStructureData registeredStructure = structuresToRepair[i];
                bool continueRepair = true;
                bool repaired = false;

                if (registeredStructure.structure.canBeRepaired)
                {
                    // The gain is capped at the missing health. A structure at full health gets 0
                    // gain and so costs nothing.
                    float repairGain = Mathf.Min(repairRatePerStructure, registeredStructure.structure.MaxHealthValue() - registeredStructure.structure.HealthValue());
                    float repairBuildTimeRatio = repairGain / registeredStructure.structure.MaxHealthValue();
                    // The cost is print cost times repairPrintCostTakeRatio times the fraction of
                    // max health restored. For example, a print cost A of 100, a ratio of 0.5 and
                    // a gain of 5 on max health 200 gives 100 × 0.5 × 0.025 = 1.25 A.
                    UsableResources resourceCost = registeredStructure.structure.structureSettings.printCost * registeredStructure.structure.structureSettings.commonStructureSettings.repairPrintCostTakeRatio * repairBuildTimeRatio;

                    UsableResources playerResources = player.resources.usableResources;

                    // rateScale becomes the smallest affordable fraction over the three resources.
                    // For example, a cost of 2 A with 1 A held gives 0.5, and both the cost and
                    // the gain are halved.
                    float rateScale = 1f;
                    if (playerResources.resourceA < resourceCost.resourceA)
                        rateScale = Mathf.Min(rateScale, playerResources.resourceA / resourceCost.resourceA);
                    if (playerResources.resourceB < resourceCost.resourceB)
                        rateScale = Mathf.Min(rateScale, playerResources.resourceB / resourceCost.resourceB);
                    if (playerResources.resourceC < resourceCost.resourceC)
                        rateScale = Mathf.Min(rateScale, playerResources.resourceC / resourceCost.resourceC);

                    if (rateScale < 1f)
                    {
                        resourceCost *= rateScale;
                        repairGain *= rateScale;

                        resourceCost = UsableResources.EachMin(resourceCost, playerResources);
                    }

                    // A rateScale of 0 means a needed resource is empty. That case, and a refused
                    // request, both count as not repaired.
                    if (0f < rateScale && player.resources.RequestUsableResources(resourceCost))
                    {
                        repaired = true;

                        registeredStructure.structure.Heal(repairGain);
                        // If the list no longer holds this structure at index i after Heal, the
                        // bookkeeping below is skipped and i is not advanced, so the entry now at
                        // i is handled next.
                        continueRepair = i < structuresToRepair.Count && registeredStructure.structure == structuresToRepair[i].structure;
                    }
                }

                if (continueRepair)
                {
                    if (repaired)
                    {
                        registeredStructure.lastRepairTime = curTime;
                        if (!registeredStructure.effectEmitting)
                        {
                            CurveEmitterAddTarget(registeredStructure.structure);
                            registeredStructure.effectEmitting = true;
                        }
                        // Writes the updated struct copy back into the list.
                        structuresToRepair[i] = registeredStructure;

                        ++i;
                    }
                    else
                    {
                        // While unrepaired, the beam is removed but the entry is kept until
                        // repairStopTime has passed since its last heal. With a stop time of 3 and
                        // a last heal at 10, it is still kept at 12.5 and removed at 13.
                        if (registeredStructure.effectEmitting)
                        {
                            CurveEmitterRemoveTarget(registeredStructure.structure);
                            registeredStructure.effectEmitting = false;
                            structuresToRepair[i] = registeredStructure;
                        }
                        if (curTime < registeredStructure.lastRepairTime + repairStopTime)
                            ++i;
                        else
                            RemoveStructureToRepairAt(i);
                    }
                }

                // Only the first entry is processed, whether it was healed, kept or removed.
                if (repairStrategy == RepairSettings.RepairStrategy.WirelessFirst)    // only repair one
                    break;
            }
        }

        // One notification per frame, and deregistering on an empty list stops further Produce
        // calls until StartRepair registers again.
        NotifyIfStructuresToRepairChanged();
        if (structuresToRepair.Count == 0)
            DeregisterProducing();
    }



    /// <summary>
    /// Public entry points that raise the change events at once; the private overloads let batch
    /// callers notify only once.
    /// </summary>
    public void StartRepair(StructureController structure)
    {
        StartRepair(structure, true);
    }

    public void StopRepair(StructureController structure)
    {
        StopRepair(structure, true);
    }

    /// <summary>
    /// Adds every nearby structure this building influences for repair, then raises the change
    /// events once for the whole batch.
    /// </summary>
    public void StartRepairAll()
    {
        if (!isOperational)
            return;

        IEnumerable<StructureController> nearbyControllers = NearbyStructuresInfluencedBy(StructureInfluenceType.Repair);
        foreach (var structure in nearbyControllers)
        {
            StartRepair(structure, false);
        }

        NotifyIfStructuresToRepairChanged();
    }

    /// <summary>
    /// Removes from the end so no entries shift. The loop ends early if a removal leaves the count
    /// unchanged, and Clear then drops whatever remains without deregistering it from its
    /// structure.
    /// </summary>
    public void StopRepairAll()
    {
        int prevStructuresCount = structuresToRepair.Count;
        while (0 < structuresToRepair.Count)
        {
            RemoveStructureToRepairAt(structuresToRepair.Count - 1);
            if (prevStructuresCount == structuresToRepair.Count)
                break;
            else
                prevStructuresCount = structuresToRepair.Count;
        }
        structuresToRepair.Clear();

        // Clears every beam on the active manager, including any that removals left behind.
        currentCurveEmitterManager.ClearTargets();

        DeregisterProducing();
        
        NotifyIfStructuresToRepairChanged();
    }

    /// <summary>
    /// Runs once. It clears the old manager's beams and resets effectEmitting, so the next
    /// successful heal adds each target to the upgraded manager.
    /// </summary>
    public void Upgrade()
    {
        if (!IsUpgraded)
        {
            curveEmitterManager.ClearTargets();

            IsUpgraded = true;
            for (int i = 0; i < structuresToRepair.Count; ++i)
            {
                RegisteredStructureData registeredStructure = structuresToRepair[i];
                registeredStructure.effectEmitting = false;
                structuresToRepair[i] = registeredStructure;
            }

            if (OnIsUpgradedChanged != null)
                OnIsUpgradedChanged(this, IsUpgraded);
        }
    }

    private void RegisterProducing()
    {
        if (!_isProducing)
        {
            _isProducing = true;
            player.RegisterRepairProducer(this);
        }
    }

    private void DeregisterProducing()
    {
        if (_isProducing)
        {
            _isProducing = false;
            player.DeregisterRepairProducer(this);
        }
    }

    /// <summary>
    /// Adds only a repairable structure that this building influences for repair and that is not
    /// yet listed. It does nothing while the building is not operational.
    /// </summary>
    void StartRepair(StructureController structure, bool notifyChange)
    {
        if (!isOperational)
            return;

        if (structure.canBeRepaired
            && IsInfluencingWith(StructureInfluenceType.Repair, structure)
            && !structuresToRepair.Exists(x => { return x.structure == structure; }))
        {
            AddStructureToRepair(structure);

            RegisterProducing();
        }

        if (notifyChange)
            NotifyIfStructuresToRepairChanged();
    }

    /// <summary>
    /// Removes the first matching entry found by a linear search. An unlisted structure is ignored
    /// apart from the optional notification.
    /// </summary>
    public void StopRepair(StructureController structure, bool notifyChange)
    {
        int foundRepairStructureIndex = -1;
        for (int i = 0; i < structuresToRepair.Count; i++)
        {
            if (structuresToRepair[i].structure == structure)
            {
                foundRepairStructureIndex = i;
                break;
            }
        }

        if (0 <= foundRepairStructureIndex)
            RemoveStructureToRepairAt(foundRepairStructureIndex);

        if (notifyChange)
            NotifyIfStructuresToRepairChanged();
    }

    /// <summary>
    /// lastRepairTime starts at the current play time, which gives a new entry a full
    /// repairStopTime grace period before it can time out. Its beam is added on its first
    /// successful heal.
    /// </summary>
    void AddStructureToRepair(StructureController structure)
    {
        if (!structuresToRepair.Exists(x => { return x.structure == structure; }))
        {
            RegisteredStructureData registeredStructure;
            registeredStructure.structure = structure;
            registeredStructure.effectEmitting = false;
            registeredStructure.lastRepairTime = (float)GameLogic.instance.playTime;

            structuresToRepair.Add(registeredStructure);
            _structuresToRepairChanged = true;

            structure.RegisterBeingRepairedBy(this);
        }
    }

    void RemoveStructureToRepairAt(int index)
    {
        RegisteredStructureData registeredStructure = structuresToRepair[index];
        structuresToRepair.RemoveAt(index);
        _structuresToRepairChanged = true;

        // Under WirelessFirst only index 0 is ever healed and given a beam, so only that index
        // removes one. PhysicalOnly never adds beams.
        switch (repairStrategy)
        {
            case RepairSettings.RepairStrategy.WirelessFirst:
                if (index == 0)
                    CurveEmitterRemoveTarget(registeredStructure.structure);
                break;
            case RepairSettings.RepairStrategy.WirelessAll:
                CurveEmitterRemoveTarget(registeredStructure.structure);
                break;
        }

        // Tells the structure it is no longer repaired by this building, matching
        // RegisterBeingRepairedBy in AddStructureToRepair.
        registeredStructure.structure.DeregisterBeingRepairedBy(this);
    }

    void CurveEmitterAddTarget(StructureController structure)
    {
        // When the building repairs itself, the beam uses selfHealVerticalScaleRatio instead of 1.
        if (structure != this)  // medpad
            currentCurveEmitterManager.AddTarget(structure.aimTarget.transform, 1f);
        else
            currentCurveEmitterManager.AddTarget(structure.aimTarget.transform, repairSettings.selfHealVerticalScaleRatio);

        // Safe to call on every add, since StartActiveSound starts a sound only when none is
        // playing.
        StartActiveSound();
    }

    void CurveEmitterRemoveTarget(StructureController structure)
    {
        currentCurveEmitterManager.RemoveTarget(structure.aimTarget.transform);

        // The sound stops only when the active manager has no targets left.
        if (currentCurveEmitterManager.targetsCount == 0)
            StopActiveSound();
    }

    void NotifyIfStructuresToRepairChanged()
    {
        if (_structuresToRepairChanged)
        {
            // The flag is cleared before the handlers run, so changes made inside a handler set it
            // again and are reported on the next call.
            _structuresToRepairChanged = false;

            if (OnStructuresBeingRepairedEnumerableChanged != null)
                OnStructuresBeingRepairedEnumerableChanged(this, StructuresBeingRepairedEnumerable);

            if (OnStructuresBeingRepairedCountChanged != null)
                OnStructuresBeingRepairedCountChanged(this, structuresBeingRepairedCount);
        }
    }

    protected override void OnIsOperationalChanged(bool isOperational)
    {
        base.OnIsOperationalChanged(isOperational);

        // Losing operation drops every entry, its beams and the producer registration.
        if (!isOperational)
            StopRepairAll();
    }

    protected override void OnDied()
    {
        // Unsubscribes the upgrade handler registered in Init or in DoOnLoadFinished.
        player.researchManager.DeregisterOnResearchCompletedHandler(EResearch.FixycoilUpgrade, ResearchManager_OnResearchCompleted);

        base.OnDied();
    }

    void StartActiveSound()
    {
        // Plays the looping sound at the building's position, and only if a SoundManager instance
        // exists.
        if (_ActiveAudioSource == null && SoundManager.instanceExists)
            _ActiveAudioSource = SoundManager.instance.PlaySoundEffectReference(((RepairSettings)structureSettings).activeSound, transform.position, true);
    }

    void StopActiveSound()
    {
        if (_ActiveAudioSource != null && SoundManager.instanceExists)
        {
            SoundManager.instance.StopSoundEffect(_ActiveAudioSource);
            _ActiveAudioSource = null;
        }
    }


    void ResearchManager_OnResearchCompleted(EResearch research)
    {
        if (research == EResearch.FixycoilUpgrade)
            Upgrade();
    }



    protected override void DoSaveGame(ISaveLoadContext ctx)
    {
        base.DoSaveGame(ctx);

        // effectEmitting is saved with each entry but reset on load, because emitter targets are
        // not saved.
        ctx.Custom<bool>("IsUpgraded", IsUpgraded);

        ctx.Custom<bool>("_structuresToRepairChanged", _structuresToRepairChanged);
        ctx.Custom<List<RegisteredStructureData>>("structuresToRepair", structuresToRepair);
        ctx.Custom<bool>("_isProducing", _isProducing);
    }

    protected override void DoLoadGame(ISaveLoadContext ctx)
    {
        base.DoLoadGame(ctx);

        IsUpgraded = (bool)ctx.Custom("IsUpgraded");

        _structuresToRepairChanged = (bool)ctx.Custom("_structuresToRepairChanged");
        structuresToRepair = (List<RegisteredStructureData>)ctx.Custom<List<RegisteredStructureData>>("structuresToRepair", structuresToRepair);
        _isProducing = (bool)ctx.Custom("_isProducing");

        // Beams are not restored on load, so every entry is marked as not emitting and Produce
        // re-adds targets on the next heal.
        for (int i = 0; i < structuresToRepair.Count; ++i)
        {
            RegisteredStructureData registeredStructure = structuresToRepair[i];
            registeredStructure.effectEmitting = false;
            structuresToRepair[i] = registeredStructure;
        }
    }

    protected override void DoOnLoadFinished()
    {
        base.DoOnLoadFinished();

        // Registers directly, without going through RegisterProducing; _isProducing already holds
        // its saved value.
        if (0 < structuresToRepair.Count)
            player.RegisterRepairProducer(this);

        // An upgraded building no longer needs the research handler.
        if (!IsUpgraded)
            player.researchManager.RegisterOnResearchCompletedHandler(EResearch.FixycoilUpgrade, ResearchManager_OnResearchCompleted);
    }
}
