using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class manages the gameplay log in scene. It allows to see
/// every log of a played game over graphs and show the progress
/// of a selected log over time using the log graph.
/// The class allows to spawn all structures contained in a selected
/// log to be spawned on scene.
/// </summary>
public class GameplayLogManager : MonoBehaviour
{
	/// <summary>
	/// Caps the points per series: longer logs are thinned by sampling every Nth entry in
	/// GetStandartStatistic.
	/// </summary>
	private const int NUMBER_OF_NODES = 30; // The maximum number of nodes shown
	private const string POPULATION = "Population";
	private const string BUILDING_COUNT = "Building Count";
	private const string BUILDING_LOST_COUNT = "Buildings Lost";
	private const string TOWER_COUNT = "Tower Count";
	private const string TOWER_LOST_COUNT = "Towers Lost";

	#region Private variables
	private bool _managerShown;
	private string _SelectedLogFileName;

	[SerializeField]
	private Button _BtnShowHide;
	[SerializeField]
	private GameObject _RaycastBlocker;
	[SerializeField]
	private GameObject _LogsPanel;
	[SerializeField]
	private GameObject _GraphPanel;
	[SerializeField]
	private Button _BtnLogs;
	[SerializeField]
	private GameObject _LogsContent;
	[SerializeField]
	private Toggle _TglLogTemplate;

	[SerializeField]
	private Button _BtnStatistics;
	[SerializeField]
	private GameObject _StatisticsContent;
	[SerializeField]
	private GPLStatistics _StatisticsTemplate;

	[Header("Graph")]
	public WMG_Axis_Graph LineGraph;
	public WMG_Axis_Graph BarGraph1;
	public WMG_Axis_Graph BarGraph2;
	public WMG_Axis_Graph BarGraph3;
	[SerializeField]
	private InputField _InpFrom;
	[SerializeField]
	private InputField _InpTo;
	[SerializeField]
	private Button _BtnApply;
	[SerializeField]
	private Button _BtnSpawnStructures;
	[SerializeField]
	private InputField _InpSpawnTime;

	private List<GPLStatistics> _StatisticsToggleList;

	private GameSettings _GameSettings;
	private StructureManager _StructureManager;
	private Player _Player;
	private NavigationManager _NavigationManager;
	#endregion

	#region MonoBehaviour methods
	/// <summary>
	/// Initializes the class
	/// </summary>
	private void Start()
	{
		Log.Assert(_BtnShowHide != null, "Missing _BtnShowHide reference.");
		Log.Assert(_RaycastBlocker != null, "Missing _RaycastBlocker reference.");
		Log.Assert(_LogsPanel != null, "Missing _LogsPanel reference.");
		Log.Assert(_GraphPanel != null, "Missing _GraphPanel reference.");
		Log.Assert(_TglLogTemplate != null, "Missing _TglLogTemplate reference.");
		Log.Assert(_BtnLogs != null, "Missing _BtnLogs reference.");
		Log.Assert(_LogsContent != null, "Missing _LogsContent reference.");
		Log.Assert(_BtnStatistics != null, "Missing _BtnStatistics reference.");
		Log.Assert(_StatisticsContent != null, "Missing _StatisticsContent reference.");
		Log.Assert(LineGraph != null, "Missing LineGraph reference.");
		Log.Assert(BarGraph1 != null, "Missing BarGraph1 reference.");
		Log.Assert(BarGraph2 != null, "Missing BarGraph2 reference.");
		Log.Assert(BarGraph3 != null, "Missing BarGraph3 reference.");
		Log.Assert(_StatisticsTemplate != null, "Missing _StatisticsTemplate reference.");
		Log.Assert(_InpFrom != null, "Missing _InpFrom reference.");
		Log.Assert(_InpTo != null, "Missing _InpTo reference.");
		Log.Assert(_BtnApply != null, "Missing _BtnApply reference.");
		Log.Assert(_BtnSpawnStructures != null, "Missing _BtnSpawnStructures reference.");
		Log.Assert(_InpSpawnTime != null, "Missing _InpSpawnTime reference.");

		// Init references
		_GameSettings = GameLogic.instance.gameSettings;
		_StructureManager = GameLogic.instance.structureManager;
		_Player = GameLogic.instance.player;
		_NavigationManager = GameLogic.instance.navigationManager;

		// Shown before the listeners are wired, so the first click on _BtnShowHide hides the
		// manager.
		ShowManager(true);

		if (_BtnShowHide != null)
		{
			_BtnShowHide.onClick.AddListener(() =>
			{
				ShowManager(!_managerShown);
			});
		}

		// InitStatisticsPanel must run before InitGraphPanel, because ApplyXAxis calls
		// UpdateSeries, which iterates _StatisticsToggleList.
		InitLogPanel();
		InitStatisticsPanel();
		InitGraphPanel();
		// Runs last: it calls Init on the graphs and then replaces each tooltip labeler.
		InitTooltips();
	}
	#endregion

