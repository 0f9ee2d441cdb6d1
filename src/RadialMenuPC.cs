using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The mouse radial menu of a structure's actions. Pressing on a structure and dragging past the
/// drag threshold selects it and queues the menu; the menu then opens around the pointer once the
/// selection has been applied (this frame's LateUpdate), with the actions the structure shows now
/// on its ring, clockwise from the top in action order. Moving the pointer away from the centre
/// picks the action in that direction, and releasing the pointer key takes it; releasing near the
/// centre, a right click or a change of selection closes it without a choice.
/// </summary>
public class RadialMenuPC : MonoBehaviour
{
    [SerializeField]
    [Tooltip("The ring, placed at the pointer; a child of this object (the first child when empty).")]
    RectTransform _pnlMenu;
    [SerializeField]
    [Tooltip("Item buttons clockwise from the top.")]
    Button[] _BtnItems = new Button[0];
    [SerializeField]
    [Tooltip("Icon of each item button, same order; optional.")]
    Image[] _ImgItems = new Image[0];
    [SerializeField]
    [Tooltip("Icon of each action, indexed by StructureController.EAction; optional.")]
    Sprite[] _ActionIcons = new Sprite[0];
    [SerializeField]
    [Tooltip("Pixels the pointer must move from the centre before it picks an action.")]
    float _deadZone = 20f;

    readonly List<StructureController.EAction> _itemActions = new List<StructureController.EAction>();
    StructureController _queuedStructure;
    StructureController _structure;
    Vector2 _center;
    int _selected = -1;
    bool _shown;
    bool _hideAtFrameEnd;

    public bool isShown { get { return _shown; } }

    private void Awake()
    {
        if (_pnlMenu == null && transform.childCount > 0)
            _pnlMenu = transform.GetChild(0) as RectTransform;

        for (int i = 0; i < _BtnItems.Length; i++)
        {
            int index = i;
            if (_BtnItems[i] != null)
                _BtnItems[i].onClick.AddListener(() => Take(index));
        }

        if (_pnlMenu != null)
            _pnlMenu.gameObject.SetActive(false);
    }

    /// <summary>
    /// Opens the menu for structure at the end of this frame, if it is then the selected structure.
    /// </summary>
    public void QueueShowRadialMenu(StructureController structure)
    {
        _queuedStructure = structure;
    }

    public void HideRadialMenu()
    {
        _queuedStructure = null;
        _hideAtFrameEnd = false;
        if (!_shown)
            return;

        _shown = false;
        _structure = null;
        _selected = -1;
        if (_pnlMenu != null)
            _pnlMenu.gameObject.SetActive(false);
    }

    private void OnDisable()
    {
        HideRadialMenu();
    }

    private void Update()
    {
        if (!_shown || _hideAtFrameEnd)
            return;

        if (GameLogic.isLoadingSaving || !MainLogic.KeyboardInput || _structure == null ||
            !UIManager.instanceExists || UIManager.instance.selectedStructure != _structure)
        {
            HideRadialMenu();
            return;
        }

        RefreshItems();

        Vector2 offset = (Vector2)Input.mousePosition - _center;
        if (offset.magnitude >= _deadZone && _BtnItems.Length > 0)
            Select(RadialMenuCon.ItemInDirection(offset, _BtnItems.Length));
        else
            Select(-1);

        if (InputManager.PointerKeyUp())
            Take(_selected);
    }

    private void LateUpdate()
    {
        if (_hideAtFrameEnd)
        {
            StructureController queued = _queuedStructure;
            HideRadialMenu();
            _queuedStructure = queued;
        }

        if (_queuedStructure == null)
            return;

        StructureController structure = _queuedStructure;
        _queuedStructure = null;
        if (structure != null && UIManager.instanceExists && UIManager.instance.selectedStructure == structure)
            Show(structure);
    }

    private void Show(StructureController structure)
    {
        _structure = structure;
        _shown = true;
        _selected = -1;
        // The ring is centred where the pointer is when it opens.
        _center = Input.mousePosition;
        if (_pnlMenu != null)
        {
            _pnlMenu.position = new Vector3(_center.x, _center.y, _pnlMenu.position.z);
            _pnlMenu.gameObject.SetActive(true);
        }
        RefreshItems();
    }

    private void RefreshItems()
    {
        _itemActions.Clear();
        StructureController.ActState[] states = _structure.ActionStates;
        if (states != null)
        {
            for (int i = 0; i < states.Length && i < (int)StructureController.EAction.Count; i++)
            {
                if (states[i] != StructureController.ActState.Hidden)
                    _itemActions.Add((StructureController.EAction)i);
            }
        }

        for (int i = 0; i < _BtnItems.Length; i++)
        {
            if (_BtnItems[i] == null)
                continue;
            bool shown = i < _itemActions.Count;
            if (_BtnItems[i].gameObject.activeSelf != shown)
                _BtnItems[i].gameObject.SetActive(shown);
            if (shown && i < _ImgItems.Length && _ImgItems[i] != null)
            {
                Sprite icon = RadialActionMenuCon.ActionIcon(_ActionIcons, _itemActions[i]);
                if (icon != null)
                    _ImgItems[i].sprite = icon;
            }
        }
    }

    private void Select(int index)
    {
        if (index >= _itemActions.Count)
            index = -1;
        if (index == _selected)
            return;

        _selected = index;
        if (_selected >= 0 && _BtnItems[_selected] != null)
            _BtnItems[_selected].Select();
    }

    /// <summary>
    /// Takes the action of item index (none for -1). The menu stays shown to the end of the frame,
    /// so the scene input does not also act on the pointer release.
    /// </summary>
    private void Take(int index)
    {
        if (!_shown || _hideAtFrameEnd)
            return;

        _hideAtFrameEnd = true;
        if (index >= 0 && index < _itemActions.Count)
            RadialActionMenuCon.TriggerStructureAction(_itemActions[index]);
    }
}
