/*
 * Tracks how many of each creature type the player has captured against per-type goals and raises
 * events as captures arrive. Init builds a type-to-stats dictionary from the serialized array on a
 * new game, while on load the dictionary comes from LoadGame instead. AddCreatureCaptured and
 * ForceAllCreaturesCaptured raise counts up to each goal and fire capture events.
 * StartCreatureCaptureEvent turns on a periodic reminder, which UpdateTrappingReminder fires once
 * capturing has stalled. The in-game time of the last capture is not saved, and OnLoadFinished
 * resets it after a load.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerCreatureCapture : MonoBehaviour, ISaveLoad {
    public event System.Action OnStartCaptureEvent;
    public event System.Action<EEnemy> OnCreatureCaptured;
    public event System.Action OnAllCreaturesCaptured;

	public bool IsCaptureActive { get; private set; }

	/// <summary>
	/// With no creatures configured the goal is 0, so this is already true.
	/// </summary>
	public bool AllCreaturesCaptured {
		get { return TotalCreatureCaptureCount >= TotalCreatureCaptureGoal; }
	}

	[SerializeField] private CreatureStats[] _CreatureArray;
	private Dictionary<EEnemy, CreatureStats> _CreatureDictionary;

	public int TotalCreatureCaptureCount { get; private set; }
	public int TotalCreatureCaptureGoal { get; private set; }

	private double _lastCaptureInGameTime;

	/// <summary>
	/// When gameLoading is true the dictionary is not built here, so LoadGame must supply it before
	/// any lookup. In both cases the array is dropped afterwards.
	/// </summary>
	public void Init(bool gameLoading) {
		if (!gameLoading) {
			_CreatureDictionary = new Dictionary<EEnemy, CreatureStats>(_CreatureArray.Length);

			for (int i = 0; i < _CreatureArray.Length; ++i) {
				// For a duplicated creature type the first entry wins, and later entries add
				// nothing to the total goal.
				if (!_CreatureDictionary.ContainsKey(_CreatureArray[i].CreatureType)) {
					_CreatureDictionary.Add(_CreatureArray[i].CreatureType, _CreatureArray[i]);
					TotalCreatureCaptureGoal += _CreatureArray[i].GoalNumber;
				}
			}
		}

		_CreatureArray = null;
	}

	public int GetCreatureCaptureCount(EEnemy CreatureType) {
		CreatureStats creature;
		if (_CreatureDictionary.TryGetValue(CreatureType, out creature))
			return creature.CurrentNumber;
		return 0;
	}

	public int GetCreatureCaptureGoal(EEnemy CreatureType) {
		CreatureStats creature;
		if (_CreatureDictionary.TryGetValue(CreatureType, out creature))
			return creature.GoalNumber;

		return 0;
	}

	public bool IsCreatureCapturable(EEnemy CreatureType) {
		return _CreatureDictionary.ContainsKey(CreatureType);
	}

	/// <summary>
	/// Types not in the dictionary are ignored. Counts stop at each goal: with goal 3 and current
	/// 3, nothing is counted, though the reminder timer is still reset.
	/// </summary>
	public void AddCreatureCaptured(EEnemy CreatureType) {
		CreatureStats creature;
		if (_CreatureDictionary.TryGetValue(CreatureType, out creature)) {
			// reset warning reminder
			_lastCaptureInGameTime = GameLogic.instance.playTime;

			if (creature.CurrentNumber < creature.GoalNumber) {
				// CreatureStats is a class, so this updates the object stored in the dictionary.
				creature.CurrentNumber += 1;
				TotalCreatureCaptureCount += 1;

				if (OnCreatureCaptured != null)
					OnCreatureCaptured(CreatureType);

                if (AllCreaturesCaptured && OnAllCreaturesCaptured != null)
                    OnAllCreaturesCaptured();

                AchievementManager.instance.SetAmount(EAchievement.ItsATrapper, TotalCreatureCaptureCount);
            }
		}
	}

	/// <summary>
	/// Forces all creatures in the dictionary to be marked as captured.
	/// </summary>
	public void ForceAllCreaturesCaptured() {
		// Starting the capture event first keeps IsCaptureActive consistent, since it may never
		// have been started. Each unfinished type jumps straight to its goal: goal 5 and current 2
		// adds 3 to both counts, and OnCreatureCaptured fires once for that type, not once per
		// creature.
		if (!AllCreaturesCaptured) {
            // start event
            StartCreatureCaptureEvent();

			// marking all creatures as captured
			foreach (KeyValuePair<EEnemy, CreatureStats> kvp in _CreatureDictionary) {
				EEnemy	key = 	kvp.Key;
				CreatureStats creature = kvp.Value;

				if (creature.CurrentNumber < creature.GoalNumber) {
					int difference = creature.GoalNumber - creature.CurrentNumber;
					creature.CurrentNumber += difference;
					TotalCreatureCaptureCount += difference;

					if (OnCreatureCaptured != null)
						OnCreatureCaptured(key);
				}
			}

			if (AllCreaturesCaptured && OnAllCreaturesCaptured != null)
				OnAllCreaturesCaptured();
		}
	}

	public void StartCreatureCaptureEvent() {
		if (IsCaptureActive)
			return;

		IsCaptureActive = true;

		// reset warning reminder
		_lastCaptureInGameTime = GameLogic.instance.playTime;

		if (OnStartCaptureEvent != null)
			OnStartCaptureEvent();

        // Show hidden research trapping related
        GameLogic.instance.ResearchManager.ShowHiddenResearch(new EResearch[] { EResearch.Trapper, EResearch.TrapperUpgrade });
    }

    /// <summary> Checks if we need to show the trapper warning to the player </summary>
    public void UpdateTrappingReminder() {
        // Fires when at least timeTillTrapperWarning of play time has passed since the last
        // capture or reminder. With an interval of 300, a last time of 100 and play time 400, it
        // fires and restarts the timer at 400, so it repeats every interval until all creatures
        // are captured.
        if (IsCaptureActive &&
            !AllCreaturesCaptured &&
            _lastCaptureInGameTime <= GameLogic.instance.playTime - GameLogic.instance.gameSettings.player.timeTillTrapperWarning) {
            _lastCaptureInGameTime = GameLogic.instance.playTime;
            
            // Play sound and show msg
            AL.SoundManager.SoundManager.instance.PlaySoundEffect(GameLogic.instance.gameSettings.player.TrapperWarningSound);
            MessageManager.instance.AddMessage(
                I2.Loc.ScriptLocalization.Get("Alerts/TrapperWarningHeader"),
                I2.Loc.ScriptLocalization.Get("Alerts/TrapperWarningBody"),
                GameLogic.instance.gameSettings.Structure(EStructure.Prison).icon
            );
        }
    }

    public void SaveGame(ISaveLoadContext ctx) {
        // The keys written here must match the ones LoadGame reads.
        ctx.Custom<bool>("IsCaptureActive", IsCaptureActive);
        ctx.Custom<int>("TotalCreatureCaptureCount", TotalCreatureCaptureCount);
        ctx.Custom<Dictionary<EEnemy, CreatureStats>>("_CreatureDictionary", _CreatureDictionary);
        ctx.Custom<int>("TotalCreatureCaptureGoal", TotalCreatureCaptureGoal);
    }
    public void LoadGame(ISaveLoadContext ctx) {
        IsCaptureActive = (bool)ctx.Custom("IsCaptureActive");
        TotalCreatureCaptureCount = (int)ctx.Custom("TotalCreatureCaptureCount");
        _CreatureDictionary = (Dictionary<EEnemy, CreatureStats>)ctx.Custom<Dictionary<EEnemy, CreatureStats>>("_CreatureDictionary", _CreatureDictionary);
        TotalCreatureCaptureGoal = (int)ctx.Custom("TotalCreatureCaptureGoal");
    }
    public void OnLoadFinished() {
        // The reminder time is not saved, so it restarts from the loaded play time.
        _lastCaptureInGameTime = GameLogic.instance.playTime;
    }

    #region Creature Stats

    [System.Serializable]
    class CreatureStats : ISaveLoad {
		[SerializeField] private EEnemy _CreatureType;
		[SerializeField] private int _goalNumber;

		private int _currentNumber;

		public EEnemy CreatureType {
			get { return _CreatureType; }
		}
		public int GoalNumber {
			get { return _goalNumber; }
		}
		public int CurrentNumber {
			get { return _currentNumber; }
			set { _currentNumber = value; }
		}

        public void SaveGame(ISaveLoadContext ctx) {
            ctx.Custom<EEnemy>("_CreatureType", _CreatureType);
            ctx.Custom<int>("_goalNumber", _goalNumber);
            ctx.Custom<int>("_currentNumber", _currentNumber);
        }
        public void LoadGame(ISaveLoadContext ctx) {
            _CreatureType = (EEnemy)ctx.Custom("_CreatureType");
            _goalNumber = (int)ctx.Custom("_goalNumber");
            _currentNumber = (int)ctx.Custom("_currentNumber");
        }
    }

    #endregion
}
