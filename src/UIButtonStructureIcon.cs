using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A button showing a structure type's icon, as in the print queues and on the flying structure
/// icons. SetStructureSettings(null) empties it: no icon and no clicks. onClick passes the button
/// itself.
/// </summary>
public class UIButtonStructureIcon : MonoBehaviour
{
    public event Action<UIButtonStructureIcon> onClick;

    [SerializeField]
    Button _Button;
    [SerializeField]
    Image _ImgIcon;
    [SerializeField]
    [Tooltip("Shows the structure's name on hover; optional.")]
    Tooltip _Tooltip;
    [SerializeField]
    [Tooltip("Use the small icon of the structure instead of the big one.")]
    bool _useSmallIcon;

    bool _awoken;

    private void Awake()
    {
        // The print queues set their slots in their own Awake, which may run first.
        if (_awoken)
            return;
        _awoken = true;

        if (_Button == null)
            _Button = GetComponent<Button>();
        if (_Button != null)
            _Button.onClick.AddListener(Button_OnClick);
    }

    public void SetStructureSettings(StructureSettings structureSettings)
    {
        Awake();

        if (_ImgIcon != null)
        {
            _ImgIcon.sprite = structureSettings == null ? null : (_useSmallIcon ? structureSettings.smallIcon : structureSettings.icon);
            _ImgIcon.enabled = structureSettings != null;
        }
        if (_Button != null)
            _Button.interactable = structureSettings != null;
        if (_Tooltip != null)
        {
            _Tooltip.localizedString = structureSettings == null ? string.Empty : structureSettings.localizedName;
            _Tooltip.enabled = structureSettings != null;
        }
    }

    private void Button_OnClick()
    {
        if (onClick != null)
            onClick(this);
    }
}
