/*
 * Shows what the selected structure is doing (mining, research or portal construction) with an
 * icon and a status text, plus the remaining cost for research. SetUnit detaches the old handlers,
 * picks the activity by concrete type, sets the separator width, subscribes and sets the initial
 * visibility. Update then polls the status every frame for the chosen activity. Visibility is the
 * block's own GameObject, switched through SetPanelActive.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Linq;
using TMPro;

public class UIStructureActivity : UIUnitControlBlock
{
	enum Activity {Mining, Research, Construction};

	[SerializeField] private TextMeshProUGUI txtActivity = null;
	[SerializeField] private TextMeshProUGUI txtStatus = null;
	[SerializeField] private Image imgIcon = null;
	[SerializeField] private RectTransform rtSeparator = null;

	[SerializeField] private GameObject pnlZapp = null;
	[SerializeField] private TextMeshProUGUI txtZapp = null;
	[SerializeField] private UIBlink blnkZapp = null;
	[SerializeField] private Tooltip tltMainIcon = null;

	/// <summary>
	/// Chosen in SetUnit and used by Update to pick its branch; a unit matching no type leaves the
	/// previous value.
	/// </summary>
	private Activity activity;
	/// <summary>
	/// Kept so the next SetUnit can detach the handlers attached for this unit.
	/// </summary>
	private IUnit structure;

	/// <summary>
	/// Separator widths: portals use portalUIWidth, while mining and research use defaultWidth.
	/// </summary>
	[SerializeField] private float defaultWidth = 254; 
	[SerializeField] private float portalUIWidth = 301; 

	private string PAUSED 		{ get { return I2.Loc.ScriptLocalization.Get("UnitControl/CapsPaused"); } }
	private string INPROGRESS 	{ get { return I2.Loc.ScriptLocalization.Get("UnitControl/CapsInProgress"); } }
	private string Mining 		{ get { return I2.Loc.ScriptLocalization.Get("Common/Mining"); } }
	private string Research 	{ get { return I2.Loc.ScriptLocalization.Get("UnitControl/Research"); } }
	private string Construction { get { return I2.Loc.ScriptLocalization.Get("UnitControl/Construction"); } }

	void Awake()
	{
	}

	public override void SetUnit(IUnit unit)
	{
		// Unsubscribe from the previous unit...
		if (structure != null)
		{
			if (((object)structure is MineController))
			{
				(structure as MineController).canMineCurrentSectorResourceChanged -= OnMineActivatableChanged;
			}
			else if (((object)structure is ResearchController))
			{
				// Research events come from the global manager, not from the structure, so they
				// have to be detached there. Otherwise they would keep toggling this block after
				// another unit is selected.
				ResearchManager researchManager = GameLogic.instance.ResearchManager;
				researchManager.OnResearchStarted -= OnResearchStarted;
				researchManager.OnResearched -= OnResearched;
				researchManager.OnResearchPauseChanged -= OnResearchPauseChanged;
				researchManager.OnResearchCanceled -= RefreshResearch; 
				researchManager.OnPausedInsufficientResourcesChanged -= OnPausedInsufficientResourcesChanged;
			}
			else if (((object)structure is PortalController))
			{
				(structure as PortalController).OnPartConstructed -= OnPartConstructed;
			}
		}

		structure = unit;
		// The cost panel is shown only for research structures and hidden for every other unit.
		pnlZapp.SetActive (((object)structure is ResearchController));
		if (((object)structure is MineController))
		{
			activity = Activity.Mining;
			tltMainIcon.enabled = true;
			rtSeparator.sizeDelta = new Vector2 (defaultWidth, rtSeparator.sizeDelta.y);

			MineController mc = unit as MineController;
			// Called once before subscribing, so the icon and visibility match the current state;
			// the event only reports later changes.
			this.OnMineActivatableChanged(mc, mc.canMineCurrentSectorResource);

			(structure as MineController).canMineCurrentSectorResourceChanged += OnMineActivatableChanged;
			txtActivity.text = Mining;
		}
		else if (((object)unit is ResearchController))
		{
			activity = Activity.Research;
			tltMainIcon.enabled = false;
			rtSeparator.sizeDelta = new Vector2 (defaultWidth, rtSeparator.sizeDelta.y);

			ResearchManager researchManager = GameLogic.instance.ResearchManager;
			researchManager.OnResearchStarted += OnResearchStarted;
			researchManager.OnResearched += OnResearched;
			researchManager.OnResearchPauseChanged += OnResearchPauseChanged;
			researchManager.OnResearchCanceled += RefreshResearch; 
			researchManager.OnPausedInsufficientResourcesChanged += OnPausedInsufficientResourcesChanged;

			// Syncs the text colour and pause status, then shows the current research icon, or
			// hides the block when nothing is being researched.
			OnPausedInsufficientResourcesChanged (researchManager.pausedInsufficientResources);
			OnResearchPauseChanged(researchManager.managerPaused);
			if (researchManager.CurrentResearch != null)
			{
				SetPanelActive(true);
				imgIcon.sprite = researchManager.CurrentResearch.normalIcon;
			}
			else
			{
				SetPanelActive(false);
			}

			txtActivity.text = Research;
		}
		else if (((object)unit is PortalController))
		{
			activity = Activity.Construction;
			tltMainIcon.enabled = false;
			rtSeparator.sizeDelta = new Vector2 (portalUIWidth, rtSeparator.sizeDelta.y);

			(structure as PortalController).OnPartConstructed += OnPartConstructed;

			PortalController portal = structure as PortalController;
			// A finished portal hides the block at once; otherwise the icon is taken from
			// partSettings.
			if (portal.constructionFinished)
			{
				SetPanelActive(false);
			}
			else
			{
				SetPanelActive(true);
				imgIcon.sprite = portal.partSettings.icon;
			}
			txtActivity.text = Construction;
		}
	}

	void Update()
	{
		// Skipped while loading or saving, and when no structure has been selected yet.
		if (GameLogic.isLoadingSaving) return;
		if (structure == null) return;

		switch (activity)
		{
			case Activity.Mining:
				txtStatus.text = (structure as MineController).isMining ? INPROGRESS : PAUSED;
				break;
			case Activity.Research:
				// Remaining research cost is rewritten every frame, rounded to whole units.
				txtZapp.text = GameLogic.instance.ResearchManager.CurrentResearch.remainingCost.ToString("N0");
				break;
			case Activity.Construction:
				// Completion is polled here rather than through an event, so the block hides on
				// the first frame after construction finishes.
				if ((structure as PortalController).constructionFinished)
				{
					SetPanelActive(false);
				}
				else
				{
					txtStatus.text = (structure as PortalController).constructing ? INPROGRESS : PAUSED;
				}
				break;
		}
	}

	/// <summary>
	/// Because this hides the block's own GameObject, Update stops running while it is hidden, and
	/// only the event handlers or SetUnit can show it again.
	/// </summary>
	private void SetPanelActive(bool active)
	{
		if (gameObject.activeSelf != active)
		{
			gameObject.SetActive(active);
		}
	}

	/// <summary>
	/// When active is false, this only hides the block; the tooltip and icon keep their previous
	/// values.
	/// </summary>
	public void OnMineActivatableChanged(MineController mine, bool active)
	{
		SetPanelActive(active);
		if (active)
		{
			tltMainIcon.enabled = true;
			tltMainIcon.localizedString = mine.sector.resourceSettings.localizedName;
			imgIcon.sprite = mine.sector.resourceSettings.icon;
		}
	}

	private void OnResearchPauseChanged (bool paused)
	{
		txtStatus.text = paused ? PAUSED : INPROGRESS;
	}

	public void OnResearchStarted(ResearchNode rNode)
	{
		SetPanelActive (true);
		imgIcon.sprite = GameLogic.instance.ResearchManager.CurrentResearch.normalIcon;
	}

	public void OnResearched (ResearchNode rNode)
	{
		SetPanelActive (false);
	}

	/// <summary>
	/// Cancellation handler; the argument is ignored, and the block hides only when the manager has
	/// no current research left.
	/// </summary>
	public void RefreshResearch (ResearchNode dummy)
	{
		ResearchNode currentResearch = GameLogic.instance.ResearchManager.CurrentResearch;
		if (currentResearch == null)
		{
			SetPanelActive(false);
		}
	}

	/// <summary>
	/// Paused for lack of resources means a red, blinking cost text; otherwise the text is green
	/// and not blinking.
	/// </summary>
	private void OnPausedInsufficientResourcesChanged (bool paused)
	{
		if (paused)
		{
			txtZapp.SetFontMaterial (UIManager.instance.matRed);
			blnkZapp.enabled = true;
		}
		else
		{
			txtZapp.SetFontMaterial (UIManager.instance.matGreen);
			blnkZapp.enabled = false;
		}
	}

	/// <summary>
	/// partsConstructed is used as the index of the next part. E.g. with 3 parts, after the second
	/// part is built the index is 2 and the icon shows the last part. After the third part is
	/// built, the icon is left unchanged.
	/// </summary>
	public void OnPartConstructed(PortalController pc)
	{
		if (pc.partsConstructed < pc.partsCount)
			imgIcon.sprite = pc.GetPartSettings(pc.partsConstructed).icon;
	}
}
