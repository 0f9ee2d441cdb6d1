/*
 * Provides the debug terminal commands that act on the SuperUser component on the same GameObject,
 * covering resources, population, game speed, cheats, hive state, unlocks, research, capture and
 * the selected unit. The terminal reaches each handler through the name-to-method table in
 * commands. Each handler checks the parameter count and keywords, parses any numbers, then calls
 * into SuperUser, its gameLogic or the currently selected unit. It reports back through the out
 * string and a Success or Error value. Name arguments follow one shared pattern: an "all" or
 * "none" keyword is checked first, then the text is resolved to one canonical name, and failed
 * matches print the valid names through PrintListWithAdditionalOptions.
 */
using System.Text;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Unity adds a SuperUser when this component is added in the editor, which Awake relies on when it
/// looks that component up.
/// </summary>
[RequireComponent(typeof(SuperUser))]
public class SuperUserTerminalCommands : TerminalCommands {
	/// <summary>
	/// Set once in Awake; every handler dereferences it without a null check, so commands must not
	/// run before Awake.
	/// </summary>
	private SuperUser superUser;

	/// <summary>
	/// A new array is built on every read. The terminal word does not always match the handler
	/// name: "printamp" runs Command_techCenter, "trapper" runs Command_prison and "volcano" runs
	/// Volcano_debug.
	/// </summary>
	public override IEnumerable<TerminalCommand> commands { get {
			return new TerminalCommand[] {
				new TerminalCommand("capture", Command_capture),
				new TerminalCommand("cheats", Command_cheats),
				new TerminalCommand("health", Command_health),
				new TerminalCommand("hives", Command_hives),
				new TerminalCommand("population", Command_population),
				new TerminalCommand("printamp", Command_techCenter),
				new TerminalCommand("research", Command_research),
				new TerminalCommand("resources", Command_resources),
				new TerminalCommand("speed", Command_speed),
				new TerminalCommand("trapper", Command_prison),
				new TerminalCommand("unlock", Command_unlock),
				new TerminalCommand("volcano", Volcano_debug)
			};
		} }

	/// <summary>
	/// Flags for the extra keywords listed after a name list. None and All are separate bits, so
	/// they can be combined (value 3), in which case "none" is listed before "all".
	/// NoAdditionalOptions is zero and suppresses the section entirely.
	/// </summary>
	[System.Flags]
	private enum EAdditionalOptions {
		NoAdditionalOptions = 0,
		None = 1 << 0,
		All = 1 << 1,
	}

	/// <summary>
	/// Used only by Command_cheats, so the keyword is parsed once and the parameter count can then
	/// be checked per kind of operation.
	/// </summary>
	private enum Operation {
		Switch,
		EnableDisable,
		Info,
	}

	/// <summary>
	/// Caches the required sibling SuperUser for all handlers.
	/// </summary>
	void Awake() {
		superUser = GetComponent<SuperUser>();
	}

	/// <summary>
	/// Expects a resource kind, an operation and three usable or four collectable numbers. Set
	/// replaces the resource values, while add and remove both go through Modify with the sign
	/// applied to every value.
	/// </summary>
	TerminalCommandReturnValue Command_resources(TerminalCommandHandlerUtils utils, TerminalCommand command, string[] parameters, out string outputOrError) {
		// Only checks that the two keywords can be read; the exact count depends on the resource
		// kind and is checked after it is known.
		if (parameters.Length < 2) {
			outputOrError = utils.Usage(command, "{0} (usable|collectable) (set|add|remove) <value> <value> <value> [<value>]");
			return TerminalCommandReturnValue.Error;
		}

		string resource = parameters[0];
		string operation = parameters[1];

		// Every accepted branch below assigns this, and any other word returns an error, so the
		// initial value is never what decides the outcome.
		bool usable = true;
		if (resource == "usable") {
			usable = true;
		} else if (resource == "collectable") {
			usable = false;
		} else {
			outputOrError = utils.ErrorWithUsage("Invalid resources!", command, "{0} (usable|collectable) (set|add|remove) <value> <value> <value> [<value>]");
			return TerminalCommandReturnValue.Error;
		}

		bool set = false;
		// Left at 1 for set, so "set" passes values through unchanged, including negative ones.
		float signFactor = 1f;
		if (operation == "set") {
			set = true;
		} else if (operation == "add") {
			signFactor = 1f;
		} else if (operation == "remove") {
			signFactor = -1f;
		} else {
			outputOrError = utils.ErrorWithUsage("Invalid operation!", command, "{0} (usable|collectable) (set|add|remove) <value> <value> <value> [<value>]");
			return TerminalCommandReturnValue.Error;
		}

		// Two keywords plus the values: usable needs 2 + 3 = 5 parameters and collectable needs 2
		// + 4 = 6. For example, "usable add 10 0 5" has exactly 5.
		if ((usable && parameters.Length != 5) || (!usable && parameters.Length != 6)) {
			outputOrError = utils.Usage(command, "{0} (usable|collectable) (set|add|remove) <value> <value> <value> [<value>]");
			return TerminalCommandReturnValue.Error;
		}
		int numValues = usable ? 3 : 4;
		float[] values = new float[numValues];
		// Values start at parameters[2]. A parse failure returns before any SuperUser call, so a
		// bad number leaves the resources untouched.
		for (int i = 0; i < values.Length; i++) {
			string value = parameters[2 + i];
			if (!float.TryParse(value, out values[i])) {
				outputOrError = utils.ErrorWithUsage(utils.ParseError<float>(value), command, "{0} (usable|collectable) (set|add|remove) <value> <value> <value> [<value>]");
				return TerminalCommandReturnValue.Error;
			}
			// Remove becomes a Modify with negated values. For example, "remove 5" yields -5, and
			// "remove -5" yields +5.
			values[i] *= signFactor;
		}

		if (usable) {
			// The constructor arguments follow the order in which the values were typed.
			UsableResources usableResources = new UsableResources(values[0], values[1], values[2]);
			if (set) {
				superUser.SetUsableResources(usableResources);
			} else {
				superUser.ModifyUsableResources(usableResources);
			}
		} else {
			CollectableResources collectableResources = new CollectableResources(values[0], values[1], values[2], values[3]);
			if (set) {
				superUser.SetCollectableResources(collectableResources);
			} else {
				superUser.ModifyCollectableResources(collectableResources);
			}
		}

		// A successful call returns no output text.
		outputOrError = null;
		return TerminalCommandReturnValue.Success;
	}

