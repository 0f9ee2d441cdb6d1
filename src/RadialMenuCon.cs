using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Base of the controller radial menus. Holding the menu's pad button opens a ring of item buttons
/// (ordered clockwise from the top); the left stick picks the item in its direction, and releasing
/// the button or pressing A takes it; B closes the menu without a choice. While any of them is open
/// (isAnyRadialMenuShown) the other controller handlers leave the face buttons and the stick alone.
/// Keyboard input closes them. A subclass says when it may open, fills the items and acts on the
/// one taken.
/// </summary>
public abstract class RadialMenuCon : MonoBehaviour
{
    static int _shownMenuCount;

    /// <summary>
    /// True from the frame a controller radial menu opens to the end of the frame it closes in, so
    /// a press that closes it does not reach anything else in the same frame.
    /// </summary>
    public static bool isAnyRadialMenuShown { get { return _shownMenuCount > 0; } }

    [SerializeField]
    [Tooltip("The ring, a child of this object; shown only while the menu is open. The first child when empty.")]
    GameObject _pnlMenu;
    [SerializeField]
    [Tooltip("Item buttons clockwise from the top.")]
    Button[] _BtnItems = new Button[0];
    [SerializeField]
    [Tooltip("Icon of each item button, same order; optional.")]
    Image[] _ImgItems = new Image[0];
    [SerializeField]
    [Tooltip("Pad button held to open the menu; the menu's own default when empty.")]
    string _openButton;
    [SerializeField]
    [Range(0.1f, 1f)]
    [Tooltip("How far the stick must lean before it picks an item.")]
    float _deadZone = 0.5f;

    bool _initialized;
    bool _shown;
    bool _hideAtFrameEnd;
    int _selected = -1;

    protected abstract string defaultOpenButton { get; }

    /// <summary>
    /// Whether the menu has something to offer now; an open menu closes when this turns false.
    /// </summary>
    protected abstract bool CanOpen();

    /// <summary>
    /// Fills the items (SetItem for each button) from the current state.
    /// </summary>
    protected abstract void RefreshItems();

    /// <summary>
    /// Acts on the item taken.
    /// </summary>
    protected abstract void ChooseItem(int index);

    protected int itemCount { get { return _BtnItems.Length; } }

    public void Init()
    {
        if (_initialized)
            return;
        _initialized = true;

        if (string.IsNullOrEmpty(_openButton))
            _openButton = defaultOpenButton;
        if (_pnlMenu == null && transform.childCount > 0)
            _pnlMenu = transform.GetChild(0).gameObject;

        // A click on an item (or a Submit on the selected one) takes it as well.
        for (int i = 0; i < _BtnItems.Length; i++)
        {
            int index = i;
            if (_BtnItems[i] != null)
                _BtnItems[i].onClick.AddListener(() => Take(index));
        }

        if (_pnlMenu != null)
            _pnlMenu.SetActive(false);
    }

    /// <summary>
    /// Shows or hides item index (empty items are hidden) and sets its icon.
    /// </summary>
    protected void SetItem(int index, bool shown, Sprite icon)
    {
        if (index < 0 || index >= _BtnItems.Length || _BtnItems[index] == null)
            return;

        if (_BtnItems[index].gameObject.activeSelf != shown)
            _BtnItems[index].gameObject.SetActive(shown);
        if (index < _ImgItems.Length && _ImgItems[index] != null && icon != null)
            _ImgItems[index].sprite = icon;
    }

    bool IsItemShown(int index)
    {
        return index >= 0 && index < _BtnItems.Length && _BtnItems[index] != null &&
            _BtnItems[index].gameObject.activeSelf && _BtnItems[index].interactable;
    }

    protected virtual void Update()
    {
        if (!_initialized)
            return;

        if (GameLogic.isLoadingSaving || MainLogic.KeyboardInput)
        {
            if (_shown)
                HideNow();
            return;
        }

        if (!_shown)
        {
            if (!isAnyRadialMenuShown && ShortcutsEnabled && InputManager.GetControllerButtonDown(_openButton) && CanOpen())
                Show();
            return;
        }

        if (_hideAtFrameEnd)
            return;

        if (!CanOpen())
        {
            _hideAtFrameEnd = true;
            return;
        }

        RefreshItems();
        UpdateSelection();

        if (InputManager.GetControllerButtonDown("ButtonB"))
        {
            _hideAtFrameEnd = true;
        }
        else if (InputManager.GetControllerButtonDown("ButtonA") || InputManager.GetControllerButtonUp(_openButton))
        {
            Take(_selected);
        }
    }

    protected virtual void LateUpdate()
    {
        if (_hideAtFrameEnd)
            HideNow();
    }

    private void OnDisable()
    {
        if (_shown)
            HideNow();
    }

    static bool ShortcutsEnabled
    {
        get { return UIManager.instanceExists && UIManager.instance.ShortcutsEnabled; }
    }

    private void Show()
    {
        _shown = true;
        _hideAtFrameEnd = false;
        _shownMenuCount++;
        _selected = -1;
        if (_pnlMenu != null)
            _pnlMenu.SetActive(true);
        RefreshItems();
    }

    private void HideNow()
    {
        _hideAtFrameEnd = false;
        if (!_shown)
            return;

        _shown = false;
        _shownMenuCount--;
        _selected = -1;
        if (_pnlMenu != null)
            _pnlMenu.SetActive(false);
    }

    /// <summary>
    /// Takes the item (none for -1) and closes the menu at the end of the frame.
    /// </summary>
    private void Take(int index)
    {
        if (!_shown || _hideAtFrameEnd)
            return;

        _hideAtFrameEnd = true;
        if (IsItemShown(index))
            ChooseItem(index);
    }

    /// <summary>
    /// The stick picks the item whose direction is nearest; an item that is hidden there gives no
    /// pick. With the stick back in the middle the last pick stays, so letting go of the stick
    /// before the button still takes it.
    /// </summary>
    private void UpdateSelection()
    {
        Vector2 stick = new Vector2(InputManager.GetControllerAxisRaw("Horizontal"), InputManager.GetControllerAxisRaw("Vertical"));
        if (stick.magnitude >= _deadZone && _BtnItems.Length > 0)
            Select(ItemInDirection(stick, _BtnItems.Length));
        else if (!IsItemShown(_selected))
            Select(-1);
    }

    private void Select(int index)
    {
        if (!IsItemShown(index))
            index = -1;
        if (index == _selected)
            return;

        _selected = index;
        if (_selected >= 0)
            _BtnItems[_selected].Select();
        else if (EventSystem.current != null)
            EventSystem.current.SetSelectedGameObject(null);
    }

    /// <summary>
    /// Index of the ring slot nearest to a direction, with count slots clockwise from the top: for
    /// 4 slots, up is 0, right 1, down 2, left 3.
    /// </summary>
    internal static int ItemInDirection(Vector2 direction, int count)
    {
        float angle = Mathf.Atan2(direction.x, direction.y) * Mathf.Rad2Deg;
        if (angle < 0f)
            angle += 360f;
        float slot = 360f / count;
        return Mathf.RoundToInt(angle / slot) % count;
    }
}
