/*
 * Connects a terminal input and output found in child objects to a TerminalHost. Each submitted
 * line is echoed with the prompt and handed to the host to parse and run. Its output or error is
 * appended to a buffer that holds the whole session, and the full buffer is then shown again. Init
 * may call Awake before Unity does, so Awake guards itself to run only once.
 */
using UnityEngine;
using System.Text;

public class Terminal : MonoBehaviour
{
    [SerializeField]
    private TerminalHost terminalHost;

    private StringBuilder outputBuffer;

    private ITerminalInput terminalInput;
    private ITerminalOutput terminalOutput;

    private const string INPUT_LINE_FORMAT = "{0} {1}";
    private const string ERROR_NO_TERMINAL_HOST = "Terminal not connected to terminal host!";

    protected bool awaked;

    [SerializeField]
    private string prompt = "$";

    protected virtual void Awake()
    {
        // Init calls Awake directly; without this guard the submit handler would be subscribed
        // twice and the buffer replaced.
        if (awaked) {
            return;
        }
        awaked = true;

        terminalInput = GetComponentInChildren<ITerminalInput>();
        terminalOutput = GetComponentInChildren<ITerminalOutput>();

        outputBuffer = new StringBuilder();

        if (terminalInput != null) {
            terminalInput.inputSubmit += OnTerminalInputSubmit;
        }

        if (terminalOutput != null) {
            terminalOutput.Display(string.Empty);
        }
    }

    public virtual void Init(TerminalHost terminalHost)
    {
        Awake();

        this.terminalHost = terminalHost;
    }

    public void Focus()
    {
        if (terminalInput != null) {
            terminalInput.Focus();
        }
    }

    private void ProcessInput(string input)
    {
        if (terminalHost != null) {
            // Example: prompt "$" and input "help" give the line "$ help".
            outputBuffer.AppendLine(string.Format(INPUT_LINE_FORMAT, prompt, input));
            string outputOrError;
            terminalHost.ParseAndProcessCommand(input, out outputOrError);
            // A null result adds no line, and the host's return value is not used here.
            if (outputOrError != null) {
                outputBuffer.AppendLine(outputOrError);
            }
        }
        else {
            outputBuffer.AppendLine(ERROR_NO_TERMINAL_HOST);
        }

        if (terminalOutput != null) {
            // Shows the entire session each time, not just the new lines.
            terminalOutput.Display(outputBuffer.ToString());
        }
    }

    private void OnTerminalInputSubmit(string input)
    {
        ProcessInput(input);
    }
}