	/// <summary>
	/// Handles on/off (the master switch), enable/disable of one named cheat or of "all", and info
	/// (a checklist of the current flags).
	/// </summary>
	TerminalCommandReturnValue Command_cheats(TerminalCommandHandlerUtils utils, TerminalCommand command, string[] parameters, out string outputOrError) {
		// These names are used for fuzzy matching, for the usage text and for the error listing.
		// They must stay in sync with the string comparisons in the EnableDisable branch below.
		string[] cheats = {
			"can_print_all",
			"fast_portal_construction",
			"fast_print_time",
			"fast_research_time",
			"fast_missile_build_time",
			"full_wave_info",
			"unlimited_resources"
		};
		// The cheat list is joined with "\n\t", so each name appears on its own tab-indented line,
		// followed by a final "\tall" line.
		string usageString =
			"{0} info" + "\n" +
			"{0} (on|off)" + "\n" +
			"{0} (enable|disable) <function>" + "\n" +
			"" + "\n" +
			"function:" + "\n" +
			"\t" + string.Join("\n\t", cheats) + "\n" +
			"\t" + "all";

		if (parameters.Length < 1) {
			outputOrError = utils.Usage(command, usageString);
			return TerminalCommandReturnValue.Error;
		}
		string operation = parameters[0];

		// Every keyword branch below either assigns op or returns, so op is always set before the
		// switch.
		Operation op;
		bool set = false;
		bool enable = false;
		if (operation == "on") {
			op = Operation.Switch;
			set = true;
		} else if (operation == "off") {
			op = Operation.Switch;
			set = false;
		} else if (operation == "enable") {
			op = Operation.EnableDisable;
			enable = true;
		} else if (operation == "disable") {
			op = Operation.EnableDisable;
			enable = false;
		} else if (operation == "info") {
			op = Operation.Info;
		} else {
			outputOrError = utils.ErrorWithUsage("Invalid operation!", command, usageString);
			return TerminalCommandReturnValue.Error;
		}

		// Each branch checks the count itself, because on, off and info take one parameter while
		// enable and disable take two.
		switch (op) {
			case Operation.Switch: {
				if (parameters.Length != 1) {
					outputOrError = utils.Usage(command, usageString);
					return TerminalCommandReturnValue.Error;
				}
				// Only the master switch changes here; the individual cheat flags keep their
				// values across on and off.
				superUser.suEnabled = set;
				if (set) {
					outputOrError = "Cheats enabled!";
				} else {
					outputOrError = "Cheats disabled!";
				}
				break;
			}
			case Operation.EnableDisable: {
				if (parameters.Length != 2) {
					outputOrError = utils.Usage(command, usageString);
					return TerminalCommandReturnValue.Error;
				}
				string cheat = parameters[1];
				// The "all" keyword is tested case-insensitively before matching, so it never
				// reaches the fuzzy matcher. It sets all seven flags but leaves suEnabled
				// unchanged.
				if (utils.IgnoreCaseMatch(cheat, "all")) {
					superUser.canPrintAll = enable;
					superUser.fastPortalPartConstructionTime = enable;
					superUser.fastPrintTime = enable;
					superUser.fastResearchTime = enable;
					superUser.fastMissileBuildTime = enable;
					superUser.fullWaveInfo = enable;
					superUser.unlimitedResources = enable;
					outputOrError = "All cheats " + (!enable ? "disabled" : "enabled");
					return TerminalCommandReturnValue.Success;
				}
				{
					// Turns partial or differently cased input into one canonical cheat name. No
					// match prints the full list with "all", while several matches list the
					// candidates so the user can narrow the choice.
					string[] matches = utils.SingleIgnoreCaseMatchOrFuzzyMatch(cheats, cheat);
					if (matches.Length == 1) {
						cheat = matches[0];
					} else if (matches.Length == 0) {
						// The error text goes in first, and the list helper appends to it through
						// ref, so the list appears below the message.
						outputOrError = utils.Error("Invalid cheat!\n");
						PrintListWithAdditionalOptions(ref outputOrError, "Cheat names", cheats, EAdditionalOptions.All);
						return TerminalCommandReturnValue.Error;
					} else {
						outputOrError = utils.Error(utils.FormatMultipleMatches(matches));
						return TerminalCommandReturnValue.Error;
					}
				}
				// Compares exactly against the canonical names returned by the matcher. The final
				// else catches any name that has no branch here.
				if (cheat == "can_print_all") {
					superUser.canPrintAll = enable;
				} else if (cheat == "fast_portal_construction") {
					superUser.fastPortalPartConstructionTime = enable;
				} else if (cheat == "fast_print_time") {
					superUser.fastPrintTime = enable;
				} else if (cheat == "fast_research_time") {
					superUser.fastResearchTime = enable;
				} else if (cheat == "fast_missile_build_time") {
					superUser.fastMissileBuildTime = enable;
				} else if (cheat == "full_wave_info") {
					superUser.fullWaveInfo = enable;
				} else if (cheat == "unlimited_resources") {
					superUser.unlimitedResources = enable;
				} else {
					outputOrError = utils.ErrorWithUsage("Invalid cheat!", command, usageString);
					return TerminalCommandReturnValue.Error;
				}
				if (enable) {
					outputOrError = "Cheat " + cheat + " enabled!";
				} else {
					outputOrError = "Cheat " + cheat + " disabled!";
				}
				break;
			}
			case Operation.Info: {
				if (parameters.Length != 1) {
					outputOrError = utils.Usage(command, usageString);
					return TerminalCommandReturnValue.Error;
				}
				// Lists the flags in a fixed order that differs from the cheats array, with "[X]"
				// for enabled and "[ ]" for disabled.
				StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.AppendLine("Cheats " + (!superUser.suEnabled ? "OFF" : "ON"));
				stringBuilder.AppendLine((!superUser.canPrintAll ? "[ ]" : "[X]") + "    can_print_all");
				stringBuilder.AppendLine((!superUser.fastMissileBuildTime ? "[ ]" : "[X]") + "    fast_missile_build_time");
				stringBuilder.AppendLine((!superUser.fastPrintTime ? "[ ]" : "[X]") + "    fast_print_time");
				stringBuilder.AppendLine((!superUser.fastPortalPartConstructionTime ? "[ ]" : "[X]") + "    fast_portal_construction");
				stringBuilder.AppendLine((!superUser.fastResearchTime ? "[ ]" : "[X]") + "    fast_research_time");
				stringBuilder.AppendLine((!superUser.fullWaveInfo ? "[ ]" : "[X]") + "    full_wave_info");
				stringBuilder.AppendLine((!superUser.unlimitedResources ? "[ ]" : "[X]") + "    unlimited_resources");
				// Drops the last character that the final AppendLine added, so the output does not
				// end with a line break.
				stringBuilder.Remove(stringBuilder.Length - 1, 1);
				outputOrError = stringBuilder.ToString();
				break;
			}
			default: {
				outputOrError = utils.Usage(command, usageString);
				return TerminalCommandReturnValue.Error;
			}
		}

		// Reached by the on/off, enable/disable and info branches, which all break with a message
		// already in outputOrError.
		return TerminalCommandReturnValue.Success;
	}

