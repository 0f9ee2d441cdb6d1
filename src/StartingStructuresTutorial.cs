/*
 * Runs the starting-structures tutorial as a one-way state machine over TutorialState. Entering
 * each state unlocks structures, marks print entries and can show a guide. Structure and HQ events
 * then call AdvanceTutorial when the current state's condition is met. Init must come first;
 * StartTutorial then either begins at the first step, silently replays up to a state recorded by
 * LoadGame, or ends at once. _showTutorials turns off guides, messages and some hive effects
 * during silent catch-up. Reaching Completed removes the event handlers and marks the profile as
 * done.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;

public class StartingStructuresTutorial : ISaveLoad {
	public enum TutorialState {
		NotStarted,
		WaitHQLanded,
		WaitRelayPrinted,
		WaitRelayLanded,
		WaitPurifierPrinted,
		WaitPurifierLanded,
		WaitDrillerPrinted,
		WaitMiningMine,
		WaitProducingResidential,
		WaitOperationalTower,
		WaitForOperationalTechshroom,
		Completed
	}

	/// <summary>
	/// The setter fires OnTutorialStateChanged only on a real change. The increment in
	/// AdvanceTutorial goes through this setter, so each step raises the event.
	/// </summary>
	public TutorialState tutorialState {
		get { return _tutorialState; }
		private set { 
			if (_tutorialState != value) {
				_tutorialState = value;
				if (OnTutorialStateChanged != null)
				{
					OnTutorialStateChanged(_tutorialState);
				}
			} 
		}
	}

	public event Action<TutorialState> OnTutorialStateChanged;

	private GameLogic _gameLogic;
	private PlayerProfile _profile;
	private IHeadManager _iHeadManager;
	private HiveManager _hiveManager;
	private TutorialState _tutorialState;
	
	/// <summary>
	/// When false, every public entry point returns at once, and Init has already forced the state
	/// to Completed.
	/// </summary>
	private bool _tutorialEnabled = true;
	private bool _showTutorials = true;
	private bool _gameLoaded;
	/// <summary>
	/// Defaults to Completed, so a game flagged as loaded without a LoadGame call ends the tutorial
	/// in StartTutorial instead of replaying it.
	/// </summary>
	private TutorialState _loadedTutorialState = TutorialState.Completed;

	public void Init(bool GameLoading, GameLogic gameLogic, PlayerProfile profile, IHeadManager iHeadManager, HiveManager hiveManager, bool enableTutorial) {
		_gameLoaded = GameLoading;
		_gameLogic = gameLogic;
		_profile = profile;
		_iHeadManager = iHeadManager;
		_hiveManager = hiveManager;
		_tutorialEnabled = enableTutorial;

		// Advancing to Completed still runs each step's unlocks and TutorialDone, so the profile
		// flag is set and saved, with all guides hidden.
		if (!_tutorialEnabled) {
			_showTutorials = false;
			AdvanceTutorialUpTo(TutorialState.Completed);
		}
	}

	public void StartTutorial() {
		if (!_tutorialEnabled) {
			return;
		}
		if (!_profile.startingStructuresTutorialCompleted) {
			if (tutorialState == TutorialState.NotStarted) {
				// For a loaded game with a recorded state, the steps are replayed silently.
				// _gameLoaded is cleared so a later call starts fresh instead of replaying again.
				if (_gameLoaded && _loadedTutorialState > TutorialState.NotStarted) {
					_gameLoaded = false;
					if (_loadedTutorialState != TutorialState.Completed) {
						_showTutorials = false;
						AdvanceTutorialUpTo(_loadedTutorialState);
						// Guides are turned back on after catch-up so that later steps show their
						// UI normally.
						_showTutorials = true;
					} else {
						EndTutorial();
					}
				} else {
					// From NotStarted this enters WaitHQLanded, which sets up all event handlers.
					AdvanceTutorial();
				}
			}
		} else {
			EndTutorial();
		}
	}

	public void EndTutorial() {
		if (!_tutorialEnabled) {
			return;
		}
		// Forces completion without UI, then marks every printable entry as seen and sends one
		// change notice for all of them.
		if (tutorialState != TutorialState.Completed) {
			_showTutorials = false;
			AdvanceTutorialUpTo(TutorialState.Completed);
			foreach (var it in _gameLogic.player.structures.GetPrintableStructures()){
				it.uiPrintEntrySeen = true;
			}
			_gameLogic.player.structures.NotifyPrintableStructuresChangedForAll();
		}
	}
	
	public void ResetTutorial() {
		if (!_tutorialEnabled) {
			return;
		}
		// Only the profile flag is cleared and saved. The current state is left as it is, so the
		// change applies at the next StartTutorial.
		if (_profile.startingStructuresTutorialCompleted) {
			_profile.startingStructuresTutorialCompleted = false; 
			_profile.Save();
		}
	}

	public bool ShouldPrintFast(StructureSettings structureSettings) {
		// True only while the tutorial is running and the player owns none of this structure type.
		// For example, in WaitRelayPrinted with zero relays it is true, and after the first relay
		// it is false.
		return tutorialState != TutorialState.Completed && tutorialState != TutorialState.NotStarted && _gameLogic.player.structures.GetStructuresCount(structureSettings) < 1;
	}

	private void AdvanceTutorial() {
		if (tutorialState == TutorialState.Completed) {
			return;
		}
		// This relies on the enum's order. Each case runs the entry action of the state just
		// entered. WaitRelayLanded, WaitPurifierLanded and WaitMiningMine have no action and wait
		// only for their handlers.
		tutorialState++;
		switch (tutorialState) {
			case TutorialState.WaitHQLanded:
				WaitForHQLand();
				break;
			case TutorialState.WaitRelayPrinted:
				WaitForRelayPrinted();
				break;
			case TutorialState.WaitRelayLanded:
				break;
			case TutorialState.WaitPurifierPrinted:
				WaitForPurifierPrinted();
				break;
			case TutorialState.WaitPurifierLanded:
				break;
			case TutorialState.WaitDrillerPrinted:
				WaitForMine();
				break;
			case TutorialState.WaitMiningMine:
				break;
			case TutorialState.WaitProducingResidential:
				WaitForResidential();
				break;
			case TutorialState.WaitOperationalTower:
				WaitForTower();
				break;
			case TutorialState.WaitForOperationalTechshroom:
				WaitForTechshroom();
				break;
			case TutorialState.Completed:
				TutorialDone();
				break;
		}
	}

	private void AdvanceTutorialUpTo(TutorialState targetState) {
		if (tutorialState < targetState) {
			// The loop runs at most once per enum member and stops as soon as the state equals the
			// target.
			for (int i = 0; i < (Enum.GetValues(typeof(TutorialState)).Length) ; ++i) {
				AdvanceTutorial();
				if (tutorialState == targetState) {
					break;
				}
			}
		}
	}

	private void WaitForHQLand() {
		// Handlers are connected once, on the first step, and stay in place until TutorialDone
		// removes them.
		ConnectToEvents();

		if (_showTutorials) {
			_hiveManager.ForceNextPeaceTime(_hiveManager.aiHivesSettings.startTutorialPeaceTime);
		}

		var playerStructures = _gameLogic.player.structures;
		// An HQ that is already deployed, such as one from a loaded game, skips straight on to the
		// relay step.
		if (playerStructures.hq != null && playerStructures.hq.deployed) {
			AdvanceTutorial();
		}
	}

	private void WaitForRelayPrinted() {
		var gameSettings = _gameLogic.gameSettings;
		var playerStructures = _gameLogic.player.structures;
		playerStructures.UnlockStructure(gameSettings.Structure(EStructure.Relay));
		if (_showTutorials) {
			// The entry stays unseen unless the player already owns one, so a new unlock shows as
			// new. During silent catch-up the flag is not touched.
			playerStructures.GetPrintableStructure(EStructure.Relay).uiPrintEntrySeen = (playerStructures.StructuresCount(gameSettings.Structure(EStructure.Relay)) > 0);
		}
	}

	private void WaitForPurifierPrinted() {
		var gameSettings = _gameLogic.gameSettings;
		var playerStructures = _gameLogic.player.structures;
		// The previous step's entry is marked seen whether or not guides are shown.
		playerStructures.GetPrintableStructure(EStructure.Relay).uiPrintEntrySeen = true;
		playerStructures.UnlockStructure(gameSettings.Structure(EStructure.Purifier));
		if (_showTutorials) {
			playerStructures.GetPrintableStructure(EStructure.Purifier).uiPrintEntrySeen = (playerStructures.StructuresCount(gameSettings.Structure(EStructure.Purifier)) > 0);
			_iHeadManager.ShowPurifierGuide();
		}
	}

	private void WaitForMine() {
		var gameSettings = _gameLogic.gameSettings;
		var playerStructures = _gameLogic.player.structures;
		playerStructures.GetPrintableStructure(EStructure.Purifier).uiPrintEntrySeen = true;
		playerStructures.UnlockStructure(gameSettings.Structure(EStructure.Driller));
		if (_showTutorials) {
			playerStructures.GetPrintableStructure(EStructure.Driller).uiPrintEntrySeen = (playerStructures.StructuresCount(gameSettings.Structure(EStructure.Driller)) > 0);
			_iHeadManager.ShowDrillerGuide();
		}
	}

	private void WaitForResidential() {
		var gameSettings = _gameLogic.gameSettings;
		var playerStructures = _gameLogic.player.structures;
		playerStructures.GetPrintableStructure(EStructure.Driller).uiPrintEntrySeen = true;
		playerStructures.UnlockStructure(gameSettings.Structure(EStructure.Hydrator));
		playerStructures.UnlockStructure(gameSettings.Structure(EStructure.GrubHut));
		playerStructures.UnlockStructure(gameSettings.Structure(EStructure.Crib));
		if (_showTutorials) {
			playerStructures.GetPrintableStructure(EStructure.Hydrator).uiPrintEntrySeen = (playerStructures.StructuresCount(gameSettings.Structure(EStructure.Hydrator)) > 0);
			playerStructures.GetPrintableStructure(EStructure.GrubHut).uiPrintEntrySeen = (playerStructures.StructuresCount(gameSettings.Structure(EStructure.GrubHut)) > 0);
			playerStructures.GetPrintableStructure(EStructure.Crib).uiPrintEntrySeen = (playerStructures.StructuresCount(gameSettings.Structure(EStructure.Crib)) > 0);
			_iHeadManager.ShowResidentialTutorial();
		}
	}

	private void WaitForTower() {
		var gameSettings = _gameLogic.gameSettings;
		var playerStructures = _gameLogic.player.structures;
		playerStructures.GetPrintableStructure(EStructure.Hydrator).uiPrintEntrySeen = true;
		playerStructures.GetPrintableStructure(EStructure.GrubHut).uiPrintEntrySeen = true;
		playerStructures.GetPrintableStructure(EStructure.Crib).uiPrintEntrySeen = true;
		playerStructures.UnlockStructure(gameSettings.Structure(EStructure.Armory));
		playerStructures.UnlockStructure(gameSettings.Structure(EStructure.Blaster));
		// The peace timer is forced even during silent catch-up, while war is started only when
		// guides are shown.
		_hiveManager.ForceNextPeaceTime();
		if (_showTutorials) {
			playerStructures.GetPrintableStructure(EStructure.Armory).uiPrintEntrySeen = (playerStructures.StructuresCount(gameSettings.Structure(EStructure.Armory)) > 0);
			playerStructures.GetPrintableStructure(EStructure.Blaster).uiPrintEntrySeen = (playerStructures.StructuresCount(gameSettings.Structure(EStructure.Blaster)) > 0);
			_hiveManager.ForceStartWar();
			_iHeadManager.ShowArmoryTutorial();
		}
	}

	private void WaitForTechshroom() {
		var gameSettings = _gameLogic.gameSettings;
		var playerStructures = _gameLogic.player.structures;
		playerStructures.GetPrintableStructure(EStructure.Armory).uiPrintEntrySeen = true;
		playerStructures.GetPrintableStructure(EStructure.Blaster).uiPrintEntrySeen = true;
		playerStructures.UnlockStructure(gameSettings.Structure(EStructure.Techshroom));
		if (_showTutorials) {
			playerStructures.GetPrintableStructure(EStructure.Techshroom).uiPrintEntrySeen = (playerStructures.StructuresCount(gameSettings.Structure(EStructure.Techshroom)) > 0);
			_iHeadManager.ShowResearchTutorial();
		}
	}

	private void TutorialDone() {
		// Handlers are removed before the unlock set is rebuilt, so later structure events no
		// longer drive the tutorial.
		DisconnectFromEvents();

		var playerStructures = _gameLogic.player.structures;
		playerStructures.GetPrintableStructure(EStructure.Techshroom).uiPrintEntrySeen = true;
		playerStructures.InitUnlockedStructures();

		// The profile is saved only the first time the tutorial is completed.
		if (!_profile.startingStructuresTutorialCompleted) {
			_profile.startingStructuresTutorialCompleted = true;
			_profile.Save();
		}

		// The warning sound, message and objectives guide are skipped during silent completion.
		if (_showTutorials) {
			AL.SoundManager.SoundManager.instance.PlaySoundEffect(_gameLogic.gameSettings.player.PopulationWarningSound);
			MessageManager.instance.AddMessage(I2.Loc.ScriptLocalization.Get("Alerts/PopulationWarningHeader"),
		                                   I2.Loc.ScriptLocalization.Get("Alerts/PopulationWarningBody"), _gameLogic.gameSettings.Structure(EStructure.Crib).icon);
			_iHeadManager.ShowMissionObjectivesTutorial();
		}
	}

	private void ConnectToEvents() {
		var gameSettings = _gameLogic.gameSettings;
		var playerStructures = _gameLogic.player.structures;

		// hqChanged covers later HQs, and the add/remove events cover later structures. The loops
		// below cover structures that already exist.
		playerStructures.hqChanged += HQChanged_Handler;
		if (playerStructures.hq != null) {
			playerStructures.hq.OnLandAtDestinationChanged += OnLandAtDestinationChanged_HQ_Handler;
			playerStructures.hq.died += Died_Handler;
		}

		playerStructures.structuresStructureAdded += StructuresStructureAdded_Handler;
		playerStructures.structuresStructureRemoved += StructuresStructureRemoved_Handler;

		foreach (var it in playerStructures.Structures(gameSettings.Structure(EStructure.Driller))) {
			var mine = it as MineController;
			mine.OnIsMiningChanged += OnIsMiningChanged_Handler;	
		}

		foreach (var it in playerStructures.Structures(gameSettings.Structure(EStructure.Crib))) {
			var residential = it as ResidentialController;
			residential.populationProductionPerMinuteChanged += PopulationProductionPerMinuteChanged_Handler;
		}

		foreach (var it in playerStructures.Structures(gameSettings.Structure(EStructure.Blaster))) {
			it.isOperationalChanged += IsOperationalChanged_Blaster_Handler;
		}

		foreach (var it in playerStructures.Structures(gameSettings.Structure(EStructure.Techshroom))) {
			it.isOperationalChanged += IsOperationalChanged_Techshroom_Handler;
		}

		foreach (var it in playerStructures.Structures(gameSettings.Structure(EStructure.Relay))) {
			it.isOperationalChanged += IsOperationalChanged_Relay_Handler;
		}

		foreach (var it in playerStructures.Structures(gameSettings.Structure(EStructure.Purifier))) {
			it.isOperationalChanged += IsOperationalChanged_Purifier_Handler;
		}
	}

	private void DisconnectFromEvents() {
		var gameSettings = _gameLogic.gameSettings;
		var playerStructures = _gameLogic.player.structures;

		playerStructures.hqChanged -= HQChanged_Handler;
		if (playerStructures.hq != null) {
			playerStructures.hq.OnLandAtDestinationChanged -= OnLandAtDestinationChanged_HQ_Handler;
			playerStructures.hq.died -= Died_Handler;
		}

		playerStructures.structuresStructureAdded -= StructuresStructureAdded_Handler;
		playerStructures.structuresStructureRemoved -= StructuresStructureRemoved_Handler;

		foreach (var it in playerStructures.Structures(gameSettings.Structure(EStructure.Driller))) {
			var mine = it as MineController;
			mine.OnIsMiningChanged -= OnIsMiningChanged_Handler;	
		}
		
		foreach (var it in playerStructures.Structures(gameSettings.Structure(EStructure.Crib))) {
			var residential = it as ResidentialController;
			residential.populationProductionPerMinuteChanged -= PopulationProductionPerMinuteChanged_Handler;
		}

		foreach (var it in playerStructures.Structures(gameSettings.Structure(EStructure.Blaster))) {
			it.isOperationalChanged -= IsOperationalChanged_Blaster_Handler;
		}
		
		foreach (var it in playerStructures.Structures(gameSettings.Structure(EStructure.Techshroom))) {
			it.isOperationalChanged -= IsOperationalChanged_Techshroom_Handler;
		}

		foreach (var it in playerStructures.Structures(gameSettings.Structure(EStructure.Relay))) {
			it.isOperationalChanged -= IsOperationalChanged_Relay_Handler;
		}
		
		foreach (var it in playerStructures.Structures(gameSettings.Structure(EStructure.Purifier))) {
			it.isOperationalChanged -= IsOperationalChanged_Purifier_Handler;
		}
	}

	/// <summary>
	/// Connects a new HQ. Its handlers are removed again by Died_Handler.
	/// </summary>
	private void HQChanged_Handler(PlayerStructures playerStructures, HQController hq) {
		if (hq != null) {
			hq.OnLandAtDestinationChanged += OnLandAtDestinationChanged_HQ_Handler;
			hq.died += Died_Handler;
		}
	}
	
	private void OnLandAtDestinationChanged_HQ_Handler(StructureController hq, bool landed) {
		if (tutorialState == TutorialState.WaitHQLanded) {
			if (landed) {
				AdvanceTutorial();
			}
		}
	}

	/// <summary>
	/// Removes both HQ handlers from the dead HQ so it holds no reference back to this tutorial.
	/// </summary>
	private void Died_Handler(IHealth health) {
		var structureController = health as HQController;
		structureController.OnLandAtDestinationChanged -= OnLandAtDestinationChanged_HQ_Handler;
		structureController.died -= Died_Handler;
	}

	/// <summary>
	/// New structures of tracked types get their handlers connected before any step is advanced.
	/// Adding a Driller, Relay or Purifier also completes the matching "printed" step; for example,
	/// the first Relay in WaitRelayPrinted moves the state to WaitRelayLanded.
	/// </summary>
	private void StructuresStructureAdded_Handler(PlayerStructures playerStructure, System.Collections.Generic.IList<StructureController> structures, StructureController structure, int index) {
		if (structure.structureSettings.StructureType == EStructure.Driller) {
			var mine = structure as MineController;
			mine.OnIsMiningChanged += OnIsMiningChanged_Handler;
			if (tutorialState == TutorialState.WaitDrillerPrinted) {
				AdvanceTutorial();
			}
		}
		else if (structure.structureSettings.StructureType == EStructure.Crib) {
			var residential = structure as ResidentialController;
			residential.populationProductionPerMinuteChanged += PopulationProductionPerMinuteChanged_Handler;
		}
		else if (structure.structureSettings.StructureType == EStructure.Blaster) {
			structure.isOperationalChanged += IsOperationalChanged_Blaster_Handler;
		}
		else if (structure.structureSettings.StructureType == EStructure.Techshroom) {
			structure.isOperationalChanged += IsOperationalChanged_Techshroom_Handler;
		}
		else if (structure.structureSettings.StructureType == EStructure.Relay) {
			structure.isOperationalChanged += IsOperationalChanged_Relay_Handler;
			if (tutorialState == TutorialState.WaitRelayPrinted) {
				AdvanceTutorial();
			}
		}
		else if (structure.structureSettings.StructureType == EStructure.Purifier) {
			structure.isOperationalChanged += IsOperationalChanged_Purifier_Handler;
			if (tutorialState == TutorialState.WaitPurifierPrinted) {
				AdvanceTutorial();
			}
		}
	}
	
	/// <summary>
	/// Mirrors the add handler so removed structures no longer call back. Removal never changes the
	/// state.
	/// </summary>
	private void StructuresStructureRemoved_Handler(PlayerStructures playerStructure, System.Collections.Generic.IList<StructureController> structures, StructureController structure, int index) {
		if (structure.structureSettings.StructureType == EStructure.Driller) {
			var mine = structure as MineController;
			mine.OnIsMiningChanged -= OnIsMiningChanged_Handler;
		}
		else if (structure.structureSettings.StructureType == EStructure.Crib) {
			var residential = structure as ResidentialController;
			residential.populationProductionPerMinuteChanged -= PopulationProductionPerMinuteChanged_Handler;
		}
		else if (structure.structureSettings.StructureType == EStructure.Blaster) {
			structure.isOperationalChanged -= IsOperationalChanged_Blaster_Handler;
		}
		else if (structure.structureSettings.StructureType == EStructure.Techshroom) {
			structure.isOperationalChanged -= IsOperationalChanged_Techshroom_Handler;
		}
		else if (structure.structureSettings.StructureType == EStructure.Relay) {
			structure.isOperationalChanged -= IsOperationalChanged_Relay_Handler;
		}
		else if (structure.structureSettings.StructureType == EStructure.Purifier) {
			structure.isOperationalChanged -= IsOperationalChanged_Purifier_Handler;
		}
	}

	private void OnIsMiningChanged_Handler(MineController mine, bool isMining) {
		if (tutorialState == TutorialState.WaitMiningMine) {
			if (isMining) {
				AdvanceTutorial();
			}
		}
	}

	private void PopulationProductionPerMinuteChanged_Handler(ResidentialController residential, float production) {
		// A residential must report production above zero; a change to zero does not advance.
		if (tutorialState == TutorialState.WaitProducingResidential && production > 0f) {
			AdvanceTutorial();
		}
	}

	private void IsOperationalChanged_Blaster_Handler(StructureController structure, bool isOperational) {
		if (tutorialState == TutorialState.WaitOperationalTower) {
			if (isOperational) {
				AdvanceTutorial();
			}
		}
	}

	private void IsOperationalChanged_Techshroom_Handler(StructureController structure, bool isOperational) {
		if (tutorialState == TutorialState.WaitForOperationalTechshroom) {
			if (isOperational) {
				AdvanceTutorial();
			}
		}
	}

	/// <summary>
	/// The relay counts only when it is operational and far enough from the HQ. The limit is the
	/// smallest radius among the HQ's Health and Energy influences, times relayHQDistanceGuide. For
	/// example, radii 8 and 12 with a guide of 1.5 need a distance of at least 12.
	/// </summary>
	private void IsOperationalChanged_Relay_Handler(StructureController structure, bool isOperational) {
		if (tutorialState == TutorialState.WaitRelayLanded) {
			if (isOperational) {
				var gameLogic = GameLogic.instance;
				var hq = gameLogic.player.structures.hq;
				if (hq != null) {
					// If the HQ has no such influence, the limit stays at float.MaxValue times the
					// guide factor.
					float energy = float.MaxValue;
					foreach (var it in hq.influencesOut) {
						if (it.type == StructureInfluenceType.Health || it.type == StructureInfluenceType.Energy) {
							if (energy > it.radius) {
								energy = it.radius;
							}
						}
					}
					if (UnitLocator.Distance(structure.transform.position, hq.transform.position) >= energy * gameLogic.IHeadManager.relayHQDistanceGuide) {
						AdvanceTutorial();
					}
				}
			}
		}
	}

	/// <summary>
	/// The purifier counts only when some relay gives it energy and it is far enough from the HQ.
	/// Here the first Energy influence radius is used, not the smallest one. For example, radius 10
	/// with a guide of 1.2 needs a distance of at least 12.
	/// </summary>
	private void IsOperationalChanged_Purifier_Handler(StructureController structure, bool isOperational) {
		if (tutorialState == TutorialState.WaitPurifierLanded) {
			if (isOperational) {
				var gameLogic = GameLogic.instance;
				var hq = gameLogic.player.structures.hq;
				if (hq != null) {
					bool isInfluenced = false;
					
					foreach (var relayController in gameLogic.player.structures.Structures(gameLogic.gameSettings.Structure(EStructure.Relay))) {
						if (structure.IsInfluencedBy(StructureInfluenceType.Energy, relayController)) {
							isInfluenced = true;
							break;
						}
					}

					if (isInfluenced == true) {
						float energy = float.MaxValue;
						foreach (var it in hq.influencesOut) {
							if (it.type == StructureInfluenceType.Energy) {
								energy = it.radius;
								break;
							}
						}
						if (UnitLocator.Distance(structure.transform.position, hq.transform.position) >= energy * gameLogic.IHeadManager.purifierHQDistanceGuide) {
							AdvanceTutorial();
						}
					}
				}
			}
		}
	}

	public void SaveGame(ISaveLoadContext ctx) {
		// Stores the live state, so a save made during catch-up records wherever the replay has
		// reached.
		ctx.Custom("_tutorialState", tutorialState);
	}

	public void LoadGame(ISaveLoadContext ctx) {
		// Only records the state; StartTutorial applies it, and only when Init was given
		// GameLoading as true.
		_loadedTutorialState = (TutorialState)ctx.Custom("_tutorialState");
	}
}