	#region Private methods
	/// <summary>
	/// Initializes the statistics panel
	/// </summary>
	private void InitStatisticsPanel()
	{
		if (_StatisticsContent != null)
		{
			_StatisticsContent.SetActive(false);
		}

		if (_StatisticsTemplate != null)
		{
			_StatisticsTemplate.gameObject.SetActive(false);
			_StatisticsToggleList = new List<GPLStatistics>();
			// Add population Statistics
			CreateStastics(POPULATION, GetStandartStatistic, 2, GameplayLog.PopulationCount, Color.green);
			// Building Count
			CreateStastics(BUILDING_COUNT, GetStandartStatistic, 2, GameplayLog.BuildingCount, Color.blue);
			// Building lost
			CreateStastics(BUILDING_LOST_COUNT, GetStandartStatistic, 3, GameplayLog.BuildingCount, Color.black);
			// Towers count
			CreateStastics(TOWER_COUNT, GetStandartStatistic, 2, GameplayLog.TowerCount, Color.red);
			// Towers lost
			CreateStastics(TOWER_LOST_COUNT, GetStandartStatistic, 3, GameplayLog.TowerCount, Color.yellow);
		}
	}

	/// <summary>
	/// Initializes the log panel
	/// </summary>
	private void InitLogPanel()
	{
		if (_LogsContent != null)
		{
			_LogsContent.SetActive(true);
		}

		// CreateDirectory does nothing if the folder exists, and it ensures GetFiles below does
		// not throw on a first run.
		Directory.CreateDirectory(GameplayLog.GameplayLogFolder);
		string[] logNames = Directory.GetFiles(GameplayLog.GameplayLogFolder);

		string currentSessionFilename = string.Empty;

		if (_TglLogTemplate != null)
		{
			for (int i = 0; i < logNames.Length; i++)
			{
				// Files are compared by name only, so a log in another folder with the same name
				// is also skipped.
				if (Path.GetFileName(logNames[i]) == Path.GetFileName(currentSessionFilename))
				{
					// Does not show session file since it's still in use
					continue;
				}

				// Each toggle is cloned under the template's parent. The template itself is hidden
				// once all clones exist.
				Toggle logToggle = Instantiate(_TglLogTemplate, _TglLogTemplate.transform.parent);
				logToggle.gameObject.SetActive(true);
				Text LogText = logToggle.GetComponentInChildren<Text>();
				if (LogText != null)
				{
					// Name log
					LogText.text = Path.GetFileName(logNames[i]);
				}
				logToggle.onValueChanged.AddListener((isOn) =>
				{
					if (isOn)
					{
						// Selects the log by the label text, so the label must stay exactly the
						// file name.
						ShowLog(LogText.text);
					}
				});
			}

			_TglLogTemplate.gameObject.SetActive(false);
		}

		if (_BtnLogs != null && _LogsContent != null && _StatisticsContent != null)
		{
			_BtnLogs.onClick.AddListener(() =>
			{
				_LogsContent.SetActive(true);
				_StatisticsContent.SetActive(false);
			});
		}

		if (_BtnStatistics != null && _LogsContent != null && _StatisticsContent != null)
		{
			_BtnStatistics.onClick.AddListener(() =>
			{
				_LogsContent.SetActive(false);
				_StatisticsContent.SetActive(true);
			});
		}
	}

	/// <summary>
	/// Initializes the graph panel
	/// </summary>
	private void InitGraphPanel()
	{
		if (_InpFrom != null)
		{
			// Default range is minutes 0 to 20 of the session, applied by the ApplyXAxis call
			// below.
			_InpFrom.text = "0";
		}
		if (_InpTo != null)
		{
			_InpTo.text = "20";
		}

		if (_BtnApply != null)
		{
			_BtnApply.onClick.AddListener(ApplyXAxis);
		}

		if (_BtnSpawnStructures != null && _InpSpawnTime != null)
		{
			_BtnSpawnStructures.onClick.AddListener(SpawnStructures);
		}

		// Applying here also writes the rounded values back into the input fields.
		ApplyXAxis();
	}

