using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Assertions;
using I2.Loc;

/// <summary>
/// Control block class governing Obliterator UI, meant to be assigned to the appropriate UI gameobject 
/// This class contains all the relevant sections of the UI as a reference and shows/hides them in response to the Obliterator state
/// </summary>
public class UIObliterator : UIUnitControlBlock
{
	/// <summary>
	/// Only one of these panels is active at a time, chosen by the missile state in Refresh.
	/// </summary>
	[SerializeField]
	private GameObject pnlIdle;
	[SerializeField]
	private GameObject pnlBuilding;
	[SerializeField]
	private GameObject pnlReady;

	[SerializeField]
	private TextMeshProUGUI txtOmnifoam;

    [SerializeField] 
	private UIBlinkSequencer seqOmnifoam;

    [SerializeField]
	private TextMeshProUGUI txtMulticrete;

    [SerializeField]
	private UIBlinkSequencer seqMulticrete;

    [SerializeField]
	private TextMeshProUGUI txtZapp;

    [SerializeField]
	private UIBlinkSequencer seqZapp;

    [SerializeField]
	private TextMeshProUGUI txtTimer;

    [SerializeField]
	private Slider sliTimer;

	[SerializeField]
	private Button btnBake;

	[SerializeField]
	private Button btnDeploy;

	[SerializeField]
	private Image imgWarning;

	/// <summary>
	/// Set by Refresh in the Idle state and read by the bake button to choose which resource
	/// displays blink.
	/// </summary>
	private bool missingResA;
	private bool missingResB;
	private bool missingResC;

	private IUISceneInputHandlerObliterator obliteratorInputHandler { get{ return userInterface.sceneInputHandler as IUISceneInputHandlerObliterator; } }
	private ObliteratorController Obliterator;

	private void Awake()
	{
		btnBake.onClick.AddListener(btnBake_OnClick);
		btnDeploy.onClick.AddListener(btnDeploy_OnClick);
    }

    private void Update()
    {
        if (GameLogic.isLoadingSaving)
            return;

        // The Y controller button is only handled in controller mode while an Obliterator is
        // selected.
        if (MainLogic.KeyboardInput || Obliterator == null)
            return;

        if (!RadialMenuCon.isAnyRadialMenuShown && InputManager.GetControllerButtonDown("ButtonY"))
        {
            if(Obliterator.obliteratorState == ObliteratorController.EState.Idle)
            {
                // Goes through the button's onClick so the controller follows the same checks as a
                // click.
                btnBake.onClick.Invoke();
            }
            if (Obliterator.obliteratorState == ObliteratorController.EState.ReadyToLaunch)
            {
                btnDeploy.onClick.Invoke();
            }
        } 
    }

    /// <summary>
    /// Unsubscribes before replacing the unit so handlers never pile up on one Obliterator or on
    /// the shared resource event.
    /// </summary>
    public override void SetUnit(IUnit unit)
	{
		if (Obliterator != null)
		{
			Obliterator.OnStateChanged -= OnStateChanged_Handler;
            Obliterator.OnBuildTimeChanged -= OnBuildTimeChanged_Handler;
            Obliterator.isOperationalChanged -= OnIsOperationalChanged_Handler;
            GameLogic.instance.player.resources.usableResourcesChanged -= OnResourcesChanged_Handler;
        }

        Obliterator = unit as ObliteratorController;
		if (Obliterator != null)
		{
			// The state None hides all three panels and matches no case below, leaving the warning
			// icon as it was.
			Refresh(Obliterator.obliteratorState);
            Obliterator.OnStateChanged += OnStateChanged_Handler;
            Obliterator.OnBuildTimeChanged += OnBuildTimeChanged_Handler;
            Obliterator.isOperationalChanged += OnIsOperationalChanged_Handler;
            GameLogic.instance.player.resources.usableResourcesChanged += OnResourcesChanged_Handler;
        }
        else
            Refresh(ObliteratorController.EState.None);
    }