	/// <summary>
	/// Reports the hive manager's state, forces war to start or stop, and queries or toggles AI
	/// hives. Each subcommand checks its own parameter count.
	/// </summary>
	TerminalCommandReturnValue Command_hives(TerminalCommandHandlerUtils utils, TerminalCommand command, string[] parameters, out string outputOrError) {
		if (parameters.Length < 1) {
			outputOrError = utils.Usage(command, "{0} state" + "\n" +
			"{0} war (start|stop)" + "\n" +
			"{0} ai [(enable|disable)]");
			return TerminalCommandReturnValue.Error;
		}

		string subcommand = parameters[0];

		// Maps the hive manager's state to lowercase text. Any state without a case here is
		// reported as "unknown".
		if (subcommand == "state") {
			if (parameters.Length != 1) {
				outputOrError = utils.Usage(command, "{0} state" + "\n" +
				"{0} war (start|stop)" + "\n" +
				"{0} ai [(enable|disable)]");
				return TerminalCommandReturnValue.Error;
			}
			// All cases assign outputOrError and break, then fall through to the Success return at
			// the end of the method.
			switch (superUser.gameLogic.hiveManager.state) {
				case HiveManager.State.Start:
				outputOrError = "start";
				break;
				case HiveManager.State.Peace:
				outputOrError = "peace";
				break;
				case HiveManager.State.War:
				outputOrError = "war";
				break;
				case HiveManager.State.FinalBattle:
				outputOrError = "final battle";
				break;
				default:
				outputOrError = "unknown";
				break;
			}
		} else if (subcommand == "war") {
			if (parameters.Length != 2) {
				outputOrError = utils.Usage(command, "{0} state" + "\n" +
				"{0} war (start|stop)" + "\n" +
				"{0} ai [(enable|disable)]");
				return TerminalCommandReturnValue.Error;
			}
			// Forcing war on or off is delegated entirely to HiveManager; no output is produced on
			// success.
			string operation = parameters[1];
			if (operation == "start") {
				superUser.gameLogic.hiveManager.ForceStartWar();
				outputOrError = null;
				return TerminalCommandReturnValue.Success;
			} else if (operation == "stop") {
				superUser.gameLogic.hiveManager.ForceStopWar();
				outputOrError = null;
				return TerminalCommandReturnValue.Success;
			} else {
				outputOrError = utils.Usage(command, "{0} state" + "\n" +
				"{0} war (start|stop)" + "\n" +
				"{0} ai [(enable|disable)]");
				return TerminalCommandReturnValue.Error;
			}
		} else if (subcommand == "ai") {
			// Accepts "ai" alone, which queries the current setting, or "ai" plus one word, which
			// sets it. More than two parameters is an error.
			if (parameters.Length > 2) {
				outputOrError = utils.Usage(command, "{0} state" + "\n" +
				"{0} war (start|stop)" + "\n" +
				"{0} ai [(enable|disable)]");
				return TerminalCommandReturnValue.Error;
			}
			if (parameters.Length == 1) {
				// The query path breaks out of the if-chain with text and reaches the Success
				// return at the end.
				outputOrError = !superUser.gameLogic.hiveManager.aiHivesEnabled ? "disabled" : "enabled";
			} else {
				string operation = parameters[1];
				if (operation == "enable") {
					superUser.gameLogic.hiveManager.aiHivesEnabled = true;
					outputOrError = null;
					return TerminalCommandReturnValue.Success;
				} else if (operation == "disable") {
					superUser.gameLogic.hiveManager.aiHivesEnabled = false;
					outputOrError = null;
					return TerminalCommandReturnValue.Success;
				} else {
					outputOrError = utils.Usage(command, "{0} state" + "\n" +
					"{0} war (start|stop)" + "\n" +
					"{0} ai [(enable|disable)]");
					return TerminalCommandReturnValue.Error;
				}
			}
		} else {
			outputOrError = utils.ErrorWithUsage("Invalid subcommand!", command, "{0} state" + "\n" +
			"{0} war (start|stop)" + "\n" +
			"{0} ai [(enable|disable)]");
			return TerminalCommandReturnValue.Error;
		}
		// Reached only by the state path and the ai query path, both of which have already set
		// output text.
		return TerminalCommandReturnValue.Success;
	}