	/// <summary>
	/// Initializes all tooltips used on the graphs
	/// </summary>
	private void InitTooltips()
	{
		LineGraph.Init();
		BarGraph1.Init();
		BarGraph2.Init();
		BarGraph3.Init();

		LineGraph.theTooltip.tooltipLabeler = new WMG_Graph_Tooltip.TooltipLabeler(TooltipHandler);
		BarGraph1.theTooltip.tooltipLabeler = new WMG_Graph_Tooltip.TooltipLabeler(TooltipHandler);
		BarGraph2.theTooltip.tooltipLabeler = new WMG_Graph_Tooltip.TooltipLabeler(TooltipHandler);
		BarGraph3.theTooltip.tooltipLabeler = new WMG_Graph_Tooltip.TooltipLabeler(TooltipHandler);
	}

	/// <summary>
	/// Tooltip handler. Given the series, the tooltops show a text with
	/// specific information given the value on the node.
	/// </summary>
	/// <param name="series">Series which contains the node to display the tooltip</param>
	/// <param name="node">Node of the series from which we want to show the tooltip</param>
	/// <returns>Tooltip text</returns>
	private string TooltipHandler(WMG_Series series, WMG_Node node)
	{
		// Maps a series back to its statistic by reference. A series not created through SetSeries
		// yields "Missing series".
		for (int i = 0; i < _StatisticsToggleList.Count; i++)
		{
			if (series == _StatisticsToggleList[i].Series)
			{
				switch (_StatisticsToggleList[i].Name)
				{
					case POPULATION:
						// The y value is normalized on the line graph, so it is multiplied back by
						// Max. For example, 0.5 with Max 840 shows 420. On bar graphs Max is 1, so
						// y is the raw count.
						return FormatTextUtils.FormatNumber(Mathf.RoundToInt(series.getNodeValue(node).y * _StatisticsToggleList[i].Max)) + " population at " + FormatTime((int)series.getNodeValue(node).x);
					case BUILDING_COUNT:
						return FormatTextUtils.FormatNumber(Mathf.RoundToInt(series.getNodeValue(node).y * _StatisticsToggleList[i].Max)) + " buildings at " + FormatTime((int)series.getNodeValue(node).x);
					case BUILDING_LOST_COUNT:
						return FormatTextUtils.FormatNumber(Mathf.RoundToInt(series.getNodeValue(node).y * _StatisticsToggleList[i].Max)) + " buildings lost at " + FormatTime((int)series.getNodeValue(node).x);
					case TOWER_COUNT:
						return FormatTextUtils.FormatNumber(Mathf.RoundToInt(series.getNodeValue(node).y * _StatisticsToggleList[i].Max)) + " towers at " + FormatTime((int)series.getNodeValue(node).x);
					case TOWER_LOST_COUNT:
						return FormatTextUtils.FormatNumber(Mathf.RoundToInt(series.getNodeValue(node).y * _StatisticsToggleList[i].Max)) + " towers lost at " + FormatTime((int)series.getNodeValue(node).x);

				}
				return "Missing case";
			}
		}
		return "Missing series";
	}

	/// <summary>
	/// Shows the given log graphs
	/// </summary>
	/// <param name="fileName">Filename, log to show</param>
	private void ShowLog(string fileName)
	{
		_SelectedLogFileName = fileName;
		if (LineGraph != null)
		{
			// deleteSeries is called once per existing series, removing all of them before the
			// toggled statistics are re-added.
			for (int i = LineGraph.lineSeries.Count - 1; i >= 0; i--)
			{
				LineGraph.deleteSeries();
			}
		}
		if (BarGraph1 != null)
		{
			for (int i = BarGraph1.lineSeries.Count - 1; i >= 0; i--)
			{
				BarGraph1.deleteSeries();
			}
		}
		if (BarGraph2 != null)
		{
			for (int i = BarGraph2.lineSeries.Count - 1; i >= 0; i--)
			{
				BarGraph2.deleteSeries();
			}
		}
		if (BarGraph3 != null)
		{
			for (int i = BarGraph3.lineSeries.Count - 1; i >= 0; i--)
			{
				BarGraph3.deleteSeries();
			}
		}

		// Only statistics whose toggles are on get a series, so switching logs keeps the current
		// selection.
		if (_StatisticsToggleList != null)
		{
			for (int i = 0; i < _StatisticsToggleList.Count; i++)
			{
				if (_StatisticsToggleList[i].StatisticsToggle.isOn)
				{
					SetSeries(_StatisticsToggleList[i]);
				}
			}
		}
	}
	
