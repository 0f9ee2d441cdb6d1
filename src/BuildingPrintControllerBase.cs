using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AL.SoundManager;
using Extensions.UnityEngine;
using IStructureTypePrintData = PlayerStructures.IStructureTypePrintData;

public abstract class BuildingPrintControllerBase : BuildingController
{
	#region Printing

	[Header("Printing")]

	public UnityEngine.Events.UnityEvent onPrintingShow;
	public UnityEngine.Events.UnityEvent onPrintingHide;

    /// <summary>
    /// This event is called when available structures to print changed
    /// </summary>
    public event Action<BuildingPrintControllerBase, IEnumerable<IStructureTypePrintData>> OnAvailableStructuresChanged;

	/// <summary>
	/// Settings of this building as printing settings
	/// </summary>
	public BuildingWithPrintingSettings printSettings { get { return settings as BuildingWithPrintingSettings; } }

    public IEnumerable<IStructureTypePrintData> AvailableStructures { get { return player.structures.GetPrintableStructures(printSettings); } }
	
	/// <summary>
	/// True if the building is currently printing any object.
	/// </summary>
	/// <value><c>true</c> if is printing; otherwise, <c>false</c>.</value>
	public bool isPrinting { get { return printingController != null && printingController.isPrinting; } }
	
	/// <summary>
	/// Time to print.
	/// </summary>
	/// <value>The print time in seconds.</value>
	public float printTime
    {
        get
        {
            if (printingController != null)
            {
                // When the building is not printing but items are queued, this reports the head
                // item's full duration.
                if (printingController.isPrinting)
                    return printingController.printTime;
                else if (0 < _printQueue.Count)
                    return _printQueue[0].structureData.structureSettings.printTimeInSeconds;
            }
            return 0f;
        }
    }

    /// <summary>
    /// Print left time
    /// </summary>
    /// <value>The print time in seconds.</value>
    public float printTimeLeft
    {
        get
        {
            if (printingController != null)
            {
                // Same fallback as printTime: a waiting head shows its full duration as the time
                // left.
                if (printingController.isPrinting)
                    return printingController.printTimeLeft;
                else if (0 < _printQueue.Count)
                    return _printQueue[0].structureData.structureSettings.printTimeInSeconds;
            }
            return 0f;
        }
    }

    /// <summary>
    /// Print ratio done value between 0 and 1.
    /// </summary>
    /// <value>The print ratio done between 0 and 1.</value>
    public float printRatioDone { get { return (printingController == null) ? 0f : printingController.printRatioDone; } }
	
	/// <summary>
	/// This event is called when isPrinting property changed.
	/// </summary>
	public event Action<BuildingPrintControllerBase, bool> isPrintingChanged;
	
	/// <summary>
	/// This event is called when printTime property changed
	/// </summary>
	public event Action<BuildingPrintControllerBase, float> printTimeChanged;
	
	/// <summary>
	/// This event is called when printTimeLeft property changed
	/// </summary>
	public event Action<BuildingPrintControllerBase, float> printTimeLeftSecsChanged;
	
	/// <summary>
	/// This event is called when printing finished
	/// </summary>
	public event Action<BuildingPrintControllerBase, StructureController> OnPrintingFinished;
    #endregion

    #region Queue Structures / Print

    #region Struct

    public struct PrintQueueElement
    {
        public int id;
        public IStructureTypePrintData structureData;
        public PrintQueueElement(int id, IStructureTypePrintData structureData) { this.id = id; this.structureData = structureData; }
    }

    #endregion

    #region Actions & Events distributors

    /// <summary>
    /// Structure currently printing, null if not printing.
    /// </summary>
    public IStructureTypePrintData currentlyPrinting { get { if (isPrinting) return _printQueue[0].structureData; else return null; } }

    /// <summary>
    /// Structures queued for print, the first one is the one printing.
    /// </summary>
    public IEnumerable<PrintQueueElement> printQueue { get { return _printQueue; } }

    /// <summary>
    /// This event is called when items are added/removed to queue.
    /// </summary>
    public event Action<BuildingPrintControllerBase, IEnumerable<PrintQueueElement>> printQueueChanged;

    #endregion
    #endregion

    #region Fields

    PrintingController printingController;
    bool printingControllerFinishedPrinting;
    StructureController lastPrintedStructure;

