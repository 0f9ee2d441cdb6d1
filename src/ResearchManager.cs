using System.Collections.Generic;
using UnityEngine;
using System;
using I2.Loc;
using AL.SoundManager;

public class ResearchManager : MonoBehaviour, ISaveLoad
{
	[Tooltip("Size of the research queue (not counting the currently researching research.)")]
	[SerializeField]
	private int _queueSize = 3;
	[Tooltip("Minimum delay between two insuficient resources alerts in seconds.")]
	[SerializeField]
	private int _missingResourcesAlertTime = 300;
	[Tooltip("At how much zapp does research stop.")]
	[SerializeField]
	private int resourceThreshold = 100;
	[SerializeField]
	private AudioClip _researchCompleteSound;

	private Dictionary<EResearch, ResearchNode> _ResearchNodes = new Dictionary<EResearch, ResearchNode>();
	private List<ResearchNode> _InsufficientPopulationList = new List<ResearchNode>();
	private List<ResearchNode> _ResearchQueue = new List<ResearchNode>();
	/// <summary>
	/// A unit vector of resource amounts. Multiplying it by the step cost builds the request made
	/// on the player's pool.
	/// </summary>
	private UsableResources _resource = new UsableResources(0.0f, 0.0f, 1.0f);

	private Player _Player;
	private ResearchNode _CurrentResearch;
	private bool _managerPaused;
	private int _resourcesUsed;
	private float _researchedTime;
	private float _stepTime;
	private float _missingResourcesTime;
	public const float FAST_RESEARCH_TIME = 3.0f;

	public int ResourceThreshold
	{
		get
		{
			return resourceThreshold;
		}
	}

	/// <summary>
	/// The pool amount minus the reserve threshold, floored. This is negative when the pool is
	/// below the threshold, which blocks every paid step.
	/// </summary>
	private int AvailableResources
	{
		get
		{
			return Mathf.FloorToInt(_Player.resources.usableResources.resourceC - resourceThreshold);
		}
	}

	public ResearchRoot Root { get; private set; }

	/// <summary>
	/// Doubles as isResearching flag and as progress bar backing (Might want to have a separate class for this).
	/// Only 1 at a time.
	/// </summary>
	public ResearchNode CurrentResearch
	{
		get
		{
			return _CurrentResearch;
		}
		private set
		{
			_CurrentResearch = value;
		}
	}

	public bool managerPaused
	{
		get
		{
			return _managerPaused;
		}
		private set
		{
			_managerPaused = value;
		}
	}

	/// <summary>
	/// IList containing queued nodes.
	/// Only exposing ReadOnly wrapper to make sure exposed nodes are not changed outside class context.
	/// </summary>
	public IList<ResearchNode> ResearchQueue { get { return _ResearchQueue.AsReadOnly(); } }
	public float researchSpeed { get; private set; }
	public int techshroomCount { get; private set; }
	public int researchedCount { get; private set; }
	public int availableCount { get; private set; }
	public int totalCount { get; private set; }
	public int resourcesUsed { get { return _resourcesUsed; } }
	public float researchedTime { get { return _researchedTime; } }
	public bool UseFastResearchTime { get; set; }
	public bool pausedInsufficientResources { get; private set; }

	/// <summary>
	/// Triggered when a research node is completed.
	/// </summary>
	public event Action<ResearchNode> OnResearched;
	/// <summary>
	/// Triggered when a research node is set as <see cref="CurrentResearch"/>.
	/// This is not triggered when a research is added behind an existing CurrentResearch.
	/// In which case <see cref="OnResearchQueued"/> is triggered instead.
	/// </summary>
	public event Action<ResearchNode> OnResearchStarted;
	/// <summary>
	/// Triggered when a research node is added to research queue.
	/// </summary>
	public event Action<ResearchNode> OnResearchQueued;
	/// <summary>
	/// Triggered when a research node has all pre-requisites completed.
	/// This includes IneligibleForResearch state and UnlockedInsufficientPopulation state.
	/// </summary>
	public event Action<ResearchNode> OnResearchUnlocked;
	/// <summary>
	/// Triggered when a research node has a pre-requisite lose it's completion.
	/// This includes IneligibleForResearch state and UnlockedInsufficientPopulation state.
	/// </summary>
	public event Action<ResearchNode> OnResearchLocked;
	/// <summary>
	/// Triggered when research queue is changed.
	/// </summary>
	public event Action<IList<ResearchNode>> OnQueueChanged;
	/// <summary>
	/// Triggered when research speed is changed.
	/// </summary>
	public event Action OnResearchSpeedChange;
	/// <summary>
	/// Triggered when research manager is paused (not when PauseResearch is triggered due to insufficient resources).
	/// </summary>
	public event Action<bool> OnResearchPauseChanged;
	/// <summary>
	/// Triggered when the actions available for research change.
	/// </summary>
	public event Action OnActionStatesChanged;
	/// <summary>
	/// Triggered each research step.
	/// </summary>
	public event Action<ResearchNode> OnResearchTimeChanged;
	/// <summary>
	/// Triggered when the current research is stopped and no queued research takes its place.
	/// </summary>
	public event Action<ResearchNode> OnResearchCanceled;
	/// <summary>
	/// Triggered when research is locked because of insufficient population.
	/// </summary>
	public event Action<ResearchNode> OnResearchLockedBecauseInsufficientPopulation;
	/// <summary>
	/// Triggered when research should be paused to insufficient resources.
	/// </summary>
	public event Action<bool> OnPausedInsufficientResourcesChanged;
	/// <summary>
	/// Triggered when a structure is unlocked by given research id.
	/// </summary>
	public event Action<EResearch> OnStructureUnlock;
	/// <summary>
	/// Triggered when a building is upgraded by given research id.
	/// </summary>
	public event Action<EResearch> OnBuildingUpgrade;
	/// <summary>
	/// Triggered when a tower is upgraded by given research id.
	/// </summary>
	public event Action<EResearch> OnTowerUpgrade;
	/// <summary>
	/// Triggered when radarbot is upgraded.
	/// </summary>
	public event Action OnRadarbotUpgrade;
	/// <summary>
	/// Triggered when a stage of star bridge is unlocked.
	/// </summary>
	public event Action<EResearch> OnStellarBridgeStageUnlocked;

