/*
 * Shows a modal dialog with a body text, a confirm button, an optional cancel button and an
 * optional name input. Its height is sized to the text. Public Show overloads funnel into one
 * private Show. That method registers InputControl with the supplied input hooks and may subscribe
 * to a game event chosen by the warning type. Hide undoes that subscription and the input
 * registration. Whenever one of those events fires, the matching Disable handler cancels the
 * dialog and reopens it as a confirm-only notice.
 */
using System;
using AL.SoundManager;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using I2.Loc;
using TMPro;

public class UIMessageBox : MonoBehaviour
{
    [Header("Size")]
    [SerializeField] RectTransform rtMain;
    [SerializeField] RectTransform rtInput;

    [Header("Control")]
    [SerializeField] TextMeshProUGUI txtBody;
    [SerializeField] TextMeshProUGUI txtCancel;
    [SerializeField] TextMeshProUGUI txtConfirm;
    [SerializeField] TMP_InputField inpName;
    [SerializeField] TextMeshProUGUI txtInputPlaceholder;

    /// <summary>
    /// At most one of these is set per dialog; a rename dialog passes a null confirmDelegate.
    /// </summary>
    ConfirmDelegate confirmDelegate;
    RenameDelegate renameDelegate;
    /// <summary>
    /// Keeps the unit subscribed to in Show, so Hide can unsubscribe from that exact instance.
    /// </summary>
    BuildingPrintControllerBase _printUnit;

    [SerializeField] Button btnConfirm;
    RectTransform rctConfirm { get { return btnConfirm.transform as RectTransform; } }
    [SerializeField] Button btnCancel;

    /// <summary>
    /// Supplied by InitInputControl. If it is never called, keyboard and controller handling stays
    /// off.
    /// </summary>
    private Action<Action> InputRegisterMethod;
    private Action<Action> InputDeregisterMethod;

    [SerializeField] float width = 500;
    [SerializeField] float paddingTop = 9;
    [SerializeField] float paddingBot = 80;
    [SerializeField] float paddingLeft = 28;
    [SerializeField] float paddingRight = 28;
    [SerializeField] float paddingInput = 8;

    float XPadding { get { return paddingLeft + paddingRight; } }
    float YPadding { get { return paddingTop + paddingBot; } }

	// detection for which type of warning is showing
	WarningType _type = WarningType.Count;

    private void Awake()
    {
        btnCancel.onClick.AddListener(btnCancel_OnClick);
        btnConfirm.onClick.AddListener(btnConfirm_OnClick);
    }

    public void InitInputControl(Action<Action> InputRegisterMethod, Action<Action> InputDeregisterMethod)
    {
        this.InputRegisterMethod = InputRegisterMethod;
        this.InputDeregisterMethod = InputDeregisterMethod;
    }

    public void Show(WarningType type, string body, string confirm, string cancel, ConfirmDelegate dialogConfirmDelegate)
    {
        Show(type, body, confirm, cancel, dialogConfirmDelegate, null);
	}
    public void Show(string body, string confirm, string cancel, ConfirmDelegate dialogConfirmDelegate)
    {
        Show(WarningType.Count, body, confirm, cancel, dialogConfirmDelegate, null);
    }
    /// <summary>
    /// Cancel text is empty, so the cancel button is hidden and the confirm button is centred
    /// afterwards.
    /// </summary>
    public void Show(string body, string confirm, ConfirmDelegate dialogConfirmDelegate)
    {
        Show(WarningType.Count, body, confirm, string.Empty, dialogConfirmDelegate, null);
        ShowCancelButton(false);
    }
    public void Show(string body, string confirm, string cancel, RenameDelegate dialogRenameDelegate)
    {
        Show(WarningType.Count, body, confirm, cancel, null, dialogRenameDelegate);
    }
    private void Show(WarningType type, string body, string confirm, string cancel, ConfirmDelegate dialogConfirmDelegate, RenameDelegate dialogRenameDelegate)
    {
        // Each Show registers InputControl and the matching Hide deregisters it. The Disable
        // handlers keep this paired by hiding before they show again.
        if (InputRegisterMethod != null) InputRegisterMethod(InputControl);
		_type = type;

		// Check message type and if it matches then register
		if (_type == WarningType.ResearchComplete)
		{
			GameLogic.instance.ResearchManager.OnResearched += Disable;
        }

        if (_type == WarningType.UnitControl)
        {
            // Only a BuildingPrintControllerBase selection gets a subscription; the subscribed unit
            // is kept so Hide unsubscribes from it even if the selection has changed.
            if (UIManager.instance.selectedUnit is BuildingPrintControllerBase unit)
            {
                _printUnit = unit;
                unit.OnPrintingFinished += Disable;
            }
        }

		if (_type == WarningType.SelfDestroy)
		{
			UIManager.instance.selectedUnitChanged += Disable;
		}

        gameObject.SetActive(true);
        SoundManager.instance.PlaySoundEffect("pop_up");
        txtBody.text = body;
        txtConfirm.text = confirm;
        txtCancel.text = cancel;

        // The confirm button is moved left to make room for cancel, then cancel is hidden if its
        // text is empty. The confirm position is only recentred when a caller follows with
        // ShowCancelButton(false).
        ShowCancelButton(true);
        btnCancel.gameObject.SetActive(cancel != string.Empty);

        confirmDelegate = dialogConfirmDelegate;
        renameDelegate = dialogRenameDelegate;

        // Recomputes layout so preferredHeight reflects the new body text before sizing.
        txtBody.CalculateLayoutInputVertical();
        if (renameDelegate == null)
        {
            txtBody.rectTransform.offsetMin = new Vector2(txtBody.rectTransform.offsetMin.x, paddingBot);
            // For example, with the defaults and a body 120 high, the height is 9 + 80 + 120 = 209
            // at width 500.
            rtMain.sizeDelta = new Vector2(width, YPadding + txtBody.preferredHeight);
            rtInput.gameObject.SetActive(false);
        }
        else
        {
            // Raises the body's bottom edge above the input field. With an input 40 high this is
            // 80 + 40 + 8 = 128 from the bottom.
            txtBody.rectTransform.offsetMin = new Vector2(txtBody.rectTransform.offsetMin.x, paddingBot + rtInput.sizeDelta.y + paddingInput);
            rtInput.gameObject.SetActive(true);
            rtMain.sizeDelta = new Vector2(width, YPadding + paddingInput + txtBody.preferredHeight + rtInput.sizeDelta.y);
            // Focuses the name field so typing goes into it at once.
            EventSystem.current.SetSelectedGameObject(inpName.gameObject);
        }
    }