    const string ANIM_STATE_PRINT_NAME = "Print";
    const string ANIM_WORKING_NAME = "working";
    public const int PRINT_QUEUE_MAX_COUNT = 5;

    AudioSource _PrintingAudioSource;

    bool _loadedIsPrinting;
    StructureController _loadedPrintStructureInstance;
    float _loadedPrintRatioDone;

    List<PrintQueueElement> _printQueue = new List<PrintQueueElement>();

    #endregion

    protected abstract StructureController Spawn(StructureSettings structureSettings, Vector3 position, Quaternion rotation);
	
    protected StructureManager structureManager { get; private set; }

    /// <summary>
    /// Working means the queue is not empty and the building is operational, whether or not a print
    /// is actually running.
    /// </summary>
    bool isWorking { get { return isPrintingQueued && isOperational; } }

    bool isPrintingQueued { get { return _printQueue.Count > 0; } }

	#region Building UNITY

	#region Awake

	protected override void Awake()
    {
        // Guards against running Awake twice, which would subscribe the lambdas below a second
        // time and fire every event twice.
        if (awaked)
            return;
        base.Awake();
        // Register to callbacks
        printingController = GetComponentInChildren<PrintingController>();
        if (printingController != null)
        {
            printingController.spawn = OnPrintControllerSpawn;
            printingController.canFinishPrinting = OnPrintControllerCanFinishPrinting;
            printingController.printingFinished = OnPrintControllerPrintingFinished;
            printingController.isPrintingChanged += isPrinting =>
            {
                if (isPrintingChanged != null)
                    isPrintingChanged(this, isPrinting);
            };
            printingController.printTimeChanged += printTimeInSec =>
            {
                if (printTimeChanged != null)
                    printTimeChanged(this, printTimeInSec);
            };
            printingController.printTimeLeftSecsChanged += printTimeLeftInSec =>
            {
                if (printTimeLeftSecsChanged != null)
                    printTimeLeftSecsChanged(this, printTimeLeftInSec);
            };
        }
    }

	#endregion

	protected override void OnDestroy()
    {
        base.OnDestroy();
		
		// clear sound
		StopPrintingSound();
	}

	#endregion

	public override void Init (bool gameLoading, Player player, NavigationManager navigationManager, SectorManager sectorManager, StructureSettings settings, bool isBeingPrinted)
	{
		// Here to remove warning AS LONG AS CLASSES DONT HAVE GOOD INHERIT BAHAVIOR !!!!!!!!!!!!!
	}
	
	public virtual void Init (bool gameLoading, Player player, NavigationManager navigationManager, SectorManager sectorManager, BuildingWithPrintingSettings settings, StructureManager structureManager, bool isBeingPrinted)
	{
		base.Init (gameLoading, player, navigationManager, sectorManager, settings, isBeingPrinted);

        this.structureManager = structureManager;
		if (printingController != null)
		{
			printingController.Init(printSettings);
		}

        // On load the subscription is added in DoOnLoadFinished instead, so it is never registered
        // twice. It is removed in OnDied.
        if (!gameLoading)
            // if available structures to print changed then notify client if needed
            player.structures.OnPrintableStructuresChanged += Player_structures_OnPrintableStructuresChanged;
    }
	
	#region Queue Structures / Print

	#region Logic

	#region Simple
	
	protected override void Start ()
    {
        base.Start();
    }

    /// <summary>
    /// Can add to print queue, ignoring resource and queue checking
    /// </summary>
    public bool CanAddToPrintQueueWithoutResourceAndQueueCheck(PlayerStructures.IStructureTypePrintData data)
    {
        ECanAddToPrintQueueReason reason = CanAddToPrintQueueReason(data);
        return CanAddToPrintQueueWithoutResourceAndQueueCheck(reason);
    }

    /// <summary>
    /// Can add to print queue, ignoring resource and queue checking
    /// </summary>
    public bool CanAddToPrintQueueWithoutResourceAndQueueCheck(ECanAddToPrintQueueReason reason)
    {
        // Clears the MissingResources and QueueFull bits and checks that nothing else is set.
        // Example: MissingResources|QueueFull (0b1000010) still counts as printable, while adding
        // StructureLocked makes it false.
        return (reason & ~(ECanAddToPrintQueueReason.MissingResources | ECanAddToPrintQueueReason.QueueFull)) == 0;
    }

    /// <summary>
    /// If true then it's not possible to add to print queue because the queue is full.
    /// </summary>
    public bool IsQueueFull()
    {
        return PRINT_QUEUE_MAX_COUNT <= _printQueue.Count();
    }