	/// <summary>
	/// Shows or hide the gameplay logs UI manager
	/// </summary>
	/// <param name="show">Show or hide</param>
	private void ShowManager(bool show)
	{
		_managerShown = show;

		if (_RaycastBlocker != null)
		{
			_RaycastBlocker.SetActive(show);
		}
		if (_LogsPanel != null)
		{
			_LogsPanel.SetActive(show);
		}
		if (_GraphPanel != null)
		{
			_GraphPanel.SetActive(show);
		}
	}

	/// <summary>
	/// Sets the graph series. This function adds a new series into the graph
	/// and then calls the "get values method" in order to set the values for
	/// the graph and the series
	/// </summary>
	/// <param name="Statistics">Statistics script instance, to set the series</param>
	public void SetSeries(GPLStatistics Statistics)
	{
		// With no log selected, no series is created and Statistics.Series stays as it was.
		if (string.IsNullOrEmpty(_SelectedLogFileName))
		{
			return;
		}

		WMG_Series waitTimeSeries = Statistics.Graph.addSeries();
		// The series colour is taken from the toggle label, so the legend and the line always
		// match.
		waitTimeSeries.pointColor = Statistics.StatisticsToggle.GetComponentInChildren<Text>().color;
		waitTimeSeries.lineColor = waitTimeSeries.pointColor;
		waitTimeSeries.animatedBarColor = Color.white;
		Statistics.Series = waitTimeSeries;
		Statistics.GetValuesMethod(Statistics);
		// Must come after GetValuesMethod, since the y-axis is sized from the values just loaded.
		UpdateYAxis(Statistics.Graph);
	}

	/// <summary>
	/// Removes the graph series from the graph
	/// </summary>
	/// <param name="Statistics">Statistics script instance, to remove the series</param>
	public void RemoveSeries(GPLStatistics Statistics)
	{
		if (string.IsNullOrEmpty(_SelectedLogFileName))
		{
			return;
		}

		for (int i = 0; i < Statistics.Graph.lineSeries.Count; i++)
		{
			// Matching by component identity removes only this statistic's series, even if others
			// share the graph.
			if (Statistics.Graph.lineSeries[i].GetComponent<WMG_Series>() == Statistics.Series)
			{
				Statistics.Graph.deleteSeriesAt(i);
				Statistics.Series = null;
				break;
			}
		}

		UpdateYAxis(Statistics.Graph);
	}

	/// <summary>
	/// Creates a statistic
	/// </summary>
	/// <param name="name">Statistic's name</param>
	/// <param name="GetValuesMethod">Method that will get the values from the game log, and then applies it to the graph</param>
	/// <param name="dataPosition">Data position in the game log, that indicates the value that want to be read.
	/// For example log is of the form: tick1;value1;value2...; where the value read will be value[dataPosition], so dataPosition = 1 means value1 and so on </param>
	/// <param name="dataID">
	/// A data ID is a string that is equal to the start of the data of the game log line</param>
	/// <param name="color">Selected color of the graph series line</param>
	private void CreateStastics(string name, Action<GPLStatistics> GetValuesMethod, int dataPosition, string dataID, Color? color = default(Color?))
	{
		GPLStatistics Statistics = Instantiate(_StatisticsTemplate, _StatisticsTemplate.transform.parent);
		Statistics.gameObject.SetActive(true);
		Statistics.Init(this, name, GetValuesMethod, LineGraph, dataPosition, dataID, color);
		_StatisticsToggleList.Add(Statistics);
	}