	/// <summary>
	/// Initializes the research manager. Must be called by gamelogic.
	/// </summary>
	/// <param name="player"></param>
	public void Init(Player player)
	{
		_Player = player;
		// This handler removes itself once no population-gated nodes remain; see the end of
		// OnHighestPopulationReachedChanged_Handler.
		_Player.resources.OnHighestPopulationReachedChanged += OnHighestPopulationReachedChanged_Handler;

		// Get root's reference to manage the hierarchy
		GameObject researchTreeRoot = GameObject.FindGameObjectWithTag("ResearchTreeRoot");
		if (researchTreeRoot != null)
		{
			Root = researchTreeRoot.GetComponentInChildren<ResearchRoot>(true);
		}

		if (Root != null)
		{
			// Setup the root node, which recursively does every child node automaticaly
			Root.Init(GameLogic.instance.difficultySettings);

			// Fill dictionary with references to every node present in the hierarchy.
			for (int childIndex = 0; childIndex < Root.Children.Length; ++childIndex)
			{
				FillResearchTree(Root.Children[childIndex]);
			}

			ResearchNode temp;
			// On Legendary difficulty this node is forced hidden until something reveals it
			// through ShowHiddenResearch.
			if(GameLogic.instance.difficulty == GamePlayerSettings.EDifficulty.Legendary && _ResearchNodes.TryGetValue(EResearch.GunkVatUpgrade, out temp))
			{
				temp.State = EResearchState.HiddenLocked;
			}
			// The population check runs after the tree is filled and before the counts are
			// computed, so that the counts see the population-gated states.
			UpdateAllInsuficientPopulation();
			UpdateResearchSpeed();
			UpdateResearchNumbers();
		}
		// Setting the timer to the alert interval lets the first resource shortage raise an alert
		// at once instead of after a full interval.
		_missingResourcesTime = _missingResourcesAlertTime;
	}