    /// <summary>
    /// return true if player can add to print queue this structure
    /// </summary>
    public bool CanAddToPrintQueue(PlayerStructures.IStructureTypePrintData data)
    {
        return CanAddToPrintQueueReason(data) == ECanAddToPrintQueueReason.Yes;
    }

	[Flags]
	public enum ECanAddToPrintQueueReason
	{
		Yes = 0,
		PrinterNotOnGround = 1 << 0,
		MissingResources = 1 << 1,
		MissingAmplification = 1 << 2,
		StructureLocked = 1 << 3,
		StructureTypeLimitReached = 1 << 4,
		StructuresCapacityLimitReached = 1 << 5,
		QueueFull = 1 << 6,
	}
	
    /// <summary>
    /// Return ECanAddToPrintQueueReason why it's possible or not to add to structure queue
    /// </summary>
    public ECanAddToPrintQueueReason CanAddToPrintQueueReason(PlayerStructures.IStructureTypePrintData data)
    {
        StructureSettings structureSettings = data.structureSettings;
		ECanAddToPrintQueueReason reason = ECanAddToPrintQueueReason.Yes;
		if (state != StructureController.State.Ground)
			reason |= ECanAddToPrintQueueReason.PrinterNotOnGround;
        if (!player.resources.AreUsableResourcesAvailable(structureSettings.printCost))
            reason |= ECanAddToPrintQueueReason.MissingResources;
        if (data.amplificationNeeded && !data.amplificationPresent && !player.structures.OverrideCanPrintAll)
            reason |= ECanAddToPrintQueueReason.MissingAmplification;
        if (!data.unlocked && !player.structures.OverrideCanPrintAll)
            reason |= ECanAddToPrintQueueReason.StructureLocked;
        // allow to add to queue if equal because the structure will be instanciated later
        if (structureSettings.structureCountLimit <= player.structures.GetStructuresWithQueuedForPrintCount(structureSettings))
            reason |= ECanAddToPrintQueueReason.StructureTypeLimitReached;
        if (!player.structures.CanAddToStructuresCapacity(structureSettings.structureCapacity))
            reason |= ECanAddToPrintQueueReason.StructuresCapacityLimitReached;
        if (PRINT_QUEUE_MAX_COUNT <= _printQueue.Count())
            reason |= ECanAddToPrintQueueReason.QueueFull;
        return reason;
    }

    /// <summary>
    /// Add Structure into print queue for delayed creation of the item.
    /// Return false if not possible to add to queue.
    /// Use CanAddToPrintQueue to know if it's possible, don't use this method as a check because it's also asking
    /// for resources to player thru player.resources.RequestUsableResources().
    /// </summary>
    public bool AddToPrintQueue(PlayerStructures.IStructureTypePrintData data, out PrintQueueElement printQueueElement)
    {
        if (CanAddToPrintQueue(data) == true)
        {
            StructureSettings structureSettings = data.structureSettings;
            // Resources are taken only after every check has passed, so a failed
            // CanAddToPrintQueue never charges the player. Every path that removes an element
            // later gives back the full or partial cost.
            if (player.resources.RequestUsableResources(structureSettings.printCost))
            {
                printQueueElement = new PrintQueueElement(GeneratePrintQueueElementID(), data);
                _printQueue.Add(printQueueElement);

                // register this new printable count
                player.structures.RegisterAddToPrintQueue(structureSettings);

                // event to notify that queue changed
                if (printQueueChanged != null)
                    printQueueChanged(this, printQueue);

                SoundManager.instance.PlaySoundEffect(printSettings.addToQueueSound);

                // if nothing is printing then we need to start it
                CheckNextAction();

                // everything ok
                return true;
            }
        }
		
		// not possible
        printQueueElement = new PrintQueueElement(-1, null);
        return false;
    }

    /// <summary>
    /// Return true if the element can be removed from print queue
    /// </summary>
    public bool CanRemoveFromPrintQueue(PrintQueueElement printQueueElement)
    {
        int index = GetIndexFromPrintQueueElementID(printQueueElement.id);
        if (0 <= index && index < _printQueue.Count)
        {
            // if printing and index == 0 (printing) then check if printing can be cancelled, otherwise allow all other cases
            if (index == 0)
            {
                // Index 0 is the running print only while the controller is printing. Otherwise
                // the head is just waiting and may be removed freely.
                if (printingController == null || printingController.isPrinting == false || printingController.CanCancelPrint() == true)
                    return true;
            }
            // else not printing, allow all
            else
            {
                return true;
            }
        }

        // not possible
        return false;
    }