	/// <summary>
	/// Refreshes the UI every time the Obliterator goes into a new state
	/// </summary>
	public void Refresh(ObliteratorController.EState state)
	{
        pnlIdle.SetActive(state == ObliteratorController.EState.Idle);
        pnlBuilding.SetActive(state == ObliteratorController.EState.BuildingMissile);
        // The ready panel also stays up while preparing and launching, so StartDeploy can explain
        // why deploying is refused.
        pnlReady.SetActive(state == ObliteratorController.EState.ReadyToLaunch || state == ObliteratorController.EState.PreparingForLaunch || state == ObliteratorController.EState.Launching);

        switch (state)
		{
			// if Obliterator is idle - show the missile cost, colored by whether the player can afford it,
			// and show the warning icon if the Obliterator is inoperative or resources are missing
			case ObliteratorController.EState.Idle:
                    UsableResources cost = Obliterator.obliteratorSubsettings.MissileCost;
					// Compares each cost to the player's current stock, for example a cost of 50
					// against 30 available turns the text red and marks that resource missing.
					missingResA = SetResourceText(txtOmnifoam, cost.resourceA, GameLogic.instance.player.resources.usableResources.resourceA);
					missingResB = SetResourceText(txtMulticrete, cost.resourceB, GameLogic.instance.player.resources.usableResources.resourceB);
					missingResC = SetResourceText(txtZapp, cost.resourceC, GameLogic.instance.player.resources.usableResources.resourceC);

                    imgWarning.enabled = !Obliterator.isOperational || missingResA ||  missingResB || missingResC;
                break;
			// if Obliterator is building converts seconds to a countdown timer to show Obliterator is building as well as fill the progress bar
			case ObliteratorController.EState.BuildingMissile:
					txtTimer.text = Obliterator.buildTimeLeft.SecondsToDigitime();
					sliTimer.value = Obliterator.missleBuildRatio;
                    imgWarning.enabled = false;
				break;
			// if Obliterator is preparing to launch or launching - show the warning icon
			case ObliteratorController.EState.PreparingForLaunch:
			case ObliteratorController.EState.Launching:
                imgWarning.enabled = true;
                break;

            // if Obliterator is ready to launch - hide the warning icon
            case ObliteratorController.EState.ReadyToLaunch:
                imgWarning.enabled = false;
                break;
        }
	}

	/// <summary>
	/// Sets text in a resource cost field and the color of said text
	/// </summary>
	private bool SetResourceText(TextMeshProUGUI txt, float cost, float available)
	{
		txt.text = cost.ToString();
		// Equal amounts count as affordable.
		if (cost > available)
		{
			txt.SetFontMaterial(UIManager.instance.matRed);
			return true; //player does not have a resource = true
		}
		else
		{
			txt.SetFontMaterial(UIManager.instance.matBlue);
			return false;
		}
    }

	private void OnResourcesChanged_Handler(PlayerResources playerRes, UsableResources res)
	{
		// Only the Idle view shows costs, so other states ignore resource changes.
		if(Obliterator.obliteratorState == ObliteratorController.EState.Idle)
            Refresh(Obliterator.obliteratorState);
    }

    private void OnStateChanged_Handler(ObliteratorController Obliterator, ObliteratorController.EState State)
    {
        Refresh(State);
    }

    private void OnBuildTimeChanged_Handler(ObliteratorController Obliterator)
    {
        Refresh(this.Obliterator.obliteratorState);
    }

    private void OnIsOperationalChanged_Handler(StructureController Structure, bool isOperational)
    {
        Refresh(Obliterator.obliteratorState);
    }

    private void btnBake_OnClick()
	{
        // button shake sequence if there is no resources
        if (missingResA || missingResB || missingResC)
		{
			if(missingResA)
			{ 
				seqOmnifoam.StartBlink();
				UIManager.instance.UIResourcesManager.StartBlink(GameResources.UsableResourceType.UsableResourceA);
			}
			if(missingResB)
			{
				seqMulticrete.StartBlink();
                UIManager.instance.UIResourcesManager.StartBlink(GameResources.UsableResourceType.UsableResourceB);
			}
			if(missingResC)
			{
				seqZapp.StartBlink();
                UIManager.instance.UIResourcesManager.StartBlink(GameResources.UsableResourceType.UsableResourceC);
			}
			return;
		}

		if(!Obliterator.isOperational)
		{
			UIManager.instance.ShowWarningBox(WarningType.UnitControl, ScriptLocalization.Get("Dialog/ObliteratorInoperative"));
			return;
		}

		// if all checks were passed, build the missile
		Obliterator.BuildMissile();
	}

    public void StartDeploy()
    {
        if (Obliterator.obliteratorState == ObliteratorController.EState.PreparingForLaunch)
        {
            UIManager.instance.ShowWarningBox(WarningType.UnitControl, ScriptLocalization.Get("Dialog/ObliteratorPrepForLaunch"));
            return;
        }

        if (Obliterator.obliteratorState == ObliteratorController.EState.Launching)
        {
            UIManager.instance.ShowWarningBox(WarningType.UnitControl, ScriptLocalization.Get("Dialog/ObliteratorLaunched"));
            return;
        }

        // Toggles deploy mode on the scene input handler, so a second press cancels it; nothing
        // happens if the current handler does not handle Obliterator input.
        if (obliteratorInputHandler != null)
        {
            obliteratorInputHandler.deployingMissile = !obliteratorInputHandler.deployingMissile;
            Refresh(Obliterator.obliteratorState);
        }
    }

    private void btnDeploy_OnClick()
    {
        StartDeploy();
    }

}