	private void Update()
	{
		if (GameLogic.isLoadingSaving)
			return;
		if (!_managerPaused)
        {
            // Research only progresses while at least one techshroom is operational, a node is
            // current and the tree root exists.
            if (techshroomCount != 0 && CurrentResearch != null && Root != null)
			{
				// Since almost all of researching time is taken by the resource needed required by CurrentResearch
				// We'll use the fractional part of Time.deltaTime as a separate step Timer, and the integral part of it
				// to calculate the research step
				_stepTime += Time.deltaTime;
				if (_stepTime >= 1.0f)
				{
					// Counts whole seconds since the last shortage alert; an alert is posted only
					// once this reaches _missingResourcesAlertTime, and it is reset to 0 after
					// each alert.
					_missingResourcesTime++;
					// Fast mode gives a rate of unscaledResearchTime / FAST_RESEARCH_TIME per second.
					// Normal mode adds researchSpeed, which lies between 0.5 and 2 when at least
					// one techshroom operates.
					float researchTime =
						UseFastResearchTime ?
							CurrentResearch.unscaledResearchTime / FAST_RESEARCH_TIME :
							researchSpeed;
					float updatedResearchedTime = _researchedTime + 1.0f * researchTime;
					// Divide execution path depending on whether research would Complete or not within the next step time

					// Step time won't complete CurrentResearch
					int updatedResearchCost;
					if (updatedResearchedTime < CurrentResearch.unscaledResearchTime)
					{
						// Should spread out resourceUsed updating in the number of steps remaining until next step
						updatedResearchCost = Mathf.CeilToInt(CurrentResearch.researchCost * updatedResearchedTime / CurrentResearch.unscaledResearchTime);
					}
					else
					{
						// The final step charges whatever is left of the full cost, so the total
						// paid for a node always equals researchCost.
						updatedResearchCost = CurrentResearch.researchCost;
					}

					// This is only the difference since the last paid step, because _resourcesUsed
					// already holds what has been spent on CurrentResearch.
					int requiredResources = updatedResearchCost - _resourcesUsed;
					// AvailableResources keeps resourceThreshold in reserve. The payment is
					// attempted only when the pool, less that reserve, covers the step. If it
					// fails, time does not advance and the same step is retried next second.
					if (AvailableResources >= requiredResources && _Player.resources.RequestUsableResources(_resource * requiredResources))
					{
						if (pausedInsufficientResources)
						{
							pausedInsufficientResources = false;
							if (OnPausedInsufficientResourcesChanged != null)
							{
								OnPausedInsufficientResourcesChanged(pausedInsufficientResources);
							}
						}

						// Step time won't complete CurrentResearch
						if (updatedResearchedTime < CurrentResearch.unscaledResearchTime)
						{
							_researchedTime = updatedResearchedTime;
							_resourcesUsed = updatedResearchCost;

							if (OnResearchTimeChanged != null)
							{
								OnResearchTimeChanged(CurrentResearch);
							}
						}
						// Step time will complete CurrentResearch
						else
						{
							// Progress is reset before the next node is pulled from the queue. The
							// next node therefore starts from zero time and zero cost paid.
							_researchedTime = 0.0f;
							_resourcesUsed = 0;

							availableCount--;
							researchedCount++;

							AchievementManager.instance.SetAmount(EAchievement.ForScience, researchedCount);

							// Try to set CurrentResearch from the list of queue nodes
							if (_ResearchQueue.Count > 0)
							{
								ResearchNode inactiveResearch = CurrentResearch;
								// CurrentResearch is switched before the finished node is marked
								// Researched. SetResearchState then fires the completion events
								// while the queued node is already current.
								CurrentResearch = _ResearchQueue[0];

								SetResearchState(inactiveResearch, EResearchState.Researched);
								_ResearchQueue.RemoveAt(0);

								SetResearchState(CurrentResearch, EResearchState.Researching);

								UpdateQueue();
							}
							// List don't have any node in it, so nothing we can do about is as the research is over.
							else
							{
								ResearchNode inactiveResearch = CurrentResearch;
								CurrentResearch = null;

								SetResearchState(inactiveResearch, EResearchState.Researched);

								if (OnActionStatesChanged != null)
								{
									OnActionStatesChanged();
								}
							}
						}
					}
					else
					{
						if (!pausedInsufficientResources)
						{
							pausedInsufficientResources = true;
							if (OnPausedInsufficientResourcesChanged != null)
							{
								OnPausedInsufficientResourcesChanged(pausedInsufficientResources);
							}
						}

						if (_missingResourcesTime >= _missingResourcesAlertTime)
						{
                            MessageManager.instance.AddMessage(ScriptLocalization.Get("Alerts/ResearchSuspendedHeader"),
                                ScriptLocalization.Get("Alerts/ResearchSuspendedResourcesBody"), CurrentResearch.normalIcon);
							_missingResourcesTime = 0;
						}
					}
					// One second is subtracted rather than zeroing the timer, so the leftover
					// fraction carries into the next step. The timer still advances when a step is
					// blocked by missing resources.
					_stepTime--;
				}
			}
		}
	}
	#region public functions

	public void ToggleResearchPause()
	{
		PauseResearch(!_managerPaused);
	}

	public void PauseResearch(bool pause)
	{
		_managerPaused = pause;

		if (OnResearchPauseChanged != null)
		{
			OnResearchPauseChanged(_managerPaused);
		}
		if (OnActionStatesChanged != null)
		{
			OnActionStatesChanged();
		}

		// A manual pause clears the shortage flag, so listeners stop showing the
		// insufficient-resources state while paused.
		if (pause && pausedInsufficientResources)
		{
			pausedInsufficientResources = false;
			if (OnPausedInsufficientResourcesChanged != null)
			{
				OnPausedInsufficientResourcesChanged(pausedInsufficientResources);
			}
		}
	}

	/// <summary>
	/// Confirm a research. Will try to figure out itself what to do according to CurrentResearch state.
	/// </summary>
	/// <returns></returns>
	public bool StartResearch(EResearch Research)
	{
		ResearchNode temp;
		if (_ResearchNodes.TryGetValue(Research, out temp))
		{
			// Nothing for researched state, since nothing should be done in case of it happening.
			if (temp.State == EResearchState.Researched) return false;

			if (temp.State == EResearchState.Unlocked)
			{
				// Start next research in line, if there's no current research.
				if (CurrentResearch == null)
				{
					// Progress counters are reset only when a node becomes current directly. A
					// queued node keeps none, because the counters belong to CurrentResearch.
					_researchedTime = 0;
					_resourcesUsed = 0;
					CurrentResearch = temp;

					SetResearchState(temp, EResearchState.Researching);

					return true;
				}
				else
				{
					// Start next research in queue line, if CurrentResearch exists, and queue has space left.
					if (_ResearchQueue.Count < _queueSize)
					{
						_ResearchQueue.Add(temp);

						SetResearchState(temp, EResearchState.Queued);

						UpdateQueue();
						return true;
					}
					else
					{
                        UIManager.instance.ShowWarningBox(WarningType.Research, ScriptLocalization.Get("Dialog/ResearchQueueFull"));
					}
				}
			}
			else if (temp.State == EResearchState.UnlockedInsufficientPopulation || temp.State == EResearchState.LockedInsufficientPopulation)
			{
				UIManager.instance.ShowWarningBox(WarningType.Research,
					ScriptLocalization.Get("Dialog/InsufficientPopulationForResearch").Replace("{[RESEARCH]}", ScriptLocalization.Get("UnitNames/" + temp.Research.ToString())).Replace("{[POPULATION]}", FormatTextUtils.FormatNumber(temp.populationRequired - _Player.resources.population)));
			}
			else
			{
                UIManager.instance.ShowWarningBox(WarningType.Research, ScriptLocalization.Get("Dialog/IneligibleForResearch").Replace("{[RESEARCH]}", ScriptLocalization.Get("UnitNames/" + temp.Research.ToString())));
			}
		}
		return false;
	}

