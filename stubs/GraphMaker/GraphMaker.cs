// Stand-in for Graph Maker (the WMG_* classes), an outside Unity asset that is not here. A graph keeps its axes,
// tooltip and series; a series keeps its points and colours and keeps one node object (with an Image) per
// point, made in the frame after the points change; pointing at a node puts the tooltip labeler's text in the
// graph's tooltip. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>A list the graph reads its values from.</summary>
[System.Serializable]
public class WMG_List<T> : List<T>
{
    /// <summary>Replaces the contents with the given values.</summary>
    public void SetList(IEnumerable<T> values)
    {
        Clear();
        AddRange(values);
    }
}

public class WMG_Axis : MonoBehaviour
{
    /// <summary>Number of labels along the axis.</summary>
    public int AxisNumTicks = 5;
    public WMG_List<string> axisLabels = new WMG_List<string>();
    [SerializeField] float axisMinValue;
    [SerializeField] float axisMaxValue = 100f;

    public float AxisMinValue
    {
        get { return axisMinValue; }
        set { axisMinValue = value; }
    }

    public float AxisMaxValue
    {
        get { return axisMaxValue; }
        set { axisMaxValue = value; }
    }

    void Awake()
    {
        while (axisLabels.Count < AxisNumTicks)
            axisLabels.Add(string.Empty);
    }
}

public class WMG_Graph_Tooltip : MonoBehaviour
{
    public delegate string TooltipLabeler(WMG_Series aSeries, WMG_Node aNode);

    public TooltipLabeler tooltipLabeler;

    /// <summary>The text shown now; null when no node is pointed at.</summary>
    public string tooltipText { get; private set; }

    public void Show(WMG_Series series, WMG_Node node)
    {
        tooltipText = tooltipLabeler != null ? tooltipLabeler(series, node) : series.getNodeValue(node).ToString();
    }

    public void Hide()
    {
        tooltipText = null;
    }
}

/// <summary>The object standing for one point of a series.</summary>
public class WMG_Node : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public WMG_Series series;

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (series != null && series.theGraph != null && series.theGraph.theTooltip != null)
            series.theGraph.theTooltip.Show(series, this);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (series != null && series.theGraph != null && series.theGraph.theTooltip != null)
            series.theGraph.theTooltip.Hide();
    }
}

public class WMG_Series : MonoBehaviour
{
    public WMG_Axis_Graph theGraph;
    public WMG_List<Vector2> pointValues = new WMG_List<Vector2>();
    [SerializeField] Color m_pointColor = Color.white;
    [SerializeField] Color m_lineColor = Color.white;
    [SerializeField] Color m_animatedBarColor = Color.white;
    List<GameObject> points = new List<GameObject>();

    public Color pointColor
    {
        get { return m_pointColor; }
        set { m_pointColor = value; }
    }

    public Color lineColor
    {
        get { return m_lineColor; }
        set { m_lineColor = value; }
    }

    public Color animatedBarColor
    {
        get { return m_animatedBarColor; }
        set { m_animatedBarColor = value; }
    }

    /// <summary>The node objects, one a point.</summary>
    public List<GameObject> getPoints()
    {
        return points;
    }

    /// <summary>The value of the point the node stands for.</summary>
    public Vector2 getNodeValue(WMG_Node aNode)
    {
        int i = aNode != null ? points.IndexOf(aNode.gameObject) : -1;
        return i >= 0 && i < pointValues.Count ? pointValues[i] : Vector2.zero;
    }

    void LateUpdate()
    {
        while (points.Count < pointValues.Count)
        {
            var go = new GameObject("Node" + points.Count);
            go.transform.SetParent(transform, false);
            go.AddComponent<Image>().color = m_pointColor;
            go.AddComponent<WMG_Node>().series = this;
            points.Add(go);
        }
        while (points.Count > pointValues.Count)
        {
            Destroy(points[points.Count - 1]);
            points.RemoveAt(points.Count - 1);
        }
    }
}

public class WMG_Axis_Graph : MonoBehaviour
{
    public WMG_Axis xAxis;
    public WMG_Axis yAxis;
    public WMG_Axis yAxis2;
    public WMG_Graph_Tooltip theTooltip;
    /// <summary>The series objects, in the order they were added.</summary>
    public List<GameObject> lineSeries = new List<GameObject>();

    /// <summary>Makes the axes and tooltip the graph was not given.</summary>
    public void Init()
    {
        if (xAxis == null) xAxis = MakePart<WMG_Axis>("XAxis");
        if (yAxis == null) yAxis = MakePart<WMG_Axis>("YAxis");
        if (yAxis2 == null) yAxis2 = MakePart<WMG_Axis>("YAxis2");
        if (theTooltip == null) theTooltip = MakePart<WMG_Graph_Tooltip>("Tooltip");
    }

    public WMG_Series addSeries()
    {
        var go = new GameObject("Series" + lineSeries.Count);
        go.transform.SetParent(transform, false);
        WMG_Series series = go.AddComponent<WMG_Series>();
        series.theGraph = this;
        lineSeries.Add(go);
        return series;
    }

    /// <summary>Removes the last series.</summary>
    public void deleteSeries()
    {
        if (lineSeries.Count > 0)
            deleteSeriesAt(lineSeries.Count - 1);
    }

    public void deleteSeriesAt(int index)
    {
        GameObject go = lineSeries[index];
        lineSeries.RemoveAt(index);
        if (go != null)
            Destroy(go);
    }

    T MakePart<T>(string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(transform, false);
        return go.AddComponent<T>();
    }
}
