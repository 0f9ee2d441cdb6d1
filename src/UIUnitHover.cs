/*
 * Shows a hover card with icon, name and short description for the unit under the pointer, but not
 * while any unit is selected. The card stays up while a unit is hovered and closes hideDelay
 * seconds after the pointer leaves. Selection changes hide it, or rebuild it for the hovered unit
 * when selection clears.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIUnitHover : MonoBehaviour
{
    [SerializeField]
    private GameObject pnlContent;

    [SerializeField]
    private Image imgUnit;

    [SerializeField]
    private TextMeshProUGUI txtName;

    [SerializeField]
    private TextMeshProUGUI txtDescr;

    public float hideDelay = 0.1f;

    [SerializeField]
    private Sprite sprRelic;

    private bool unitUnderPointer = false;

    private float timer = 0;

    private UIManager _uiManager;

    public void Init(UIManager uiManager)
    {
        _uiManager = uiManager;
        _uiManager.selectedUnitChanged += OnSelectedUnitChanged;
        _uiManager.UISceneInput.OnUnitUnderPointerChanged += OnUnitUnderPointerChanged;
    }

    /// <summary>
    /// Counts down in unscaled time, so the card still closes when Time.timeScale is zero.
    /// </summary>
    private void Update()
    {
        if (!unitUnderPointer)
        {
            timer -= Time.unscaledDeltaTime;

            if (timer <= 0)
            {
                pnlContent.SetActive(false);
            }
        }
    }

    private void OnUnitUnderPointerChanged(UISceneInput uiSceneInput, IUnit unit)
    {
        // Artifacts are allowed without settings; any other unit without settings counts as no
        // hover.
        if (unit == null || (unit.settings == null && !(unit is ArtifactController)))
        {
            unitUnderPointer = false;
            return;
        }

        unitUnderPointer = true;

        // The hover flag is still set while a unit is selected, so OnSelectedUnitChanged can show
        // the card after deselection.
        if (_uiManager.selectedUnit != null)
            return;

        if (!pnlContent.activeSelf)
        {
            pnlContent.SetActive(true);
        }

        if (unit is ArtifactController)
        {
            ArtifactController artifactController = unit as ArtifactController;

            imgUnit.sprite = sprRelic;
            txtName.text = I2.Loc.ScriptLocalization.Get($"Artifacts/{artifactController.Type}");
            txtDescr.text = I2.Loc.ScriptLocalization.Get("Descriptions/RelicShort");
        }
        else if (unit is PortalController)
        {
            txtName.text = unit.settings.localizedName;
            txtDescr.text = I2.Loc.ScriptLocalization.Get("Descriptions/StellarBridgeShort");
            PortalController portal = unit as PortalController;

            // Shows the icon of the last built part, for example 3 parts built gives part index 2;
            // with none built it uses the portal's own icon.
            if (portal.partsConstructed > 0)
                imgUnit.sprite = portal.GetPartSettings(portal.partsConstructed - 1).icon;
            else
                imgUnit.sprite = portal.settings.icon;
        }
        else
        {
            imgUnit.sprite = unit.settings.icon;
            txtName.text = unit.settings.localizedName;
            txtDescr.text = I2.Loc.ScriptLocalization.Get($"Descriptions/{unit.settings.localizationKey}Short");
        }

        // The timer only runs down once no unit is hovered, so this value is the grace time after
        // the pointer leaves.
        timer = hideDelay;
    }

    /// <summary>
    /// Clearing the selection rebuilds the card for whatever is still hovered; selecting a unit
    /// hides the card.
    /// </summary>
    void OnSelectedUnitChanged(IUnit unit)
    {
        if (unit == null)
        {
            if (unitUnderPointer)
                OnUnitUnderPointerChanged(_uiManager.UISceneInput, _uiManager.UISceneInput.unitUnderPointer);
        }
        else if (pnlContent.activeSelf)
            pnlContent.SetActive(false);
    }
}