    private void ShowCancelButton(bool canCancel)
    {
        if (canCancel)
        {
            // Confirm shifts 80 units left to sit beside cancel, or sits centred at x 0 when
            // alone.
            rctConfirm.anchoredPosition = new Vector2(-80, 20);
            btnCancel.gameObject.SetActive(true);
        }
        else
        {
            rctConfirm.anchoredPosition = new Vector2(0, 20);
            btnCancel.gameObject.SetActive(false);
        }
    }

    // For each dialog type the existing hide logic is reused, which also deregisters
    //       if there are more message types make new functions
    
    private void Disable(ResearchNode node)
    {
	    // The cancel path reports false to the caller and runs Hide while _type still names the
	    // subscription. The notice is then shown as type Count, which subscribes to nothing.
	    btnCancel_OnClick();
        Show(WarningType.Count, ScriptLocalization.Get("Dialog/ResearchComplete"), ScriptLocalization.Get("Dialog/Confirm"), string.Empty, null);
        ShowCancelButton(false);
	}

    /// <summary>
    /// Same pattern, for the selected print unit finishing its print.
    /// </summary>
    private void Disable(BuildingPrintControllerBase bpcb, StructureController sc)
    {
        btnCancel_OnClick();
	    Show(WarningType.Count, ScriptLocalization.Get("Dialog/StructurePrinted"), ScriptLocalization.Get("Dialog/Confirm"), string.Empty, null);
        ShowCancelButton(false);
	}

	/// <summary>
	/// Same pattern, for a change of selected unit.
	/// </summary>
	private void Disable(IUnit unit)
	{
		btnCancel_OnClick();
		Show(WarningType.Count, ScriptLocalization.Get("Dialog/StructureDestroyed"), ScriptLocalization.Get("Dialog/Confirm"), string.Empty, null);
		ShowCancelButton(false);
	}

	/// <summary>
	/// Must run with the _type set by Show, so the -= matches the += made there.
	/// </summary>
	private void Hide()
	{
		if (_type == WarningType.ResearchComplete)
		{
			GameLogic.instance.ResearchManager.OnResearched -= Disable;
        }

        if (_type == WarningType.UnitControl)
        {
            if (_printUnit != null)
            {
                _printUnit.OnPrintingFinished -= Disable;
                _printUnit = null;
            }
        }

        if (_type == WarningType.SelfDestroy)
        {
            UIManager.instance.selectedUnitChanged -= Disable;
        }

		if (InputDeregisterMethod != null) InputDeregisterMethod(InputControl);
        gameObject.SetActive(false);
	}

    public void SetupInputBox(bool interactable, int characterLimit, string placeholderText, string inputText)
    {
        inpName.characterLimit = characterLimit;
        inpName.interactable = interactable;
        inpName.text = inputText;
        txtInputPlaceholder.text = placeholderText;
    }

    private void InputControl()
    {
        // Cancel is checked first, so if both inputs arrive in one frame the dialog is cancelled.
        if (InputManager.GetButtonDown("Cancel") || InputManager.GetControllerButtonDown("ButtonB"))
        {
            btnCancel_OnClick();
        }
        else if (InputManager.GetButtonDown("Submit") || InputManager.GetControllerButtonDown("ButtonA"))
        {
            btnConfirm_OnClick();
        }
    }

    public void btnCancel_OnClick()
    {
        // The delegate runs before Hide here, while confirm hides first. A delegate that calls
        // Show on this box from confirm stays visible. From cancel, the following Hide closes the
        // new dialog.
        if (confirmDelegate != null) confirmDelegate(false);
        else if (renameDelegate != null) renameDelegate(false, inpName.text);
        Hide();
    }

    public void btnConfirm_OnClick()
    {
        Hide();
        if (confirmDelegate != null) confirmDelegate(true);
        else if (renameDelegate != null) renameDelegate(true, inpName.text);
    }
}