    /// <summary>
    /// Remove structure from printing queue.
    /// Use CanRemoveFromPrintingQueue to know if it's possible, don't use this method as a check because it's also returning
    /// resources to player thru player.resources.ReturnUsableResources().
    /// </summary>
    public void RemoveFromPrintQueue(PrintQueueElement printQueueElement)
    {
        RemoveFromPrintQueue(printQueueElement, true);
    }

    /// <summary>
    /// Static, so IDs stay unique across every printing building. Lookups go by ID rather than by
    /// index because indices shift when earlier elements are removed.
    /// </summary>
    static int _nextPrintQueueElementID = 0;
    int GeneratePrintQueueElementID()
    {
        // Counts up from zero and skips non-positive values after int overflow, so an ID never
        // repeats within a run and -1, the value AddToPrintQueue returns on failure, is never
        // handed out. Example: counter at 4 returns 4 and leaves 5.
        ++_nextPrintQueueElementID;
        if (_nextPrintQueueElementID <= 0)
            _nextPrintQueueElementID = 1;
        return _nextPrintQueueElementID - 1;
    }

    int GetIndexFromPrintQueueElementID(int id)
    {
        for (int i = 0; i < _printQueue.Count; ++i)
        {
            if (_printQueue[i].id == id)
                return i;
        }

        return -1;
    }

    void RemoveFromPrintQueue(PrintQueueElement printQueueElement, bool checkNextActionAndNotifyChange)
    {
        if (CanRemoveFromPrintQueue(printQueueElement))
        {
            int index = GetIndexFromPrintQueueElementID(printQueueElement.id);
            PrintQueueElement elem = _printQueue[index];
            StructureSettings structureSettings = elem.structureData.structureSettings;

            // return resources to player
            UsableResources resourcesToReturn = structureSettings.printCost;
            // if printing and index == 0 (printing) then return partial resources based from print ratio
            if (index == 0 && isPrinting)
            {
                resourcesToReturn = GetPartialPrintCostReturn(structureSettings, printingController.printRatioDone);
                // Cancels before RemoveAt so the controller stops before the queue head it refers
                // to is removed.
                printingController.CancelPrint(); // cancel current printing process
            }
            player.resources.ReturnUsableResources(resourcesToReturn);

            // register this new printable count
            player.structures.RegisterRemoveFromPrintQueue(structureSettings, false);

            _printQueue.RemoveAt(index);

            if (checkNextActionAndNotifyChange)
            {
                // Only removing the head can change what should be printing, so only then is the
                // next print started.
                if (index == 0)
                    CheckNextAction();

                // event to notify that queue changed
                if (printQueueChanged != null)
                    printQueueChanged(this, printQueue);
            }
        }
    }

    #endregion

    #region Print
    bool CanPrint(PlayerStructures.IStructureTypePrintData data)
    {
        return (data.canPrint && (!data.amplificationNeeded || data.amplificationPresent)) || player.structures.OverrideCanPrintAll;
    }
    bool Print(PlayerStructures.IStructureTypePrintData data)
    {
        StructureSettings structureSettings = data.structureSettings;

        // Use low printing time for debug
        bool result;
        // The fixed 2 second time overrides the tutorial ratio. Example: a ratio of 0.5 on a 40
        // second print gives 20 seconds.
        if (player.structures.UseFastPrintTime)
            result = printingController.Print(structureSettings, PlayerStructures.FAST_PRINT_TIME);
        else if (GameLogic.instance.startingStructuresTutorial.ShouldPrintFast(structureSettings))
            result = printingController.Print(structureSettings, structureSettings.printTimeInSeconds * GameLogic.instance.gameSettings.player.tutorialPrintTimeRatio);
        else
            result = printingController.Print(structureSettings);

        // Cancel printingControllerFinishedPrinting if printing started ok
        if (result)
            printingControllerFinishedPrinting = false;
        
        return result;
    }

    UsableResources GetPartialPrintCostReturn(StructureSettings structureSettings, float ratioPrinted)
    {
        // Refunds the part of the cost not yet used. Example: cost 100 at printRatioDone 0.3 gives
        // back 70, and a print cancelled at 0 gives back the full cost.
        return structureSettings.printCost * new UsableResources(1f - ratioPrinted);
    }
    #endregion
    #region Automatic Printing Management

