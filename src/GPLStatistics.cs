/*
 * Represents one data entry in the gameplay log UI: a label, a colour swatch, a toggle that shows
 * or hides its series, and a dropdown that picks which graph draws it. Init must be called before
 * use. It stores the manager, graph and data identifiers, and it hooks up the listeners that call
 * back into GameplayLogManager to add or remove this entry's series. The colour is mirrored onto
 * the label and, once a series exists, onto its points and lines.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GPLStatistics : MonoBehaviour {
    [SerializeField] private Text _TxtLable = null;
    [SerializeField] private Button _BtnRandomColor = null;
    [SerializeField] private Image _ImgRandomColor = null;
    [SerializeField] private Toggle _TglStatistics = null;
    [SerializeField] private Dropdown _DrpType = null;

    private GameplayLogManager _Manager;

    /// <summary>
    /// Stored as given to Init; this class never invokes it.
    /// </summary>
    public Action<GPLStatistics> GetValuesMethod { get; private set; }
    /// <summary>
    /// Name of this data entry.
    /// </summary>
    public string Name {
        get {
            return _TxtLable.text;
        }
    }
    public float Max { get; set; }
    public Toggle StatisticsToggle {
        get {
            return _TglStatistics;
        }
        private set {
            _TglStatistics = value;
        }
    }
    /// <summary>
    /// Assigned from outside. A non-null value is treated here as meaning the entry is plotted,
    /// which decides whether colour and graph changes reach a series.
    /// </summary>
    public WMG_Series Series { get; set; }
    public WMG_Axis_Graph Graph { get; private set; }
    public int DataPosition { get; private set; }
    public string DataID { get; private set; }

    /// <summary>
    /// Initialize this data entry.
    /// </summary>
    /// <param name="color">Random color when null.</param>
    public void Init(GameplayLogManager Manager, string name, Action<GPLStatistics> GetValuesMethod, WMG_Axis_Graph Graph, int dataPosition, string dataID, Color? color = null) {
        Log.Assert(_TxtLable != null, "Missing _TxtLable reference.");
        Log.Assert(_TglStatistics != null, "Missing _TglStatistics reference.");
        Log.Assert(_ImgRandomColor != null, "Missing _ImgRandomColor reference.");
        Log.Assert(_BtnRandomColor != null, "Missing _BtnRandomColor reference.");
        Log.Assert(_DrpType != null, "Missing _DrpType reference.");

        this.GetValuesMethod = GetValuesMethod;
        _TxtLable.text = name;

        _Manager = Manager;
        this.Graph = Graph;

        DataPosition = dataPosition;
        DataID = dataID;

        _BtnRandomColor.onClick.AddListener(RandomizeColor);
        // Turning the toggle on asks the manager to plot this entry on the current Graph. Turning
        // it off asks the manager to remove the series.
        _TglStatistics.onValueChanged.AddListener(isOn => {
            if (isOn) {
                _Manager.SetSeries(this);
            } else {
                _Manager.RemoveSeries(this);
            }
        });

        // Color
        if (!color.HasValue) {
            RandomizeColor();
        } else {
            SetColor(color.Value);
        }

        _DrpType.onValueChanged.AddListener(OnTypeChanged);
    }

    private void RandomizeColor() {
        SetColor(UnityEngine.Random.ColorHSV());
    }

    private void SetColor(Color color) {
        _ImgRandomColor.color = color;
        _TxtLable.color = color;
        if (Series != null) {
            Series.pointColor = color;
            Series.lineColor = color;
        }
    }

    /// <summary>
    /// Options 0 to 3 select the line graph and the three bar graphs, and any other option is
    /// ignored. A plotted entry is removed before Graph changes and added again afterwards, so its
    /// series moves to the chosen graph. An unplotted entry only records the choice, which is used
    /// the next time the toggle turns on.
    /// </summary>
    private void OnTypeChanged(int option) {
        switch (option) {
            case 0:
                if (Series != null) {
                    _Manager.RemoveSeries(this);
                    Graph = _Manager.LineGraph;
                    _Manager.SetSeries(this);
                } else {
                    Graph = _Manager.LineGraph;
                }
                break;
            case 1:
                if (Series != null) {
                    _Manager.RemoveSeries(this);
                    Graph = _Manager.BarGraph1;
                    _Manager.SetSeries(this);
                } else {
                    Graph = _Manager.BarGraph1;
                }
                break;
            case 2:
                if (Series != null) {
                    _Manager.RemoveSeries(this);
                    Graph = _Manager.BarGraph2;
                    _Manager.SetSeries(this);
                } else {
                    Graph = _Manager.BarGraph2;
                }
                break;
            case 3:
                if (Series != null) {
                    _Manager.RemoveSeries(this);
                    Graph = _Manager.BarGraph3;
                    _Manager.SetSeries(this);
                } else {
                    Graph = _Manager.BarGraph3;
                }
                break;
        }
    }
}