	/// <summary>
	/// Takes exactly an operation and an integer. Set replaces the population, while add and remove
	/// pass a signed amount to ModifyPopulation.
	/// </summary>
	TerminalCommandReturnValue Command_population(TerminalCommandHandlerUtils utils, TerminalCommand command, string[] parameters, out string outputOrError) {
		if (parameters.Length != 2) {
			outputOrError = utils.Usage(command, "{0} (set|add|remove) <value>");
			return TerminalCommandReturnValue.Error;
		}

		string operation = parameters[0];

		bool set = false;
		// Left at +1 for set, so "set -4" passes -4 straight to SetPopulation.
		int signFactor = 1;
		if (operation == "set") {
			set = true;
		} else if (operation == "add") {
			signFactor = +1;
		} else if (operation == "remove") {
			signFactor = -1;
		} else {
			outputOrError = utils.ErrorWithUsage("Invalid operation!", command, "{0} (set|add|remove) <value>");
			return TerminalCommandReturnValue.Error;
		}

		string valueString = parameters[1];

		int value = 0;
		// int.TryParse rejects decimals such as "2.5" and values outside the int range.
		if (!int.TryParse(valueString, out value)) {
			outputOrError = utils.ErrorWithUsage(utils.ParseError<int>(valueString), command, "{0} (set|add|remove) <value>");
			return TerminalCommandReturnValue.Error;
		}
		// For example, "remove 3" sends -3 to ModifyPopulation and "add 3" sends +3.
		value *= signFactor;

		if (set) {
			superUser.SetPopulation(value);
		} else {
			superUser.ModifyPopulation(value);
		}

		outputOrError = null;
		return TerminalCommandReturnValue.Success;
	}

	/// <summary>
	/// Takes a single float and hands it to SetGameSpeed. Only negative values are rejected here,
	/// so 0 is accepted.
	/// </summary>
	TerminalCommandReturnValue Command_speed(TerminalCommandHandlerUtils utils, TerminalCommand command, string[] parameters, out string outputOrError) {
		if (parameters.Length != 1) {
			outputOrError = utils.Usage(command, "{0} <value>");
			return TerminalCommandReturnValue.Error;
		}

		string valueString = parameters[0];

		float value = 0f;
		if (!float.TryParse(valueString, out value)) {
			outputOrError = utils.ErrorWithUsage(utils.ParseError<float>(valueString), command, "{0} <value>");
			return TerminalCommandReturnValue.Error;
		}

		// The check runs after parsing, so "-1" parses successfully and is then refused with its
		// own message.
		if (value < 0f) {
			outputOrError = "Value must not be negative!";
			return TerminalCommandReturnValue.Error;
		}

		superUser.SetGameSpeed(value);

		outputOrError = null;
		return TerminalCommandReturnValue.Success;
	}

	/// <summary>
	/// For structure, tower_upgrade and enemy the same shape applies: with no name the command
	/// lists the valid names, "all" unlocks every entry, and otherwise the name is resolved and
	/// unlocked.
	/// </summary>
	TerminalCommandReturnValue Command_unlock(TerminalCommandHandlerUtils utils, TerminalCommand command, string[] parameters, out string outputOrError) {
		if (parameters.Length < 1) {
			outputOrError = utils.Usage(command,
			"{0} structure [<structure_name>]" + "\n" +
			"{0} tower_upgrade [<tower_name>]" + "\n" +
			"{0} enemy [<enemy_name>]");
			return TerminalCommandReturnValue.Error;
		}
		if (parameters[0] == "structure") {
			// Listing the names with no name given counts as a successful query, not a usage
			// error.
			if (parameters.Length == 1) {
				outputOrError = string.Empty;
				PrintStructureNames(ref outputOrError, EAdditionalOptions.All);
				return TerminalCommandReturnValue.Success;
			} else if (parameters.Length == 2) {
				string structureName = parameters[1];
				// "all" is tested case-insensitively before matching and unlocks every structure
				// from gameSettings, one call each.
				if (utils.IgnoreCaseMatch(structureName, "all")) {
					foreach (StructureSettings structureSettings in superUser.gameLogic.gameSettings.Structures()) {
						superUser.UnlockStructure(structureSettings);
					}
					outputOrError = null;
					return TerminalCommandReturnValue.Success;
				}
				{
					// Resolves partial input against the configured structure names. No match
					// prints the list, while several matches print the candidates.
					string[] matches = utils.SingleIgnoreCaseMatchOrFuzzyMatch(superUser.gameLogic.gameSettings.StructureNames(), structureName);
					if (matches.Length == 1) {
						structureName = matches[0];
					} else if (matches.Length == 0) {
						outputOrError = utils.Error("Invalid structure name!\n");
						PrintStructureNames(ref outputOrError, EAdditionalOptions.All);
						return TerminalCommandReturnValue.Error;
					} else {
						outputOrError = utils.Error(utils.FormatMultipleMatches(matches));
						return TerminalCommandReturnValue.Error;
					}
				}
				// The lookup uses the resolved canonical name, and a null result is still handled
				// as an invalid name below.
				StructureSettings settings = superUser.gameLogic.gameSettings.Structure(structureName);
				if (settings != null) {
					superUser.UnlockStructure(settings);
					outputOrError = null;
					return TerminalCommandReturnValue.Success;
				}
				outputOrError = utils.Error("Invalid structure name!\n");
				PrintStructureNames(ref outputOrError, EAdditionalOptions.All);
				return TerminalCommandReturnValue.Error;
			}
		} else if (parameters[0] == "tower_upgrade") {
			if (parameters.Length == 1) {
				outputOrError = string.Empty;
				PrintTowerNames(ref outputOrError, EAdditionalOptions.All);
				return TerminalCommandReturnValue.Success;
			} else if (parameters.Length == 2) {
				// Same pattern as the structure branch, using tower names and UnlockTowerUpgrade.
				string towerName = parameters[1];
				if (utils.IgnoreCaseMatch(towerName, "all")) {
					foreach (TowerSettings towerSettings in superUser.gameLogic.gameSettings.Towers()) {
						superUser.UnlockTowerUpgrade(towerSettings);
					}
					outputOrError = null;
					return TerminalCommandReturnValue.Success;
				}
				{
					string[] matches = utils.SingleIgnoreCaseMatchOrFuzzyMatch(superUser.gameLogic.gameSettings.TowerNames(), towerName);
					if (matches.Length == 1) {
						towerName = matches[0];
					} else if (matches.Length == 0) {
						outputOrError = utils.Error("Invalid tower name!\n");
						PrintTowerNames(ref outputOrError, EAdditionalOptions.All);
						return TerminalCommandReturnValue.Error;
					} else {
						outputOrError = utils.Error(utils.FormatMultipleMatches(matches));
						return TerminalCommandReturnValue.Error;
					}
				}
				TowerSettings settings = superUser.gameLogic.gameSettings.Tower(towerName);
				if (settings != null) {
					superUser.UnlockTowerUpgrade(settings);
					outputOrError = null;
					return TerminalCommandReturnValue.Success;
				}
				outputOrError = utils.Error("Invalid tower name!\n");
				PrintTowerNames(ref outputOrError, EAdditionalOptions.All);
				return TerminalCommandReturnValue.Error;
			}
		} else if (parameters[0] == "enemy") {
			if (parameters.Length == 1) {
				outputOrError = string.Empty;
				PrintEnemyNames(ref outputOrError, EAdditionalOptions.All);
				return TerminalCommandReturnValue.Success;
			} else if (parameters.Length == 2) {
				// Same pattern as the structure branch, using enemy names and UnlockEnemy.
				string enemyName = parameters[1];
				if (utils.IgnoreCaseMatch(enemyName, "all")) {
					foreach (EnemySettings enemySettings in superUser.gameLogic.gameSettings.Enemies()) {
						superUser.UnlockEnemy(enemySettings);
					}
					outputOrError = null;
					return TerminalCommandReturnValue.Success;
				}
				{
					string[] matches = utils.SingleIgnoreCaseMatchOrFuzzyMatch(superUser.gameLogic.gameSettings.EnemyNames(), enemyName);
					if (matches.Length == 1) {
						enemyName = matches[0];
					} else if (matches.Length == 0) {
						outputOrError = utils.Error("Invalid enemy name!\n");
						PrintEnemyNames(ref outputOrError, EAdditionalOptions.All);
						return TerminalCommandReturnValue.Error;
					} else {
						outputOrError = utils.Error(utils.FormatMultipleMatches(matches));
						return TerminalCommandReturnValue.Error;
					}
				}
				EnemySettings settings = superUser.gameLogic.gameSettings.Enemy(enemyName);
				if (settings != null) {
					superUser.UnlockEnemy(settings);
					outputOrError = null;
					return TerminalCommandReturnValue.Success;
				}
				outputOrError = utils.Error("Invalid enemy name!\n");
				PrintEnemyNames(ref outputOrError, EAdditionalOptions.All);
				return TerminalCommandReturnValue.Error;
			}
		} else {
			outputOrError = utils.ErrorWithUsage("Invalid subcommand!", command,
			"{0} structure [<structure_name>]" + "\n" +
			"{0} tower_upgrade [<tower_name>]" + "\n" +
			"{0} enemy [<enemy_name>]");
			return TerminalCommandReturnValue.Error;
		}

		// Reached when the subcommand is valid but more than two parameters were given.
		outputOrError = utils.Usage(command,
		"{0} structure [<structure_name>]" + "\n" +
		"{0} tower_upgrade [<tower_name>]" + "\n" +
		"{0} enemy [<enemy_name>]");
		return TerminalCommandReturnValue.Error;
	}