    void CheckNextAction()
    {
        // check if printing or not operational
        if (printingController.isPrinting || isOperational == false)
            return;

        // check that we have still can print items in queue
        bool somethingRemoved = false;
        // Caps the purge loop at the queue size so it always ends. Each pass removes the head
        // because CanPrint is false for it, refunding the full cost since nothing is printing yet.
        int giveUp = PRINT_QUEUE_MAX_COUNT;
        while (0 < giveUp && 0 < _printQueue.Count && CanPrint(_printQueue[0].structureData) == false)
        {
            --giveUp;
            // Passes false so nested removals neither restart CheckNextAction nor send one event
            // each. One queue-changed event is sent below instead.
            RemoveFromPrintQueue(_printQueue[0], false);
            somethingRemoved = true;
        }

        // something removed from print queue, notify client
        if (somethingRemoved && printQueueChanged != null)
            printQueueChanged(this, printQueue);
        
        // if we have items in queue then start printing this item
        if (0 < _printQueue.Count)
        {
            SetWorking();
            Print(_printQueue[0].structureData);
        }
        else
        {
			StopPrintingSound();
			
            if (rendererEvents.isVisible == true && onPrintingHide != null)
                onPrintingHide.Invoke();
			
            // An HQ keeps its working animation until the last structure it printed has finished
            // lifting off. Other buildings stop it straight away.
            if (this is HQController)
            {
                // hq should unworking if the structure is lifted
                StartCoroutine(WaitForLiftedAndThenUnsetWorking());
            }
            else if (IsAlive() && !isWorking)
            {
                UnsetWorking();
            }
        }
    }

    IEnumerator WaitForLiftedAndThenUnsetWorking()
    {
        // Waits until any load or save finishes, so lastPrintedStructure holds its restored value
        // before it is checked.
        yield return new WaitWhileLoadingSaving();
        while (lastPrintedStructure != null && lastPrintedStructure.IsAlive() && lastPrintedStructure.IsLifting())
            yield return new WaitForSeconds(1f);
        lastPrintedStructure = null;
        if (IsAlive() && !isWorking)
            UnsetWorking();
    }
    void ClearQueues()
    {
        int index = 0;

        // delete print queue
        for (index = _printQueue.Count - 1; 0 <= index; --index)
        {
            PrintQueueElement elem = _printQueue[index];
            IStructureTypePrintData structureData = elem.structureData;
            StructureSettings structureSettings = structureData.structureSettings;

            // if printing and index == 0 (printing) then return partial resources based from print ratio
            if (index == 0 && isPrinting)
            {
                UsableResources resourcesToReturn = GetPartialPrintCostReturn(structureSettings, printingController.printRatioDone);
                player.resources.ReturnUsableResources(resourcesToReturn);
                printingController.CancelPrint(); // cancel current printing process
            }
            else
                player.resources.ReturnUsableResources(structureSettings.printCost);
            // register this new printable count
            player.structures.RegisterRemoveFromPrintQueue(structureSettings, false);

            _printQueue.RemoveAt(index);
        }

        UnsetWorking();
        
        // event to notify that queue changed
        if (printQueueChanged != null)
            printQueueChanged(this, printQueue);
    }

    static int animStatePrintID = Animator.StringToHash("Print");
    static int animWorkingID = Animator.StringToHash("working");
    void SetWorking()
    {
        if (animator != null && animator.HasParameter(animWorkingID))
            animator.SetBool(animWorkingID, true);
    }
    void UnsetWorking()
    {
        if (animator != null && animator.HasParameter(animWorkingID))
        {
            animator.SetBool(animWorkingID, false);
        }
    }

    #endregion

    #endregion

    #endregion

    #region Play / Pause

    public override StructureController.ECanLiftReason CanLiftReason()
    {
        StructureController.ECanLiftReason reason = base.CanLiftReason();
        if (isPrintingQueued)
            reason |= StructureController.ECanLiftReason.IsPrinting;
        return reason;
    }

