/*
 * Runs one animated window in two modes: queued tutorial heads (IHed objects whose child objects
 * are the pages) raised through the head manager's OnShowIHead event, and a database browser with
 * home, entry and minimap-legend panels plus up to three breadcrumbs. Init must run before
 * anything else, because it looks up the hologram objects, subscribes to the manager and then
 * deactivates the window. Button handlers and ShowDatabase only start animator states. The private
 * ...Enter and ...Exit methods, which nothing in this class calls, do the matching work: swapping
 * pages or panels, scaling holograms, playing voice-over and closing. The opening and closing
 * flags, IsTutorialShown, the head queue and the remembered windows are shared by all of them and
 * decide which branch each step takes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AL.SoundManager;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class UIIHeadWindow : MonoBehaviour
{
    // FIELDS *****************************************************************
    [SerializeField]
    private AudioClip _IHeadSound;

    [SerializeField]
    private Button _BtnClose;

    [SerializeField]
    private TMPro.TextMeshProUGUI _TxtButton;

    /// <summary>
    /// Active only while a tutorial head is on screen with game time stopped, from
    /// OnShowIHead_Handler until OnDisable.
    /// </summary>
    [SerializeField]
    private GameObject _RaycastBlocker;

    /// <summary>
    /// Active while content is fading or the window is opening or closing, and cleared in
    /// FadeInContentEnter; while it is active InputControl ignores all input.
    /// </summary>
    [SerializeField]
    private GameObject _IHedRaycastBlocker;

    [Header("Tutorial")]
    [SerializeField]
    private GameObject _TutorialPanels;

    [SerializeField]
    private GameObject _PnlNavigation;

    [SerializeField]
    private Button _BtnNext;

    [SerializeField]
    private Button _BtnPrevious;

    [SerializeField]
    private TMPro.TextMeshProUGUI _TxtPages;

    [Header("Database")]
    [SerializeField]
    private GameObject _DatabasePanel;

    [SerializeField]
    private UIIHedHomeDB _HomeDBPanel;

    [SerializeField]
    private UIIHedDBEntry _DBEntryPanel;

    [SerializeField]
    private UIIHedDatabase _MinimapLegendDB;

    [SerializeField]
    private UIIHedTutorial _UIIHedTutorial;

    [SerializeField]
    private Button _BtnBreadcrumbs1;

    [SerializeField]
    private GameObject _Seperator1_2;

    [SerializeField]
    private Button _BtnBreadcrumbs2;

    [SerializeField]
    private TMPro.TextMeshProUGUI _TxtBreadcrumbs2;

    [SerializeField]
    private GameObject _Seperator2_3;

    [SerializeField]
    private TMPro.TextMeshProUGUI _TxtBreadcrumbs3;

    /// <summary>
    /// Heads that arrive while the window is already active wait here; ShowNextContent and
    /// OnCloseIHeadAnimationExit take them out one at a time.
    /// </summary>
    private readonly Queue<IHed> _IHeadQueue = new Queue<IHed>();
    private UIManager _UIManager;

    private GameObject _HologramCamera;
    private GameObject _HologramModels;
    private ScaleGameObjectUnscaledTime _ScaleScript;
    private UIIHeadHolograms _HologramsScrip;
    private Animator _Animator;
    /// <summary>
    /// These hashes are compared with shortNameHash and passed to Play, so they must match the
    /// state names in the animator controller.
    /// </summary>
    private readonly int openWindowClip = Animator.StringToHash("OpenIHeadAnimation");
    private readonly int closeWindowClip = Animator.StringToHash("CloseIHeadAnimation");
    private readonly int fadeInContent = Animator.StringToHash("FadeInContent");
    private readonly int fadeOutOnClose = Animator.StringToHash("FadeOutOnClose");
    private readonly int fadeOutContent = Animator.StringToHash("FadeOutContent");
    private readonly int fadeOutContentPrevious = Animator.StringToHash("FadeOutContentPrevious");

    private IHed _CurrentIHead;
    private Dictionary<EIHeadType, GameObject> _PnlContentDictionary;
    private AudioSource _VoiceOver;
    /// <summary>
    /// Length of the clip named FadeIHeadAnimation, found in Init; it stays 0 if no such clip
    /// exists, which makes every hologram scale duration 0.
    /// </summary>
    private float _scaleTime;

    /// <summary>
    /// The panel on screen now; the next panel is shown on the next content fade-in and then
    /// cleared; the remembered panel is reopened after a tutorial that interrupted the database has
    /// closed.
    /// </summary>
    private UIIHedDatabase _CurrentDatabasePanel;
    private UIIHedDatabase _NextDatabasePanel;
    private UIIHedDatabase _RememberedDatabasePanel;
    /// <summary>
    /// Entry settings last opened; null makes the third breadcrumb show the minimap legend title
    /// instead of a unit name.
    /// </summary>
    private UnitSettings _TempDBEntrySettings;

    /// <summary>
    /// Set when an arriving tutorial closed the research or progress window, so that
    /// OnCloseIHeadAnimationExit can reopen it.
    /// </summary>
    private bool _RememberResearch;
    private bool _RememberProgress;

    /// <summary>
    /// True while the open or the close animation runs; ShowDatabase uses them to reverse a
    /// transition halfway instead of restarting it.
    /// </summary>
    private bool _windowOpening;
    private bool _windowClosing;
    /// <summary>
    /// True while InputControl is registered with UIManager's submit/cancel handling, so it is
    /// never added twice.
    /// </summary>
    public bool _registeredInputControl;
    /// <summary>
    /// Set only after Init's own deactivation, so the OnDisable caused by that deactivation does
    /// not deregister input that was never registered.
    /// </summary>
    private bool _isInitialized;

    // PROPERTIES *************************************************************
    private bool IsTutorialShown
    {
        get; 
        set;
    }

    private bool WillTutorialBeShown
    {
        get;
        set;
    }

    /// <summary>
    /// True from the moment a tutorial is queued behind an open database until that tutorial has
    /// closed.
    /// </summary>
    public bool HasTutorialInputControl { get { return IsTutorialShown || WillTutorialBeShown; } }

    // METHODES ***************************************************************

    public void Init(UIManager Manager)
    {
        _UIManager = Manager;
        // Both tagged objects must exist in the scene; the camera stays off until a tutorial or
        // the database is shown.
        _HologramCamera = GameObject.FindGameObjectWithTag("HologramCamera");
        _HologramModels = GameObject.FindGameObjectWithTag("HologramModels");
        _HologramCamera.SetActive(false);
        _ScaleScript = _HologramModels.GetComponent<ScaleGameObjectUnscaledTime>();
        _HologramsScrip = _HologramModels.GetComponent<UIIHeadHolograms>();
        _HologramsScrip.Init();
        _Animator = GetComponentInChildren<Animator>();
        RuntimeAnimatorController Controller = _Animator.runtimeAnimatorController;
        // Takes the length of the first clip with this name; later clips with the same name are
        // ignored.
        for (int i = 0; i < Controller.animationClips.Length; i++)
        {
            if (Controller.animationClips[i].name == "FadeIHeadAnimation")
            {
                _scaleTime = Controller.animationClips[i].length;
                break;
            }
        }

        // Child 0 of the tutorial panel container is handed to the head manager to build its head
        // lookup.
        GameLogic.instance.IHeadManager.FillIHedDictionary(_TutorialPanels.transform.GetChild(0).transform);
        GameLogic.instance.IHeadManager.OnShowIHead += OnShowIHead_Handler;

        _HomeDBPanel.Init(this);
        _DBEntryPanel.Init(this);
        _MinimapLegendDB.Init(this);

        _BtnBreadcrumbs2.onClick.AddListener(ShowBreadcrumbs2);
        // The first breadcrumb always leads back to the home panel and does not set a parent.
        _BtnBreadcrumbs1.onClick.AddListener(delegate { SwapDatabasePanel(_HomeDBPanel, false); });

        _DBEntryPanel.gameObject.SetActive(false);
        _MinimapLegendDB.gameObject.SetActive(false);
        _DatabasePanel.SetActive(false);
        _BtnNext.onClick.AddListener(OnBtnNextClick_Handler);
        _BtnPrevious.onClick.AddListener(OnBtnPreviousClick_Handler);
        _RaycastBlocker.SetActive(false);
        _IHedRaycastBlocker.SetActive(false);
        // The window starts hidden; OnShowIHead_Handler or ShowDatabase activates it again.
        gameObject.SetActive(false);
        _isInitialized = true;
    }

    private void OnDisable()
    {
        // Closing a tutorial undoes everything OnShowIHead_Handler set up: time scale, raycast
        // blocker, cursor control, paused sound effects and the running voice-over.
        if (IsTutorialShown)
        {
            _HologramCamera.SetActive(false);
            Time.timeScale = 1f;
            _RaycastBlocker.SetActive(false);

            if (GameLogic.instance.CursorManager != null)
            {
                CoroutineHelper.CheckedStartCoroutine(GameLogic.instance.CursorManager, () =>
                    GameLogic.instance.CursorManager.DeregisterControlWithDelay(CursorManager.CursorControl.ForceDefault, 1));
            }

            if (SoundManager.instanceExists)
            {
                SoundManager.instance.PauseGameSFX(false);
                SoundManager.instance.IHedClosed();
            }

            _PnlNavigation.SetActive(false);

            if (_VoiceOver != null && SoundManager.instanceExists)
            {
                SoundManager.instance.StopSoundEffect(_VoiceOver, _scaleTime);
                _VoiceOver = null;
            }

            IsTutorialShown = false;
        }
        else
        {
            // Closing the database drops the submit/cancel registration and hides the current
            // panel and its hologram, so the next opening starts from whatever _NextDatabasePanel
            // holds.
            if (_isInitialized)
            {
                UIManager.SubmitCancelControlRemove(InputControl);
                _registeredInputControl = false;
            }

            if (_CurrentDatabasePanel != null)
            {
                _HologramCamera.SetActive(false);
                _CurrentDatabasePanel.gameObject.SetActive(false);
                _HologramsScrip.HideHologram(_CurrentDatabasePanel.Type);
                _CurrentDatabasePanel = null;
                _DatabasePanel.SetActive(false);
            }
        }

        // Reset here so that a later ShowDatabase(false) is not ignored as a repeat.
        _windowClosing = false;
    }

    public void InputControl()
    {
        // Input is ignored while a transition has the blocker up.
        if (!_IHedRaycastBlocker.activeInHierarchy)
        {
            // Controller B counts only when the tutorial selection panel is hidden or not in its
            // selection mode; Cancel and Submit always count.
            if (InputManager.GetButtonDown("Cancel") ||
                (InputManager.GetControllerButtonDown("ButtonB") && (!_UIIHedTutorial.gameObject.activeSelf || !_UIIHedTutorial.IsInTutorialSelect))
                || InputManager.GetButtonDown("Submit"))
            {
                // Order of precedence: in a tutorial press the close/next button; otherwise go
                // back one breadcrumb level, then to home, and finally close the window.
                if (IsTutorialShown)
                {
                    _BtnClose.onClick.Invoke();
                }
                else if (_BtnBreadcrumbs2.interactable && _BtnBreadcrumbs2.gameObject.activeInHierarchy)
                {
                    _BtnBreadcrumbs2.onClick.Invoke();
                }
                else if (_BtnBreadcrumbs1.interactable && _BtnBreadcrumbs2.gameObject.activeInHierarchy)
                {
                    _BtnBreadcrumbs1.onClick.Invoke();
                }
                else
                {
                    _BtnClose.onClick.Invoke();
                }
            }
        }
    }

    public void OnShowIHead_Handler(IHed Head)
    {
        // Null heads and heads that arrive after game over are dropped without being queued.
        if (Head == null)
        {
            return;
        }

        if (GameLogic.instance.gameState == GameLogic.GameState.GameOver)
        {
            return;
        }

        // Only one of the two windows is closed and remembered, and research is checked first.
        if (_UIManager.IsResearchWindoOpen)
        {
            _UIManager.ToggleUIResearchWindow();
            _RememberResearch = true;
        }
        else if (_UIManager.IsProgressWindowOpen)
        {
            _UIManager.ToggleUIProgressWindow();
            _RememberProgress = true;
        }

        // While the window is already showing something, the head waits in the queue and the
        // current content decides how to make way for it.
        if (gameObject.activeSelf)
        {
            _IHeadQueue.Enqueue(Head);

            // No head is on screen and a remembered window was just closed, so the database window
            // is closed; the queued head is shown when the close animation ends.
            if (_CurrentIHead == null && (_RememberProgress || _RememberResearch))
            {
                _UIManager.SetToggleUIDatabaseWindow(false);
            }
            else if (!IsTutorialShown)
            {
                // The database is open: its panel is remembered for later and the window is
                // closed, unless it is already closing.
                WillTutorialBeShown = true;
                if (!_windowClosing)
                {
                    if (_CurrentDatabasePanel != null)
                    {
                        _RememberedDatabasePanel = _CurrentDatabasePanel;
                    }
                    else if (_NextDatabasePanel != null)
                    {
                        _RememberedDatabasePanel = _NextDatabasePanel;
                    }

                    _UIManager.SetToggleUIDatabaseWindow(false);
                }
            }
            else if (_CurrentIHead != null)
            {
                // Finds the active page; the loop stops one short of the last page, so ii falls
                // through to the last index when no earlier page is active. With 3 pages and page
                // 2 active, ii ends at 2.
                int ii;
                GameObject go = _CurrentIHead.gameObject;
                for (ii = 0; ii < go.transform.childCount - 1; ii++)
                {
                    if (go.transform.GetChild(ii).gameObject.activeSelf)
                    {
                        break;
                    }
                }

                // Recomputed because the queue is no longer empty, which turns Close on the last
                // page into Next.
                UpdateButtons(ii);
            }
        }
        else if (EnableIHead(Head))
        {
            WillTutorialBeShown = false;
            IsTutorialShown = true;

            _HologramsScrip.ShowHologram(_CurrentIHead.Data.Hologram);
            gameObject.SetActive(true);
            // Evaluating the animator with zero delta applies its state in the same frame the
            // object turns on.
            _Animator.Update(0f);
            _HologramCamera.SetActive(true);
            // Game time stops for the tutorial, and OnDisable sets it back to 1.
            Time.timeScale = 0f;
            _RaycastBlocker.SetActive(true);

            SoundManager.instance.PauseGameSFX(true);
            SoundManager.instance.IHedOpened();
            GameLogic.instance.CursorManager.RegisterControl(
                CursorManager.CursorControl.ForceDefault, CursorManager.CursorState.Default);
        }
    }

    private void OnBtnCloseClick_Handler()
    {
        // Starts the new state at the mirror of the current progress, so a fade that is 0.25 done
        // begins at 0.75; progress above 1 clamps the start to 0. The next two handlers work the
        // same way.
        float normalizedTime = _Animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
        float inverse = Mathf.Max(1 - normalizedTime, 0);
        _Animator.Play(fadeOutOnClose, 0, inverse);
    }

    private void OnBtnNextClick_Handler()
    {
        float normalizedTime = _Animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
        float inverse = Mathf.Max(1 - normalizedTime, 0);
        _Animator.Play(fadeOutContent, 0, inverse);
    }

    private void OnBtnPreviousClick_Handler()
    {
        float normalizedTime = _Animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
        float inverse = Mathf.Max(1 - normalizedTime, 0);
        _Animator.Play(fadeOutContentPrevious, 0, inverse);
    }

    private void UpdateButtons(int currentPanelNumber)
    {
        // Listeners are replaced each time, so the close button has exactly one role: Next while
        // more pages or queued heads follow, Close otherwise. With 3 pages on page index 1, 3 > 2
        // gives Next.
        _BtnClose.onClick.RemoveAllListeners();
        if (_IHeadQueue.Count > 0 || _CurrentIHead.transform.childCount > currentPanelNumber + 1)
        {
            _BtnClose.onClick.AddListener(OnBtnNextClick_Handler);
            _TxtButton.text = ScriptLocalization.Get("Common/Next");
        }
        else
        {
            _BtnClose.onClick.AddListener(OnBtnCloseClick_Handler);
            _TxtButton.text = ScriptLocalization.Get("Common/Close");
        }

        // Navigation shows only for heads with more than one page; for page index 1 of 3 both
        // arrows are enabled and the label reads 2/3.
        if (_CurrentIHead.transform.childCount > 1)
        {
            _PnlNavigation.SetActive(true);
            if (currentPanelNumber > 0)
            {
                _BtnPrevious.interactable = true;
            }
            else
            {
                _BtnPrevious.interactable = false;
            }

            if (currentPanelNumber < _CurrentIHead.transform.childCount - 1)
            {
                _BtnNext.interactable = true;
            }
            else
            {
                _BtnNext.interactable = false;
            }

            _TxtPages.text = (currentPanelNumber + 1) + "/" + _CurrentIHead.transform.childCount;
        }
        else
        {
            _PnlNavigation.SetActive(false);
        }
    }

    // ReSharper disable once SuggestBaseTypeForParameter
    private bool EnableIHead(IHed Head)
    {
        GameObject go = Head.gameObject;
        // Heads without pages are rejected with a warning, and _CurrentIHead keeps its old value.
        if (go.transform.childCount == 0)
        {
            Log.LogWarning("Content for IHead " + Head.Data.Type + " can't be displayed since it doesn't exist.");
            return false;
        }

        // Only the first page is switched on, so the other pages must already be inactive;
        // HideCurrentIHead leaves them that way.
        _CurrentIHead = Head;
        go.SetActive(true);
        go.transform.GetChild(0).gameObject.SetActive(true);
        UpdateButtons(0);
        return true;
    }

    private void ShowNextContent()
    {
        GameObject currentGameObject = _CurrentIHead.gameObject;
        // Looks for the active page among all but the last; if found, it moves one page on, plays
        // that page's voice-over when one exists, and stops.
        for (int i = 0; i < currentGameObject.transform.childCount - 1; i++)
        {
            if (currentGameObject.transform.GetChild(i).gameObject.activeSelf)
            {
                currentGameObject.transform.GetChild(i).gameObject.SetActive(false);
                currentGameObject.transform.GetChild(i + 1).gameObject.SetActive(true);

                if (_CurrentIHead.Data.VoiceOverArray.Length > i + 1 && _CurrentIHead.Data.VoiceOverArray[i + 1] != null)
                {
                    _VoiceOver = SoundManager.instance.PlaySoundEffectReference(_CurrentIHead.Data.VoiceOverArray[i + 1].name);
                }

                UpdateButtons(i + 1);

                return;
            }
        }

        // Last child
        currentGameObject.transform.GetChild(currentGameObject.transform.childCount - 1).gameObject.SetActive(false);
        currentGameObject.SetActive(false);
        _HologramsScrip.HideHologram(_CurrentIHead.Data.Hologram);
        _CurrentIHead = null;

        while (_IHeadQueue.Count > 0)
        {
            if (EnableIHead(_IHeadQueue.Dequeue()))
            {
                _HologramsScrip.ShowHologram(_CurrentIHead.Data.Hologram);
                // A new head gets its hologram scaled in and its first voice-over here, because
                // the open animation does not run again between queued heads.
                _ScaleScript.ScaleIn(_scaleTime);

                if (_CurrentIHead.Data.VoiceOverArray.Length > 0 && _CurrentIHead.Data.VoiceOverArray[0] != null)
                {
                    _VoiceOver = SoundManager.instance.PlaySoundEffectReference(_CurrentIHead.Data.VoiceOverArray[0].name);
                }

                break;
            }
        }
    }

    private void ShowPreviousContent()
    {
        GameObject currentGameObject = _CurrentIHead.gameObject;
        // Starts at index 1, so nothing changes when the first page is already active.
        for (int i = 1; i < currentGameObject.transform.childCount; i++)
        {
            if (currentGameObject.transform.GetChild(i).gameObject.activeSelf)
            {
                currentGameObject.transform.GetChild(i).gameObject.SetActive(false);
                currentGameObject.transform.GetChild(i - 1).gameObject.SetActive(true);

                if (_CurrentIHead.Data.VoiceOverArray.Length > i - 1 && _CurrentIHead.Data.VoiceOverArray[i - 1] != null)
                {
                    _VoiceOver = SoundManager.instance.PlaySoundEffectReference(_CurrentIHead.Data.VoiceOverArray[i - 1].name);
                }

                UpdateButtons(i - 1);

                return;
            }
        }
    }

    private bool IsLastChildDisplayed()
    {
        // Lets OnFadeOutContentEnter scale the hologram out only when the next step leaves the
        // head.
        GameObject currentGameObject = _CurrentIHead.gameObject;
        int index = currentGameObject.transform.childCount - 1;
        return currentGameObject.transform.GetChild(index).gameObject.activeSelf;
    }

    private void HideCurrentIHead()
    {
        GameObject currentGameObject = _CurrentIHead.gameObject;
        // Every page is turned off, not just the active one, so EnableIHead can start again from
        // page 0.
        for (int i = 0; i < currentGameObject.transform.childCount; i++)
        {
            currentGameObject.transform.GetChild(i).gameObject.SetActive(false);
        }

        currentGameObject.SetActive(false);
        _HologramsScrip.HideHologram(_CurrentIHead.Data.Hologram);
        _CurrentIHead = null;
    }

    public void ShowDatabase(bool show)
    {
        if (GameLogic.instance.gameState == GameLogic.GameState.GameOver)
        {
            return;
        }

        if (show)
        {
            // A second open request during the opening animation is ignored.
            if (_windowOpening)
            {
                return;
            }

            // A close still in progress is reversed from its mirrored point. In the fadeOutOnClose
            // case the current panel ends up as the next panel in both branches, the home panel
            // through the null check further down.
            if (_windowClosing)
            {
                _windowClosing = false;
                float normalizedTime = _Animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
                float inverse = Mathf.Max(1 - normalizedTime, 0);

                if (_Animator.GetCurrentAnimatorStateInfo(0).shortNameHash == closeWindowClip)
                {
                    _windowOpening = true;
                    _Animator.Play(openWindowClip, 0, inverse);
                }
                else if (_Animator.GetCurrentAnimatorStateInfo(0).shortNameHash == fadeOutOnClose)
                {
                    if (_CurrentDatabasePanel == _HomeDBPanel)
                    {
                        _Animator.Play(fadeInContent, 0, inverse);
                    }
                    else
                    {
                        _NextDatabasePanel = _CurrentDatabasePanel;
                        _Animator.Play(fadeInContent, 0, inverse);
                    }
                }
            }
            else
            {
                // Only the flag is set here; no animator state is played on a fresh open.
                _windowOpening = true;
            }

            if (!_registeredInputControl)
            {
                UIManager.SubmitCancelControlAdd(InputControl);
                _registeredInputControl = true;
            }

            gameObject.SetActive(true);
            _BtnClose.interactable = true;
            _BtnClose.onClick.RemoveAllListeners();
            // Replaces any tutorial Next or Close handler so the button closes the database
            // through UIManager.
            _BtnClose.onClick.AddListener(() => _UIManager.SetToggleUIDatabaseWindow(false));
            _TxtButton.text = ScriptLocalization.Get("Common/Close");

            if (_NextDatabasePanel == null)
            {
                _NextDatabasePanel = _HomeDBPanel;
            }

            _HologramCamera.SetActive(true);
            GameLogic.instance.IHeadManager.DatabaseWindowOpened();
        }
        else
        {
            // Repeated close requests are ignored until OnDisable resets the flag.
            if (_windowClosing)
            {
                return;
            }
            _windowClosing = true;

            float normalizedTime = _Animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
            float inverse = Mathf.Max(1 - normalizedTime, 0);

            // An open still in progress is reversed into the close clip at its mirrored point.
            if (_windowOpening)
            {
                _windowOpening = false;
                _Animator.Play(closeWindowClip, 0, inverse);
            }
            else
            {
                if (_Animator.GetCurrentAnimatorStateInfo(0).shortNameHash == fadeInContent)
                {
                    _Animator.Play(fadeOutOnClose, 0, inverse);
                }
                else
                {
                    // 1 - inverse equals the current progress capped at 1, so with progress 0.3
                    // this starts at 0.3, while the fade-in branch above starts at 0.7.
                    _Animator.Play(fadeOutOnClose, 0, 1 - inverse);
                }
            }

            // Cleared so the next opening shows the home panel unless SaveCurrentDatabasePanel or
            // OpenMinimapLegend sets another.
            _NextDatabasePanel = null;
        }
    }

    public void SaveCurrentDatabasePanel(bool registerInputControl)
    {
        // Only acts while the window is active; it stores the current panel so the next opening
        // returns to it.
        if (gameObject.activeSelf)
        {
            if (registerInputControl && !_registeredInputControl)
            {
                UIManager.SubmitCancelControlAdd(InputControl);
                _registeredInputControl = true;
            }

            if (_CurrentDatabasePanel != null)
            {
                _NextDatabasePanel = _CurrentDatabasePanel;
            }
        }
    }

    public void SwapDatabasePanel(UIIHedDatabase NewDatabasePanel, bool setParent = false)
    {
        // The first breadcrumb is disabled only when the target is the home panel.
        _BtnBreadcrumbs1.interactable = NewDatabasePanel != _HomeDBPanel;
        _NextDatabasePanel = NewDatabasePanel;
        if (setParent)
        {
            // Linking the new panel back to the current one gives the second breadcrumb its
            // target.
            NewDatabasePanel.Parent = _CurrentDatabasePanel;
        }
        float normalizedTime = _Animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
        float inverse = Mathf.Max(1 - normalizedTime, 0);
        // Only the fade-out starts here; the panel itself changes in ShowNextDatabasePanel when
        // content fades in.
        _Animator.Play(fadeOutContent, 0, inverse);
    }

    public void SwapToDatabaseItemPanel(UnitSettings Settings, bool setParent = false)
    {
        // The settings are kept so the third breadcrumb can show their localized name.
        _TempDBEntrySettings = Settings;
        _DBEntryPanel.SetContent(Settings);
        SwapDatabasePanel(_DBEntryPanel, setParent);
    }

    public void SwapToMinimapLegend()
    {
        _TempDBEntrySettings = null;
        SwapDatabasePanel(_MinimapLegendDB, true);
        _UIManager.ToggleMinimapLegend(true);
    }

    /// <summary>
    /// Returns true on every path. The legend is always placed in a fixed chain: home, then the
    /// home panel's tutorial, then the legend.
    /// </summary>
    public bool OpenMinimapLegend(bool show)
    {
        // Always close
        if (!show)
        {
            _UIManager.SetToggleUIDatabaseWindow(false);
            return true;
        }

        // Open from a world ihead
        if (!gameObject.activeInHierarchy || _windowClosing)
        {
            _TempDBEntrySettings = null;
            _BtnBreadcrumbs1.interactable = true;
            _HomeDBPanel.Tutorial.Parent = _HomeDBPanel;
            _MinimapLegendDB.Parent = _HomeDBPanel.Tutorial;
            _NextDatabasePanel = _MinimapLegendDB;
            _UIManager.SetToggleUIDatabaseWindow(true);
        }
        // Open from inside the database
        else
        {
            _TempDBEntrySettings = null;
            _HomeDBPanel.Tutorial.Parent = _HomeDBPanel;
            _MinimapLegendDB.Parent = _HomeDBPanel.Tutorial;
            SwapDatabasePanel(_MinimapLegendDB);
        }

        return true;
    }

    public void ShowBreadcrumbs2()
    {
        // The current panel must have a parent; the button stays disabled until
        // ShowNextDatabasePanel enables it for a three-level path.
        SwapDatabasePanel(_CurrentDatabasePanel.Parent);
        _BtnBreadcrumbs2.interactable = false;
    }

    private void ShowNextDatabasePanel()
    {
        _DatabasePanel.SetActive(true);
        if (_CurrentDatabasePanel != null)
        {
            // The minimap legend overlay is turned off only when it is left for a different panel.
            if (_CurrentDatabasePanel == _MinimapLegendDB && _NextDatabasePanel != _MinimapLegendDB)
            {
                _UIManager.ToggleMinimapLegend(false);
            }
            _CurrentDatabasePanel.gameObject.SetActive(false);

            // The hologram is kept when both panels share a type, which avoids hiding and showing
            // it again.
            if (_CurrentDatabasePanel.Type != _NextDatabasePanel.Type)
            {
                _HologramsScrip.HideHologram(_CurrentDatabasePanel.Type);
            }
        }

        // The scale-in resumes from the animator's progress: at 0.4 it scales from 0.4 over 0.6 of
        // _scaleTime.
        float normalizedTime = _Animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
        float value = Mathf.Min(normalizedTime, 1);

        _ScaleScript.ScaleInFrom(_scaleTime * (1 - value), value);
        _CurrentDatabasePanel = _NextDatabasePanel;
        _HologramsScrip.ShowHologram(_CurrentDatabasePanel.Type);
        _CurrentDatabasePanel.gameObject.SetActive(true);
        _NextDatabasePanel = null;

        // The home panel has type Database and shows only the first breadcrumb.
        if (_CurrentDatabasePanel.Type == EIHedHologram.Database)
        {
            _Seperator1_2.SetActive(false);
            _BtnBreadcrumbs1.interactable = false;
            _BtnBreadcrumbs1.enabled = false;
            _BtnBreadcrumbs1.enabled = true;
        }
        else
        {
            _BtnBreadcrumbs1.interactable = true;
            // Any other panel needs a non-null Parent. A child of home shows two levels, labelled
            // by the key "Common/" plus its own type; anything deeper shows three levels, labelled
            // by the parent's type and then the entry name or the legend title.
            if (_CurrentDatabasePanel.Parent.Type == EIHedHologram.Database)
            {
                _Seperator1_2.SetActive(true);
                _Seperator2_3.SetActive(false);
                _BtnBreadcrumbs2.interactable = false;
                _BtnBreadcrumbs2.enabled = false;
                _BtnBreadcrumbs2.enabled = true;
                _TxtBreadcrumbs2.text = ScriptLocalization.Get("Common/" + _CurrentDatabasePanel.Type);
            }
            else
            {
                _Seperator1_2.SetActive(true);
                _Seperator2_3.SetActive(true);
                _BtnBreadcrumbs2.interactable = true;
                _TxtBreadcrumbs2.text = ScriptLocalization.Get("Common/" + _CurrentDatabasePanel.Parent.Type);
                if (_TempDBEntrySettings != null)
                {
                    _TxtBreadcrumbs3.text = _TempDBEntrySettings.localizedName;
                }
                else
                {
                    _TxtBreadcrumbs3.text = ScriptLocalization.Get("Tutorial/MinimapLegendH1");
                }
            }
        }
    }

    private void OnCloseIHeadAnimationEnter()
    {
        _IHedRaycastBlocker.SetActive(true);
        if (IsTutorialShown)
        {
           // A tutorial's pages and hologram are hidden as soon as the close animation starts.
           HideCurrentIHead(); 
        }
        SoundManager.instance.PlaySoundEffect(_IHeadSound.name);
    }

    private void OnCloseIHeadAnimationExit()
    {
        // The window was reopened during the close, so it stays active.
        if (_windowOpening)
        {
            return;
        }

        // Deactivating runs OnDisable, which resets IsTutorialShown, so a queued head taken below
        // goes through the immediate-show path.
        gameObject.SetActive(false);

        // Only one follow-up happens: a queued head first, then the progress window, then
        // research, and then the database panel that was remembered when a tutorial interrupted
        // it.
        if (_IHeadQueue.Count > 0)
        {
            OnShowIHead_Handler(_IHeadQueue.Dequeue());
        }
        else if (_RememberProgress)
        {
            _RememberProgress = false;
            _UIManager.ToggleUIProgressWindow();
        }
        else if (_RememberResearch)
        {
            _RememberResearch = false;
            _UIManager.ToggleUIResearchWindow();
        }
        else if (_RememberedDatabasePanel != null)
        {
            _NextDatabasePanel = _RememberedDatabasePanel;
            _RememberedDatabasePanel = null;
            // The legend overlay must be turned on again together with the legend panel.
            if (_NextDatabasePanel == _MinimapLegendDB)
            {
                _UIManager.ToggleMinimapLegend(true);
            }
            _UIManager.ToggleUIDatabaseWindow(true);
        }
    }

    private void OnOpenIHeadAnimationEnter()
    {
        _IHedRaycastBlocker.SetActive(true);

        SoundManager.instance.PlaySoundEffect(_IHeadSound.name);
    }

    private void OnOpenIHeadAnimationExit()
    {
        // No scale-in when a close was requested during opening, since the content is about to
        // fade out.
        if (!_windowClosing)
        {
            _ScaleScript.ScaleIn(_scaleTime);
        }

        if (IsTutorialShown)
        {
            if (_CurrentIHead.Data.VoiceOverArray.Length > 0 && _CurrentIHead.Data.VoiceOverArray[0] != null)
            {
                _VoiceOver = SoundManager.instance.PlaySoundEffectReference(_CurrentIHead.Data.VoiceOverArray[0].name);
            }

            // Rebinds the close button for the tutorial's first page and plays its voice-over once
            // the window is fully open.
            UpdateButtons(0); 
        }

        _windowOpening = false;
    }

    private void FadeInContentEnter()
    {
        // The transition is over, so input is accepted again; in database mode the pending panel
        // becomes visible now.
        _IHedRaycastBlocker.SetActive(false);
        if (!IsTutorialShown)
        {
            ShowNextDatabasePanel();
        }
    }

    private void OnFadeOutOnCloseEnter()
    {
        _IHedRaycastBlocker.SetActive(true);
        // The hologram scales out from the mirrored point: at progress 0.2 it scales out from 0.8
        // over 0.8 of _scaleTime.
        float normalizedTime = _Animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
        _ScaleScript.ScaleOutFrom(_scaleTime * (1 - normalizedTime), 1 - normalizedTime);

        if (IsTutorialShown && _VoiceOver != null)
        {
            SoundManager.instance.StopSoundEffect(_VoiceOver, _scaleTime);
            _VoiceOver = null;
        }
    }

    private void OnFadeOutContentEnter()
    {
        _IHedRaycastBlocker.SetActive(true);
        // Between pages of the same head the hologram stays, so it is scaled out only when leaving
        // the last page; the voice-over of the page being left is always stopped.
        if (IsTutorialShown)
        {
            if (IsLastChildDisplayed())
            {
                float normalizedTime = _Animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
                _ScaleScript.ScaleOutFrom(_scaleTime * (1 - normalizedTime), 1 - normalizedTime);
            }
            if (_VoiceOver != null)
            {
                SoundManager.instance.StopSoundEffect(_VoiceOver, _scaleTime);
                _VoiceOver = null;
            }
        }
        else
        {
            // In database mode every panel change scales the hologram out, and
            // ShowNextDatabasePanel scales it in again.
            float normalizedTime = _Animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
            _ScaleScript.ScaleOutFrom(_scaleTime * (1 - normalizedTime), 1 - normalizedTime);
        }
    }

    private void OnFadeOutContentExit()
    {
        // Moves one page on, or to the next queued head, once the fade-out has finished.
        if (IsTutorialShown)
        {
            ShowNextContent();
        }
    }

    private void OnFadeOutContentPreviousEnter()
    {
        _IHedRaycastBlocker.SetActive(true);

        // Stops the voice-over of the page being left; the hologram is not scaled because the same
        // head stays on screen.
        if (IsTutorialShown && _VoiceOver != null)
        {
            SoundManager.instance.StopSoundEffect(_VoiceOver, _scaleTime);
            _VoiceOver = null;
        }
    }

    private void OnFadeOutContentPreviousExit()
    {
        // Moves one page back once the fade-out has finished.
        if (IsTutorialShown)
        {
            ShowPreviousContent();
        }
    }
}