	/// <summary>
	/// The selection check comes before the parameter check, so even the bare command fails when no
	/// printamp is selected.
	/// </summary>
	TerminalCommandReturnValue Command_techCenter(TerminalCommandHandlerUtils utils, TerminalCommand command, string[] parameters, out string outputOrError) {
		if ((superUser.ui == null) || !(superUser.ui.selectedUnit is TechCenterController)) {
			outputOrError = utils.ErrorWithUsage("Printamp not selected!", command, "{0} deploy [<amplification_name>]");
			return TerminalCommandReturnValue.Error;
		}
		// The type test above guarantees this cast is not null.
		TechCenterController techCenterController = superUser.ui.selectedUnit as TechCenterController;
		if (parameters.Length < 1) {
			outputOrError = utils.Usage(command, "{0} deploy [<amplification_name>]");
			return TerminalCommandReturnValue.Error;
		}
		if (parameters[0] == "deploy") {
			if (parameters.Length == 1) {
				outputOrError = string.Empty;
				// Lists the amplifications from the selected controller's subsettings, with no
				// extra keywords.
				PrintAmplificationNames(techCenterController.techCenterSubsettings, ref outputOrError, EAdditionalOptions.NoAdditionalOptions);
				return TerminalCommandReturnValue.Success;
			} else if (parameters.Length == 2) {
				// An amplification that is already deploying or deployed is reported as Success
				// with an informational message, not as an Error.
				if (techCenterController.DeployState != TechCenterController.EDeployState.NotDeployed) {
					outputOrError = "Printamp amplification is deploying or is already deployed.";
					return TerminalCommandReturnValue.Success;
				}
				string amplificationName = parameters[1];
				{
					// The candidates are the enum names minus None, so None can never be chosen.
					// Because the names come from the enum rather than the subsettings, a matched
					// name may have no data, which is checked below.
					string[] matches = utils.SingleIgnoreCaseMatchOrFuzzyMatch(System.Enum.GetNames(typeof(ETechCenterAmplification)).Where(x => x != ETechCenterAmplification.None.ToString()), amplificationName);
					if (matches.Length == 1) {
						amplificationName = matches[0];
					} else if (matches.Length == 0) {
						outputOrError = utils.Error("Invalid amplification name!\n");
						PrintAmplificationNames(techCenterController.techCenterSubsettings, ref outputOrError, EAdditionalOptions.NoAdditionalOptions);
						return TerminalCommandReturnValue.Error;
					} else {
						outputOrError = utils.Error(utils.FormatMultipleMatches(matches));
						return TerminalCommandReturnValue.Error;
					}
				}
				ETechCenterAmplification amplification = ETechCenterAmplification.None;
				// The matched name is an enum member name, so Parse should succeed; the catch
				// reports any failure as an invalid name instead of throwing.
				try {
					amplification = (ETechCenterAmplification)System.Enum.Parse(typeof(ETechCenterAmplification), amplificationName);
				} catch {
					outputOrError = utils.Error("Invalid amplification name!\n");
					PrintAmplificationNames(techCenterController.techCenterSubsettings, ref outputOrError, EAdditionalOptions.NoAdditionalOptions);
					return TerminalCommandReturnValue.Error;
				}
				// A null result means the selected printamp has no data for this amplification,
				// which is reported like an unknown name.
				TechCenterAmplificationData settings = techCenterController.techCenterSubsettings.GetAmplificationData(amplification);
				if (settings == null) {
					outputOrError = utils.Error("Invalid amplification name!\n");
					PrintAmplificationNames(techCenterController.techCenterSubsettings, ref outputOrError, EAdditionalOptions.NoAdditionalOptions);
					return TerminalCommandReturnValue.Error;
				}
				// Like the deploy-state check, a refusal here returns Success with a message
				// rather than an Error.
				if (!techCenterController.CanStartDeploying(amplification)) {
					outputOrError = "Printamp cannot deploy amplification in its current state.";
					return TerminalCommandReturnValue.Success;
				}
				techCenterController.StartDeploying(amplification);
				outputOrError = null;
				return TerminalCommandReturnValue.Success;
			}
		} else {
			outputOrError = utils.ErrorWithUsage("Invalid subcommand!", command, "{0} deploy [<amplification_name>]");
			return TerminalCommandReturnValue.Error;
		}

		// Reached when "deploy" is followed by more than one parameter.
		outputOrError = utils.Usage(command, "{0} deploy [<amplification_name>]");
		return TerminalCommandReturnValue.Error;
	}

