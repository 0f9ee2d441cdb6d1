/*
 * Adds a terminal command "ui" that shows or hides the whole UI, shows or hides the spawner, or
 * turns keyboard input on or off. The UIManager on the same object is fetched in Awake. The
 * handler dispatches on the parameter count, then on exact, case-sensitive string matches.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(UIManager))]
public class UserInterfaceTerminalCommands : TerminalCommands
{
	private UIManager userInterface;

	/// <summary>
	/// A new one-element array is built on each read.
	/// </summary>
	public override IEnumerable<TerminalCommand> commands => new TerminalCommand[1]
	{
		new TerminalCommand("ui", Command_ui)
	};

	private void Awake()
	{
		userInterface = GetComponent<UIManager>();
	}

	private TerminalCommandReturnValue Command_ui(TerminalCommandHandlerUtils utils, TerminalCommand command, string[] parameters, out string outputOrError)
	{
		// One parameter: show or hide the whole UI.
		if (parameters.Length == 1)
		{
			if (parameters[0] == "show")
			{
				userInterface.ShowUI();
				outputOrError = null;
				return TerminalCommandReturnValue.Success;
			}
			if (parameters[0] == "hide")
			{
				userInterface.HideUI();
				outputOrError = null;
				return TerminalCommandReturnValue.Success;
			}
			outputOrError = utils.ErrorWithUsage("Invalid option!", command, "{0} (show|hide)\n{0} spawner (show|hide)\n{0} keyboard (enable|disable)");
			return TerminalCommandReturnValue.Error;
		}
		// Two parameters: an option and an operation on it.
		if (parameters.Length == 2)
		{
			string option = parameters[0];
			string operation = parameters[1];
			if (option == "spawner")
			{
				if (operation == "show")
				{
					userInterface.ShowSpawner();
					outputOrError = null;
					return TerminalCommandReturnValue.Success;
				}
				if (operation == "hide")
				{
					userInterface.HideSpawner();
					outputOrError = null;
					return TerminalCommandReturnValue.Success;
				}
				outputOrError = utils.ErrorWithUsage("Invalid operation!", command, "{0} (show|hide)\n{0} spawner (show|hide)\n{0} keyboard (enable|disable)");
				return TerminalCommandReturnValue.Error;
			}
			if (option == "keyboard")
			{
				if (operation == "enable")
				{
					// This sets the global MainLogic.KeyboardInput flag rather than anything on
					// userInterface.
					MainLogic.KeyboardInput = true;
					outputOrError = null;
					return TerminalCommandReturnValue.Success;
				}
				if (operation == "disable")
				{
					MainLogic.KeyboardInput = false;
					outputOrError = null;
					return TerminalCommandReturnValue.Success;
				}
				outputOrError = utils.ErrorWithUsage("Invalid operation!", command, "{0} (show|hide)\n{0} spawner (show|hide)\n{0} keyboard (enable|disable)");
				return TerminalCommandReturnValue.Error;
			}
			outputOrError = utils.ErrorWithUsage("Invalid option!", command, "{0} (show|hide)\n{0} spawner (show|hide)\n{0} keyboard (enable|disable)");
			return TerminalCommandReturnValue.Error;
		}
		// Any other count, including zero, prints usage and returns Error.
		outputOrError = utils.Usage(command, "{0} (show|hide)\n{0} spawner (show|hide)\n{0} keyboard (enable|disable)");
		return TerminalCommandReturnValue.Error;
	}
}