    protected override void OnIsOperationalChanged(bool isOperational)
    {
        base.OnIsOperationalChanged(isOperational);
        if (isOperational)
        {
            CheckNextAction();
        }
        else
        {
            // cancel the running print
            if (isPrintingQueued && isPrinting)
            {
                // Losing operation cancels the running print but keeps it at the head of the
                // queue with its full cost paid, so nothing is returned. CheckNextAction then
                // starts it again from zero when the building is operational again.
                printingController.CancelPrint(); // cancel current printing process
                // After a cancel the time left reported by printTimeLeft becomes the full print
                // time of the head item, so listeners get that value.
                if (printTimeLeftSecsChanged != null)
                    printTimeLeftSecsChanged(this, printTimeLeft);
            }
            UnsetWorking();
			
			StopPrintingSound();
			
			if (onPrintingHide != null)
                onPrintingHide.Invoke();
		}
    }

    void StartPrintingSound()
    {
        if (_PrintingAudioSource == null)
        {
            SoundManager.instance.PlaySoundEffect(((BuildingWithPrintingSettings)structureSettings).startPrintingSound, transform.position);
            _PrintingAudioSource = SoundManager.instance.PlaySoundEffectReference(((BuildingWithPrintingSettings)structureSettings).printingSound, transform.position, true);
        }
    }

    void StopPrintingSound()
    {
        if (SoundManager.instanceExists == true && _PrintingAudioSource != null)
        {
            SoundManager.instance.StopSoundEffect(_PrintingAudioSource);
            _PrintingAudioSource = null;
        }
    }
	
    #endregion


    #region Rally Point

    public Nullable<Vector3> RallyPoint { get; private set; }

    public bool SetRallyPoint(Vector3 pos)
    {
        AL.SoundManager.SoundManager.instance.PlaySoundEffect("place_building");

        GameLogic.instance.IHeadManager.RallyPointSet();
        RallyPoint = pos;

        return true;
    }
    public void ResetRallyPoint()
    {
        RallyPoint = null;
    }

    #endregion

    /// <summary>
    /// Call IStructureController.Die, you can't call it again after this
    /// </summary>
    protected override void OnDied()
    {
		player.structures.OnPrintableStructuresChanged -= Player_structures_OnPrintableStructuresChanged;
		
        // delete all queue in print
        ClearQueues();
		
		StopPrintingSound();
		
        if (onPrintingHide != null)
            onPrintingHide.Invoke();

        base.OnDied();
    }

	#region Printing Process Methods

    StructureController OnPrintControllerSpawn(StructureSettings structureSettings, Vector3 position, Quaternion rotation)
    {
        if (IsAlive() && structureManager != null)
        {
            StartPrintingSound();
            if (rendererEvents.isVisible && onPrintingShow != null)
                onPrintingShow.Invoke();
            return Spawn(structureSettings, position, rotation);
        }
		
		return null;
    }

    bool OnPrintControllerCanFinishPrinting()
    {
        // lose sound when finished
        if (printingControllerFinishedPrinting == false)
        {
            printingControllerFinishedPrinting = true;
            StopPrintingSound();
            if (onPrintingHide != null)
                onPrintingHide.Invoke();
        }

        // return true if player don't have reached the max flying structures count
        return player == null || player.structures.MaxFlyingStructuresLimitReached == false;
    }

    void OnPrintControllerPrintingFinished(StructureController structure)
    {
        if (IsAlive())
        {
            if (this is HQController)
            {
                lastPrintedStructure = structure;
            }

            // printing is finished, unregister print queue count
            player.structures.RegisterRemoveFromPrintQueue(_printQueue[0].structureData.structureSettings, true);

            // The head is removed before CheckNextAction so the next item becomes index 0 and can
            // start.
            _printQueue.RemoveAt(0);
            
            if (structure != null)
            {
                structure.Printed();

                if (RallyPoint != null)
                    structure.MoveTo(RallyPoint.Value, null);
            }
			
            // printing is finished, print next structure
            CheckNextAction();
            
            // event printing finished
            if (OnPrintingFinished != null)
                OnPrintingFinished(this, structure);
			
            // notify printingQueue changed
            if (printQueueChanged != null)
                printQueueChanged(this, printQueue);


        }
    }

	#endregion

    #region IStructureController impl + events

