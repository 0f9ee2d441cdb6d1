/*
 * Runs the HQ deploy panel that comes before normal play. Init wires the buttons and then either
 * shows the game UI at once (on load or a debug level) or waits for UIManager's
 * game-UI-initialized and HQ-landed events. SelectHQ selects the HQ; if it is not deployed, it
 * listens for area changes and shows the deploy panel once the intro state ends. Update enables
 * the land button only while the HQ can land and no confirmation is open. Land opens a confirm
 * step, confirm lands and hides, cancel reverts. Area changes slide in a localized warning with a
 * matching sprite.
 */
using AL.SoundManager;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIHQDeploy : MonoBehaviour
{

    #region properties
    public bool isBtnHQLandInteractable
    {
        get
        {
            // Reports false while the panel is inactive in the hierarchy, even if the button
            // itself is still interactable.
            if (!gameObject.activeInHierarchy) return false;

            return btnHQLand != null && btnHQLand.interactable;
        }
    }

    public bool IsActive
    {
        get
        {
            // Reads the fader object's own active flag rather than its fade amount, so a panel
            // that has faded to zero can still count as active.
            return fader.gameObject.activeSelf;
        }
    }
    #endregion

    #region constant fields
    [SerializeField] private UIFader fader;

    [SerializeField] private UnityEngine.UI.Button btnHQLand;
    [SerializeField] private UnityEngine.UI.Button btnConfirm;
    [SerializeField] private UnityEngine.UI.Button btnCancel;
    [SerializeField] private GameObject blinker;

    [SerializeField] private UIPanelSlide sliConfirmMessage;

    [SerializeField] private UIFader pressToSkip;

    #region Minimap

    [Header("Minimap")]
    [SerializeField] private Transform minimapPos;

    #endregion

    #region Warning panel

    [Header("Warning panel")]
    [SerializeField] private UIPanelSlide sliAreaWarning;
    [SerializeField] private TextMeshProUGUI txtHeader;
    [SerializeField] private TextMeshProUGUI txtBody;
    [SerializeField] private Image imgArea;
    [SerializeField] private AreaSprite[] areaSprites;

    #endregion
    #endregion

    #region private
    private UIManager userInterface;
    private GameLogic gameLogic;
    [SerializeField] private float fadeSpeed = .2f;
    #endregion

    #region public methods
    public void Init(UIManager userInterface, GameLogic gameLogic)
    {
        btnHQLand.onClick.AddListener(btnHQLand_onClick_Handler);
        btnConfirm.onClick.AddListener(btnConfirm_OnClick);
        btnCancel.onClick.AddListener(btnCancel_OnClick);

        // Confirm and cancel stay disabled until the land button opens the confirmation; Update
        // relies on this, because it only enables land while confirm is not interactable.
        btnCancel.interactable = false;
        btnConfirm.interactable = false;

        this.userInterface = userInterface;
        this.gameLogic = gameLogic;

        sliConfirmMessage.ResetPosition(true);
        fader.ResetFade(0);

        pressToSkip.AddFadeTask(1, 0, 3f, 3f);

        if (gameLogic != null)
        {
            // On a loaded game or a debug level, the deploy step is skipped. Otherwise the panel
            // waits on events, and ShowGameUI runs once the HQ reports landed.
            if (gameLogic.GameLoading || gameLogic.gameLevelData.levelDebug)
            {
                ShowGameUI();
            }
            else
            {

                this.userInterface.OnGameUIInitialized += SelectHQ;
                this.userInterface.OnHQLanded += ShowGameUI;
            }
        }
    }

    void Update()
    {
        // Does nothing while a save or load is in progress, so the HQ state is not read
        // mid-transition.
        if (GameLogic.isLoadingSaving)
        {
            return;
        }

        // With no HQ there is nothing to deploy, so the component switches off its own Update for
        // good.
        if (gameLogic.player.structures.hq == null)
        {
            enabled = false;
            return;
        }

        if (!gameLogic.player.structures.hq.deployed)
        {
            // The land button is enabled only when no confirmation is pending and the HQ can land
            // at its current spot. The blinker mirrors that state to draw attention.
            btnHQLand.interactable = !btnConfirm.interactable && gameLogic.player.structures.hq.CanLand();
            blinker.SetActive(btnHQLand.interactable);
        }
    }

    void SelectHQ()
    {
        userInterface.SelectUnit(gameLogic.player.structures.hq);

        if (gameLogic.player.structures.hq.deployed)
        {
            ShowGameUI();
        }
        else
        {
            // Area warnings are only followed while the HQ is still undeployed; ShowGameUI
            // unsubscribes this handler again.
            gameLogic.player.structures.hq.OnAreaChanged += OnAreaChanged;

            // During the intro the panel is deferred: OnGameStateChanged_Handler shows it on the
            // first state change away from Intro.
            if (gameLogic.gameState == GameLogic.GameState.Intro)
            {
                gameLogic.OnGameStateChanged += OnGameStateChanged_Handler;
            }
            else
            {
                ShowHQDeploy();
            }
        }
    }

    public void ShowHQDeploy()
    {
        pressToSkip.gameObject.SetActive(false);
        // Moves the minimap elements to the offset anchor used by the deploy screen, then fades
        // the panel and both minimap faders in together.
        userInterface.MoveMinimapElementsToOffsetPosition(minimapPos.position);

        fader.AddFadeTask(0, 1, fadeSpeed);
        userInterface.MiniToggleFader.AddFadeTask(0, 1, fadeSpeed);
        userInterface.UIMiniMapManager.Fader.AddFadeTask(0, 1, fadeSpeed);
    }

    public void ShowGameUI()
    {
        pressToSkip.gameObject.SetActive(false);

        userInterface.GameUISlideManager.SlideIn();
        // Snaps the deploy panel to hidden and the minimap faders to fully visible, with no
        // animation, because the normal game UI is sliding in.
        fader.ResetFade(0);
        userInterface.MiniToggleFader.ResetFade(1);
        userInterface.UIMiniMapManager.Fader.ResetFade(1);



        if (gameLogic.player.structures.hq != null)
        {
            // Detaches the area-change handler so warnings stop once the game UI is shown; the
            // null check covers a missing HQ.
            gameLogic.player.structures.hq.OnAreaChanged -= OnAreaChanged;
        }
    }

    public void Hide()
    {
        pressToSkip.gameObject.SetActive(false);
        fader.AddFadeTask(1, 0, fadeSpeed);
        userInterface.MiniToggleFader.AddFadeTask(1, 0, fadeSpeed);
        // Minimap elements are moved back to the game position only when the minimap fade-out
        // completes, through this callback.
        userInterface.UIMiniMapManager.Fader.AddFadeTask(1, 0, fadeSpeed, 0, MoveMinimapElementsToGamePosition);
    }

    void MoveMinimapElementsToGamePosition()
    {
        userInterface.MoveMinimapElementsToGamePosition(Vector2.zero);
    }

    private void InputControl()
    {
        // Cancel or controller X counts as the cancel button, and Submit or controller Y as
        // confirm. This handler is only registered while the confirmation is open.
        if (InputManager.GetButtonDown("Cancel") || InputManager.GetControllerButtonDown("ButtonX"))
        {
            btnCancel_OnClick();
        }
        else if (InputManager.GetButtonDown("Submit") || InputManager.GetControllerButtonDown("ButtonY"))
        {
            btnConfirm_OnClick();
        }
    }

    /// <summary>
    /// A null area, or a type with no case here, slides the warning out instead of showing one.
    /// </summary>
    void OnAreaChanged(EIHeadType? type)
    {
        if (type.HasValue)
        {
            switch (type.Value)
            {
                case EIHeadType.Islands:
                    ShowWarning("Islands");
                    break;
                case EIHeadType.Floodplain:
                    ShowWarning("Floodplain");
                    break;

                case EIHeadType.Static:
                    ShowWarning("Static");
                    break;
                case EIHeadType.Volcano:
                    ShowWarning("Volcano");
                    break;
                default:
                    sliAreaWarning.StartSlide(false);
                    break;
            }
        }
        else
        {
            sliAreaWarning.StartSlide(false);
        }
    }

    void ShowWarning(string key)
    {
        // The pop-up sound is muted during the intro and game-over states, but the warning text
        // and slide still appear.
        if (GameLogic.instance.gameState != GameLogic.GameState.Intro && GameLogic.instance.gameState != GameLogic.GameState.GameOver)
        {
            SoundManager.instance.PlaySoundEffect("pop_up");
        }

        // The header and body terms are built from the key, so "Volcano" reads
        // "Tutorial/VolcanoH2" and "Tutorial/VolcanoP2".
        txtHeader.text = I2.Loc.ScriptLocalization.Get("Tutorial/" + key + "H2");
        txtBody.text = I2.Loc.ScriptLocalization.Get("Tutorial/" + key + "P2");

        // The first areaSprites entry whose name equals the key is used. If none matches, the
        // image keeps its previous sprite.
        for (int i = 0; i < areaSprites.Length; i++)
        {
            if (areaSprites[i].name == key)
            {
                imgArea.sprite = areaSprites[i].sprite;
                break;
            }
        }
        sliAreaWarning.StartSlide(true);
    }
    #endregion

    #region private methods
    private void OnGameStateChanged_Handler(GameLogic gameLogic, GameLogic.GameState gameState)
    {
        if (gameState != GameLogic.GameState.Intro)
        {
            // Unsubscribes before showing the panel so it is shown just once, on the first change
            // away from Intro.
            gameLogic.OnGameStateChanged -= OnGameStateChanged_Handler;
            ShowHQDeploy();
        }
    }
    #endregion

    #region event handlers
    public void btnHQLand_onClick_Handler()
    {
        SoundManager.instance.PlaySoundEffect("small_button_click");

        sliConfirmMessage.StartSlide(true);
        btnHQLand.interactable = false;
        btnCancel.interactable = true;
        btnConfirm.interactable = true;
        blinker.SetActive(false);

        // Registers InputControl so keyboard or controller input can confirm or cancel. Both
        // confirm (on a successful landing) and cancel remove it again.
        UIManager.SubmitCancelControlAdd(InputControl);
    }

    void btnConfirm_OnClick()
    {
        SoundManager.instance.PlaySoundEffect("small_button_click");

        HQController hqCtrlr = gameLogic.player.structures.hq;

        // The HQ may no longer exist by the time confirm is pressed, so the click is then ignored.
        if (hqCtrlr == null)
        {
            return;
        }

        if (hqCtrlr.CanLand())
        {
            // CanLand is checked again because conditions may have changed since the button was
            // enabled. If Land fails, the confirmation stays open with its input handler still
            // registered.
            if (hqCtrlr.Land())
            {
                userInterface.OnHQLandStart();

                Hide();

                UIManager.SubmitCancelControlRemove(InputControl);
            }
        }
    }

    void btnCancel_OnClick()
    {
        SoundManager.instance.PlaySoundEffect("small_button_click");

        sliConfirmMessage.StartSlide(false);
        // Re-enables land straight away; Update will disable it again on its next pass if the HQ
        // cannot land.
        btnHQLand.interactable = true;
        btnCancel.interactable = false;
        btnConfirm.interactable = false;

        UIManager.SubmitCancelControlRemove(InputControl);
    }
    #endregion
}