	/// <summary>
	/// Normalizes a list of values so they are between 0 and 1,
	/// required by the graph.
	/// </summary>
	/// <param name="ValueArray">Defined values on log</param>
	/// <returns>Returns max value of the array BEFORE normalizing it, so we can know
	/// what value represents a value of 1 in the graph</returns>
	private float NormalizeValues(ref List<Vector2> ValueArray)
	{
		float Max = 0.0f;

		for (int i = 0; i < ValueArray.Count; i++)
		{
			if (ValueArray[i].y > Max)
			{
				Max = ValueArray[i].y;
			}
		}

		// Skipping the division when Max is 0 avoids NaN points.
		if (Max != 0.0f)
		{
			for (int i = 0; i < ValueArray.Count; i++)
			{
				// Normalize Waiting times
				Vector2 Point = ValueArray[i];
				Point.y /= Max;
				ValueArray[i] = Point;
			}
		}

		return Max;
	}

	/// <summary>
	/// Given the values of the xAxis field, it will apply them to the graphs,
	/// then update all series using the new values.
	/// </summary>
	private void ApplyXAxis()
	{
		ApplyXAxisTo(LineGraph);
		ApplyXAxisTo(BarGraph1);
		ApplyXAxisTo(BarGraph2);
		ApplyXAxisTo(BarGraph3);

		UpdateSeries();
	}

	/// <summary>
	/// Given the values of the xAxis field, it will apply them to a given graph
	/// </summary>
	private void ApplyXAxisTo(WMG_Axis_Graph Graph)
	{
		int MinX;
		int MaxX;
		// Parse XAxis from and to
		if (!Int32.TryParse(_InpFrom.text, out MinX) || !Int32.TryParse(_InpTo.text, out MaxX))
		{
			_InpFrom.text = Graph.xAxis.AxisMinValue.ToString();
			_InpTo.text = Graph.xAxis.AxisMaxValue.ToString();
			return;
		}
		else
		{
			// Rounds toward zero to a multiple of 10. For example, 37 becomes 30 and -15 becomes
			// -10.
			MinX = MinX / 10 * 10;
			MaxX = MaxX / 10 * 10;
			// An empty or inverted range, such as 12 to 18, which both round to 10, is rejected
			// and the fields are reverted.
			if (MinX >= MaxX)
			{
				_InpFrom.text = Graph.xAxis.AxisMinValue.ToString();
				_InpTo.text = Graph.xAxis.AxisMaxValue.ToString();
				return;
			}
			// Writes the rounded values back so the fields show the range actually used.
			_InpFrom.text = MinX.ToString();
			_InpTo.text = MaxX.ToString();
		}

		Graph.xAxis.AxisMinValue = MinX;
		Graph.xAxis.AxisMaxValue = MaxX;
	}
	
	/// <summary>
	/// Updates the yAxis values based on the current series values
	/// </summary>
	/// <param name="Graph">Graph whose yAxis is updated</param>
	private void UpdateYAxis(WMG_Axis_Graph Graph)
	{
		// The line graph keeps its y-axis, because its series are normalized to 0..1.
		if (Graph == LineGraph)
		{
			return;
		}

		// Bar values are summed per x. This assumes the bars stack, so the axis must fit the
		// tallest total, not the tallest single bar.
		Dictionary<float, float> NodeValuesPerXValues = new Dictionary<float, float>();

		for (int i = 0; i < Graph.lineSeries.Count; i++)
		{
			WMG_Series BarGraphSeries = Graph.lineSeries[i].GetComponent<WMG_Series>();
			WMG_List<Vector2> PointValues = BarGraphSeries.pointValues;
			for (int j = 0; j < PointValues.Count; j++)
			{
				if (NodeValuesPerXValues.ContainsKey(PointValues[j].x))
				{
					NodeValuesPerXValues[PointValues[j].x] += PointValues[j].y;
				}
				else
				{
					NodeValuesPerXValues.Add(PointValues[j].x, PointValues[j].y);
				}
			}
		}

		float Max = 0.0f;
		foreach (float NodeValue in NodeValuesPerXValues.Values)
		{
			if (Max < NodeValue)
			{
				Max = NodeValue;
			}
		}

		if (Max != 0.0f)
		{
			Graph.yAxis.AxisMaxValue = Max;
		}
		else
		{
			// Falls back to 1 when there is no data or every sum is zero, so the axis keeps a
			// nonzero span.
			Graph.yAxis.AxisMaxValue = 1;
		}
	}

	/// <summary>
	/// Updates the graph series
	/// </summary>
	private void UpdateSeries()
	{
		for (int i = 0; i < _StatisticsToggleList.Count; i++)
		{
			if (_StatisticsToggleList[i].Series != null)
			{
				// Only statistics that currently have a series are reloaded, so hidden ones stay
				// empty after an axis change.
				_StatisticsToggleList[i].GetValuesMethod(_StatisticsToggleList[i]);
			}
		}
	}

