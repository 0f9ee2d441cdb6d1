/*
 * Abstract component whose subclasses supply a set of terminal commands, each a name paired with
 * its handler.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class TerminalCommands : MonoBehaviour
{
    public abstract IEnumerable<TerminalCommand> commands { get; }
}
