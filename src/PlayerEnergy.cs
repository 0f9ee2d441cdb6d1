/*
 * Keeps energy sources and relays as a directed graph and draws pooled node and connection effects
 * for it. The graph's nodes are EnergyRelayData entries and its edges are
 * EnergyRelayConnectionData entries. Structural changes set queue flags and enable the component.
 * Update then runs the queued RecalculateInfluencingRelays and CountRelayChain and disables the
 * component again. Landing a structure links it to its relay or source neighbours, and unlanding
 * unlinks it and returns its effects to the pools. Recalculation walks the graph from sending
 * sources and forces every node it does not reach to stop sending. Visibility is reference
 * counted, and the graph and pending flags go through ISaveLoad.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Implements ISaveLoad so that the graph, the source list and the pending work all survive a save
/// and load.
/// </summary>
public class PlayerEnergy : MonoBehaviour, ISaveLoad
{
    public enum EEnergySourceType
    {
        Main,
        Other,
    }

    /// <summary>
    /// Each structure in this list also gets its own entry in energyRelaysData when AddEnergySource
    /// adds it.
    /// </summary>
    private List<StructureController> _energySources = new List<StructureController>();
    /// <summary>
    /// Holds one node per registered relay or source. Landing uses this dictionary's indexer for
    /// the structure and for every relay or source neighbour, so all of them must be registered
    /// first or KeyNotFoundException is thrown.
    /// </summary>
    private Dictionary<StructureController, EnergyRelayData> energyRelaysData = new Dictionary<StructureController, EnergyRelayData>();


    /// <summary>
    /// Work flags read by Update; setting either flag also requires enabling the component, or the
    /// work waits until something else enables it.
    /// </summary>
    private bool queueInfluencingRecalculation = false;
    private bool queueCountRelayChain = false;
    /// <summary>
    /// This flag is true only while RecalculateInfluencingRelays runs. During that time,
    /// influencing callbacks skip per-node effect updates and do not queue a new recalculation,
    /// because the recalculation refreshes all effects at its end.
    /// </summary>
    private bool recalculatingInfluencingRelays = false;


    public StructureController mainEnergySource { get; private set; } = null;
    public IEnumerable<StructureController> energySources { get { return _energySources; } }

    /// <summary>
    /// Counts nested ShowConnections calls. Effects are visible while the count is above 0, and
    /// HideConnections never lets it go below 0.
    /// </summary>
    private int connectionEffectsShowCount = 0;

    Pool nodeEffectPool = null;
    Pool connectionEffectPool = null;

    /// <summary>
    /// Guards Awake because Init also calls it directly, so it may run twice.
    /// </summary>
    bool awaked;

    void Awake()
    {
        // Disables the component so Update runs only after some method queues work and re-enables
        // it.
        if (awaked) return;
        awaked = true;
        base.enabled = false;
    }

    public void Init(CommonInfluencesSettings influencesSettings)
    {
        Awake();
        // Both pools are fetched per scene by prefab. Init must run before any landing, showing or
        // loading, because those paths take instances from these pools.
        nodeEffectPool = PoolManager.instance.GetPool(gameObject.scene, influencesSettings.energyRelayNodeEffectPrefab.gameObject);
        connectionEffectPool = PoolManager.instance.GetPool(gameObject.scene, influencesSettings.energyRelayConnectionEffectPrefab.gameObject);
    }

    void Update()
    {
        // While loading or saving, the flags stay set and the component stays enabled, so the
        // queued work runs on the first frame afterwards.
        if (GameLogic.isLoadingSaving)
            return;

        // Recalculation runs before counting, so the chain count already excludes any relays that
        // the recalculation forced to stop sending.
        if (queueInfluencingRecalculation)
        {
            queueInfluencingRecalculation = false;
            RecalculateInfluencingRelays();
        }

        if (queueCountRelayChain)
        {
            queueCountRelayChain = false;
            CountRelayChain();
        }

        // Both flags were cleared above, so the component stays enabled only if a call made during
        // this frame queued work again.
        if(!queueInfluencingRecalculation && !queueCountRelayChain)
        {
            base.enabled = false;
            return;
        }
    }

    /// <summary>
    /// Adding the same structure twice does nothing. Passing Main makes the structure the main
    /// source, and the last Main added wins. Both passes are queued because a new source can change
    /// reachability.
    /// </summary>
    public void AddEnergySource(StructureController structure, EEnergySourceType type = EEnergySourceType.Other)
    {
        if (!_energySources.Contains(structure))
        {
            _energySources.Add(structure);
            if (type == EEnergySourceType.Main)
                mainEnergySource = structure;

            energyRelaysData.Add(structure, new EnergyRelayData(structure));

            queueInfluencingRecalculation = true;
            queueCountRelayChain = true;
            base.enabled = true;
        }
    }

    /// <summary>
    /// Unknown structures are ignored. If the removed structure is the main source,
    /// mainEnergySource becomes null, and CountRelayChain then returns without counting until a new
    /// Main source is added.
    /// </summary>
    public void RemoveEnergySource(StructureController structure)
    {
        if (_energySources.Contains(structure))
        {
            _energySources.Remove(structure);
            if (mainEnergySource == structure)
                mainEnergySource = null;

            energyRelaysData.Remove(structure);

            queueInfluencingRecalculation = true;
            queueCountRelayChain = true;
            base.enabled = true;
        }
    }


    /// <summary>
    /// Dictionary.Add throws ArgumentException on a duplicate key, so each relay must be registered
    /// exactly once and must not also be added as a source.
    /// </summary>
    public void AddEnergyRelay(StructureController structure)
    {
        energyRelaysData.Add(structure, new EnergyRelayData(structure));
    }

    public void RemoveEnergyRelay(StructureController structure)
    {
        energyRelaysData.Remove(structure);
    }

    /// <summary>
    /// Builds this node's effect and all of its edges. Each relay or source in the In list gets an
    /// edge from structure to the neighbour, and each one in the Out list gets an edge from the
    /// neighbour to structure.
    /// </summary>
    public void SetEnergyRelayOrSourceLanded(StructureController structure)
    {
        EnergyRelayData outEnergyRelayData = energyRelaysData[structure];
        // create node effect for outEnergyRelayData
        CreateEnergyRelayNodeEffect(outEnergyRelayData);
        // set node effect state for outEnergyRelayData
        outEnergyRelayData.nodeEffectInstance.SetState(structure.isSendingInfluences ? EnergyRelayNodeEffect.State.Influencing : EnergyRelayNodeEffect.State.Idle);

        // New effects follow the current visibility count, so a structure that lands while
        // connections are shown appears right away.
        if (connectionEffectsShowCount > 0)
            outEnergyRelayData.nodeEffectInstance.Show();
        else
            outEnergyRelayData.nodeEffectInstance.Hide();


        foreach (var outConnectionStructure in structure.NearbyStructuresWithInfluenceIn(StructureInfluenceType.Energy))
        {
            if (outConnectionStructure.isEnergyRelay || outConnectionStructure.isEnergySource)
            {
                EnergyRelayData inEnergyRelayData = energyRelaysData[outConnectionStructure];
                // create connection effect for outEnergyRelayData -> inEnergyRelayData
                EnergyRelayConnectionData connectionData = CreateEnergyRelayConnectionData(outEnergyRelayData, inEnergyRelayData);
                // set connection effect state for connectionData
                connectionData.connectionEffectInstance.SetState(structure.isSendingInfluences && outConnectionStructure.isSendingInfluences ? EnergyRelayConnectionEffect.State.Influencing : EnergyRelayConnectionEffect.State.Idle);

                if (connectionEffectsShowCount > 0)
                    connectionData.connectionEffectInstance.Show();
                else
                    connectionData.connectionEffectInstance.Hide();

                outEnergyRelayData.outEnergyRelayConnections.Add(connectionData);
                inEnergyRelayData.inEnergyRelayConnections.Add(connectionData);
            }
        }

        foreach (var inConnectionStructure in structure.NearbyStructuresWithInfluenceOut(StructureInfluenceType.Energy))
        {
            if (inConnectionStructure.isEnergyRelay || inConnectionStructure.isEnergySource)
            {
                EnergyRelayData sourceEnergyRelayData = energyRelaysData[inConnectionStructure];

                EnergyRelayConnectionData connectionData;
                // Looks for an edge already made in the first loop to the same neighbour. Example:
                // if B is in both lists when A lands, the first loop creates A->B with effect E,
                // and this lookup finds it, so B->A reuses E and a two-way link draws one effect.
                int reverseConnectionIndex = outEnergyRelayData.outEnergyRelayConnections.FindIndex(x => x.inEnergyRelayData == sourceEnergyRelayData);

                if (reverseConnectionIndex >= 0)
                {
                    connectionData = CreateEnergyRelayConnectionData(sourceEnergyRelayData, outEnergyRelayData, outEnergyRelayData.outEnergyRelayConnections[reverseConnectionIndex].connectionEffectInstance);
                }
                else
                {
                    // create connection effect for sourceEnergyRelayData -> outEnergyRelayData
                    connectionData = CreateEnergyRelayConnectionData(sourceEnergyRelayData, outEnergyRelayData);
                    // set connection effect state for connectionData
                    connectionData.connectionEffectInstance.SetState(structure.isSendingInfluences && inConnectionStructure.isSendingInfluences ? EnergyRelayConnectionEffect.State.Influencing : EnergyRelayConnectionEffect.State.Idle);

                    if (connectionEffectsShowCount > 0)
                        connectionData.connectionEffectInstance.Show();
                    else
                        connectionData.connectionEffectInstance.Hide();
                }

                // Each edge object is stored in exactly two lists: the out list of its source node
                // and the in list of its target node.
                sourceEnergyRelayData.outEnergyRelayConnections.Add(connectionData);
                outEnergyRelayData.inEnergyRelayConnections.Add(connectionData);
            }
        }
    }

    /// <summary>
    /// Removes this node's effect and all of its edges, but keeps the node in energyRelaysData so
    /// it can land again later.
    /// </summary>
    public void SetEnergyRelayOrSourceNotLanded(StructureController structure)
    {
        EnergyRelayData energyRelayData = energyRelaysData[structure];

        DestroyEnergyRelayNodeEffect(energyRelayData);

        // Detaches every outgoing edge from its target node and returns its effect to the pool.
        foreach (var outConnection in energyRelayData.outEnergyRelayConnections)
        {
            EnergyRelayData inEnergyRelayData = outConnection.inEnergyRelayData;

            inEnergyRelayData.inEnergyRelayConnections.Remove(outConnection);
            outConnection.connectionEffectInstance.IsUsed = false;
            connectionEffectPool.ReturnInstance(outConnection.connectionEffectInstance.gameObject);
        }
        foreach (var inConnection in energyRelayData.inEnergyRelayConnections)
        {
            EnergyRelayData outEnergyRelayData = inConnection.outEnergyRelayData;

            outEnergyRelayData.outEnergyRelayConnections.Remove(inConnection);

            // A shared two-way effect was already returned through the matching out edge above, so
            // it is skipped here. Example: for A<->B sharing E, the first loop returns E through
            // A->B, and B->A is then found using E and not returned a second time.
            if(!energyRelayData.outEnergyRelayConnections.Exists(x => x.connectionEffectInstance == inConnection.connectionEffectInstance))
            {
                inConnection.connectionEffectInstance.IsUsed = false;
                connectionEffectPool.ReturnInstance(inConnection.connectionEffectInstance.gameObject);
            }
        }

        // Both lists are emptied so that a later landing starts with no stale edges.
        energyRelayData.outEnergyRelayConnections.Clear();
        energyRelayData.inEnergyRelayConnections.Clear();
    }

    /// <summary>
    /// Turning a node on only requires a new count, because the recalculation only ever forces
    /// nodes off.
    /// </summary>
    public void SetEnergyRelayOrSourceInfluencing(StructureController structure)
    {
        queueCountRelayChain = true;
        base.enabled = true;

        if (!recalculatingInfluencingRelays)
            UpdateEnergyRelayEffectsState(energyRelaysData[structure]);
    }
    /// <summary>
    /// Turning a node off can cut downstream relays off from every sending source, so a
    /// recalculation is queued unless one is already running.
    /// </summary>
    public void SetEnergyRelayOrSourceNotInfluencing(StructureController structure)
    {
        if (!recalculatingInfluencingRelays)
        {
            UpdateEnergyRelayEffectsState(energyRelaysData[structure]);
            queueInfluencingRecalculation = true;
        }
        queueCountRelayChain = true;
        base.enabled = true;
    }



    /// <summary>
    /// Sets the node effect to Influencing when its relay is sending. Each edge is set to
    /// Influencing only when both of its ends are sending. The node effect is null for a node that
    /// has not landed.
    /// </summary>
    void UpdateEnergyRelayEffectsState(EnergyRelayData energyRelayData)
    {
        // update state for energyRelayData.nodeEffectInstance
        if (energyRelayData.nodeEffectInstance != null)
            energyRelayData.nodeEffectInstance.SetState(energyRelayData.energyRelay.isSendingInfluences ? EnergyRelayNodeEffect.State.Influencing : EnergyRelayNodeEffect.State.Idle);

        // update state for energyRelayData.outEnergyRelayConnections
        foreach (var outConnection in energyRelayData.outEnergyRelayConnections)
        {
            outConnection.connectionEffectInstance.SetState(energyRelayData.energyRelay.isSendingInfluences && outConnection.inEnergyRelayData.energyRelay.isSendingInfluences ? EnergyRelayConnectionEffect.State.Influencing : EnergyRelayConnectionEffect.State.Idle);
        }

        // update state for energyRelayData.inEnergyRelayConnections
        foreach (var inConnection in energyRelayData.inEnergyRelayConnections)
        {
            inConnection.connectionEffectInstance.SetState(energyRelayData.energyRelay.isSendingInfluences && inConnection.outEnergyRelayData.energyRelay.isSendingInfluences ? EnergyRelayConnectionEffect.State.Influencing : EnergyRelayConnectionEffect.State.Idle);
        }
    }



    /// <summary>
    /// Only the change from 0 to 1 shows the effects, so each call needs a matching
    /// HideConnections. Every edge appears in exactly one out list, so walking out lists visits
    /// each edge once.
    /// </summary>
    public void ShowConnections()
    {
        ++connectionEffectsShowCount;

        if (connectionEffectsShowCount == 1)
        {
            foreach (EnergyRelayData energyRelayData in energyRelaysData.Values)
            {
                if (energyRelayData.nodeEffectInstance != null)
                    energyRelayData.nodeEffectInstance.Show();

                foreach (var connection in energyRelayData.outEnergyRelayConnections)
                {
                    connection.connectionEffectInstance.Show();
                }
            }
        }
    }
    /// <summary>
    /// An extra call made while the count is already 0 is ignored; effects are hidden only when the
    /// count falls back to 0.
    /// </summary>
    public void HideConnections()
    {
        if (connectionEffectsShowCount > 0)
        {
            --connectionEffectsShowCount;
            if (connectionEffectsShowCount == 0)
            {
                foreach (EnergyRelayData energyRelayData in energyRelaysData.Values)
                {
                    if (energyRelayData.nodeEffectInstance != null)
                        energyRelayData.nodeEffectInstance.Hide();

                    foreach (var connection in energyRelayData.outEnergyRelayConnections)
                    {
                        connection.connectionEffectInstance.Hide();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reuses an existing node effect and only moves it, so calling this again for a node that is
    /// already landed takes no extra pool instance.
    /// </summary>
    void CreateEnergyRelayNodeEffect(EnergyRelayData energyRelayData)
    {
        if (energyRelayData.nodeEffectInstance == null)
        {
            energyRelayData.nodeEffectInstance = nodeEffectPool.TakeInstance().GetComponent<EnergyRelayNodeEffect>();
            energyRelayData.nodeEffectInstance.IsUsed = true;
        }
        energyRelayData.nodeEffectInstance.SetPosition(energyRelayData.energyRelay.energyRelayConnectionPoint);
    }

    /// <summary>
    /// Nulls the reference so that the next landing takes a fresh instance from the pool.
    /// </summary>
    void DestroyEnergyRelayNodeEffect(EnergyRelayData energyRelayData)
    {
        if (energyRelayData.nodeEffectInstance != null)
        {
            energyRelayData.nodeEffectInstance.IsUsed = false;
            nodeEffectPool.ReturnInstance(energyRelayData.nodeEffectInstance.gameObject);
            energyRelayData.nodeEffectInstance = null;
        }
    }

    /// <summary>
    /// Takes a new effect from the pool, marks it used, and stretches it from the source's
    /// connection point to the target's.
    /// </summary>
    EnergyRelayConnectionData CreateEnergyRelayConnectionData(EnergyRelayData source, EnergyRelayData target)
    {
        var connectionEffectInstance = connectionEffectPool.TakeInstance().GetComponent<EnergyRelayConnectionEffect>();
        connectionEffectInstance.IsUsed = true;

        connectionEffectInstance.Connect(source.energyRelay.energyRelayConnectionPoint, target.energyRelay.energyRelayConnectionPoint);

        return CreateEnergyRelayConnectionData(source, target, connectionEffectInstance);
    }

    EnergyRelayConnectionData CreateEnergyRelayConnectionData(EnergyRelayData source, EnergyRelayData target, EnergyRelayConnectionEffect connectionEffectInstance)
    {
        return new EnergyRelayConnectionData(source, target, connectionEffectInstance);
    }





    #region Recalculation




    /// <summary>
    /// Scratch collections shared by both traversals and cleared at the start of each one. The two
    /// traversals must therefore never run interleaved.
    /// </summary>
    HashSet<StructureController> recalculate_influencingEnergyRelays = new HashSet<StructureController>();
    Stack<EnergyRelayData> recalculate_stack = new Stack<EnergyRelayData>();
    /// <summary>
    /// Runs a depth-first walk along out edges, starting from every sending source and passing only
    /// through nodes that are sending. Every node the walk does not reach is then forced to stop
    /// sending.
    /// </summary>
    void RecalculateInfluencingRelays()
    {
        recalculatingInfluencingRelays = true;

        recalculate_influencingEnergyRelays.Clear();
        recalculate_stack.Clear();
        foreach (var energySource in _energySources)
        {
            if (energySource.isSendingInfluences)
            {
                recalculate_influencingEnergyRelays.Add(energySource);
                recalculate_stack.Push(energyRelaysData[energySource]);
            }
        }
        // loop
        int loopCounter = 0;
        // Caps the number of pops at the node count plus 1; for example, 3 nodes allow 4 pops.
        // Inside the loop, a node is pushed only when HashSet.Add succeeds.
        int loopCounterMax = energyRelaysData.Count + 1;
        while (recalculate_stack.Count > 0)
        {
            if (loopCounter >= loopCounterMax)
                break;
            loopCounter++;
            EnergyRelayData relayData = recalculate_stack.Pop();
            StructureController relay = relayData.energyRelay;

            recalculate_influencingEnergyRelays.Add(relay);

            for (int i = 0; i < relayData.outEnergyRelayConnections.Count; i++)
            {
                EnergyRelayConnectionData connection = relayData.outEnergyRelayConnections[i];
                EnergyRelayData connectionRelayData = connection.inEnergyRelayData;
                StructureController connectionRelay = connectionRelayData.energyRelay;

                if (!connectionRelay.isSendingInfluences)
                    continue;

                if (recalculate_influencingEnergyRelays.Add(connectionRelay))
                {
                    recalculate_stack.Push(connectionRelayData);
                }
            }
        }

        // All effects are refreshed in this pass, including those of reached nodes, because their
        // callbacks were suppressed while the flag was set.
        foreach (EnergyRelayData energyRelayData in energyRelaysData.Values)
        {
            if (!recalculate_influencingEnergyRelays.Contains(energyRelayData.energyRelay))
                energyRelayData.energyRelay.ForceNotSendingInfluences();

            UpdateEnergyRelayEffectsState(energyRelayData);
        }

        recalculatingInfluencingRelays = false;
    }


    Stack<EnergyRelayData> recalculate_next_stack = new Stack<EnergyRelayData>();
    /// <summary>
    /// Walks breadth first, level by level, from the main source through nodes that are sending. It
    /// then reports the depth of the deepest level reached. Example: main-&gt;R1-&gt;R2 gives count
    /// 0 after main, 1 after R1 and 2 after R2. If the main source is not sending, the count is 0.
    /// </summary>
    public void CountRelayChain()
    {
        if (mainEnergySource == null)
            return;

        recalculate_influencingEnergyRelays.Clear();
        recalculate_stack.Clear();
        recalculate_next_stack.Clear();
        int count = -1;
        do
        {
            // Caps the walk at about 500 levels.
            if (count >= 500)
                break;

            {
                if (count == -1)
                {
                    if (mainEnergySource.isSendingInfluences)
                    {
                        recalculate_influencingEnergyRelays.Add(mainEnergySource);
                        recalculate_stack.Push(energyRelaysData[mainEnergySource]);
                    }
                }
                else
                {
                    // Swaps the stacks so that the next level becomes the current one, and reuses
                    // the stack that was just emptied for the level after it.
                    var swap = recalculate_next_stack;
                    recalculate_next_stack = recalculate_stack;
                    recalculate_stack = swap;
                }
            }
            // loop
            int loopCounter = 0;
            while (recalculate_stack.Count > 0)
            {
                // Caps the number of pops within a single level at 500.
                if (loopCounter >= 500)
                    break;
                loopCounter++;
                EnergyRelayData relayData = recalculate_stack.Pop();
                StructureController relay = relayData.energyRelay;

                recalculate_influencingEnergyRelays.Add(relay);

                for (int i = 0; i < relayData.outEnergyRelayConnections.Count; i++)
                {
                    EnergyRelayConnectionData connection = relayData.outEnergyRelayConnections[i];
                    EnergyRelayData connectionRelayData = connection.inEnergyRelayData;
                    StructureController connectionRelay = connectionRelayData.energyRelay;

                    if (!connectionRelay.isSendingInfluences)
                        continue;

                    if (recalculate_influencingEnergyRelays.Add(connectionRelay))
                    {
                        recalculate_next_stack.Push(connectionRelayData);
                    }
                }
            }

            // Starting the count at -1 makes the seeding pass count as level 0, so count ends
            // equal to the number of hops.
            count++;
        } while (recalculate_next_stack.Count > 0);

        // The depth is passed to the SpreadOut achievement as its amount.
        AchievementManager.instance.SetAmount(EAchievement.SpreadOut, count);
    }

    #endregion





    #region Save/Load System Implementation

    /// <summary>
    /// A graph node: one structure, its optional node effect and its outgoing and incoming edges.
    /// </summary>
    class EnergyRelayData : ISaveLoad
    {
        public StructureController energyRelay;
        public EnergyRelayNodeEffect nodeEffectInstance;

        /// <summary>
        /// The out list holds edges where this node is the source, and the in list holds edges
        /// where it is the target.
        /// </summary>
        public List<EnergyRelayConnectionData> outEnergyRelayConnections = new List<EnergyRelayConnectionData>();
        public List<EnergyRelayConnectionData> inEnergyRelayConnections = new List<EnergyRelayConnectionData>();

        public EnergyRelayData() { } // for deserializer

        public EnergyRelayData(StructureController structure)
        {
            energyRelay = structure;
        }

        /// <summary>
        /// Saves references to the structure, the edges and the effect. The loader gets GameObjects
        /// for the effects through GetLoadingInstance.
        /// </summary>
        public void SaveGame(ISaveLoadContext ctx)
        {
            ctx.Custom("energyRelay", energyRelay);
            ctx.Custom("outEnergyRelayConnections", outEnergyRelayConnections);
            ctx.Custom("inEnergyRelayConnections", inEnergyRelayConnections);
            ctx.Custom("nodeEffectInstance", nodeEffectInstance);
        }

        public void LoadGame(ISaveLoadContext ctx)
        {
            energyRelay = ctx.Custom<StructureController>("energyRelay", energyRelay);
            outEnergyRelayConnections = ctx.Custom("outEnergyRelayConnections", outEnergyRelayConnections);
            inEnergyRelayConnections = ctx.Custom("inEnergyRelayConnections", inEnergyRelayConnections);
            nodeEffectInstance = ctx.Custom("nodeEffectInstance", nodeEffectInstance);
        }
    }

    /// <summary>
    /// A directed edge from one node to another. Both directions of a two-way link may share one
    /// effect instance.
    /// </summary>
    class EnergyRelayConnectionData : ISaveLoad
    {
        public EnergyRelayData outEnergyRelayData;
        public EnergyRelayData inEnergyRelayData;
        public EnergyRelayConnectionEffect connectionEffectInstance;

        public EnergyRelayConnectionData() { }

        public EnergyRelayConnectionData(EnergyRelayData outEnergyRelayData, EnergyRelayData inEnergyRelayData, EnergyRelayConnectionEffect connectionEffectInstance)
        {
            this.outEnergyRelayData = outEnergyRelayData;
            this.inEnergyRelayData = inEnergyRelayData;
            this.connectionEffectInstance = connectionEffectInstance;
        }

        public void SaveGame(ISaveLoadContext ctx)
        {
            ctx.Custom("outEnergyRelayData", outEnergyRelayData);
            ctx.Custom("inEnergyRelayData", inEnergyRelayData);
            ctx.Custom("connectionEffectInstance", connectionEffectInstance);
        }

        public void LoadGame(ISaveLoadContext ctx)
        {
            outEnergyRelayData = ctx.Custom("outEnergyRelayData", outEnergyRelayData);
            inEnergyRelayData = ctx.Custom("inEnergyRelayData", inEnergyRelayData);
            connectionEffectInstance = ctx.Custom("connectionEffectInstance", connectionEffectInstance);
        }
    }

    /// <summary>
    /// The queue flags are saved so that pending work resumes after loading.
    /// </summary>
    public void SaveGame(ISaveLoadContext ctx)
    {
        ctx.Custom("mainEnergySource", mainEnergySource);
        ctx.Custom("_energySources", _energySources);
        ctx.Custom("energyRelaysData", energyRelaysData);
        ctx.Custom("queueInfluencingRecalculation", queueInfluencingRecalculation);
        ctx.Custom("queueCountRelayChain", queueCountRelayChain);
    }
    public void LoadGame(ISaveLoadContext ctx)
    {
        mainEnergySource = ctx.Custom<StructureController>("mainEnergySource", mainEnergySource);
        _energySources = ctx.Custom("_energySources", _energySources);
        energyRelaysData = ctx.Custom("energyRelaysData", energyRelaysData);
        // The flags are read back as objects and cast to bool, so these keys must be present in
        // the save.
        queueInfluencingRecalculation = (bool)ctx.Custom("queueInfluencingRecalculation");
        queueCountRelayChain = (bool)ctx.Custom("queueCountRelayChain");
    }
    public void OnLoadFinished()
    {
        // Re-enables the component only when work is pending, matching the state that Awake and
        // Update keep.
        base.enabled = queueInfluencingRecalculation || queueCountRelayChain;
    }

    /// <summary>
    /// Supplies pooled effect GameObjects for saved effect objects and marks them used, just as the
    /// live create paths do. It returns null for any other object type.
    /// </summary>
    public GameObject GetLoadingInstance(SaveLoadContextManager ctx)
    {
        GameObject instance = null;
        if (ctx.ObjectData.ObjectType == typeof(EnergyRelayNodeEffect))
        {
            instance = nodeEffectPool.TakeInstance();
            instance.GetComponent<EnergyRelayNodeEffect>().IsUsed = true;
        }
        else if (ctx.ObjectData.ObjectType == typeof(EnergyRelayConnectionEffect))
        {
            instance = connectionEffectPool.TakeInstance();
            instance.GetComponent<EnergyRelayConnectionEffect>().IsUsed = true;
        }
        return instance;
    }

    #endregion
}
