/*
 * Exposes the action bar's serialized controls through read-only properties and keeps three
 * displays current: the research progress fill, the research-paused indicator and the population
 * count. Init subscribes to ResearchManager events and to PlayerResources.populationChanged, and
 * it needs GameLogic.instance to exist. Each frame, unless loading or saving, Update feeds the
 * population ratio to the gauge. It also locks the three portal toggles while the player's portal
 * is active.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIActionBarManager : MonoBehaviour
{
    //Mini map
    [Header("Mini Map")]
    [SerializeField]
    private UIFader _miniToggleFader;
    public UIFader MiniToggleFader { get { return _miniToggleFader; } }

    [SerializeField]
    private Toggle _tglMiniMapZoom;
    public Toggle tglMiniMapZoom { get { return _tglMiniMapZoom; } }

    [SerializeField]
    private Toggle _tglMiniMapCameraLock;
    public Toggle tglMiniMapCameraLock { get { return _tglMiniMapCameraLock; } }

    [SerializeField]
    private Slider _sliMinimapZoom;
    public Slider sliMinimapZoom { get { return _sliMinimapZoom; } }

    [SerializeField]
    private Toggle _tglMiniMapLegend;
    public Toggle tglMiniMapLegend { get { return _tglMiniMapLegend; } }
    
    //Action bar
    [Header("Everything else")]
    [SerializeField]
    private Button _btnMainMenu;
    public Button btnMainMenu { get { return _btnMainMenu; } }

    [SerializeField]
    private Toggle _tglCreatureCapture;
    public Toggle tglCreatureCapture { get { return _tglCreatureCapture; } }

    [SerializeField]
    private Toggle _tglPortalStages;
    public Toggle tglPortalStages { get { return _tglPortalStages; } }

    [SerializeField]
    private Toggle _tglPortalResources;
    public Toggle tglPortalResources { get { return _tglPortalResources; } }

    [SerializeField]
    private Toggle _tglStatistics;
    public Toggle tglStatistics { get { return _tglStatistics; } }

    [SerializeField]
    private Toggle _tglResearch;
    public Toggle tglResearch { get { return _tglResearch; } }
    [SerializeField]
    private Image _imgResearchProgress;
    public Image imgResearchProgress { get { return _imgResearchProgress; } }
    [SerializeField]
    private GameObject _researchPausedObject;
    public GameObject ResearchPausedObject { get { return _researchPaused0bject; } }

    [SerializeField]
    private Toggle _tglHelp;
    public Toggle tglHelp { get { return _tglHelp; } }

    [SerializeField]
    private UIPopulationIndicator _uiPopulationIndicator;
    public UIPopulationIndicator uiPopulationIndicator { get { return _uiPopulationIndicator; } }

    [SerializeField]
    private Toggle _tglPopulationDisplay;
    public Toggle tglPopulationDisplay { get { return _tglPopulationDisplay; } }

    [SerializeField]
    private GameObject _pnlCircle;
    public GameObject PnlCircle { get { return _pnlCircle; } }
    [SerializeField]
    private GameObject _pnlPopCount;
    public GameObject PnlPopCount { get { return _pnlPopCount; } }
    [SerializeField]
    private TextMeshProUGUI txtPopulationCount;
    [SerializeField]
    private TextMeshProUGUI txtPopulationCount2;

    [SerializeField]
    private UIBlink blnkPopulation;
    [SerializeField]
    private UIBlink blnkPopulation2;

    [SerializeField]
    private Tooltip tltPopulation;

    [SerializeField]
    private GameObject _researchPaused0bject;

    public void Init()
    {
        ResearchManager researchManager = GameLogic.instance.ResearchManager;
        // The Refresh handler reads the node's progress, so the fill updates on completion, on
        // cancel and on time changes.
        researchManager.OnResearched += Refresh;
        researchManager.OnResearchCanceled += Refresh;
        researchManager.OnResearchTimeChanged += Refresh;
        researchManager.OnResearchPauseChanged += ResearchManager_OnResearchPauseChanged;
        researchManager.OnResearchStarted += ResearchManager_OnResearchStarted;
        // OnResearchCanceled and OnResearched each get two handlers: one updates the fill and one
        // updates the paused indicator.
        researchManager.OnResearchCanceled += ResearchManager_OnResearchCanceled;
        researchManager.OnResearched += ResearchManager_OnResearched;
        researchManager.OnPausedInsufficientResourcesChanged += ResearchManager_OnPausedInsufficientResourcesChanged;
        researchManager.OnResearchSpeedChange += ResearchManager_OnResearchSpeedChanged;

        PlayerResources playerResources = GameLogic.instance.player.resources;
        playerResources.populationChanged += RefreshPopulation;
        // Draws the current population immediately instead of waiting for the first
        // populationChanged event.
        RefreshPopulation(playerResources, playerResources.population);
    }

    private void Update()
    {
        if (GameLogic.isLoadingSaving)
        {
            return;
        }
        bool portalTogglesUsable = false;
        if (GameLogic.instance != null)
        {
            // Worked example: a population of 250 over a target of 1000 gives 0.25. A positive
            // population over a zero target gives infinity as a float, which the indicator clamps
            // to 1.
            uiPopulationIndicator.slider_OnValueChanged(((float)GameLogic.instance.player.resources.population/ (float)GameLogic.instance.player.resources.populationTarget));
            // The three portal toggles are usable only when there is no portal or the portal is
            // not active.
            portalTogglesUsable = GameLogic.instance.player.structures.Portal == null || !GameLogic.instance.player.structures.Portal.isPortalActive;
        }

        tglPortalStages.interactable = portalTogglesUsable;
        tglPortalResources.interactable = portalTogglesUsable;
        tglCreatureCapture.interactable = portalTogglesUsable;

        // The allowSwitchOff flag on tglPortalResources' group records which state was last
        // applied. Each branch therefore runs once per change instead of every frame.
        if (!portalTogglesUsable && !tglPortalResources.group.allowSwitchOff)
        {
            //Allow toggles to be unselected, and make all toggles off
            tglPortalResources.group.allowSwitchOff = true;
            // allowSwitchOff is set to true first, because a ToggleGroup that disallows switch-off
            // forces a toggle back on when the last one is turned off.
            tglPortalStages.isOn = false;
            tglPortalResources.isOn = false;
            tglCreatureCapture.isOn = false;
        }
        else if (portalTogglesUsable && tglPortalResources.group.allowSwitchOff)
        {
            // Stages is turned on before switch-off is disallowed again, so the group already has
            // a toggle on when it starts enforcing one.
            tglPortalStages.isOn = true;
            tglPortalResources.group.allowSwitchOff = false;
        }
    }

    private void Refresh(ResearchNode researchNode)
    {
        // progress is used directly as the 0..1 fill fraction of the image.
        imgResearchProgress.fillAmount = researchNode.progress;
    }

    void RefreshShowResearching()
    {
        ResearchManager researchManager = GameLogic.instance.ResearchManager;
        // With no current research the indicator is always hidden. With research in progress, it
        // is shown if the speed is zero or negative, the manager is paused, or resources are
        // insufficient.
        if (researchManager.CurrentResearch != null)
        {
            if (researchManager.researchSpeed > 0 && !researchManager.managerPaused && !researchManager.pausedInsufficientResources)
            {
                _researchPausedObject.SetActive(false);
            }
            else
            {
                _researchPausedObject.SetActive(true);
            }
        }
        else
        {
            _researchPausedObject.SetActive(false);
        }
    }

    private void RefreshPopulation(PlayerResources pr, int pop)
    {
        string populationString = string.Empty;
        // Pop counter set
        if (pop < 100000)
        {
            txtPopulationCount.SetFontMaterial(UIManager.instance.matBlueFaded);
            txtPopulationCount2.SetFontMaterial(UIManager.instance.matBlueFaded);
            blnkPopulation.enabled = false;
            blnkPopulation2.enabled = false;
            populationString = pop.ToString("N0");
        }
        else // cap at 100k and start blink
        {
            txtPopulationCount.SetFontMaterial(UIManager.instance.matGreen);
            txtPopulationCount2.SetFontMaterial(UIManager.instance.matGreen);
            blnkPopulation.enabled = true;
            blnkPopulation2.enabled = true;
            populationString = 100000.ToString("N0");
        }
        txtPopulationCount.text = populationString;
        txtPopulationCount2.text = populationString;

        // The tooltip text is the localized label followed by the count. If the pointer is already
        // over the tooltip, the visible text is refreshed so it changes live.
        tltPopulation.localizedString = string.Format("{0} {1}", ScriptLocalization.Get("Common/PopulationC"), populationString);
        if (tltPopulation.IsPointerOverObject)
        {
            UIManager.instance.TooltipManager.RefreshText(tltPopulation.localizedString);
        }
    }

    /// <summary>
    /// Every research handler below ignores its argument and recomputes the indicator from the
    /// manager's current state.
    /// </summary>
    void ResearchManager_OnResearched(ResearchNode researchNode)
    {
        RefreshShowResearching();
    }

    void ResearchManager_OnResearchCanceled(ResearchNode researchNode)
    {
        RefreshShowResearching();
    }

    void ResearchManager_OnResearchStarted(ResearchNode researchNode)
    {
        RefreshShowResearching();
    }

    void ResearchManager_OnResearchPauseChanged(bool paused)
    {
        RefreshShowResearching();
    }

    void ResearchManager_OnPausedInsufficientResourcesChanged(bool paused)
    {
        RefreshShowResearching();
    }

    void ResearchManager_OnResearchSpeedChanged()
    {
        RefreshShowResearching();
    }
}