    protected override void OnRendererBecameVisible()
	{
		if (isWorking)
		{
            // try first print anim
            animator.enabled = true;
            // Starts at a random point in the print animation so buildings that become visible
            // together do not play in step.
            animator.Play(animStatePrintID, 0, UnityEngine.Random.Range(0, 1f));
            animator.Update(0f);
            if (onPrintingShow != null)
                onPrintingShow.Invoke();
		}
		else if (animator.HasParameter(animWorkingID) == true && animator.GetBool(animWorkingID))
		{
			// then try working anim
			if (animator.enabled == false)
			{
				animator.enabled = true;
				animator.Play(animStatePrintID, 0, UnityEngine.Random.Range(0, 1f));
				animator.Update(0f);
			}
		}
		else
		{
			// else idle anim state
			base.OnRendererBecameVisible();
		}
	}

	protected override void OnRendererBecameInvisible()
	{
		base.OnRendererBecameInvisible();
        if (isWorking && onPrintingHide != null)
            onPrintingHide.Invoke();
    }

    void Player_structures_OnPrintableStructuresChanged(PlayerStructures playerStructures, BuildingWithPrintingSettings printSettings, IEnumerable<IStructureTypePrintData> printableStructures)
    {
        if (this.printSettings == printSettings)
        {
            if (OnAvailableStructuresChanged != null)
                OnAvailableStructuresChanged(this, printableStructures);
        }
    }

    #endregion

    #region Save / Load

    protected override void DoSaveGame(ISaveLoadContext ctx)
    {
        base.DoSaveGame(ctx);
        ctx.Custom("_printQueue", _printQueue);
        ctx.Custom("printingControllerFinishedPrinting", printingControllerFinishedPrinting);
        // don't save a destroyed structure
        if (lastPrintedStructure == null || lastPrintedStructure.Equals(null))
            lastPrintedStructure = null;
        ctx.Custom("lastPrintedStructure", lastPrintedStructure);
        ctx.Custom("isPrinting", isPrinting);
        // The ratio and the instance are written only while printing. DoLoadGame reads them under
        // the same isPrinting flag, so both sides must change together.
        if (isPrinting)
        {
            ctx.Custom("printRatioDone", printRatioDone);
            ctx.Custom("printStructureInstance", printingController.structureInstance);
        }
        ctx.Custom("hasRallyPoint", RallyPoint.HasValue);
        if (RallyPoint.HasValue)
            ctx.Custom("RallyPoint", RallyPoint.Value);
    }

    protected override void DoLoadGame(ISaveLoadContext ctx)
    {
        base.DoLoadGame(ctx);
        _printQueue = (List<PrintQueueElement>)ctx.Custom("_printQueue", _printQueue);
        printingControllerFinishedPrinting = (bool)ctx.Custom("printingControllerFinishedPrinting");
        lastPrintedStructure = (StructureController)ctx.Custom("lastPrintedStructure", lastPrintedStructure);
        _loadedIsPrinting = (bool)ctx.Custom("isPrinting");
        if (_loadedIsPrinting)
        {
            _loadedPrintRatioDone = (float)ctx.Custom("printRatioDone");
            _loadedPrintStructureInstance = (StructureController)ctx.Custom("printStructureInstance", _loadedPrintStructureInstance);
        }
        if ((bool)ctx.Custom("hasRallyPoint"))
            RallyPoint = (Vector3)ctx.Custom("RallyPoint");
    }

    protected override void DoLoadGameAnimator()
    {
        if (_loadedIsPrinting)
        {
            animator.enabled = true;
            if (animator.HasParameter(animWorkingID))
                animator.SetBool(animWorkingID, true);
            animator.Play(animStatePrintID, 0, UnityEngine.Random.Range(0f, 1f));
            animator.Update(0f);
            // The animator is enabled only long enough to apply the pose, then left on only if the
            // building is visible.
            animator.enabled = rendererEvents.isVisible;
        }
        else
        {
            base.DoLoadGameAnimator();
        }
    }

    protected override void DoOnLoadFinished()
    {
        base.DoOnLoadFinished();
        player.structures.OnPrintableStructuresChanged += Player_structures_OnPrintableStructuresChanged;
        // resume the printing that was running when saved
        if (_loadedIsPrinting && 0 < _printQueue.Count)
        {
            if (_printQueue[0].structureData != null)
            {
                // Resumes with the saved instance and ratio. The -1 time is passed through as
                // given in place of a duration. Nothing is charged again, because the cost was
                // paid before the save.
                printingController.Print(_printQueue[0].structureData.structureSettings, -1f, _loadedPrintStructureInstance, _loadedPrintRatioDone);
                StartPrintingSound();
            }
        }
    }

    #endregion
}