	/// <summary>
	/// Stop a research.
	/// If <paramref name="Research"/> is CurrentResearch, resets it's progress.
	/// If <paramref name="Research"/> is in the queue, remove it from the other while maintaining the order of the rest of the queue.
	/// </summary>
	public bool StopResearch(EResearch Research)
	{
		ResearchNode temp;
		if (_ResearchNodes.TryGetValue(Research, out temp))
		{
			if (temp.Equals(_CurrentResearch))
			{
				_resourcesUsed = 0;
				_researchedTime = 0;
				_CurrentResearch = null;

				// With no operational techshroom the node goes back to Locked, not Unlocked.
				// availableCount is lowered to match.
				if(techshroomCount == 0)
				{
					availableCount--;
					SetResearchState(temp, EResearchState.Locked);
				}
				else
				{
					SetResearchState(temp, EResearchState.Unlocked);
				}

				// Start next in line if it exists.
				if (_ResearchQueue.Count > 0)
				{
					_CurrentResearch = _ResearchQueue[0];
					_ResearchQueue.RemoveAt(0);

					SetResearchState(_CurrentResearch, EResearchState.Researching);

					UpdateQueue();
				}
				else
				{
					if (pausedInsufficientResources)
					{
						pausedInsufficientResources = false;
						if (OnPausedInsufficientResourcesChanged != null)
						{
							OnPausedInsufficientResourcesChanged(pausedInsufficientResources);
						}
					}
					if (OnResearchCanceled != null)
						OnResearchCanceled(temp);
				}

				if (OnActionStatesChanged != null)
				{
					OnActionStatesChanged();
				}

				return true;
			}
			else
			{
				if (_ResearchQueue.Remove(temp))
				{
					// A dequeued node is relocked when its parent is no longer researched,
					// researching or queued. This keeps a child from staying Unlocked after its
					// prerequisite was stopped.
					if(techshroomCount == 0 || (temp.Parent != null && temp.Parent.State != EResearchState.Queued && temp.Parent.State != EResearchState.Researching && temp.Parent.State != EResearchState.Researched))
					{
						availableCount--;
						SetResearchState(temp, EResearchState.Locked);
					}
					else
					{
						SetResearchState(temp, EResearchState.Unlocked);
					}

					UpdateQueue();

					return true;
				}
				else
				{
					Log.LogWarning("Research '" + temp.Research + "' can't be stopped since it is currently not being researched nor is it in a research queue.");
				}
			}
		}
		else
		{
			Log.LogWarning("Trying to stop nonexistent research '" + Research + "'.");
		}
		return false;
	}

	public void ForceResearchAll()
	{
		// Entries are removed from the back so that stopping each one does not shift the others.
		// Stopping a node also locks or stops its descendants.
		while (0 < ResearchQueue.Count)
		{
			StopResearch(ResearchQueue[ResearchQueue.Count - 1].Research);
		}
		if(CurrentResearch != null)
		{
			StopResearch(CurrentResearch.Research);
		}
		// This only marks nodes that are currently Unlocked. Because marking a node Researched
		// unlocks its children before the recursion reaches them, one pass walks down the whole
		// visible tree.
		foreach (ResearchNode node in Root.Children)
		{
			RecursiveForceResearchAll(node);
		}
		if(OnActionStatesChanged != null)
		{
			OnActionStatesChanged();
		}
	}

	/// <summary>
	/// Returns ResearchNode that corresponds to given ID.
	/// </summary>
	/// <returns>ResearchNode with ID corresponding to <paramref name="Research"/> if exists; null otherwise.</returns>
	public ResearchNode GetResearchNode(EResearch Research)
	{
		ResearchNode temp;
		if (_ResearchNodes.TryGetValue(Research, out temp))
		{
			return temp;
		}
		else
		{
			Log.LogWarning("Trying to get nonexistent research '" + Research + "'.");
		}
		return null;
	}

	/// <summary>
	/// Returns true if given research id is researched; false if nonexistent or unlocked.
	/// </summary>
	public bool IsResearchComplete(EResearch Research)
	{
		if (_ResearchNodes.ContainsKey(Research))
		{
			return _ResearchNodes[Research].State == EResearchState.Researched;
		}
		Log.LogWarning("Trying to get nonexistent research '" + Research + "'.");
		return false;
	}

	/// <summary>
	/// Show a hidden research node, as well as cost, description etc...
	/// </summary>
	/// <param name="Research">Array containing all the research id's to show.</param>
	public void ShowHiddenResearch(params EResearch[] Research)
	{
		for (int i = 0; i < Research.Length; ++i)
		{
			ResearchNode temp;
			if (_ResearchNodes.TryGetValue(Research[i], out temp))
			{
				if (!ShowHidden(temp))
				{
					Log.LogWarning("Research '" + temp.Research + "' can't be shown since it isn't hidden.");
				}
			}
			else
			{
				Log.LogWarning("Trying to show research '" + Research[i] + "' that doesn't exist.");
			}
		}
	}
	#endregion

	public void UpdateResearchSpeed()
	{
		UpdateResearchSpeed(_Player.structures.GetOperationalStructuresCount(GameLogic.instance.gameSettings.Building("Research")));
	}