	/// <summary>
	/// Calculates a statistic based on the values sent by the gameplay log. 
	/// If the graph is a line graph, the values are normalized. The result is setted in the graph.
	/// </summary>
	/// <param name="Statistics"></param>
	private void GetStandartStatistic(GPLStatistics Statistics)
	{
		WMG_List<Vector2> Point = Statistics.Series.pointValues;

		List<Vector2> ValueArray = new List<Vector2>();

		StreamReader file = new StreamReader(GameplayLog.GameplayLogFolder + "/" + _SelectedLogFileName);
		string line;

		while ((line = file.ReadLine()) != null)
		{
			string[] data = line.Split(GameplayLog.DELIMITER);
			// Column 1 holds the data ID and column 0 the tick. Lines too short for DataPosition
			// are skipped.
			if (data.Length > Statistics.DataPosition && data[1] == Statistics.DataID)
			{
				// The cast binds before the division, so this is integer division. For example,
				// 7265.9 becomes 7265, then 121.
				int Tick = (int)Convert.ToDouble(data[0]) / 60;// ASSUMES 60 TICK
				// Filters by the line graph's axis only. This relies on ApplyXAxis giving every
				// graph the same range.
				if (Tick >= LineGraph.xAxis.AxisMinValue && Tick <= LineGraph.xAxis.AxisMaxValue)
				{
					ValueArray.Add(new Vector2(Tick, Convert.ToInt32(data[Statistics.DataPosition])));
				}
			}
		}

		// Thinning starts above 31 points. For example, 100 points gives a step of ceil(99/30) =
		// 4, which keeps indices 0, 4, … 96, so 25 points.
		if (ValueArray.Count - 1 > NUMBER_OF_NODES)
		{
			int DataSkip = Mathf.CeilToInt((ValueArray.Count - 1) / (float)NUMBER_OF_NODES);

			List<Vector2> SkippedValues = new List<Vector2>();
			for (int i = 0; i < ValueArray.Count; i += DataSkip)
			{
				SkippedValues.Add(ValueArray[i]);
			}
			ValueArray = SkippedValues;
		}

		// Bar-graph values stay raw, so Max stays 1 for the tooltip scaling.
		float max = 1;
		if (Statistics.Graph == LineGraph)
		{
			max = NormalizeValues(ref ValueArray);
		}

		// SetList replaces the series points in place, which refreshes the existing series without
		// adding a new one.
		Point.SetList(ValueArray);

		file.Close();

		Statistics.Max = max;
	}