	/// <summary>
	/// Runs as "trapper" and needs a selected PrisonController. It lists enemy names, clears the
	/// target with "none", or sets the target to a resolved enemy.
	/// </summary>
	TerminalCommandReturnValue Command_prison(TerminalCommandHandlerUtils utils, TerminalCommand command, string[] parameters, out string outputOrError) {
		if ((superUser.ui == null) || !(superUser.ui.selectedUnit is PrisonController)) {
			outputOrError = utils.ErrorWithUsage("Prison not selected!", command, "{0} target [<enemy_name>]");
			return TerminalCommandReturnValue.Error;
		}
		PrisonController prisonController = superUser.ui.selectedUnit as PrisonController;
		if (parameters.Length < 1) {
			outputOrError = utils.Usage(command, "{0} target [<enemy_name>]");
			return TerminalCommandReturnValue.Error;
		}
		if (parameters[0] == "target") {
			if (parameters.Length == 1) {
				outputOrError = string.Empty;
				// Passes the None option so the listing shows "none" as an extra choice, matching
				// the keyword handled below.
				PrintEnemyNames(ref outputOrError, EAdditionalOptions.None);
				return TerminalCommandReturnValue.Success;
			} else if (parameters.Length == 2) {
				string enemyName = parameters[1];
				// "none" is tested case-insensitively before matching and clears the target by
				// passing null. A false return from TargetEnemy is reported as an error.
				if (utils.IgnoreCaseMatch(enemyName, "none")) {
					if (prisonController.TargetEnemy(null)) {
						outputOrError = null;
						return TerminalCommandReturnValue.Success;
					}
					outputOrError = utils.Error("Could not unset enemy to target!\n");
					return TerminalCommandReturnValue.Error;
				}

				{
					string[] matches = utils.SingleIgnoreCaseMatchOrFuzzyMatch(superUser.gameLogic.gameSettings.EnemyNames(), enemyName);
					if (matches.Length == 1) {
						enemyName = matches[0];
					} else if (matches.Length == 0) {
						outputOrError = utils.Error("Invalid enemy name!\n");
						PrintEnemyNames(ref outputOrError, EAdditionalOptions.None);
						return TerminalCommandReturnValue.Error;
					} else {
						outputOrError = utils.Error(utils.FormatMultipleMatches(matches));
						return TerminalCommandReturnValue.Error;
					}
				}
				EnemySettings settings = superUser.gameLogic.gameSettings.Enemy(enemyName);
				if (settings != null) {
					// Eligibility is checked before targeting, so a refusal gives a specific
					// message instead of the generic one below.
					if (!prisonController.CanTargetEnemy(settings)) {
						outputOrError = utils.Error("Prison cannot target enemy. Is it not upgraded?\n");
						return TerminalCommandReturnValue.Error;
					}
					if (prisonController.TargetEnemy(settings)) {
						outputOrError = null;
						return TerminalCommandReturnValue.Success;
					}
					outputOrError = utils.Error("Could not set enemy to target!\n");
					return TerminalCommandReturnValue.Error;
				}
				outputOrError = utils.Error("Invalid enemy name!\n");
				PrintEnemyNames(ref outputOrError, EAdditionalOptions.None);
				return TerminalCommandReturnValue.Error;
			}
		} else {
			outputOrError = utils.ErrorWithUsage("Invalid subcommand!", command, "{0} target [<enemy_name>]");
			return TerminalCommandReturnValue.Error;
		}

		// Reached when "target" is followed by more than one parameter.
		outputOrError = utils.Usage(command, "{0} target [<enemy_name>]");
		return TerminalCommandReturnValue.Error;
	}