	public void UpdateResearchSpeed(int techshroomCount)
	{
		if (this.techshroomCount == techshroomCount)
		{
			return;
		}
		// Leaving the zero-techshroom state re-runs unlocking from the root, because reaching zero
		// had locked every Unlocked node.
		if (this.techshroomCount == 0 && Root != null)
		{
			UnlockDescendants(Root);
		}

		this.techshroomCount = techshroomCount;

		// 1, 1.5, 1.75, 1.875 ...
		// Whenever a factory is destroy, resets to 1, thus research time raises.
		// Since totally decaying might have collision with console commands, I'll use a check for techshroomCount > 0 instead.
		researchSpeed = 2 - 1 / Mathf.Pow(2, techshroomCount - 1);

		if (techshroomCount == 0)
		{
			if (pausedInsufficientResources)
			{
				pausedInsufficientResources = false;
				if (OnPausedInsufficientResourcesChanged != null)
				{
					OnPausedInsufficientResourcesChanged(pausedInsufficientResources);
				}
			}
			// Only states that are truly unlocked are downgraded. Researching and Queued nodes
			// keep their states.
			foreach (ResearchNode node in _ResearchNodes.Values)
			{
				if (node.State == EResearchState.Unlocked)
				{
					availableCount--;
					SetResearchState(node, EResearchState.Locked);
				}
				else if(node.State == EResearchState.HiddenUnlocked)
				{
					SetResearchState(node, EResearchState.HiddenLocked);
				}
				else if(node.State == EResearchState.UnlockedInsufficientPopulation)
				{
					SetResearchState(node, EResearchState.LockedInsufficientPopulation);
				}
			}
		}
		if (OnResearchSpeedChange != null)
		{
			OnResearchSpeedChange();
		}
		// The current research is kept but stalls, because Update requires a non-zero
		// techshroomCount. The player is told why.
		if (techshroomCount == 0 && CurrentResearch != null)
		{
            MessageManager.instance.AddMessage(ScriptLocalization.Get("Alerts/ResearchSuspendedHeader"),
               ScriptLocalization.Get("Alerts/ResearchSuspendedTechshroomBody"), CurrentResearch.normalIcon);
		}
	}

	Dictionary<EResearch, System.Action < EResearch >> OnResearchCompletedDictionary = new Dictionary<EResearch, Action<EResearch>>();
	public void RegisterOnResearchCompletedHandler(EResearch research, System.Action<EResearch> handler)
	{
		System.Action<EResearch> temp;
		if (OnResearchCompletedDictionary.TryGetValue(research, out temp))
		{
			// Delegates are combined, so registering the same handler twice makes it fire twice.
			OnResearchCompletedDictionary[research] = temp + handler;
		}
		else
		{
			OnResearchCompletedDictionary[research] = handler;
		}
	}

	public void DeregisterOnResearchCompletedHandler(EResearch research, System.Action<EResearch> handler)
	{
		System.Action<EResearch> temp;
		if (OnResearchCompletedDictionary.TryGetValue(research, out temp))
		{
			// Removing the last handler leaves a null delegate stored under that key.
			// ResearchComplete checks for null before invoking.
			OnResearchCompletedDictionary[research] = temp - handler;
		}
	}
	#region private functions
	/// <summary>
	/// Fills research dictionary with every existing children recursively - CALL THIS IF NEW CHILDREN ARE ADDED DURING RUNTIME.
	/// </summary>
	/// <param name="Node">The node to add to the dictionary.</param>
	private void FillResearchTree(ResearchNode Node)
	{
		if (Node == null)
		{
			Log.LogWarning("Trying to add null ResearchNode to the dictionary.");
			return;
		}

		// Each node is initialised before it is added. A duplicate id is still initialised but is
		// skipped along with its whole subtree.
		Node.Init(GameLogic.instance.difficultySettings);

		try
		{
			_ResearchNodes.Add(Node.Research, Node);
		}
		catch (ArgumentException)
		{
			Log.LogWarning("Research '" + Node.Research + "' already exists in the dictionary.");
			return;
		}

		// Add every child to the dictionary
		for (int nodeIndex = 0; nodeIndex < Node.Children.Length; ++nodeIndex)
		{
			// Fill grand child branch
			FillResearchTree(Node.Children[nodeIndex]);
			// Parent is set after the child's subtree is filled. It is never set on root children,
			// so their Parent stays null.
			Node.Children[nodeIndex].Parent = Node;
		}
	}

	private void RecursiveForceResearchAll(ResearchNode node)
	{
		if(node.State == EResearchState.Unlocked)
		{
			availableCount--;
			researchedCount++;

			SetResearchState(node, EResearchState.Researched);
		}

		foreach(ResearchNode n in node.Children)
		{
			RecursiveForceResearchAll(n);
		}
	}

