/*
 * Mirrors the research manager's state in a research tree window and lets the player browse,
 * queue, cancel and pause research. Init subscribes to the manager's events, then feeds the
 * current state through those same handlers and walks the whole tree once so every leaf, counter
 * and header matches. Each later event restyles only what it touches and ends by re-evaluating the
 * running or stopped indicators. Hovering a leaf opens a detail popup, which Update keeps beside
 * the leaf every frame. In controller mode, Update turns d-pad and stick input into threshold
 * presses, scrolling and circle-cast jumps between leaves. Init must run before the window is
 * enabled or updated in controller mode, because it sets selectedLeaf and populationBlink.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using AL.SoundManager;
using TMPro;

/// <summary>
/// Holds no research state of its own apart from hover, controller selection and a pending cancel;
/// everything else is read from GameLogic.instance.ResearchManager when needed.
/// </summary>
public class UIResearchWindow : MonoBehaviour
{
    /// <summary>
    /// Only its RectTransform width is read, in Init, to work out how far the popup sits from a
    /// leaf's centre.
    /// </summary>
    public GameObject pnlLeafPrefab;
    [SerializeField] private UIResearchScrollRectExtension scrResearchExt;
    [SerializeField] private GameObject pnlResearchActive;
    [SerializeField] private Tooltip tltPauseButton;

    /// <summary>
    /// Reparented under whichever leaf is hovered, and hidden again when the pointer leaves.
    /// </summary>
    [SerializeField] private Transform highlighterTransform;
    //Timer
    [SerializeField] private Transform selectorTransform;
    /// <summary>
    /// Enabled only while research is actually progressing, as decided in RefreshShowResearching.
    /// </summary>
    [SerializeField] private RotateGameObject selectorRotate;
    [SerializeField] private Slider sliTimer;
    [SerializeField] private GameObject pnlTimerFlare;
    //In Research
    [SerializeField] private TextMeshProUGUI txtInResearch;
    [SerializeField] private Tooltip tltInResearch;
    [SerializeField] private TextMeshProUGUI txtTimer;
    /// <summary>
    /// Written by UpdateResearchCounters from the manager's researched, available and total counts.
    /// </summary>
    [SerializeField] private TextMeshProUGUI txtResearched, txtUnlocked, txtTotal;

    [SerializeField] private Color resourceBackgroundColour = Color.black;
    [SerializeField] private Color inResearchResourceBackgroundColour = Color.blue;

    //Stop Research
    [SerializeField] private GameObject pnlResearchStopped;
    [SerializeField] private TextMeshProUGUI txtResearchStopped;
    [SerializeField] private TextMeshProUGUI txtCostRemaining;
    /// <summary>
    /// Blinks only while research is paused for lack of resources.
    /// </summary>
    [SerializeField] private UIBlink blnkCostRemaining;
    [SerializeField] private TextMeshProUGUI txtTechShroomCount;
    [SerializeField] private TextMeshProUGUI txtResearchSpeed;

    [SerializeField] private Sprite lockedBackground, researchedBackground, inResearchBackground, unlockedBackground;
    [SerializeField] private Sprite question;
    [SerializeField] private Sprite greenFrame;
    [SerializeField] private Sprite yellowFrame, grayFrame, redFrame;

    /// <summary>
    /// These three lists run in parallel by queue slot. OnQueueChanged loops over
    /// queueNumberObjectList.Count and indexes queueIconObjectList with the same index, so the icon
    /// list needs at least as many entries.
    /// </summary>
    [SerializeField] public List<GameObject> queueNumberObjectList;
    [SerializeField] public List<GameObject> queueIconObjectList;
    [SerializeField] public List<Button> queueButtonList;

    [SerializeField] private GameObject activeResearchNumberObject;
    [SerializeField] private Image activeResearchIconObject;
    [SerializeField] public Button activeResearchButton;

    [SerializeField] private GameObject pnlPopUp;
    [SerializeField] private Image imgResearch;
    [SerializeField] private TextMeshProUGUI txtResearch;
    [SerializeField] private TextMeshProUGUI txtDescription, txtResourceCost;
    [SerializeField] private UIBlink blnkResourceCost;
    [SerializeField] private TextMeshProUGUI txtPopulationRequired;
    [SerializeField] private TextMeshProUGUI txtResearchTime;
    /// <summary>
    /// Looked up from txtPopulationRequired in Init rather than assigned in the inspector.
    /// </summary>
    private UIBlink populationBlink;
    [SerializeField] private Material matMissingPop;
    [SerializeField] private Material matSufficientPop;
    [SerializeField] private TextMeshProUGUI txtZappThreshold;
    [SerializeField] private UIIncrementalButton btnIncrease;
    [SerializeField] private UIIncrementalButton btnDecrease;
    [SerializeField] private Button btnPause;
    public Button btnClose;
    [SerializeField] private Sprite pausedSprite, unpausedSprite;
    [SerializeField] private SpriteState pausedSpriteState = new SpriteState();
    [SerializeField] private SpriteState unpausedSpriteState = new SpriteState();

    [Header("Popup")]
    public float popupDelay = 0.2f;

    /// <summary>
    /// Population needed by the node shown in the popup. It is 0 when nothing needs watching, and
    /// RefreshPopUpPopulationFontMat compares it with the live population.
    /// </summary>
    private int populationRequired;
    /// <summary>
    /// Not cleared on exit, so Update also checks that the popup is active before repositioning.
    /// </summary>
    private Transform hoveredLeaf;
    /// <summary>
    /// These three are computed once in Init in unscaled canvas units. For example, a leaf 100 wide
    /// and a popup 300 wide give a centre distance of 50 + 150 = 200 and a far-edge distance of 50
    /// + 300 = 350.
    /// </summary>
    private float _popUpWidth;
    private float _leafCenterToPopupCenterDistance;
    private float _leafCenterToPopupFarEdgeDistance;

    /// <summary>
    /// Looked up on every read, so it follows the current language.
    /// </summary>
    private string NoResearch
    {
        get
        {
            return I2.Loc.ScriptLocalization.Get("Common/NoResearch");
        }
    }

    /// <summary>
    /// Captured when the confirmation dialog opens. ConfirmActiveResearchCancel only stops research
    /// if the same node is still current, so a different research that started meanwhile is left
    /// alone.
    /// </summary>
    private ResearchNode _researchBeingCanceled;

    private Canvas _canvas;
    /// <summary>
    /// Found lazily in the parents on first use and cached; its scaleFactor converts canvas units
    /// into screen pixels.
    /// </summary>
    private Canvas canvas {
        get {
            if (_canvas == null) {
                _canvas = GetComponentInParent<Canvas>();
            }
            return _canvas;
        }
    }

    /// <summary>
    /// The scrollable tree content. Its localScale.x acts as the zoom factor for controller casts,
    /// and its size changes with the input mode.
    /// </summary>
    [SerializeField] [Header("Console")] private Transform pnlTreeContent;
    private UIResearchLeaf selectedLeaf;
    /// <summary>
    /// Makes stick navigation fire once per push; it is cleared only when both axes read exactly
    /// zero.
    /// </summary>
    private bool moved;
    /// <summary>
    /// The cast distances and radius are in unscaled units and get multiplied by the content scale
    /// and the canvas scale factor before use.
    /// </summary>
    public float castStartDistance = 80;
    public float castEndDistance = 240;
    public float castSphereRadius = 20;
    private Vector2 rayStart = Vector2.zero;
    private Vector2 rayEnd = Vector2.zero;
    private RaycastHit2D rayHit = new RaycastHit2D();
    /// <summary>
    /// Each call adds another set of listeners and event subscriptions, so calling it twice would
    /// run every handler twice.
    /// </summary>
    public void Init()
    {
        btnIncrease.onIncrement.AddListener(btnIncrease_OnIncrement);
        btnDecrease.onIncrement.AddListener(btnDecrease_OnIncrement);
        btnPause.onClick.AddListener(btnPause_OnClick);
        activeResearchButton.onClick.AddListener(btnCancelActiveResearch_OnClick);

        for (int i = 0; i < queueButtonList.Count; i++)
        {
            // The loop variable is copied because each lambda would otherwise capture the shared i
            // and, after the loop, pass queueButtonList.Count.
            int btnIdx = i;
            queueButtonList[i].onClick.AddListener(() => btnCancelResearch_OnClick(btnIdx));
        }

        ResearchManager rm = GameLogic.instance.ResearchManager;

        rm.OnResearched += OnResearched;
        rm.OnResearchStarted += OnResearchStarted;
        rm.OnResearchQueued += OnResearchQueued;
        rm.OnResearchUnlocked += OnResearchUnlocked;
        rm.OnResearchLocked += OnResearchLocked;
        rm.OnQueueChanged += OnQueueChanged;
        rm.OnResearchSpeedChange += OnResearchSpeedChange;
        rm.OnResearchTimeChanged += OnResearchTimeChanged;
        rm.OnResearchPauseChanged += OnResearchPauseChanged;
        rm.OnResearchCanceled += OnResearchCanceled;
        rm.OnResearchLockedBecauseInsufficientPopulation += OnResearchLockedBecauseInsufficientPopulation;
        rm.OnPausedInsufficientResourcesChanged += OnPausedInsufficientResourcesChanged;

        RefreshShowResearching();
        // Replays the matching state handler for every node under the root. Researched or
        // researching nodes also write the header here, which the block below then overwrites with
        // the real current research.
        RefreshDescendents(rm.Root);

        if (rm.CurrentResearch == null) {
            txtInResearch.text = NoResearch;
            tltInResearch.localizedString = NoResearch;
            activeResearchIconObject.gameObject.SetActive(false);
            activeResearchNumberObject.SetActive(true);
        }
        else {
            txtInResearch.text = rm.CurrentResearch.LocalizedName;
            tltInResearch.localizedString = rm.CurrentResearch.LocalizedName;
            activeResearchIconObject.sprite = rm.CurrentResearch.smallIcon;
            activeResearchIconObject.gameObject.SetActive(true);
            activeResearchNumberObject.SetActive(false);
        }

        // Without current research, the cost text is cleared and the timer shows 0 with a full
        // slider.
        UpdateResearchCounters();
        if (rm.CurrentResearch == null)
        {
            ResetCostAndTimer();
        }
        else
        {
            txtCostRemaining.text = rm.CurrentResearch.remainingCost.ToString();
            SetTimer(rm.CurrentResearch.remainingTime, rm.CurrentResearch.scaledResearchTime);
        }

        // Must be set before any popup opens, because ResearchLeaf_OnPointerEnter enables or
        // disables it.
        populationBlink = txtPopulationRequired.GetComponent<UIBlink>();

        // Calls the handlers directly with the manager's present values so that the queue slots,
        // speed text and cost colours start in sync.
        OnQueueChanged(rm.ResearchQueue);
        OnResearchSpeedChange();
        OnPausedInsufficientResourcesChanged(rm.pausedInsufficientResources);

        // Precomputes the popup offsets that RefreshPopUpPosition scales by the canvas factor
        // every frame.
        _popUpWidth = (pnlPopUp.transform as RectTransform).sizeDelta.x;
        float leafHalfWidth = (pnlLeafPrefab.transform as RectTransform).sizeDelta.x * 0.5f;
        _leafCenterToPopupCenterDistance = leafHalfWidth + (_popUpWidth * 0.5f);
        _leafCenterToPopupFarEdgeDistance = leafHalfWidth + _popUpWidth;

        // Starts with the popup and highlighter hidden and no population subscription.
        ResearchLeaf_OnPointerExit();

        pnlResearchActive.SetActive(rm.CurrentResearch != null);
        selectorTransform.gameObject.SetActive(rm.CurrentResearch != null);

        OnResearchPauseChanged(rm.managerPaused);
        txtZappThreshold.text = GameLogic.instance.ResearchManager.ResourceThreshold.ToString();

        // Controller navigation starts at the first UIResearchLeaf found under this window.
        selectedLeaf = GetComponentInChildren<UIResearchLeaf>();
        // A static event, so OnDestroy removes the subscription.
        MainLogic.OnInputModeChanged += RefreshInputMode;
        RefreshInputMode(MainLogic.KeyboardInput);
    }

    /// <summary>
    /// When the window reopens in controller mode, the remembered leaf is highlighted again. Before
    /// Init, selectedLeaf is still null and nothing happens.
    /// </summary>
    private void OnEnable()
    {
        if (selectedLeaf == null)
        {
            return;
        }
        if(!MainLogic.KeyboardInput)
        {
            ConsoleHighlightLeaf(selectedLeaf);
        }
    }

    /// <summary>
    /// Closing the window hides the popup and drops the population-change subscription that
    /// hovering may have added.
    /// </summary>
    private void OnDisable()
    {
        ResearchLeaf_OnPointerExit();
    }

    void Update()
    {
        // Ignores all input and repositioning while a load or save is in progress.
        if (GameLogic.isLoadingSaving)
        {
            return;
        }
        // Repositions every frame so the popup follows the leaf as the tree scrolls or zooms.
        if (hoveredLeaf != null && pnlPopUp.activeSelf)
        {
            RefreshPopUpPosition();
        }
        // Everything below handles controller input only.
        if (MainLogic.KeyboardInput)
        {
            return;
        }
        // D-pad left and right are forwarded as pointer down and up events, so the threshold
        // buttons behave as if they were pressed and released with the pointer.
        if (DPadController.leftBtnDown) btnDecrease.OnPointerDown(new PointerEventData(EventSystem.current));
        if (DPadController.leftBtnUp) btnDecrease.OnPointerUp(new PointerEventData(EventSystem.current));
        if (DPadController.rightBtnDown) btnIncrease.OnPointerDown(new PointerEventData(EventSystem.current));
        if (DPadController.rightBtnUp) btnIncrease.OnPointerUp(new PointerEventData(EventSystem.current));

        // Holding down or up scrolls by 0.33 each frame; a negative delta scrolls downward.
        if (DPadController.downBtnHeld)
        {
            PointerEventData scrollDown = new PointerEventData(EventSystem.current);
            scrollDown.scrollDelta = new Vector2(0f, -0.33f);
            scrResearchExt.OnScroll(scrollDown);
        }
        else if (DPadController.upBtnHeld)
        {
            PointerEventData scrollUp = new PointerEventData(EventSystem.current);
            scrollUp.scrollDelta = new Vector2(0f, 0.33f);
            scrResearchExt.OnScroll(scrollUp);
        }
        else if (!RadialMenuCon.isAnyRadialMenuShown && InputManager.GetControllerButtonDown("ButtonA"))
        {
            // Button A activates the selected leaf, unless a radial menu is open and owns that
            // button.
            selectedLeaf.btnResearch_OnClick();
        }
        else
        {
            // Both sticks are summed, so either one can steer the selection.
            float horiz = InputManager.GetControllerAxisRaw("Horizontal") + InputManager.GetControllerAxisRaw("Horizontal2");
            float vert = InputManager.GetControllerAxisRaw("Vertical") + InputManager.GetControllerAxisRaw("Vertical2");
            // Returning the sticks to neutral re-arms navigation for the next push.
            if (horiz == 0 && vert == 0)
            {
                moved = false;
                return;
            }
            // A jump needs at least 0.5 on either axis and is not repeated while the stick stays
            // pushed.
            if (moved == false && (horiz >= 0.5f || horiz <= -0.5f || vert >= 0.5f || vert <= -0.5f))
            {
                // The direction angle comes from Atan2: stick right (1, 0) gives 0 and casts
                // right, stick up (0, 1) gives pi/2 and casts up.
                float angle = Mathf.Deg2Rad * ((Mathf.Rad2Deg * Mathf.Atan2(vert, horiz)));
                float distance;
                // Get the scale factor 
                distance = pnlTreeContent.localScale.x * canvas.scaleFactor;
                // Start point offset from the selected leaf's centre. With content scale 1 and
                // canvas factor 1.5, the start lies 80 × 1.5 = 120 pixels out along the angle.
                distance *= castStartDistance;
                rayStart.x = selectedLeaf.gameObject.transform.position.x + distance * Mathf.Cos(angle);
                rayStart.y = selectedLeaf.gameObject.transform.position.y + distance * Mathf.Sin(angle);
                // Recomputed for the end point: 240 × 1.5 = 360 pixels in the same example.
                distance = pnlTreeContent.localScale.x * canvas.scaleFactor;
                distance *= castEndDistance;
                rayEnd.x = selectedLeaf.gameObject.transform.position.x + distance * Mathf.Cos(angle);
                rayEnd.y = selectedLeaf.gameObject.transform.position.y + distance * Mathf.Sin(angle);
                // The sweep begins at rayStart and travels the full scaled end distance, so in the
                // example it covers 120 to 480 pixels from the leaf, with a radius of 20 × 1.5 =
                // 30.
                rayHit = Physics2D.CircleCast(rayStart, castSphereRadius * pnlTreeContent.localScale.x * canvas.scaleFactor, (rayEnd - rayStart), distance);
                // Only the first hit counts, and only if it belongs to a leaf. Hitting anything
                // else leaves moved false, so the same push can try again next frame.
                if (rayHit.collider != null && rayHit.collider.gameObject.GetComponentInParent<UIResearchLeaf>() != null)
                {
                    ConsoleHighlightLeaf(rayHit.collider.gameObject.GetComponentInParent<UIResearchLeaf>());
                }
            }
        }
    }

    /// <summary>
    /// Moves the controller selection by sending a synthetic pointer exit to the old leaf and a
    /// pointer enter to the new one, so the leaves drive the popup as they would under a mouse. It
    /// then shifts the content so the chosen leaf sits at the content's pivot.
    /// </summary>
    void ConsoleHighlightLeaf(UIResearchLeaf newLeaf)
    {
        selectedLeaf.OnPointerExit(new PointerEventData(EventSystem.current));
        selectedLeaf = newLeaf;
        // RefreshInputMode can call this while the window is inactive; the enter event is then
        // skipped, and OnEnable repeats it later.
        if (gameObject.activeSelf)
        {
            selectedLeaf.OnPointerEnter(new PointerEventData(EventSystem.current));
        }
        moved = true;
        (pnlTreeContent as RectTransform).anchoredPosition = pnlTreeContent.position - selectedLeaf.transform.position;
    }

    //UI Messages
    public void OnResearchHidden(ResearchNode researchNode)
    {
        // A hidden node is drawn with the question sprite and a red frame on the locked
        // background.
        researchNode.UILeaf.SetHidden(question, redFrame, lockedBackground);
        UpdateResearchCounters();
    }

    /// <summary>
    /// Marks the leaf as done and resets the header to "no research". This assumes the finished
    /// node was the active one.
    /// </summary>
    public void OnResearched(ResearchNode researchNode)
    {
        pnlResearchActive.SetActive(false);
        selectorTransform.gameObject.SetActive(false);
        researchNode.UILeaf.SetResearched(researchNode, greenFrame, researchedBackground);

        txtInResearch.text = NoResearch;
        tltInResearch.localizedString = NoResearch;
        activeResearchIconObject.gameObject.SetActive(false);
        activeResearchNumberObject.SetActive(true);

        UpdateResearchCounters();
        ResetCostAndTimer();
        RefreshShowResearching();
    }

    /// <summary>
    /// The rotating selector moves under the new leaf. SetAsFirstSibling makes it draw behind the
    /// leaf's own graphics.
    /// </summary>
    public void OnResearchStarted(ResearchNode researchNode)
    {
        pnlResearchActive.SetActive(true);

        selectorTransform.gameObject.SetActive(true);

        selectorTransform.SetParent(researchNode.UILeaf.transform, false);
        selectorTransform.SetAsFirstSibling();

        researchNode.UILeaf.SetInResearch(researchNode, yellowFrame, inResearchBackground, inResearchResourceBackgroundColour);

        txtInResearch.text = researchNode.LocalizedName;
        tltInResearch.localizedString = researchNode.LocalizedName;
        activeResearchIconObject.sprite = researchNode.smallIcon;
        activeResearchIconObject.gameObject.SetActive(true);
        activeResearchNumberObject.SetActive(false);

        txtCostRemaining.text = researchNode.remainingCost.ToString();
        SetTimer(researchNode.remainingTime, researchNode.scaledResearchTime);

        RefreshShowResearching();
    }

    public void OnResearchQueued(ResearchNode researchNode)
    {
        // A queued leaf looks like an unlocked one (yellow frame, unlocked background) plus
        // whatever SetQueued adds.
        researchNode.UILeaf.SetQueued(researchNode, yellowFrame, unlockedBackground, resourceBackgroundColour);
    }

    public void OnResearchUnlocked(ResearchNode researchNode)
    {
        researchNode.UILeaf.SetUnlocked(researchNode, yellowFrame, unlockedBackground, resourceBackgroundColour);
        UpdateResearchCounters();
    }

    public void OnResearchLocked(ResearchNode researchNode)
    {
        researchNode.UILeaf.SetLocked(researchNode, grayFrame, lockedBackground);
        UpdateResearchCounters();
    }

    public void OnResearchLockedBecauseInsufficientPopulation(ResearchNode researchNode)
    {
        // A red frame instead of the gray one marks locks caused by population rather than
        // prerequisites.
        researchNode.UILeaf.SetLocked(researchNode, redFrame, lockedBackground);
    }

    /// <summary>
    /// Paused for resources shows both cost texts in red and blinking; otherwise they are green and
    /// steady.
    /// </summary>
    public void OnPausedInsufficientResourcesChanged(bool paused)
    {
        if (paused)
        {
            txtResourceCost.SetFontMaterial(UIManager.instance.matRed);
            blnkResourceCost.enabled = true;
            txtCostRemaining.SetFontMaterial(UIManager.instance.matRed);
            blnkCostRemaining.enabled = true;
        }
        else
        {
            txtResourceCost.SetFontMaterial(UIManager.instance.matGreen);
            blnkResourceCost.enabled = false;
            txtCostRemaining.SetFontMaterial(UIManager.instance.matGreen);
            blnkCostRemaining.enabled = false;
        }
        RefreshShowResearching();
    }

    /// <summary>
    /// Slots beyond the queue length, or all slots when the list is null, show their number
    /// placeholder instead of an icon. Queued leaves are restyled here too.
    /// </summary>
    public void OnQueueChanged(IList<ResearchNode> researchNodes)
    {
        for (int i = 0; i < queueNumberObjectList.Count; i++)
        {
            if (researchNodes != null && i < researchNodes.Count)
            {
                queueNumberObjectList[i].SetActive(false);
                queueIconObjectList[i].SetActive(true);
                queueIconObjectList[i].GetComponent<Image>().sprite = researchNodes[i].smallIcon;
                researchNodes[i].UILeaf.SetQueued(researchNodes[i], yellowFrame, unlockedBackground, resourceBackgroundColour);
            }
            else
            {
                queueNumberObjectList[i].SetActive(true);
                queueIconObjectList[i].SetActive(false);
            }
        }
    }

    public void OnResearchSpeedChange()
    {
        txtTechShroomCount.text = GameLogic.instance.ResearchManager.techshroomCount.ToString();
        // Speed is shown as a percentage: 1.5 becomes "150%".
        txtResearchSpeed.text = $"{GameLogic.instance.ResearchManager.researchSpeed * 100}%";
        RefreshShowResearching();
        UpdateResearchCounters();
    }

    /// <summary>
    /// Sent as research progresses; updates the leaf, the remaining cost and the timer together.
    /// </summary>
    public void OnResearchTimeChanged(ResearchNode researchNode)
    {
        researchNode.UILeaf.RefreshResearch(researchNode);
        txtCostRemaining.text = researchNode.remainingCost.ToString();
        SetTimer(researchNode.remainingTime, researchNode.scaledResearchTime);
    }

    /// <summary>
    /// When paused, the button shows the resume sprite and tooltip; when running, it shows the
    /// pause versions.
    /// </summary>
    public void OnResearchPauseChanged(bool paused)
    {
        // Assumes the button's target graphic is an Image, since its sprite is swapped directly.
        Image pauseButton = btnPause.targetGraphic as Image;
        if (paused)
        {
            tltPauseButton.localizedString = I2.Loc.ScriptLocalization.Get("Buttons/Resume");
            pauseButton.sprite = unpausedSprite;
            btnPause.spriteState = unpausedSpriteState;
        }
        else
        {
            tltPauseButton.localizedString = I2.Loc.ScriptLocalization.Get("Buttons/Pause");
            pauseButton.sprite = pausedSprite;
            btnPause.spriteState = pausedSpriteState;
        }
        RefreshShowResearching();
    }

    void ResetCostAndTimer()
    {
        txtCostRemaining.text = string.Empty;
        SetTimer(0, 0);
    }

    /// <summary>
    /// The slider shows elapsed progress. With total 120 and remaining 30, it is (120 − 30) / 120 =
    /// 0.75. A total of 0 shows a full slider and avoids dividing by zero.
    /// </summary>
    void SetTimer(int remainingTime, int totalTime)
    {
        txtTimer.text = remainingTime.SecondsToDigitime();
        if (totalTime == 0)
        {
            sliTimer.value = 1;
        }
        else
        {
            sliTimer.value = ((float)totalTime - (float)remainingTime) / totalTime;
        }
    }

    //UI events
    private void RefreshPopUpPosition()
    {
        // The popup goes right of the leaf if its far edge stays on screen, otherwise left. With a
        // far-edge distance of 350 and factor 1.5, a leaf at x 1500 on a 1920-wide screen reaches
        // 2025, so the popup flips left.
        float cvScale = canvas.scaleFactor;
        if ((hoveredLeaf.position.x + cvScale * _leafCenterToPopupFarEdgeDistance) < Screen.width)
        {
            pnlPopUp.transform.position = hoveredLeaf.position + (Vector3.right * cvScale * _leafCenterToPopupCenterDistance);
        }
        else
        {
            pnlPopUp.transform.position = hoveredLeaf.position + (Vector3.left * cvScale * _leafCenterToPopupCenterDistance);
        }
    }

    /// <summary>
    /// Population-change handler used while the popup shows an unmet requirement. Once population
    /// reaches the requirement, it switches to the sufficient look and unsubscribes itself.
    /// </summary>
    private void RefreshPopUpPopulationFontMat(PlayerResources pr, int pop)
    {
        if (populationRequired > pop)
        {
            return;
        }
        populationBlink.enabled = false;
        txtPopulationRequired.fontMaterial = matSufficientPop;
        GameLogic.instance.player.resources.populationChanged -= RefreshPopUpPopulationFontMat;
    }

    /// <summary>
    /// Returns the lvl-th entry of the capacity limits by counting down while enumerating, e.g. lvl
    /// 2 gives the third value. It returns 0 if the sequence runs out first.
    /// </summary>
    private int GetCapacityLimitAtLevel(int lvl)
    {
        foreach (int limit in GameLogic.instance.player.structures.StructuresCapacityLimitPerLevel)
        {
            if (lvl == 0)
            {
                return limit;
            }
            lvl--;
        }
        return 0;
    }

    /// <summary>
    /// Opens the popup beside the leaf and fills it with the node's icon, name, description, cost,
    /// population requirement and scaled time.
    /// </summary>
    public void ResearchLeaf_OnPointerEnter(ResearchNode researchNode, Transform leafTransform)
    {
        pnlPopUp.SetActive(true);
        hoveredLeaf = leafTransform;
        RefreshPopUpPosition();

        highlighterTransform.gameObject.SetActive(true);
        highlighterTransform.SetParent(leafTransform, false);
        highlighterTransform.SetAsFirstSibling();

        imgResearch.sprite = researchNode.normalIcon;
        txtResearch.text = researchNode.LocalizedName;
       // Capacity research descriptions carry placeholders filled from live data. Capacity1 uses
       // {[CAP1]} and {[CAP2]} for levels 0 and 1, while CapacityN (N = 2 to 5) uses {[CAP]} for
       // level N, all formatted with thousands separators.
       switch (researchNode.Research)
        {
            case EResearch.Capacity1:
                txtDescription.text = researchNode.LocalizedDescription.Replace("{[POP]}", string.Format("{0:N0}", researchNode.populationRequired))
                                                                 .Replace("{[CAP1]}", GetCapacityLimitAtLevel(0).ToString("N0"))
                                                                 .Replace("{[CAP2]}", string.Format("{0:N0}", GetCapacityLimitAtLevel(1)));
                break;
            case EResearch.Capacity2:
                txtDescription.text = researchNode.LocalizedDescription.Replace("{[POP]}", string.Format("{0:N0}", researchNode.populationRequired))
                                                                 .Replace("{[CAP]}", string.Format("{0:N0}", GetCapacityLimitAtLevel(2)));

                break;
            case EResearch.Capacity3:
                txtDescription.text = researchNode.LocalizedDescription.Replace("{[POP]}", string.Format("{0:N0}", researchNode.populationRequired))
                                                                 .Replace("{[CAP]}", string.Format("{0:N0}", GetCapacityLimitAtLevel(3)));

                break;
            case EResearch.Capacity4:
                txtDescription.text = researchNode.LocalizedDescription.Replace("{[POP]}", string.Format("{0:N0}", researchNode.populationRequired))
                                                                 .Replace("{[CAP]}", string.Format("{0:N0}", GetCapacityLimitAtLevel(4)));

                break;
            case EResearch.Capacity5:
                txtDescription.text = researchNode.LocalizedDescription.Replace("{[POP]}", string.Format("{0:N0}", researchNode.populationRequired))
                                                                 .Replace("{[CAP]}", string.Format("{0:N0}", GetCapacityLimitAtLevel(5)));

                break;
            default:
                txtDescription.text = researchNode.LocalizedDescription;
                break;
        }
        
        
        
        
        txtResourceCost.text = researchNode.researchCost.ToString();


        // The population row is shown only when a requirement exists.
        if (researchNode.populationRequired > 0)
        {
            txtPopulationRequired.transform.parent.gameObject.SetActive(true);
            txtPopulationRequired.text = researchNode.populationRequired.ToString();
            populationRequired = researchNode.populationRequired;

            // While the requirement is unmet, the number blinks with the missing material and the
            // window subscribes so it can turn green as soon as population suffices.
            if (
                researchNode.State == EResearchState.LockedInsufficientPopulation ||
                researchNode.State == EResearchState.UnlockedInsufficientPopulation)
            {
                populationBlink.enabled = true;
                txtPopulationRequired.fontMaterial = matMissingPop;
                GameLogic.instance.player.resources.populationChanged += RefreshPopUpPopulationFontMat;
            }
            else
            {
                populationBlink.enabled = false;
                txtPopulationRequired.fontMaterial = matSufficientPop;
            }
        }
        else
        {
            // With no requirement, the field is reset and the row hidden so nothing is watched.
            populationRequired = 0;
            txtPopulationRequired.transform.parent.gameObject.SetActive(false);
        }
        txtResearchTime.text = researchNode.scaledResearchTime.SecondsToDigitime();
    }

    /// <summary>
    /// Also called from Init, OnDisable and keyboard mode switches to guarantee that the popup,
    /// highlighter and population subscription are all cleared.
    /// </summary>
    public void ResearchLeaf_OnPointerExit()
    {
        populationRequired = 0;
        GameLogic.instance.player.resources.populationChanged -= RefreshPopUpPopulationFontMat;
        highlighterTransform.gameObject.SetActive(false);
        pnlPopUp.SetActive(false);
    }

    /// <summary>
    /// A slot beyond the current queue length does nothing except play the click.
    /// </summary>
    public void btnCancelResearch_OnClick(int idx)
    {
        SoundManager.instance.PlaySoundEffect("small_button_click");
        if (idx < GameLogic.instance.ResearchManager.ResearchQueue.Count)
        {
            GameLogic.instance.ResearchManager.StopResearch(GameLogic.instance.ResearchManager.ResearchQueue[idx].Research);
        }
    }

    /// <summary>
    /// Asks for confirmation because invested resources are lost. The node is remembered so the
    /// answer applies only to it.
    /// </summary>
    public void btnCancelActiveResearch_OnClick()
    {
        _researchBeingCanceled = GameLogic.instance.ResearchManager.CurrentResearch;
        if (_researchBeingCanceled != null)
        {
            SoundManager.instance.PlaySoundEffect("small_button_click");
            UIManager.instance.ShowMessageBox(
                WarningType.Research,
            $"{I2.Loc.ScriptLocalization.Get("Dialog/ConfirmResearchCancel")} {I2.Loc.ScriptLocalization.Get("Dialog/InvestedResourcesLost")}",
            I2.Loc.ScriptLocalization.Get("Dialog/Yes"),
            I2.Loc.ScriptLocalization.Get("Dialog/No"),
            ConfirmActiveResearchCancel);
        }
    }

    /// <summary>
    /// Callback from the message box; declining, or a change of current research, makes it do
    /// nothing.
    /// </summary>
    public void ConfirmActiveResearchCancel(bool confirm)
    {
        if (confirm && GameLogic.instance.ResearchManager.CurrentResearch == _researchBeingCanceled)
        {
            GameLogic.instance.ResearchManager.StopResearch(GameLogic.instance.ResearchManager.CurrentResearch.Research);
        }
    }

    /// <summary>
    /// Each increment raises the threshold by 10, and the label is re-read from the manager rather
    /// than computed locally.
    /// </summary>
    public void btnIncrease_OnIncrement()
    {
        GameLogic.instance.ResearchManager.ModifyResourceThreshold(10);

        txtZappThreshold.text = GameLogic.instance.ResearchManager.ResourceThreshold.ToString();
    }

    public void btnDecrease_OnIncrement()
    {
        GameLogic.instance.ResearchManager.ModifyResourceThreshold(-10);

        txtZappThreshold.text = GameLogic.instance.ResearchManager.ResourceThreshold.ToString();
    }

    /// <summary>
    /// The button's look is updated through the OnResearchPauseChanged event, not here.
    /// </summary>
    public void btnPause_OnClick()
    {
        GameLogic.instance.ResearchManager.ToggleResearchPause();
    }

    /// <summary>
    /// Resets the header only when nothing is being researched anymore, since the canceled node may
    /// have been a queued one.
    /// </summary>
    private void OnResearchCanceled(ResearchNode dummy)
    {
        if (GameLogic.instance.ResearchManager.CurrentResearch == null)
        {
            pnlResearchActive.SetActive(false);
            if (selectorTransform.gameObject.activeSelf) selectorTransform.gameObject.SetActive(false);

            txtInResearch.text = NoResearch;
            tltInResearch.localizedString = NoResearch;
            activeResearchIconObject.gameObject.SetActive(false);
            activeResearchNumberObject.SetActive(true);
            ResetCostAndTimer();
        }
        RefreshShowResearching();
    }

    private void UpdateResearchCounters()
    {
        txtResearched.text = GameLogic.instance.ResearchManager.researchedCount.ToString();
        txtUnlocked.text = GameLogic.instance.ResearchManager.availableCount.ToString();
        txtTotal.text = GameLogic.instance.ResearchManager.totalCount.ToString();
    }

    /// <summary>
    /// Depth-first walk that applies each child's state through the matching handler before
    /// visiting its own children. All four hidden states look the same, and both
    /// insufficient-population states get the red locked look.
    /// </summary>
    private void RefreshDescendents(BaseResearchNode Node)
    {
        if (Node == null)
            return;

        for (int i = 0; i < Node.Children.Length; i++)
        {
            ResearchNode child = Node.Children[i];
            switch (child.State)
            {
                case EResearchState.HiddenUnlocked:
                case EResearchState.HiddenLocked:
                case EResearchState.HiddenLockedInsufficientPopulation:
                case EResearchState.HiddenUnlockedInsufficientPopulation:
                    OnResearchHidden(child);
                    break;
                case EResearchState.Locked:
                    OnResearchLocked(child);
                    break;
                case EResearchState.Queued:
                    OnResearchQueued(child);
                    break;
                case EResearchState.Researched:
                    OnResearched(child);
                    break;
                case EResearchState.Researching:
                    OnResearchStarted(child);
                    break;
                case EResearchState.Unlocked:
                    OnResearchUnlocked(child);
                    break;
                case EResearchState.LockedInsufficientPopulation:
                    OnResearchLockedBecauseInsufficientPopulation(child);
                    break;

                case EResearchState.UnlockedInsufficientPopulation:
                    OnResearchLockedBecauseInsufficientPopulation(child);
                    break;
            }
            RefreshDescendents(child);
        }
    }

    /// <summary>
    /// Keyboard mode uses a smaller content area and closes any popup. Controller mode uses a
    /// larger one and re-highlights the selected leaf.
    /// </summary>
    private void RefreshInputMode(bool keyboard)
    {
        if (keyboard)
        {
            (pnlTreeContent as RectTransform).sizeDelta = new Vector2(2000, 1800);
            ResearchLeaf_OnPointerExit();
        }
        else
        {
            (pnlTreeContent as RectTransform).sizeDelta = new Vector2(3000, 2200);
            ConsoleHighlightLeaf(selectedLeaf);
        }
    }

    private void OnDestroy()
    {
        MainLogic.OnInputModeChanged -= RefreshInputMode;
    }

    /// <summary>
    /// The flare and selector rotation run only with current research, no pause of either kind and
    /// a speed above zero. The stopped panel shows one reason, in this priority: zero speed, then
    /// missing resources, then player pause.
    /// </summary>
    void RefreshShowResearching()
    {
        ResearchManager rm = GameLogic.instance.ResearchManager;
        if (rm.CurrentResearch != null && !rm.managerPaused && !rm.pausedInsufficientResources && rm.researchSpeed > 0)
        {
            pnlTimerFlare.SetActive(true);
            selectorRotate.enabled = true;
        }
        else
        {
            pnlTimerFlare.SetActive(false);
            selectorRotate.enabled = false;
        }
        if (rm.researchSpeed == 0)
        {
            pnlResearchStopped.SetActive(true);
            txtResearchStopped.text = I2.Loc.ScriptLocalization.Get("Alerts/ResearchSuspendedTechshroomBody");
        }
        else if (rm.pausedInsufficientResources)
        {
            pnlResearchStopped.SetActive(true);
            txtResearchStopped.text = I2.Loc.ScriptLocalization.Get("Alerts/ResearchSuspendedResourcesBody");
        }
        else if (rm.managerPaused)
        {
            pnlResearchStopped.SetActive(true);
            txtResearchStopped.text = I2.Loc.ScriptLocalization.Get("Alerts/ResearchPausedByPlayer");
        }
        else
        {
            pnlResearchStopped.SetActive(false);
        }
    }
}
