using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The start: does the Unity player's part. It registers a builder for each scene the game loads, loads Scene_Main
/// and runs frames until Application.Quit, reading one command a line from standard input.
/// </summary>
public static class Program
{
    const int IdleFrames = 1;

    public static int Main(string[] args)
    {
        string dataFolder = Path.GetFullPath(args.Length > 0 ? args[0] : "run-data");
        Directory.CreateDirectory(dataFolder);
        Environment.SetEnvironmentVariable("HOME", dataFolder);
        // The game's folder is under My Documents, which .NET finds only when HOME holds a Documents folder (else it
        // gives an empty path, and the game would write under the file system's root).
        Directory.CreateDirectory(Path.Combine(dataFolder, "Documents"));

        Scenes.Register();
        StandInPlayer.LoadScene(Scenes.Main);
        StandInPlayer.Run(IdleFrames);

        string line;
        while (!StandInPlayer.HasQuit && (line = Console.ReadLine()) != null)
        {
            try
            {
                Execute(line.Trim());
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("command failed: " + e.Message);
            }
        }
        if (!StandInPlayer.HasQuit)
        {
            Application.Quit();
            StandInPlayer.Frame();
        }
        return 0;
    }

    /// <summary>Runs one typed command.</summary>
    public static void Execute(string line)
    {
        if (line.Length == 0 || line.StartsWith("#"))
            return;
        int space = line.IndexOf(' ');
        string command = space < 0 ? line : line.Substring(0, space);
        string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
        switch (command)
        {
            case "frames":
                StandInPlayer.Run(int.Parse(rest, CultureInfo.InvariantCulture));
                break;
            case "key":
                StandInPlayer.PressKey(ParseKey(rest));
                StandInPlayer.Run(IdleFrames);
                break;
            case "hold":
                StandInPlayer.HoldKey(ParseKey(rest));
                break;
            case "release":
                StandInPlayer.ReleaseKey(ParseKey(rest));
                break;
            case "type":
                StandInPlayer.TypeText(rest);
                StandInPlayer.Run(IdleFrames);
                break;
            case "click":
                Click(rest);
                StandInPlayer.Run(IdleFrames);
                break;
            case "set":
                Set(rest);
                StandInPlayer.Run(IdleFrames);
                break;
            case "call":
                Call(rest);
                StandInPlayer.Run(IdleFrames);
                break;
            case "point":
                Point(rest);
                StandInPlayer.Run(IdleFrames);
                break;
            case "where":
                Vector3 position = Find(rest).transform.position;
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:0.##} {1:0.##} {2:0.##}", position.x, position.y, position.z));
                break;
            case "press":
                Press(rest);
                StandInPlayer.Run(IdleFrames);
                break;
            case "scene":
                StandInPlayer.LoadScene(rest, LoadSceneMode.Additive);
                StandInPlayer.Run(IdleFrames);
                break;
            case "dump":
                Console.Write(Dump(rest.Length > 0 ? rest : null));
                break;
            case "quit":
                Application.Quit();
                StandInPlayer.Frame();
                break;
            default:
                Console.Error.WriteLine("unknown command: " + command + " (frames N, key K, hold K, release K, type TEXT, point X Y Z, point PATH, where PATH, click PATH, press PATH FX FY, set PATH VALUE, call TYPE.METHOD [ARGS], scene NAME, dump [PATH], quit)");
                break;
        }
    }

    static KeyCode ParseKey(string name)
    {
        return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
    }