	/// <summary>
	/// Spawns all the selected log structures
	/// </summary>
	private void SpawnStructures()
	{
		if (string.IsNullOrEmpty(_SelectedLogFileName))
		{
			return;
		}

		double maxTime;
		// Input that is not a number does nothing. The value is in the same minutes unit as the
		// graph axis.
		if (Double.TryParse(_InpSpawnTime.text, out maxTime))
		{
			// Player structure and warp are spawned at the end, there
			// could not be player structures already on scene (normal case),
			// but if needed (bug case), this will override the structures.

			// Structure database
			Dictionary<Vector3, StructureSettings> structures = new Dictionary<Vector3, StructureSettings>();

			// Get converted seconds 
			maxTime *= 60;

			StreamReader file = new StreamReader(GameplayLog.GameplayLogFolder + "/" + _SelectedLogFileName);
			string line; 

			while ((line = file.ReadLine()) != null)
			{
				string[] data = line.Split(GameplayLog.DELIMITER);
				if (data.Length > 0)
				{
					float tick;
					// The log is read in time order, so reading stops at the first tick past the
					// requested time. Lines without a numeric tick are not stopped on.
					if (Single.TryParse(data[0], out tick) && tick > maxTime)
					{
						break;
					}
				}

				if (data.Length >= 6)
				{
					// Columns 3 to 5 are used as x, y and rotation. The second value is the ground
					// z, and the third is the yaw in degrees (see the spawning below).
					if (data[1] == GameplayLog.StructureAdded)
					{
						Vector3 pos = new Vector3();
						// A line with any unparsable coordinate is ignored entirely.
						if (!Single.TryParse(data[3], out pos.x))
						{
							continue;
						}
						if (!Single.TryParse(data[4], out pos.y))
						{
							continue;
						}
						if (!Single.TryParse(data[5], out pos.z))
						{
							continue;
						}

						// Gets the structure settings
						StructureSettings settings = _GameSettings.Structure(data[2]);
						if (settings != null)
						{
							// Adds the structure to the database
							structures.Add(pos, settings);
						}
					}
					else if (data[1] == GameplayLog.StructureRemoved)
					{
						Vector3 pos = new Vector3();
						if (!Single.TryParse(data[3], out pos.x))
						{
							continue;
						}
						if (!Single.TryParse(data[4], out pos.y))
						{
							continue;
						}
						if (!Single.TryParse(data[5], out pos.z))
						{
							continue;
						}

						// Check if the structure type exists in game settings
						StructureSettings settings = _GameSettings.Structure(data[2]);
						// Removals of unknown structure types are ignored rather than warned
						// about.
						if (settings != null)
						{
							// Removes the structure from the database
							if (!structures.Remove(pos))
							{
								// Log is corrupted
								Log.Warning("Corrupted log. Trying to remove a structure that wasn't added.");
							}
						}
					}
				}
			}

			// Clears existing player structures (when called more than once)
			_Player.structures.RemoveAllStructures();

			// Spawns all structures in the database
			foreach (Vector3 structurePos in structures.Keys)
			{
				StructureSettings settings = structures[structurePos];
				// The HQ check must come before the BuildingSettings check, so the HQ branch is
				// taken instead of the generic building path.
				if (settings is HQSettings)
				{
					// An existing HQ is moved rather than duplicated.
					HQController hq = _Player.structures.hq;
					if (hq != null)
					{
						// Read before warping, so only an HQ that was airborne is forced to land.
						bool onGround = hq.IsOnGround();
						// The height is resolved from the terrain by raycast, because the log
						// stores only horizontal coordinates.
						hq.WarpPosition(_NavigationManager.GetGroundPoint(NavigationManager.SamplingType.TerrainRaycast, new Vector3(structurePos.x, 0, structurePos.y)),
							Quaternion.Euler(new Vector3(0, structurePos.z, 0)));
						if (!onGround)
						{
							hq.ForceLand();
						}
					}
					else
					{
						hq = (HQController)_StructureManager.SpawnBuilding(_Player, (BuildingSettings)settings,
							_NavigationManager.GetGroundPoint(NavigationManager.SamplingType.TerrainRaycast, new Vector3(structurePos.x, 0, structurePos.y)),
							Quaternion.Euler(new Vector3(0, structurePos.z, 0)), false);
						if (hq != null)
						{
							hq.ForceLand();
						}
					}
				}
				else if (settings is BuildingSettings)
				{
					BuildingController building = _StructureManager.SpawnBuilding(_Player,
						(BuildingSettings)settings, _NavigationManager.GetGroundPoint(NavigationManager.SamplingType.TerrainRaycast, new Vector3(structurePos.x, 0, structurePos.y)),
						Quaternion.Euler(new Vector3(0, structurePos.z, 0)), false);

					// By default structure spawning is not instant, so, since we want this to be
					// instant, we force building lands.
					if (building != null)
					{
						building.ForceLand();
					}
				}
				else if (settings is TowerSettings)
				{
					TowerController tower = _StructureManager.SpawnTower(_Player,
						(TowerSettings)settings, _NavigationManager.GetGroundPoint(NavigationManager.SamplingType.TerrainRaycast, new Vector3(structurePos.x, 0, structurePos.y)),
						Quaternion.Euler(new Vector3(0, structurePos.z, 0)), false);

					// By default structure spawning is not instant, so, since we want this to be
					// instant, we force building lands.
					if (tower != null)
					{
						tower.ForceLand();
					}
				}
			}
			file.Close();
		}
	}

	/// <summary>
	/// Formats a given time
	/// </summary>
	/// <param name="time">Time in seconds</param>
	/// <returns>Formatted time</returns>
	private string FormatTime(int time)
	{
		// The parameter is actually minutes, as produced by the /60 in GetStandartStatistic. For
		// example, 125 formats as "2h05min" and 45 as "45min".
		int hours = time / 60;
		int minutes = time % 60;
		if (hours > 0)
		{
			if (minutes < 10)
			{
				return hours + "h" + "0" + minutes + "min";
			}
			return hours + "h" + minutes + "min";

		}
		return minutes + "min";
	}
	#endregion
}
