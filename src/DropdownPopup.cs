/*
 * Drives a popup list that opens from a dropdown toggle, shows one toggle per label and reports
 * the chosen index through OnDropdownValueChanged. Init wires the toggles already under the item
 * parent, while GenerateDropdownItems rebuilds them from a label array by cloning the template.
 * Each item toggle calls OnToggleValueChanged_Handler with its own index. Turning the dropdown
 * toggle on shows and positions the popup and registers InputControl. A blocker click, a cancel
 * press or an item pick starts the close animation, and OnClosePopupExit then hides the object and
 * clears _windowClosing. Init must run before the other public methods, since they use
 * _TglDropdown and _ItemList.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(CanvasGroup))]
public class DropdownPopup : MonoBehaviour
{
    [SerializeField]
    Button _Interceptor;
    [SerializeField]
    TextMeshProUGUI _ItemTemplate;
    [SerializeField]
    VerticalLayoutGroup _ItemParent;
    [SerializeField]
    Scrollbar _Scrollbar;
    [SerializeField]
    ScrollRect _ScrollRect;
    [SerializeField]
    RectTransform _Content;

    /// <summary>
    /// Labels shown by the items; index i here is item i, which is the value passed to
    /// OnDropdownValueChanged.
    /// </summary>
    [SerializeField]
    string[] _ItemLableArray;
    /// <summary>
    /// -1 means no item is selected; Init starts from -1, and GenerateDropdownItems sets -1 for an
    /// empty label array.
    /// </summary>
    [Tooltip("The default item selected. First item is at 0.")]
    [SerializeField]
    int _itemSelected = 0;
    public int ItemSelected
    {
        get { return _itemSelected; }
        private set { _itemSelected = value; }
    }
    /// <summary>
    /// Offset added to the popup's anchored position after it is moved onto the dropdown toggle;
    /// Init adds its margin arguments to this value, so calling Init twice adds them twice.
    /// </summary>
    [SerializeField]
    Vector2 _Margins = Vector2.zero;
    /// <summary>
    /// Above this many labels the popup height stops growing and the scrollbar's offset is taken
    /// off the width.
    /// </summary>
    [SerializeField]
    int _maxShownItems = 5;
    public event Action<int> OnDropdownValueChanged;

    Toggle _TglDropdown;
    TextMeshProUGUI _DropdownLable;
    CanvasGroup _CanvasGroup;
    Animator _Animator;
    List<Toggle> _ItemList;

    bool _windowClosing = false;
    int _closePopupTrigger = Animator.StringToHash("ClosePopup");

    /// <summary>
    /// Rect of the last created item, or of the template when none were made, used as the row
    /// height in SetDropdownSize.
    /// </summary>
    RectTransform _Item;
    /// <summary>
    /// Update calls left before SetDropdownSize runs; 0 means no resize is pending.
    /// </summary>
    int doUpdate = 0;

    bool isInitialized = false;

    void Update()
    {
        // GenerateDropdownItems sets 2 in play mode, so the resize runs on the second Update after
        // it.
        if (doUpdate > 0)
        {
            doUpdate--;
            if (doUpdate == 0)
                SetDropdownSize();
        }
    }

    public void Init(Toggle TglDropdown, TextMeshProUGUI DropdownLable, float marginX = 0f, float marginY = 0f)
    {
        _TglDropdown = TglDropdown;
        _DropdownLable = DropdownLable;
        _Margins.x += marginX;
        _Margins.y += marginY;
        _Animator = GetComponent<Animator>();
        _CanvasGroup = GetComponent<CanvasGroup>();
        // Starting at -1 makes the handler call below treat any toggle that is already on as a
        // change and raise the event.
        ItemSelected = -1;

        _ItemList = new List<Toggle>();
        // Child 0 is skipped and child i becomes item i - 1, so the indices line up with
        // _ItemLableArray when the first child is the template.
        for (int i = 1; i < _ItemParent.transform.childCount; i++)
        {
            Toggle tgl = _ItemParent.transform.GetChild(i).GetComponentInChildren<Toggle>();
            if (tgl != null)
            {
                // Copies the index because the for variable is shared across iterations, so each
                // listener captures its own value.
                int j = i - 1;
                tgl.onValueChanged.AddListener((bool isOn) =>
                {
                    OnToggleValueChanged_Handler(j, isOn);
                });
                // Applies the toggle's current state once; isInitialized is still false, so this
                // can set the selection but never closes the popup.
                OnToggleValueChanged_Handler(j, tgl.isOn);
                _ItemList.Add(tgl);
            }
        }
        _TglDropdown.onValueChanged.AddListener(OnDropdownValueChanged_Handler);

        // No item toggle was on, so the dropdown is left non-interactive.
        if (ItemSelected == -1)
            DisableDropdown();
        if (_Interceptor != null)
            _Interceptor.onClick.AddListener(OnRaycastBlockerClick_Handler);
        gameObject.SetActive(false);
        isInitialized = true;
    }

    public void GenerateDropdownItems()
    {
        // Rebuilds from the serialized labels and keeps the current selection index.
        GenerateDropdownItems(_ItemLableArray, ItemSelected);
    }

    public void GenerateDropdownItems(string[] ItemLableArray, int itemSelected = 0)
    {
        _ItemLableArray = ItemLableArray;
        ItemSelected = itemSelected;
        _ItemTemplate.gameObject.SetActive(false);
        // Walks backwards because DestroyImmediate removes each child at once and shifts the later
        // indices; every child except the template is removed.
        for (int i = _ItemParent.transform.childCount - 1; i >= 0; i--)
        {
            if (_ItemParent.transform.GetChild(i) != _ItemTemplate.transform)
            {
                DestroyImmediate(_ItemParent.transform.GetChild(i).gameObject);
            }
        }
        _Item = (RectTransform)_ItemTemplate.transform;
        if (_ItemLableArray != null)
        {
            _ItemList = new List<Toggle>();
            for (int i = 0; i < _ItemLableArray.Length; i++)
            {
                // Runs only when there is at least one label, so an empty array leaves the
                // dropdown disabled further down.
                EnableDropdown();
                GameObject item = Instantiate(_ItemTemplate.gameObject, _ItemParent.transform);
                _Item = (RectTransform)item.transform;
                item.name = "Item" + i;
                item.GetComponent<TextMeshProUGUI>().text = _ItemLableArray[i];
                item.SetActive(true);
                Toggle tgl = item.GetComponentInChildren<Toggle>();
                int j = i;
                tgl.onValueChanged.AddListener((bool isOn) =>
                {
                    OnToggleValueChanged_Handler(j, isOn);
                });
                // Setting isOn fires the listener, but ItemSelected already equals i for the
                // chosen item, so no event is raised; the popup still closes if it is initialized
                // and active.
                tgl.isOn = (i == ItemSelected);
                // The label is set here because the handler skips the label when the index is
                // unchanged.
                if (tgl.isOn && _DropdownLable != null && itemSelected < _ItemLableArray.Length)
                    _DropdownLable.text = _ItemLableArray[i];
                _ItemList.Add(tgl);
            }
            if (_ItemLableArray.Length == 0)
            {
                DisableDropdown();
                ItemSelected = -1;
            }
        }

        // In play mode, sizing waits two Update calls; without an edit-mode attribute Update does
        // not run outside play mode, so sizing runs at once there.
        if (Application.isPlaying)
            doUpdate = 2;
        else
            SetDropdownSize();
    }

    void SetDropdownSize()
    {
        if (_ItemParent != null && _Content != null && _ItemLableArray != null && _Scrollbar != null && _ScrollRect != null)
        {
            float width;
            float height;
            // Width is the item parent width minus the content's horizontal insets, less the
            // scrollbar's left offset when scrolling. Height is rows × (row height + spacing) plus
            // the vertical insets. With 30 px rows, spacing 2, _maxShownItems 5 and 8 labels, that
            // is 5 × 32 = 160 plus insets; with 3 labels it is 3 × 32 = 96.
            if (_maxShownItems < _ItemLableArray.Length)
            {
                float scrollBarWidth = ((RectTransform)_ItemParent.transform).rect.width - _Content.offsetMax.x + _Content.offsetMin.x;
                float scrollBarMinX = ((RectTransform)_Scrollbar.transform).offsetMin.x;

                width = scrollBarWidth - scrollBarMinX;
                height = (_Item.sizeDelta.y + _ItemParent.spacing) * _maxShownItems - _Content.offsetMax.y + _Content.offsetMin.y;
            }
            else
            {

                float scrollBarWidth = ((RectTransform)_ItemParent.transform).rect.width - _Content.offsetMax.x + _Content.offsetMin.x;
                width = scrollBarWidth;
                height = (_Item.sizeDelta.y + _ItemParent.spacing) * _ItemLableArray.Length - _Content.offsetMax.y + _Content.offsetMin.y;
            }


            ((RectTransform)transform).sizeDelta = new Vector2(width, height);
            // A vertical normalized position of 1 is the top, so the list opens scrolled to its
            // first item.
            _ScrollRect.normalizedPosition = Vector2.one;
        }
    }

    public void DisableDropdown()
    {
        _TglDropdown.interactable = false;
    }

    public void EnableDropdown()
    {
        _TglDropdown.interactable = true;
    }

    public void SelectItem(int index)
    {
        // Any index at or above the count is rejected. A negative index passes and turns every
        // item off; because the handler ignores off events, ItemSelected keeps its old value.
        if (index >= _ItemList.Count)
        {
            Log.Warning("Can't select item " + index + ". Dropdown only has " + _ItemList.Count + " items.");
            return;
        }

        for (int i = 0; i < _ItemList.Count; i++)
        {
            _ItemList[i].isOn = (index == i);
        }
    }

    void SetPosition()
    {
        if (_TglDropdown != null)
        {
            // Matches the toggle's world position first, then shifts by _Margins in the popup's
            // anchored space.
            Vector3 ogPos = ((RectTransform)_TglDropdown.transform).position;
            transform.position = ogPos;
            ((RectTransform)transform).anchoredPosition += _Margins;
        }
    }

    void InputControl()
    {
        if (InputManager.GetButtonDown("Cancel") || InputManager.GetControllerButtonDown("ButtonB"))
        {
            OnRaycastBlockerClick_Handler();
        }
    }
    void OnRaycastBlockerClick_Handler()
    {
        // Repeated clicks, cancels or picks during the close animation start it only once.
        if (_windowClosing)
            return;
        _windowClosing = true;
        MainMenuUIManager.KeyDownControlRemove(InputControl);
        _Animator.SetTrigger(_closePopupTrigger);
        _CanvasGroup.interactable = false;
        // Turning the dropdown toggle off calls OnDropdownValueChanged_Handler with false, which
        // does nothing.
        _TglDropdown.isOn = false;
    }

    void OnToggleValueChanged_Handler(int itemSelected, bool isOn)
    {
        // Off events are ignored; only a toggle turning on decides the selection.
        if (isOn)
        {
            // The event and label update run only on a real change, yet picking the already
            // selected item still closes the popup.
            if (itemSelected != ItemSelected)
            {
                ItemSelected = itemSelected;
                if (OnDropdownValueChanged != null)
                    OnDropdownValueChanged(ItemSelected);

                if (_DropdownLable != null && ItemSelected < _ItemLableArray.Length)
                    _DropdownLable.text = _ItemLableArray[ItemSelected];
            }
            if (isInitialized && gameObject.activeInHierarchy)
                OnRaycastBlockerClick_Handler();
        }
    }

    void OnDropdownValueChanged_Handler(bool isOn)
    {
        if (isOn)
        {
            // Opening is refused while a close is still running, until OnClosePopupExit clears the
            // flag.
            if (_windowClosing)
                return;
            gameObject.SetActive(true);
            _CanvasGroup.interactable = true;
            SetPosition();
            _windowClosing = false;
            MainMenuUIManager.KeyDownControlAdd(InputControl);
        }
    }

    /// <summary>
    /// Finishes a close started by OnRaycastBlockerClick_Handler: hides the popup and lets it open
    /// again.
    /// </summary>
    void OnClosePopupExit()
    {
        gameObject.SetActive(false);
        _windowClosing = false;
    }
}