	/// <summary>
	/// Works on any selected unit that implements IHealth. Every branch ends with either an early
	/// return or the shared Success with null output at the bottom.
	/// </summary>
	TerminalCommandReturnValue Command_health(TerminalCommandHandlerUtils utils, TerminalCommand command, string[] parameters, out string outputOrError) {
		if ((superUser.ui == null) || !(superUser.ui.selectedUnit is IHealth)) {
			outputOrError = utils.ErrorWithUsage("Unit with health not selected!", command,
			"{0} set <value>" + "\n" +
			"{0} heal <value>" + "\n" +
			"{0} damage <value>" + "\n" +
			"{0} invulnerable [(true|false)]" + "\n" +
			"{0} fill" + "\n" +
			"{0} kill");
			return TerminalCommandReturnValue.Error;
		}
		IHealth selectedHealth = superUser.ui.selectedUnit as IHealth;
		if (parameters.Length < 1) {
			outputOrError = utils.Usage(command,
			"{0} set <value>" + "\n" +
			"{0} heal <value>" + "\n" +
			"{0} damage <value>" + "\n" +
			"{0} invulnerable [(true|false)]" + "\n" +
			"{0} fill" + "\n" +
			"{0} kill");
			return TerminalCommandReturnValue.Error;
		}
		if (parameters[0] == "fill") {
			if (parameters.Length != 1) {
				outputOrError = utils.Usage(command,
				"{0} set <value>" + "\n" +
				"{0} heal <value>" + "\n" +
				"{0} damage <value>" + "\n" +
				"{0} invulnerable [(true|false)]" + "\n" +
				"{0} fill" + "\n" +
				"{0} kill");
				return TerminalCommandReturnValue.Error;
			}
			// Fill heals by the unit's maximum health amount instead of setting the value
			// directly.
			selectedHealth.Heal(selectedHealth.MaxHealthValue());
		} else if (parameters[0] == "kill") {
			if (parameters.Length != 1) {
				outputOrError = utils.Usage(command,
				"{0} set <value>" + "\n" +
				"{0} heal <value>" + "\n" +
				"{0} damage <value>" + "\n" +
				"{0} invulnerable [(true|false)]" + "\n" +
				"{0} fill" + "\n" +
				"{0} kill");
				return TerminalCommandReturnValue.Error;
			}
			// Kill applies damage equal to the current health, with a null second argument.
			selectedHealth.Damage(selectedHealth.HealthValue(), null);
		} else if (parameters[0] == "invulnerable") {
			// With no value this reports the current flag as "true" or "false" and changes
			// nothing.
			if (parameters.Length == 1) {
				outputOrError = !selectedHealth.isInvulnerable ? "false" : "true";
				return TerminalCommandReturnValue.Success;
			} else if (parameters.Length == 2) {
				string invulnerableString = parameters[1];
				bool invulnerable = false;
				// bool.TryParse accepts "true" or "false" in any letter case, but not "1" or "0".
				if (!bool.TryParse(invulnerableString, out invulnerable)) {
					outputOrError = utils.ErrorWithUsage(utils.ParseError<bool>(invulnerableString), command,
					"{0} set <value>" + "\n" +
					"{0} heal <value>" + "\n" +
					"{0} damage <value>" + "\n" +
					"{0} invulnerable [(true|false)]" + "\n" +
					"{0} fill" + "\n" +
					"{0} kill");
					return TerminalCommandReturnValue.Error;
				}
				// Falls through to the shared Success return with null output.
				selectedHealth.isInvulnerable = invulnerable;
			} else {
				outputOrError = utils.Usage(command,
				"{0} set <value>" + "\n" +
				"{0} heal <value>" + "\n" +
				"{0} damage <value>" + "\n" +
				"{0} invulnerable [(true|false)]" + "\n" +
				"{0} fill" + "\n" +
				"{0} kill");
				return TerminalCommandReturnValue.Error;
			}
		} else if (parameters[0] == "heal") {
			if (parameters.Length != 2) {
				outputOrError = utils.Usage(command,
				"{0} set <value>" + "\n" +
				"{0} heal <value>" + "\n" +
				"{0} damage <value>" + "\n" +
				"{0} invulnerable [(true|false)]" + "\n" +
				"{0} fill" + "\n" +
				"{0} kill");
				return TerminalCommandReturnValue.Error;
			}
			string healString = parameters[1];
			float heal = 0f;
			if (!float.TryParse(healString, out heal)) {
				outputOrError = utils.ErrorWithUsage(utils.ParseError<float>(healString), command,
				"{0} set <value>" + "\n" +
				"{0} heal <value>" + "\n" +
				"{0} damage <value>" + "\n" +
				"{0} invulnerable [(true|false)]" + "\n" +
				"{0} fill" + "\n" +
				"{0} kill");
				return TerminalCommandReturnValue.Error;
			}
			// The amount is passed through unchecked, so negative or zero values reach Heal as
			// typed.
			selectedHealth.Heal(heal);
		} else if (parameters[0] == "damage") {
			if (parameters.Length != 2) {
				outputOrError = utils.Usage(command,
				"{0} set <value>" + "\n" +
				"{0} heal <value>" + "\n" +
				"{0} damage <value>" + "\n" +
				"{0} invulnerable [(true|false)]" + "\n" +
				"{0} fill" + "\n" +
				"{0} kill");
				return TerminalCommandReturnValue.Error;
			}
			string damageString = parameters[1];
			float damage = 0f;
			if (!float.TryParse(damageString, out damage)) {
				outputOrError = utils.ErrorWithUsage(utils.ParseError<float>(damageString), command,
				"{0} set <value>" + "\n" +
				"{0} heal <value>" + "\n" +
				"{0} damage <value>" + "\n" +
				"{0} invulnerable [(true|false)]" + "\n" +
				"{0} fill" + "\n" +
				"{0} kill");
				return TerminalCommandReturnValue.Error;
			}
			// The amount is passed through unchecked, with the same null second argument as kill.
			selectedHealth.Damage(damage, null);
		} else if (parameters[0] == "set") {
			if (parameters.Length != 2) {
				outputOrError = utils.Usage(command,
				"{0} set <value>" + "\n" +
				"{0} heal <value>" + "\n" +
				"{0} damage <value>" + "\n" +
				"{0} invulnerable [(true|false)]" + "\n" +
				"{0} fill" + "\n" +
				"{0} kill");
				return TerminalCommandReturnValue.Error;
			}
			string valueString = parameters[1];
			float value = 0f;
			if (!float.TryParse(valueString, out value)) {
				outputOrError = utils.ErrorWithUsage(utils.ParseError<float>(valueString), command,
				"{0} set <value>" + "\n" +
				"{0} heal <value>" + "\n" +
				"{0} damage <value>" + "\n" +
				"{0} invulnerable [(true|false)]" + "\n" +
				"{0} fill" + "\n" +
				"{0} kill");
				return TerminalCommandReturnValue.Error;
			}
			// Sets the health value directly instead of healing or damaging by a difference.
			selectedHealth.SetHealthValue(value);
		} else {
			outputOrError = utils.ErrorWithUsage("Invalid subcommand!", command,
			"{0} set <value>" + "\n" +
			"{0} heal <value>" + "\n" +
			"{0} damage <value>" + "\n" +
			"{0} invulnerable [(true|false)]" + "\n" +
			"{0} fill" + "\n" +
			"{0} kill");
			return TerminalCommandReturnValue.Error;
		}

		outputOrError = null;
		return TerminalCommandReturnValue.Success;
	}

