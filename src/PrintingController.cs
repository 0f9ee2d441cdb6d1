/*
 * Prints a structure by spawning it below a spawn point and raising it over the print time. Print
 * records the settings and timing, takes a supplied instance or spawns one through the spawn
 * callback, and enables Update. Each frame, Update derives the time left from a finish timestamp,
 * moves the structure up and reports whole-second changes. Printing finishes when the time runs
 * out and canFinishPrinting agrees, or when the instance is gone. PrintingFinished and CancelPrint
 * clear the same state, but only cancelling tells the instance. The animator's working flag is set
 * when this controller spawns the structure and cleared on finish or cancel.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using Extensions.UnityEngine;

public class PrintingController : MonoBehaviour
{
	/// <summary>
	/// When null, Spawn returns null and the next Update finishes the print at once with a null
	/// structure.
	/// </summary>
	public Func<StructureSettings, Vector3, Quaternion, StructureController> spawn; // (settings, position, rotation) -> StructureController
	/// <summary>
	/// Must be assigned while printing, since Update invokes it once the time left reaches zero.
	/// </summary>
	public Func<bool> canFinishPrinting; // () -> bool
	public Action<StructureController> printingFinished; // StructureController

	public Transform spawnPoint;
	public BuildingWithPrintingSettings settings { get; private set; }

	private bool _isPrinting;
	public bool isPrinting
	{
		get { return _isPrinting; }
		set
		{
			// isPrintingChanged is raised only when the value actually changes.
			if(_isPrinting != value)
			{
				_isPrinting = value;
				if(isPrintingChanged != null) isPrintingChanged(value);
			}
		}
	}

	public Action<bool> isPrintingChanged; // new value
	public float printTime { get; private set; }
	public Action<float> printTimeChanged; // new value
	public float printTimeLeft { get; private set; }
	public Action<float> printTimeLeftSecsChanged; // new value
	/// <summary>
	/// Time.time at which printing completes; the time left is derived from it each frame rather
	/// than counted down.
	/// </summary>
	private float printFinishTime;
	public float printRatioDone {
		get {
			// Returns 0 when nothing is printing or printTime is 0; printTime 10 with 4 seconds
			// left gives 0.6.
			if(structureToPrint != null && printTime > 0.0f)
			{
				return 1.0f - printTimeLeft / printTime;
			}
			else
			{
				return 0.0f;
			}
		}
	}
	public StructureSettings structureToPrint { get; private set; }
	public StructureController structureInstance { get; private set; }
	
	/// <summary>
	/// Only one print can run at a time.
	/// </summary>
	private bool canPrint { get { return !isPrinting; } }
	
	private Animator animator;
	private static int animWorkingPrintingID = Animator.StringToHash(ANIM_WORKING_PRINTING_NAME);
	private const string ANIM_WORKING_PRINTING_NAME = "working_printing";

    void Awake()
    {
        animator = GetComponent<Animator>();

        if (spawnPoint == null)
        {
            spawnPoint = this.transform;
        }

		isPrinting = false;
		structureToPrint = null;
		structureInstance = null;

        // Update is enabled externally so disable it on start
        this.enabled = false;
    }

	public void Init(BuildingWithPrintingSettings settings)
	{
		this.settings = settings;
	}

    // Use this for initialization
    void Start()
    {
	}

    // Update is called once per frame
    void Update()
    {
        if (GameLogic.isLoadingSaving) return;
        // The instance was destroyed or never spawned, so printing stops and the finish is
        // reported with null.
        if (structureInstance == null)
        {
            this.enabled = false;
            PrintingFinished(structureInstance);
            return;
        }

        // Shortens the total to FAST_PRINT_TIME while keeping the fraction left: 30 of 60 seconds
        // left with FAST_PRINT_TIME 5 gives printTime 5 and completion in 2.5 seconds.
        if(printTimeLeft > PlayerStructures.FAST_PRINT_TIME && GameLogic.instance.player.structures.UseFastPrintTime)
        {
            float printTimeRatioLeft = printTimeLeft / printTime;

            printTime = PlayerStructures.FAST_PRINT_TIME;
            printFinishTime = Time.time + printTimeRatioLeft * printTime;
        }

        float oldPrintTimeLeft = printTimeLeft;
		// Clamped so the time left stays within 0 and printTime.
		printTimeLeft = Mathf.Clamp(printFinishTime - Time.time, 0.0f, printTime);

        // A zero print time counts as fully printed.
        float ratioPrinted = printTime > 0.0f ? 1.0f - (printTimeLeft / printTime) : 1.0f;
		structureInstance.transform.position = GetPrintPosition(structureInstance, ratioPrinted);

		if(printTimeLeftSecsChanged != null)
		{
            // Fires when the whole-second part changes, as from 3.9 to 2.95, and once more on
            // reaching 0, since 0.4 to 0 keeps the same integer part.
            if ((int)oldPrintTimeLeft != (int)printTimeLeft || 
                (oldPrintTimeLeft > 0.0f && printTimeLeft == 0.0f))
                printTimeLeftSecsChanged(printTimeLeft);
		}
		// At zero time left the check repeats every frame until canFinishPrinting returns true.
		if(printTimeLeft <= 0.0f && canFinishPrinting())
		{
			this.enabled = false;
			PrintingFinished(structureInstance);
		}
    }

    /// <summary>
    /// Negative overrides mean unset; overridePrintRatioDone 0.25 with printTime 20 leaves 15
    /// seconds. Returns false when the settings are null or a print is already running.
    /// </summary>
    public bool Print(StructureSettings structureSettings, float overridePrintTime = -1.0f, StructureController overrideStructureInstance = null, float overridePrintRatioDone = -1.0f)
	{
		if(structureSettings != null && canPrint)
		{
			structureToPrint = structureSettings;
			
			if(overridePrintTime >= 0.0f)
			{
				printTime = overridePrintTime;
			}
			else
			{
				printTime = structureToPrint.printTimeInSeconds;
			}

			if(overridePrintRatioDone >= 0.0f)
			{
				printTimeLeft = (1.0f - overridePrintRatioDone) * printTime;
			}
			else
			{
				printTimeLeft = printTime;
			}

			printFinishTime = Time.time + printTimeLeft;

			isPrinting = true;
			if(printTimeChanged != null) printTimeChanged(printTime);
			if(printTimeLeftSecsChanged != null) printTimeLeftSecsChanged(printTimeLeft);
			
			// A supplied instance is used as is, without spawning and without setting the animator
			// flag.
			if(overrideStructureInstance != null)
			{
				structureInstance = overrideStructureInstance;
			}
			else
			{
				structureInstance = Spawn(structureToPrint);
            }

            this.enabled = true;
			return true;
		}
		else
		{
			return false;
		}
	}
	
	public bool CanCancelPrint()
	{
		return isPrinting;
	}
	
	/// <summary>
	/// Tells the instance to cancel before clearing the references; returns false when nothing is
	/// printing.
	/// </summary>
	public bool CancelPrint()
	{
		if(CanCancelPrint())
		{
			UnsetPrinting();
			
			if (structureInstance != null)
			{
				structureInstance.CancelPrinting();
			}
			
			structureToPrint = null;
			structureInstance = null;
			isPrinting = false;
			
			this.enabled = false;
			
			return true;
		}
		else
		{
			return false;
		}
	}
	
	private StructureController Spawn(StructureSettings structureSettings)
	{
		SetPrinting();
		
        // The structure is spawned 200 units below the spawn point, then moved to the ratio-0
        // print position.
        Vector3 spawnOffset = new Vector3(0,-200f, 0);
		if(spawn != null)
		{
            StructureController result = spawn(structureSettings, spawnPoint.position + spawnOffset, GetPrintRotation());
            result.ActivatePrintColliders();
            result.transform.position = GetPrintPosition(result, 0.0f);
            return result;
		}
        else
        {
            return null;
        }
	}
	
	private void PrintingFinished(StructureController structure)
	{
		UnsetPrinting();

        if (structureInstance != null)
        {
            structureInstance.DeactivatePrintColliders();
        }

		structureToPrint = null;
		structureInstance = null;
		isPrinting = false;

        if (printingFinished != null) printingFinished(structure);
	}
	
	/// <summary>
	/// Moves along y from maxHeight below the spawn point at ratio 0 to minHeight below it at ratio
	/// 1; min 0, max 10 and ratio 0.5 give 5 below.
	/// </summary>
	private Vector3 GetPrintPosition(StructureController structure, float ratioPrinted)
	{
		float minHeight, maxHeight; // [minHeight, maxHeight]
		minHeight = structure.minMaxPrintHeight.x;
		maxHeight = structure.minMaxPrintHeight.y;
		float heightOffset = Mathf.Lerp(0.0f, maxHeight - minHeight, ratioPrinted);
		return spawnPoint.position + new Vector3(0, heightOffset - maxHeight, 0);
	}
	
	private Quaternion GetPrintRotation()
	{
		return spawnPoint.rotation;
	}
	
	private void SetPrinting()
	{
        if (animator != null && animator.HasParameter(animWorkingPrintingID))
		{
            animator.SetBool(animWorkingPrintingID, true);
		}
	}
	
	private void UnsetPrinting()
	{
        if (animator != null && animator.HasParameter(animWorkingPrintingID))
		{
            animator.SetBool(animWorkingPrintingID, false);
		}
	}
}
