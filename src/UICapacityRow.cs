using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// One row of the progress window's capacity panel: a structure type, how many of it the player
/// has and how much of the structures capacity they drain together. Clicking the row selects a
/// structure of that type and brings the camera to it; clicking again goes on to the next one.
/// </summary>
public class UICapacityRow : MonoBehaviour
{
    [SerializeField]
    Button _BtnStructure;
    [SerializeField]
    Image _ImgStructure;
    [SerializeField]
    TextMeshProUGUI _TxtName;
    [SerializeField]
    TextMeshProUGUI _TxtCount;
    [SerializeField]
    TextMeshProUGUI _TxtDrain;

    bool _awoken;

    public Button BtnStructure { get { Awake(); return _BtnStructure; } }

    /// <summary>
    /// How many structures of the row's type the player has.
    /// </summary>
    public int Count { get; set; }

    /// <summary>
    /// One structure of the row's type; the row shows its settings. Null for an unused row.
    /// </summary>
    public StructureController Structure { get; set; }

    private void Awake()
    {
        // The progress window may use a copied row before Unity wakes it.
        if (_awoken)
            return;
        _awoken = true;

        if (_BtnStructure == null)
            _BtnStructure = GetComponent<Button>();
        if (_BtnStructure != null)
            _BtnStructure.onClick.AddListener(btnStructure_OnClick);
    }

    /// <summary>
    /// Writes the row and returns its drain: the count times the capacity one structure of the type
    /// takes. An unused row drains nothing.
    /// </summary>
    public int RefreshRow()
    {
        if (Structure == null)
            return 0;

        StructureSettings settings = Structure.structureSettings;
        int drain = Count * settings.structureCapacity;

        if (_ImgStructure != null)
            _ImgStructure.sprite = settings.smallIcon != null ? settings.smallIcon : settings.icon;
        if (_TxtName != null)
            _TxtName.text = settings.localizedName;
        if (_TxtCount != null)
            _TxtCount.text = FormatTextUtils.FormatNumber(Count);
        if (_TxtDrain != null)
            _TxtDrain.text = drain.ToString();

        return drain;
    }

    private void btnStructure_OnClick()
    {
        if (Structure == null || !UIManager.instanceExists)
            return;

        UIManager ui = UIManager.instance;
        StructureController target = Structure;
        StructureController selected = ui.selectedStructure;
        // With a structure of this type already selected, the next one of the type is taken.
        if (selected != null && selected.structureSettings == Structure.structureSettings && GameLogic.instance != null)
        {
            StructureController next = GameLogic.instance.player.structures.GetNextStructure(selected);
            if (next != null)
                target = next;
        }

        ui.SelectUnit(target);
        if (GameLogic.instance != null && GameLogic.instance.mainCamera != null)
            GameLogic.instance.mainCamera.SetPointOfInterestPosition(target.transform.position);
    }
}
