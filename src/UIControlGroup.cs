/*
 * Drives one control-group slot. When a unit is linked, the slot shows that unit's small icon and
 * a tooltip with its name; when the slot is empty, it hides both and fades the ID text. Clicking
 * the slot asks ShortcutsHandler to select the group by its index and key binding.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIControlGroup : MonoBehaviour
{
    public TMPro.TextMeshProUGUI txtID;
    public Image imgStructure;
    public Button btnStructure;
    public Tooltip tltStructure;

    private int idx;

    private EKeyBinding binding;

    private IUnit _unit;

    public void Init(int index, EKeyBinding keyBinding, IUnit unit)
    {
        idx = index;
        binding = keyBinding;
        SetControlGroup(unit);
        btnStructure.onClick.AddListener(btnControlGroup_OnClick);
    }

    /// <summary>
    /// This can be called at any time to relink the slot. Passing null clears the display, and the
    /// tooltip text from the earlier unit is left in place but disabled.
    /// </summary>
    public void SetControlGroup(IUnit unit)
    {
        _unit = unit;
        if (_unit == null)
        {
            tltStructure.enabled = false;
            imgStructure.enabled = false;
            txtID.SetFontMaterial(UIManager.instance.matBlueFaded);
        }
        else
        {
            tltStructure.localizedString = _unit.settings.localizedName;
            tltStructure.enabled = true;
            imgStructure.enabled = true;
            imgStructure.sprite = _unit.settings.smallIcon;
            txtID.SetFontMaterial(UIManager.instance.matWhite);
        }
    }

    /// <summary>
    /// The index and binding come from Init, so a click before Init would select with default
    /// values.
    /// </summary>
    public void btnControlGroup_OnClick()
    {
        UIManager.instance.ShortcutsHandler.SelectControlGroup(idx, binding);
    }
}