	private void UpdateAllInsuficientPopulation()
	{
		if (_ResearchNodes != null)
		{
			_InsufficientPopulationList.Clear();
			int population = _Player.resources.highestPopulationReached;
			foreach (ResearchNode node in _ResearchNodes.Values)
			{
				// Only nodes below the requirement are moved to the population-gated variants.
				// Nodes that are already researched, queued or researching are left unchanged.
				if (population < node.populationRequired)
				{
					switch (node.State)
					{
						case EResearchState.Locked:
							node.State = EResearchState.LockedInsufficientPopulation;
							break;
						case EResearchState.Unlocked:
							node.State = EResearchState.UnlockedInsufficientPopulation;
							break;
						case EResearchState.HiddenLocked:
							node.State = EResearchState.HiddenLockedInsufficientPopulation;
							break;
						case EResearchState.HiddenUnlocked:
							node.State = EResearchState.HiddenUnlockedInsufficientPopulation;
							break;
						default:
							break;
					}
				}
				switch (node.State)
				{
					case EResearchState.LockedInsufficientPopulation:
					case EResearchState.UnlockedInsufficientPopulation:
					case EResearchState.HiddenLockedInsufficientPopulation:
					case EResearchState.HiddenUnlockedInsufficientPopulation:
						_InsufficientPopulationList.Add(node);
						break;
					default:
						break;
				}
			}
			// The list is sorted by ascending populationRequired. The change handler relies on
			// this order to stop at the first entry it cannot yet unlock.
			_InsufficientPopulationList.Sort((ResearchNode Node1, ResearchNode Node2) =>
			{
				if (Node1.populationRequired == Node2.populationRequired) return 0;
				return Node1.populationRequired >= Node2.populationRequired ? 1 : -1;
			});
		}
	}

	/// <summary>
	/// Sets state of given research node.
	/// If given research changes to Researched state, action's in it's behalf are done.
	///		also triggers <see cref="OnResearched"/> .
	/// If given research changes to Researching state, then <see cref="OnActionStatesChanged"/> is triggered.
	/// If research chanes to Locked or Unlocked state, also lock all its descendents.
	/// If research chanes to Researching, Queued or Researched state, attempt to unlock all its descendents.
	/// </summary>
	private void SetResearchState(ResearchNode Node, EResearchState State)
	{
		switch (State)
		{
			case EResearchState.Researched:
				Node.State = State;
				// Children are unlocked before the completion events fire, so listeners already
				// see the newly available nodes.
				UnlockDescendants(Node);
				ResearchComplete(Node);
				if (OnResearched != null)
				{
					OnResearched(Node);
				}
				if (_researchCompleteSound != null)
				{
					SoundManager.instance.PlaySoundEffect(_researchCompleteSound.name);
				}
				break;
			case EResearchState.Researching:
				Node.State = State;
				if (OnResearchStarted != null)
				{
					OnResearchStarted(Node);
				}
				if (OnActionStatesChanged != null)
				{
					OnActionStatesChanged();
				}
				UnlockDescendants(Node);
				break;
			case EResearchState.Queued:
				Node.State = State;
				if (OnResearchQueued != null)
				{
					OnResearchQueued(Node);
				}
				UnlockDescendants(Node);
				break;
			case EResearchState.Unlocked:
				Node.State = State;
				if (OnResearchUnlocked != null)
				{
					OnResearchUnlocked(Node);
				}
				LockDescendants(Node);
				break;
			case EResearchState.Locked:
				Node.State = State;
				if (OnResearchLocked != null)
				{
					OnResearchLocked(Node);
				}
				LockDescendants(Node);
				break;
			case EResearchState.LockedInsufficientPopulation:
				Node.State = State;
				if (OnResearchLockedBecauseInsufficientPopulation != null)
				{
					OnResearchLockedBecauseInsufficientPopulation(Node);
				}
				break;
			case EResearchState.UnlockedInsufficientPopulation:
				if (Node.State == EResearchState.HiddenUnlockedInsufficientPopulation)
				{
					Node.State = State;
					if (OnResearchLockedBecauseInsufficientPopulation != null)
					{
						OnResearchLockedBecauseInsufficientPopulation(Node);
					}
				}
				else
				{
					Node.State = State;
				}
				break;
			default:
				Node.State = State;
				break;
		}
	}

	/// <summary>
	/// Tries to unlock all children of the Node.
	/// </summary>
	/// <param name="Node"></param>
	private void UnlockDescendants(BaseResearchNode Node)
	{
		for (int i = 0; i < Node.Children.Length; ++i)
		{
			// Researched, researching and queued nodes keep their state; continue with their children instead.
			if (Node.Children[i].State == EResearchState.Researched || Node.Children[i].State == EResearchState.Researching || Node.Children[i].State == EResearchState.Queued)
			{
				UnlockDescendants(Node.Children[i]);
			}
			else
			{
				UnlockResearch(Node.Children[i]);
			}
		}
	}

	/// <summary>
	/// Tries to lock all children of the Node.
	/// </summary>
	/// <param name="Node"></param>
	private void LockDescendants(BaseResearchNode Node)
	{
		for (int i = 0; i < Node.Children.Length; ++i)
		{
			// Skip nodes that are already locked.
			if (Node.Children[i].State != EResearchState.Locked && Node.Children[i].State != EResearchState.LockedInsufficientPopulation && Node.Children[i].State != EResearchState.HiddenLocked && Node.Children[i].State != EResearchState.HiddenLockedInsufficientPopulation)
			{
				LockResearch(Node.Children[i]);
			}
		}
	}