    /// <summary>The active object at the path; a part of the path may end in #N to name the N-th (from 1) of the
    /// sibling objects that share its name.</summary>
    public static GameObject Find(string path)
    {
        GameObject found;
        if (path.IndexOf('#') < 0)
            found = GameObject.Find(path);
        else
        {
            IEnumerable<Transform> candidates = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null);
            Transform current = null;
            foreach (string part in path.TrimStart('/').Split('/'))
            {
                int hash = part.LastIndexOf('#');
                int n = hash < 0 ? 1 : int.Parse(part.Substring(hash + 1), CultureInfo.InvariantCulture);
                string name = hash < 0 ? part : part.Substring(0, hash);
                current = candidates.Where(t => t.name == name).Skip(n - 1).FirstOrDefault();
                if (current == null)
                    break;
                candidates = current.Cast<Transform>();
            }
            found = current != null && current.gameObject.activeInHierarchy ? current.gameObject : null;
        }
        if (found == null)
            throw new ArgumentException("no active object at " + path);
        return found;
    }

    /// <summary>Puts the pointer over a point of the world ("X Y Z") or over the object at a path, as the main camera
    /// sees it; it leaves the UI.</summary>
    public static void Point(string text)
    {
        string[] words = text.Split(' ');
        float x = 0f, y = 0f, z = 0f;
        bool isPoint = words.Length == 3 && float.TryParse(words[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
            && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y)
            && float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out z);
        Vector3 world = isPoint ? new Vector3(x, y, z) : Find(text).transform.position;
        Hover(null, new PointerEventData(EventSystem.current));
        Vector3 screen = Camera.main.WorldToScreenPoint(world);
        StandInPlayer.SetMousePosition(new Vector3(screen.x, screen.y, 0f));
    }

    static readonly List<GameObject> hovered = new List<GameObject>();

    /// <summary>Moves the pointer onto the UI object target (null: off the UI), as the event system does: the objects
    /// it leaves get pointer exit, the target and the parents it enters get pointer enter.</summary>
    static void Hover(GameObject target, PointerEventData eventData)
    {
        var entered = new List<GameObject>();
        for (Transform t = target != null ? target.transform : null; t != null; t = t.parent)
            entered.Add(t.gameObject);
        foreach (GameObject left in hovered.Where(go => go != null && !entered.Contains(go)).ToList())
            ExecuteEvents.Execute(left, eventData, ExecuteEvents.pointerExitHandler);
        foreach (GameObject enter in entered.Where(go => !hovered.Contains(go)).ToList())
            ExecuteEvents.Execute(enter, eventData, ExecuteEvents.pointerEnterHandler);
        hovered.Clear();
        hovered.AddRange(entered);
        EventSystem.pointerOverGameObjectFromHost = target != null;
    }

    /// <summary>Clicks the Button or Toggle at the path, as a mouse click on it would (the pointer enters it first), in
    /// the next frame's Update.</summary>
    public static void Click(string path)
    {
        GameObject target = Find(path);
        if (!ExecuteEvents.CanHandleEvent<IPointerClickHandler>(target))
            throw new ArgumentException(path + " takes no click");
        StandInPlayer.SendPointerEvents(() =>
        {
            var eventData = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
            Hover(target, eventData);
            ExecuteEvents.Execute(target, eventData, ExecuteEvents.pointerClickHandler);
        });
    }

    /// <summary>Presses and releases the pointer on the UI element at the path, at a fraction of its rectangle ("PATH FX
    /// FY", 0 0 its lower left corner), as a mouse press there would, in the next frame's Update.</summary>
    public static void Press(string text)
    {
        string[] words = text.Split(' ');
        if (words.Length < 3)
            throw new ArgumentException("press PATH FX FY");
        var element = (RectTransform)Find(string.Join(" ", words.Take(words.Length - 2))).transform;
        Rect rect = element.rect;
        float fx = float.Parse(words[words.Length - 2], CultureInfo.InvariantCulture), fy = float.Parse(words[words.Length - 1], CultureInfo.InvariantCulture);
        Vector3 point = element.TransformPoint(new Vector3(rect.xMin + rect.width * fx, rect.yMin + rect.height * fy, 0f));
        StandInPlayer.SendPointerEvents(() =>
        {
            var eventData = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, position = new Vector2(point.x, point.y) };
            Hover(element.gameObject, eventData);
            ExecuteEvents.ExecuteHierarchy(element.gameObject, eventData, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.ExecuteHierarchy(element.gameObject, eventData, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.ExecuteHierarchy(element.gameObject, eventData, ExecuteEvents.pointerClickHandler);
        });
    }

    /// <summary>Sets the Slider, Toggle or input field at the path to the value, as dragging, ticking or typing into it
    /// would (its change events run).</summary>
    public static void Set(string text)
    {
        int space = text.LastIndexOf(' ');
        if (space < 0)
            throw new ArgumentException("set PATH VALUE");
        string path = text.Substring(0, space), value = text.Substring(space + 1);
        GameObject target = Find(path);
        Slider slider = target.GetComponent<Slider>();
        Toggle toggle = target.GetComponent<Toggle>();
        InputField input = target.GetComponent<InputField>();
        TMPro.TMP_InputField tmpInput = target.GetComponent<TMPro.TMP_InputField>();
        if (slider != null && slider.IsInteractable())
            slider.value = float.Parse(value, CultureInfo.InvariantCulture);
        else if (toggle != null && toggle.IsInteractable())
            toggle.isOn = bool.Parse(value);
        else if (input != null && input.IsInteractable())
            input.text = value;
        else if (tmpInput != null && tmpInput.IsInteractable())
            tmpInput.text = value;
        else
            throw new ArgumentException(path + " has no interactable slider, toggle or input field");
    }

    /// <summary>Calls a public method of the first live component of a type, as a button wired in a scene would.</summary>
    public static object Call(string text)
    {
        string[] words = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        int dot = words[0].LastIndexOf('.');
        string typeName = words[0].Substring(0, dot), methodName = words[0].Substring(dot + 1);
        Type type = typeof(SceneController).Assembly.GetTypes().FirstOrDefault(t => t.FullName == typeName);
        if (type == null)
            throw new ArgumentException("no type " + typeName);
        UnityEngine.Object target = UnityEngine.Object.FindObjectOfType(type);
        if (target == null)
            throw new ArgumentException("no live " + typeName);
        string[] arguments = words.Skip(1).ToArray();
        // A property is read through its getter: call GameLogic.gameState
        MethodInfo method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
            .FirstOrDefault(m => (m.Name == methodName || m.Name == "get_" + methodName) && m.GetParameters().Length == arguments.Length);
        if (method == null)
            throw new ArgumentException("no public method " + methodName + " with " + arguments.Length + " arguments");
        object[] values = method.GetParameters().Select((p, i) => Convert(arguments[i], p.ParameterType)).ToArray();
        object result = method.Invoke(target, values);
        if (result != null)
            Console.WriteLine(result);
        return result;
    }

    static object Convert(string value, Type type)
    {
        if (type.IsEnum)
            return Enum.Parse(type, value, true);
        return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }

    /// <summary>The live hierarchy with components and the texts and values of UI widgets.</summary>
    public static string Dump(string path)
    {
        var text = new StringBuilder();
        if (path != null)
        {
            Dump(Find(path).transform, 0, text);
            return text.ToString();
        }
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            Scene scene = SceneManager.GetSceneAt(i);
            text.AppendLine("scene " + scene.name);
            foreach (GameObject root in scene.GetRootGameObjects())
                Dump(root.transform, 1, text);
        }
        return text.ToString();
    }

    static void Dump(Transform transform, int depth, StringBuilder text)
    {
        GameObject go = transform.gameObject;
        text.Append(' ', depth * 2).Append(go.name);
        if (!go.activeSelf)
            text.Append(" (inactive)");
        var parts = go.GetComponents<Component>().Where(c => c != null && !(c is Transform)).Select(Describe);
        text.Append(" [").Append(string.Join(", ", parts)).AppendLine("]");
        foreach (Transform child in transform)
            Dump(child, depth + 1, text);
    }

    static string Describe(Component component)
    {
        string name = component.GetType().Name;
        if (component is Text)
            return name + " \"" + ((Text)component).text + "\"";
        if (component is TMPro.TMP_Text)
            return name + " \"" + ((TMPro.TMP_Text)component).text + "\"";
        if (component is InputField)
            return name + " \"" + ((InputField)component).text + "\"";
        if (component is TMPro.TMP_InputField)
            return name + " \"" + ((TMPro.TMP_InputField)component).text + "\"";
        if (component is Toggle)
            return name + " isOn=" + ((Toggle)component).isOn;
        if (component is Slider)
            return name + " value=" + ((Slider)component).value.ToString(CultureInfo.InvariantCulture);
        if (component is Dropdown)
            return name + " value=" + ((Dropdown)component).value;
        if (component is Selectable && !((Selectable)component).interactable)
            return name + " (not interactable)";
        return name;
    }
}
