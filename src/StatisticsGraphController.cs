/*
 * Draws the player's population and structure-count history as two series on one axis graph, with
 * population scaled on the first Y axis and structures on the second. While enabled it listens to
 * the Statistics data-changed event. Each refresh rebuilds the whole graph: it picks an X range
 * that is a whole multiple of defaultTimeScale and samples at most numberOfPoints entries from the
 * statistics arrays. It then rescales both Y axes from the sampled maxima and rewrites every axis
 * label. Awake initializes the graph and installs the tooltip text.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Controls the statistics graph on the left of the "Statistics" window.
/// </summary>
public class StatisticsGraphController : MonoBehaviour
{
	[SerializeField]
	private WMG_Axis_Graph PopulationAxisGraph;
	[SerializeField]
	private WMG_Series PopulationSeries;
	[SerializeField]
	private WMG_Series BuildingsSeries;
	/// <summary>
	/// X values on the graph are minute counts, since statistics element n is recorded at minute
	/// n+1, so this is a count of statistics entries.
	/// </summary>
	[SerializeField]
	[Tooltip ("Length of X axis (in minutes) when the game starts.")]
	private int defaultTimeScale;
	[SerializeField]
	[Tooltip ("Maximum number of points displayed on the graph (excluding the origin of the graph).")]
	private int numberOfPoints;

	private void Awake()
	{
		PopulationAxisGraph.Init();
		// The template is chosen by which series owns the node: population is formatted with "N0"
		// and structures with FormatTextUtils.FormatNumber, and both put the node's X value
		// through FormatTime.
		PopulationAxisGraph.theTooltip.tooltipLabeler = (series, node) => series == PopulationSeries ?
			I2.Loc.ScriptLocalization.Get("Stats/PopAtTime").Replace("{[NUM]}", series.getNodeValue(node).y.ToString("N0")).Replace("{[TIME]}", FormatTime((int)series.getNodeValue(node).x)) :
			I2.Loc.ScriptLocalization.Get("Stats/StructAtTime").Replace("{[NUM]}", FormatTextUtils.FormatNumber((int)series.getNodeValue(node).y)).Replace("{[TIME]}", FormatTime((int)series.getNodeValue(node).x));
	}

	private void OnEnable()
	{
		// Returns without subscribing or refreshing when no GameLogic exists or the player has no
		// Statistics yet, so the graph keeps whatever it last showed.
		if (!GameLogic.instanceExists || GameLogic.instance.player.Statistics == null)
			return;

		// Refreshing right after subscribing shows the current data at once rather than waiting
		// for the next recorded minute.
		GameLogic.instance.player.Statistics.OnDataChanged += DoRefresh;
		DoRefresh ();
	}

	private void OnDisable()
	{
		if (!GameLogic.instanceExists || GameLogic.instance.player.Statistics == null)
			return;

		GameLogic.instance.player.Statistics.OnDataChanged -= DoRefresh;
	}

	/// <summary>
	/// Ceils a number to the nearest multiple of its highest power of 10.
	/// </summary>
	/// <returns>The Y scale.</returns>
	/// <param name="max">Maximum value on the Y axis.</param>
	private int CalculateYScale(int max)
	{
		// Small maxima, including 0 where Log10 has no value, get an axis of 10. Example: max 347
		// gives power 2 and powerOf10 100; ceil(3.47) is 4, so the scale is 400.
		if (max <= 10) 
			return 10;

		int power = (int)Mathf.Log10 (max);
		int powerOf10 = (int)Mathf.Pow (10, power);
		return powerOf10 * Mathf.CeilToInt ((float)max / powerOf10);
	}

	private string FormatTime(int time)
	{
		// Example: 75 becomes "01:15".
		return string.Format("{0:00}:{1:00}", time / 60, time % 60);
	}

	private void SetXAxisLables()
	{
		WMG_List<string> labels = PopulationAxisGraph.xAxis.axisLabels;
		for (int i = 0; i < labels.Count; i++)
		{
			// The cast applies only to AxisMaxValue, so the spacing uses integer division.
			// Example: 5 labels and a maximum of 20 give 0, 5, 10, 15 and 20.
			labels[i] = FormatTime((int)PopulationAxisGraph.xAxis.AxisMaxValue * i / (labels.Count - 1));
		}
	}

	private void SetYAxisLables()
	{
		WMG_List<string> labels = PopulationAxisGraph.yAxis.axisLabels;
		for (int i = 0; i < labels.Count; i++)
		{
			labels[i] = FormatTextUtils.FormatNumber((int)PopulationAxisGraph.yAxis.AxisMaxValue * i / (labels.Count - 1));
		}

		// The second Y axis carries the structures scale set in DoRefresh.
		labels = PopulationAxisGraph.yAxis2.axisLabels;
		for (int i = 0; i < labels.Count; i++)
		{
			labels[i] = FormatTextUtils.FormatNumber((int)PopulationAxisGraph.yAxis2.AxisMaxValue * i / (labels.Count - 1));
		}
	}

	/// <summary>
	/// Refreshes the statistics graph.
	/// </summary>
	public void DoRefresh()
	{
		int[] population = GameLogic.instance.player.Statistics.Population;
		int[] structures = GameLogic.instance.player.Statistics.Structures;
		// Only the first dataCount entries hold data, because the arrays grow by doubling and keep
		// unused zeroed slots.
		int dataCount = GameLogic.instance.player.Statistics.dataCount;

		WMG_List<Vector2> popList = PopulationSeries.pointValues;
		WMG_List<Vector2> buildList = BuildingsSeries.pointValues;
		var newPopList = new List<Vector2>();
		// Each series starts at an origin point (0,0), which numberOfPoints does not count and
		// DisableRaycasting later targets.
		newPopList.Add(new Vector2(0, 0));
		var newBuildList = new List<Vector2>();
		newBuildList.Add(new Vector2(0, 0));
		
		// This is the smallest multiple of defaultTimeScale above dataCount. Example:
		// defaultTimeScale 10 and dataCount 23 give 30. With 15 points, nodes is ceil(23 / 30 *
		// 15) = 12. When dataCount is 0, nodes is 0 and only the origin is plotted.
		int newXScale = (dataCount / defaultTimeScale + 1) * defaultTimeScale;
		int nodes = Mathf.CeilToInt ((float)dataCount / (float)newXScale * numberOfPoints);

		if (dataCount > newXScale) {
			newXScale += defaultTimeScale;
			nodes = Mathf.CeilToInt ((float)dataCount / (float)newXScale * numberOfPoints);
		}
		PopulationAxisGraph.xAxis.AxisMaxValue = newXScale;
		int max = 0;
		int max2 = 0;
		
		// Only display the number of points needed from the statistics array.
		for (int i = 1; i <= nodes; i++) {
			// This samples evenly across the X range. Continuing the example, i = 11 reads index
			// 21 (plotted at x 22), and i = 12 gives index 23, which is past the data.
			int index = newXScale * i / numberOfPoints - 1;
			// Once a sample falls past the recorded data, the newest entry is plotted at x =
			// dataCount and sampling stops, so the line always ends at the latest record.
			if (index >= dataCount) {
				if (population [dataCount - 1] > max)
					max = population [dataCount - 1];
				if (structures [dataCount - 1] > max2)
					max2 = structures [dataCount - 1];
				newPopList.Add (new Vector2 (dataCount, population [dataCount - 1]));
				newBuildList.Add(new Vector2(dataCount, structures[dataCount - 1]));
				break;
			}
			if (population[index] > max)
				max = population[index];
			if (structures[index] > max2)
				max2 = structures[index];
			// The X value is index + 1 because entry n is recorded at minute n + 1.
			newPopList.Add (new Vector2(index + 1, population[index]));
			newBuildList.Add (new Vector2(index + 1, structures[index]));
		}
		
		// The maxima come only from sampled entries, so a peak between samples can exceed the
		// axis.
		PopulationAxisGraph.yAxis.AxisMaxValue = CalculateYScale(max);
		PopulationAxisGraph.yAxis2.AxisMaxValue = CalculateYScale(max2);
		popList.SetList (newPopList);
		buildList.SetList (newBuildList);

		StartCoroutine (DisableRaycasting ());
		SetXAxisLables();
		SetYAxisLables();
	}

	System.Collections.IEnumerator DisableRaycasting()
	{
		// Waits one frame before reading the series' point objects. Point 0 is the origin, and
		// turning off its Image raycast target lets pointer events pass through it.
		yield return null;
		PopulationSeries.getPoints()[0].GetComponent<Image>().raycastTarget = false;
		BuildingsSeries.getPoints()[0].GetComponent<Image>().raycastTarget = false;
	}
}