	/// <summary>
	/// Unlock given node to the next state it can go through.
	/// If Locked -> Unlocked (triggers OnResearchUnlocked).
	/// If HiddenLocked -> HiddenUnlocked.
	/// If LockedByPopulation -> UnlockedByPopulation.
	/// </summary>
	private void UnlockResearch(ResearchNode Node)
	{
		switch (Node.State)
		{
			case EResearchState.HiddenLocked:
				Node.State = EResearchState.HiddenUnlocked;
				break;
			case EResearchState.LockedInsufficientPopulation:
				Node.State = EResearchState.UnlockedInsufficientPopulation;
				break;
			case EResearchState.HiddenLockedInsufficientPopulation:
				Node.State = EResearchState.HiddenUnlockedInsufficientPopulation;
				break;
			case EResearchState.Locked:
				Node.State = EResearchState.Unlocked;
				availableCount++;

				if (OnResearchUnlocked != null)
					OnResearchUnlocked(Node);
				break;
			case EResearchState.Queued:
				break;
		}
	}

	/// <summary>
	/// Locks given node to the next state it can go through.
	/// If Unlocked -> Locked (triggers OnResearchLocked).
	/// If HiddenUnlocked -> HiddenLocked.
	/// If UnlockedByPopulation -> LockedByPopulation.
	/// </summary>
	private void LockResearch(ResearchNode Node)
	{
		switch (Node.State)
		{
			case EResearchState.HiddenUnlocked:
				Node.State = EResearchState.HiddenLocked;
				break;
			case EResearchState.UnlockedInsufficientPopulation:
				Node.State = EResearchState.LockedInsufficientPopulation;
				break;
			case EResearchState.HiddenUnlockedInsufficientPopulation:
				Node.State = EResearchState.HiddenLockedInsufficientPopulation;
				break;
			case EResearchState.Unlocked:
				Node.State = EResearchState.Locked;
				availableCount--;

				if (OnResearchLocked != null)
					OnResearchLocked(Node);
				break;
			case EResearchState.Researching:
			// Locking an active or queued node stops it, and StopResearch can in turn lock that
			// node's descendants.
			case EResearchState.Queued:
				StopResearch(Node.Research);
				break;
		}
	}

	/// <summary>
	/// Handle state transition for hidden research states.
	/// Triggers <see cref="OnResearchLocked"/> when <see cref="EResearchState.HiddenLocked"/> changes to <see cref="EResearchState.Locked"/>.
	/// Triggers <see cref="OnResearchUnlocked"/> when <see cref="EResearchState.HiddenUnlocked"/> changes to <see cref="EResearchState.Unlocked"/>.
	/// Triggers <see cref="OnResearchLockedBecauseInsufficientPopulation"/> when a hidden state with insufficient population is shown.
	/// </summary>
	private bool ShowHidden(ResearchNode Node)
	{
		switch (Node.State)
		{
			case EResearchState.HiddenLocked:
				Node.State = EResearchState.Locked;
				totalCount++;

				if (OnResearchLocked != null)
					OnResearchLocked(Node);
				return true;
			case EResearchState.HiddenUnlocked:
				Node.State = EResearchState.Unlocked;
				totalCount++;
				availableCount++;

				if (OnResearchUnlocked != null)
					OnResearchUnlocked(Node);
				return true;
			case EResearchState.HiddenLockedInsufficientPopulation:
				Node.State = EResearchState.LockedInsufficientPopulation;
				totalCount++;

				if (OnResearchLockedBecauseInsufficientPopulation != null)
					OnResearchLockedBecauseInsufficientPopulation(Node);
				return true;
			case EResearchState.HiddenUnlockedInsufficientPopulation:
				Node.State = EResearchState.UnlockedInsufficientPopulation;
				totalCount++;

				if (OnResearchLockedBecauseInsufficientPopulation != null)
					OnResearchLockedBecauseInsufficientPopulation(Node);
				return true;
			default:
				return false;

		}
	}

	/// <summary>
	/// Triggers global research functions depending on the ResearchEvent in the node.
	/// Triggers message
	/// </summary>
	/// <param name="Node"></param>
	private void ResearchComplete(ResearchNode Node)
	{
		switch (Node.ResearchEvent)
		{
			case EResearchEvent.StructureUnlock:
				if (OnStructureUnlock != null)
					OnStructureUnlock(Node.Research);
				break;
			case EResearchEvent.BuildingUpgrade:
				if (OnBuildingUpgrade != null)
					OnBuildingUpgrade(Node.Research);
				break;
			case EResearchEvent.TowerUpgrade:
				if (OnTowerUpgrade != null)
					OnTowerUpgrade(Node.Research);
				break;
			case EResearchEvent.RadarbotUpgrade:
				if (OnRadarbotUpgrade != null)
					OnRadarbotUpgrade();
				break;
			case EResearchEvent.StellarBridgeStageUnlocked:
				if (OnStellarBridgeStageUnlocked != null)
					OnStellarBridgeStageUnlocked(Node.Research);
				break;
		}
		Action<EResearch> deleg;
		if (OnResearchCompletedDictionary.TryGetValue(Node.Research, out deleg) && deleg != null)
		{
			deleg(Node.Research);
		}
        MessageManager.instance.AddMessage(ScriptLocalization.Get("Alerts/ResearchCompleteHeader"),
			ScriptLocalization.Get("Alerts/ResearchCompleteBody").Replace("{[RESEARCH]}", ScriptLocalization.Get("UnitNames/" + Node.Research.ToString())), Node.normalIcon);
	}

	private void UpdateQueue()
	{
		for (int i = 0; i < ResearchQueue.Count; i++)
		{
			// Positions start at 2 because position 1 is taken by CurrentResearch.
			ResearchQueue[i].positionInQueue = i + 2;
		}

		if (OnQueueChanged != null)
		{
			OnQueueChanged(ResearchQueue);
		}
	}