	/// <summary>
	/// Takes exactly "on" or "off" and switches the volcano's testing mode through SetTesting.
	/// </summary>
	TerminalCommandReturnValue Volcano_debug(TerminalCommandHandlerUtils utils, TerminalCommand command, string[] parameters, out string outputOrError) {
		if (parameters.Length != 1) {
			outputOrError = utils.Usage(command, "{0} (on|off)");
			return TerminalCommandReturnValue.Error;
		}

		string subcommand = parameters[0];
		if (subcommand == "on") {
			superUser.gameLogic.Volcano.SetTesting(true);
			outputOrError = null;
			return TerminalCommandReturnValue.Success;
		} else if (subcommand == "off") {
			superUser.gameLogic.Volcano.SetTesting(false);
			outputOrError = null;
			return TerminalCommandReturnValue.Success;
		} else {
			outputOrError = utils.ErrorWithUsage("Invalid subcommand!", command, "{0} (on|off)");
			return TerminalCommandReturnValue.Error;
		}
	}

	/// <summary>
	/// Accepts only the single keyword "all" and forwards it to ForceAllCreaturesCaptured.
	/// </summary>
	TerminalCommandReturnValue Command_capture(TerminalCommandHandlerUtils utils, TerminalCommand command, string[] parameters, out string outputOrError) {
		if (parameters.Length != 1) {
			outputOrError = utils.Usage(command, "{0} all");
			return TerminalCommandReturnValue.Error;
		}

		if (parameters[0] == "all") {
			superUser.ForceAllCreaturesCaptured();
			outputOrError = null;
			return TerminalCommandReturnValue.Success;
		} else {
			outputOrError = utils.ErrorWithUsage("Invalid operation!", command, "{0} all");
			return TerminalCommandReturnValue.Error;
		}
	}

	/// <summary>
	/// Accepts only the single keyword "all" and forwards it to ResearchAll.
	/// </summary>
	TerminalCommandReturnValue Command_research(TerminalCommandHandlerUtils utils, TerminalCommand command, string[] parameters, out string outputOrError) {
		if (parameters.Length != 1) {
			outputOrError = utils.Usage(command, "{0} all");
			return TerminalCommandReturnValue.Error;
		}

		if (parameters[0] == "all") {
			superUser.ResearchAll();
			outputOrError = null;
			return TerminalCommandReturnValue.Success;
		} else {
			outputOrError = utils.ErrorWithUsage("Invalid operation!", command, "{0} all");
			return TerminalCommandReturnValue.Error;
		}
	}

	/// <summary>
	/// Appends to the existing text through ref, so callers can put an error message first. It
	/// writes the heading, one tab-indented line per item, then an "Additional options" section for
	/// the set flags. For example, options All adds "Additional options:\n\tall\n".
	/// </summary>
	void PrintListWithAdditionalOptions<T>(ref string outputOrError, string heading, System.Collections.Generic.IEnumerable<T> nameList, EAdditionalOptions options) {
		outputOrError += heading + ":\n";
		foreach (T name in nameList) {
			// Items are turned into text by string concatenation, so enum values appear as their
			// names.
			outputOrError += "\t" + name + "\n";
		}
		// With NoAdditionalOptions (zero) the section is skipped entirely.
		if (options != EAdditionalOptions.NoAdditionalOptions) {
			System.Collections.Generic.List<string> additionalOptionsList = new System.Collections.Generic.List<string>();
			if ((options & EAdditionalOptions.None) == EAdditionalOptions.None) {
				additionalOptionsList.Add("none");
			}
			if ((options & EAdditionalOptions.All) == EAdditionalOptions.All) {
				additionalOptionsList.Add("all");
			}
			if (additionalOptionsList.Count > 0) {
				outputOrError += "Additional options:\n";
				outputOrError += "\t" + string.Join("\n\t", additionalOptionsList.ToArray()) + "\n";
			}
		}
	}

	/// <summary>
	/// Lists the configured structure names.
	/// </summary>
	void PrintStructureNames(ref string outputOrError, EAdditionalOptions options) {
		PrintListWithAdditionalOptions(ref outputOrError, "Structure names", superUser.gameLogic.gameSettings.StructureNames(), options);
	}

	/// <summary>
	/// Lists the configured tower names.
	/// </summary>
	void PrintTowerNames(ref string outputOrError, EAdditionalOptions options) {
		PrintListWithAdditionalOptions(ref outputOrError, "Tower names", superUser.gameLogic.gameSettings.TowerNames(), options);
	}

	/// <summary>
	/// Lists the configured enemy names.
	/// </summary>
	void PrintEnemyNames(ref string outputOrError, EAdditionalOptions options) {
		PrintListWithAdditionalOptions(ref outputOrError, "Enemy names", superUser.gameLogic.gameSettings.EnemyNames(), options);
	}

	void PrintAmplificationNames(TechCenterSubsettings techCenterSubsettings, ref string outputOrError, EAdditionalOptions options) {
		// Lists the Amplification enum value of each data entry in the given subsettings, so only
		// amplifications that have data appear. They print as the enum names that the deploy
		// command matches.
		PrintListWithAdditionalOptions(ref outputOrError, "Amplification names", techCenterSubsettings.amplificationsData.Select(x => x.Amplification), options);
	}
}