	private void UpdateResearchNumbers()
	{
		researchedCount = 0;
		availableCount = 0;
		totalCount = 0;

		foreach (ResearchNode node in _ResearchNodes.Values)
		{
			switch (node.State)
			{
				case EResearchState.Researched:
					researchedCount++;
					totalCount++;
					break;
				case EResearchState.Researching:
				case EResearchState.Unlocked:
					availableCount++;
					totalCount++;
					break;
				case EResearchState.Queued:
					// A queued node counts as available only when its prerequisite is already
					// researched, or when it has no parent.
					if (node.Parent == null || node.Parent.State == EResearchState.Researched)
					{
						availableCount++;
					}
					totalCount++;
					break;
				case EResearchState.Locked:
				case EResearchState.LockedInsufficientPopulation:
				case EResearchState.UnlockedInsufficientPopulation:
					totalCount++;
					break;
			}
		}

		AchievementManager.instance.SetAmount(EAchievement.ForScience, researchedCount);
	}

	private void OnHighestPopulationReachedChanged_Handler(PlayerResources Resources, int highestPopulationReached)
	{
		// The list is in ascending requirement order, so the loop breaks at the first node still
		// out of reach. Satisfied nodes are not removed from the list, which means the list
		// empties only when it started empty.
		for (int i = 0; i < _InsufficientPopulationList.Count; ++i)
		{
			if (highestPopulationReached >= _InsufficientPopulationList[i].populationRequired)
			{
				switch (_InsufficientPopulationList[i].State)
				{
					case EResearchState.HiddenLockedInsufficientPopulation:
						SetResearchState(_InsufficientPopulationList[i], EResearchState.HiddenLocked);
						break;
					case EResearchState.HiddenUnlockedInsufficientPopulation:
						SetResearchState(_InsufficientPopulationList[i], EResearchState.HiddenUnlocked);
						break;
					case EResearchState.LockedInsufficientPopulation:
						SetResearchState(_InsufficientPopulationList[i], EResearchState.Locked);
						break;
					case EResearchState.UnlockedInsufficientPopulation:
						// The counter is raised here because SetResearchState(Unlocked) does not
						// change availableCount.
						availableCount++;
						SetResearchState(_InsufficientPopulationList[i], EResearchState.Unlocked);
						break;
				}
			}
			else
				break;
		}
		if (_InsufficientPopulationList.Count == 0)
		{
			_Player.resources.OnHighestPopulationReachedChanged -= OnHighestPopulationReachedChanged_Handler;
		}
	}
	#endregion

	public void ModifyResourceThreshold(int amount)
	{
		// The reserve threshold is kept within 0 to 1000.
		resourceThreshold = Mathf.Clamp(resourceThreshold + amount, 0, 1000);
	}




    #region isaveload

    public void SaveGame(ISaveLoadContext ctx)
	{
		ctx.Custom("_CurrentResearch", _CurrentResearch);
		ctx.Custom("_managerPaused", _managerPaused);
		ctx.Custom("_ResearchQueue", _ResearchQueue);
		ctx.Custom("researchSpeed", researchSpeed);
		ctx.Custom("techshroomCount", techshroomCount);
		ctx.Custom("researchedCount", researchedCount);
		ctx.Custom("availableCount", availableCount);
		ctx.Custom("totalCount", totalCount);
		ctx.Custom("_resourcesUsed", _resourcesUsed);
		ctx.Custom("_researchedTime", _researchedTime);
		ctx.Custom("_stepTime", _stepTime);
		ctx.Custom("_missingResourcesTime", _missingResourcesTime);
		ctx.Custom("pausedInsufficientResources", pausedInsufficientResources);
		ctx.Custom("resourceThreshold", resourceThreshold);
	}

	public void LoadGame(ISaveLoadContext ctx)
	{
		_CurrentResearch = (ResearchNode)ctx.Custom("_CurrentResearch", _CurrentResearch);
		_managerPaused = (bool)ctx.Custom("_managerPaused");
		// The queue is replaced by the saved list. Node positions and events are not refreshed
		// here.
		_ResearchQueue = (List<ResearchNode>)ctx.Custom("_ResearchQueue", _ResearchQueue);
		researchSpeed = (float)ctx.Custom("researchSpeed");
		techshroomCount = (int)ctx.Custom("techshroomCount");
		researchedCount = (int)ctx.Custom("researchedCount");
		availableCount = (int)ctx.Custom("availableCount");
		totalCount = (int)ctx.Custom("totalCount");
		_resourcesUsed = (int)ctx.Custom("_resourcesUsed");
		_researchedTime = (float)ctx.Custom("_researchedTime");
		_stepTime = (float)ctx.Custom("_stepTime");
		_missingResourcesTime = (float)ctx.Custom("_missingResourcesTime");
		pausedInsufficientResources = (bool)ctx.Custom("pausedInsufficientResources");
		resourceThreshold = (int)ctx.Custom("resourceThreshold");
	}

	public void OnLoadFinished()
	{
		// Re-checks population gates against the loaded highest population. The resources argument
		// is not used by the handler, so null is passed.
		OnHighestPopulationReachedChanged_Handler(null, GameLogic.instance.player.resources.highestPopulationReached);
	}
	#endregion
}
