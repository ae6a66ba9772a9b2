/*
 * Drives the player from text commands. Run calls Start, which resets Engine and Host, registers
 * the scenes and loads Startup. It then feeds each input line to Execute until input ends, a quit
 * command arrives or Engine.QuitRequested is set, and finally shuts the engine down. Command picks
 * the action by the first word: most commands hold input through Hold, which sets Input for each
 * frame and clears it afterwards, or step the engine through Frames. Objects are named by paths
 * that Find resolves, and the default case reaches any component member by reflection through
 * Invoke, Fits and Convert.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

/// <summary>
/// The host's part: builds the scenes, loads Startup, then runs one frame per line of standard input.
/// </summary>
public static class Program
{
    public static void Main()
    {
        Run(Console.In);
    }

    public static void Run(TextReader input)
    {
        Start();
        string line;
        // The quit check comes first, so no further line is read once a quit is requested; a null
        // from ReadLine ends the loop at end of input.
        while (!Engine.QuitRequested && (line = input.ReadLine()) != null)
            if (!Execute(line)) break;
        // Reached on every way out of the loop: end of input, a quit command, or a quit requested
        // during a frame.
        Engine.Shutdown();
    }

    /// <summary>A fresh start of the player: the scenes registered and Startup loaded.</summary>
    public static void Start()
    {
        Engine.Reset();
        Host.Reset();
        Scenes.Register();
        SceneManager.LoadScene("Startup");
    }

    /// <summary>Runs one command line; false when it asks to quit.</summary>
    public static bool Execute(string line)
    {
        string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        // A blank or all-space line does nothing and runs no frame.
        if (words.Length == 0) return true;
        try
        {
            return Command(words, line);
        }
        catch (Exception e)
        {
            // Errors thrown inside a member called through reflection arrive wrapped, so the inner
            // exception is printed when there is one; the run then goes on with the next line.
            Console.Error.WriteLine(e.InnerException ?? e);
            return true;
        }
    }

    /// <summary>
    /// An optional repeat count at that word position, 1 when absent: "wait 5" runs five frames,
    /// "wait" runs one.
    /// </summary>
    static int Count(string[] words, int index) => words.Length > index ? int.Parse(words[index]) : 1;

    static bool Command(string[] words, string line)
    {
        switch (words[0])
        {
            case "quit":
                return false;
            case "wait":
                Frames(Count(words, 1));
                return true;
            case "show":
                // The path is the rest of the line from the first path word, so object names with
                // spaces survive, e.g. "show Canvas/Error Window".
                Show(Find(line.Substring(line.IndexOf(words[1]))));
                return true;
            case "key":
                // The key name must match a KeyCode member: "key Space 3" holds Space for three
                // frames.
                Hold(Count(words, 2), new[] { Enum.Parse<KeyCode>(words[1]) }, null, 0, 0);
                return true;
            case "mouse":
                // The first word lists held buttons by digit: "mouse 02 5 -3" holds buttons 0 and
                // 2 and moves by 5 and -3 for one frame.
                bool[] buttons = { words[1].Contains('0'), words[1].Contains('1'), words[1].Contains('2') };
                Hold(Count(words, 4), new KeyCode[0], buttons, Number(words[2]), Number(words[3]));
                return true;
            case "vr":
                // The action name must be a key of Scenes.actions, which is filled only when
                // Tracking is built.
                Host.HoldAction(words[1], Enum.Parse<Valve.VR.SteamVR_Input_Sources>(words[2]), Count(words, 3));
                return true;
            case "press":
            case "scroll":
                var data = new PointerEventData(EventSystem.current) { position = Input.mousePosition };
                // "press PATH BUTTON" sends a pointer-down with that button index; "scroll PATH
                // AMOUNT" sends a vertical scroll delta.
                if (words[0] == "press") data.button = (PointerEventData.InputButton)int.Parse(words[2]);
                else data.scrollDelta = new Vector2(0, Number(words[2]));
                // The object is resolved before any frame runs, so a bad path throws without
                // holding any input.
                GameObject pointed = Find(words[1]);
                // The pressed button is held during the press frame.
                Hold(1, new KeyCode[0], words[0] == "press" ? new[] { "0", "1", "2" }.Select(b => b == words[2]).ToArray() : null, 0, 0, () =>
                {
                    // Only MonoBehaviours on the object itself get the event, not those on its
                    // parents or children.
                    foreach (var c in pointed.GetComponents<MonoBehaviour>())
                    {
                        if (words[0] == "press" && c is IPointerDownHandler down) down.OnPointerDown(data);
                        if (words[0] == "scroll" && c is IScrollHandler scroll) scroll.OnScroll(data);
                    }
                });
                return true;
            case "device":
                Host.ConnectDevice(int.Parse(words[1]), new Vector3(Number(words[2]), Number(words[3]), Number(words[4])));
                // The device is connected and placed before this frame, so that frame already runs
                // with the new position.
                Frames(1);
                return true;
            case "bundle":
                // Any second word other than "avatar" builds a scene bundle.
                if (words[1] == "avatar") Scenes.BundleAvatar(words[2]);
                else Scenes.BundleScene(words[2]);
                return true;
            case "grab":
                // Here the object path is a single word, so unlike show and the default case it
                // cannot hold spaces.
                Host.Grab(words[1], Find(words[2]), Count(words, 3));
                return true;
            default:
                // The path may hold spaces: it ends before the first Component.member word.
                int member = Array.FindIndex(words, 1, w => Regex.IsMatch(w, @"^\w+\.\w+$"));
                // For "Canvas/Countdown Text.text Hello there", member is 1, the path is
                // "Canvas/Countdown", and Text.text receives "Hello there".
                string path = string.Join(" ", words.Take(member));
                GameObject target = Find(path);
                // The target is found now, but the member call is handed to Engine.Frame and runs
                // within the frame.
                Engine.Frame(() => Invoke(target, words[member], string.Join(" ", words.Skip(member + 1))));
                return true;
        }
    }

    public static void Frames(int n)
    {
        // Stops early once a quit is requested, so a long wait does not outlast the quit.
        for (int i = 0; i < n && !Engine.QuitRequested; i++)
            Engine.Frame();
    }

    static void Hold(int n, KeyCode[] keys, bool[] buttons, float dx, float dy, Action uiEvent = null)
    {
        for (int i = 0; i < n && !Engine.QuitRequested; i++)
        {
            Input.SetFrameInput(keys, buttons, dx, dy);
            // The UI event, if any, is passed only with the first frame of the hold.
            Engine.Frame(i == 0 ? uiEvent : null);
        }
        // Clears keys, buttons and movement so that held input does not carry into later frames.
        Input.SetFrameInput(new KeyCode[0], null, 0, 0);
    }

    /// <summary>
    /// The invariant culture keeps "0.5" meaning one half whatever the machine's locale.
    /// </summary>
    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    /// <summary>A slash path of object names from a scene root; a number picks a child by index.</summary>
    public static GameObject Find(string path)
    {
        string[] parts = path.Split('/');
        // When several roots share the name, the last one listed wins.
        GameObject found = Engine.RootObjects().LastOrDefault(o => o.name == parts[0]);
        foreach (string part in parts.Skip(1))
        {
            if (found == null) break;
            Transform t = found.transform;
            // A part that parses as an integer is always taken as a child index, so
            // "Canvas/Panels/0" is the first child of Panels, and a child whose name is a number
            // can only be reached by its index.
            found = int.TryParse(part, out int index) ? t.GetChild(index).gameObject
                : t.Cast<Transform>().FirstOrDefault(c => c.name == part)?.gameObject;
        }
        // A missing name at any step leaves null, which stops the walk and ends in this exception.
        return found ?? throw new ArgumentException("No object at " + path);
    }

    /// <summary>Calls Component.method with the arguments converted, or sets Component.member to one value.</summary>
    static void Invoke(GameObject target, string member, string argText)
    {
        int dot = member.IndexOf('.');
        string typeName = member.Substring(0, dot), name = member.Substring(dot + 1);
        // The component is matched by the exact name of its runtime type, and the first match on
        // the object is used; "GameObject" targets the object itself.
        object component = typeName == "GameObject" ? target
            : target.GetComponents<Component>().FirstOrDefault(c => c.GetType().Name == typeName)
              ?? throw new ArgumentException("No " + typeName + " on " + target.name);
        Type type = component.GetType();
        // The first public method of that name whose parameter count fits is used, so methods take
        // precedence over properties and fields of the same name.
        MethodInfo method = type.GetMethods().FirstOrDefault(m => m.Name == name && Fits(m, argText));
        if (method != null)
        {
            ParameterInfo[] parameters = method.GetParameters();
            // A single parameter takes the whole argument text, spaces included; otherwise each
            // space-separated word fills one parameter, in order.
            string[] args = parameters.Length == 1 ? new[] { argText } : argText.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            method.Invoke(component, parameters.Select((p, i) => Convert(args[i], p.ParameterType)).ToArray());
            return;
        }
        // With no fitting method, the whole text becomes one value for a public property, or
        // failing that for a public field.
        PropertyInfo property = type.GetProperty(name);
        if (property != null)
            property.SetValue(component, Convert(argText, property.PropertyType));
        else
        {
            FieldInfo field = type.GetField(name) ?? throw new ArgumentException("No member " + member);
            field.SetValue(component, Convert(argText, field.FieldType));
        }
    }

    static bool Fits(MethodInfo m, string argText)
    {
        int count = m.GetParameters().Length;
        // Words are counted the same way Invoke splits them, so an empty rest of line counts as
        // zero arguments.
        int given = argText.Length == 0 ? 0 : argText.Split(' ', StringSplitOptions.RemoveEmptyEntries).Length;
        // A single string parameter takes the whole rest of the line, which may also be empty.
        return count == given || (count == 1 && given != 1 && m.GetParameters()[0].ParameterType == typeof(string));
    }

    static object Convert(string text, Type type)
    {
        if (type == typeof(string)) return text;
        // GameObject and Component parameters take a Find path, so "Canvas/Countdown" passes that
        // object, or its component of the needed type.
        if (type == typeof(GameObject)) return Find(text);
        if (typeof(Component).IsAssignableFrom(type)) return Find(text).GetComponent(type);
        // A ScriptableObject parameter takes a file path, and the file's text is read as JSON into
        // a new instance of that type.
        if (typeof(ScriptableObject).IsAssignableFrom(type)) return JsonUtility.FromJson(File.ReadAllText(text), type);
        if (type.IsEnum) return Enum.Parse(type, text);
        // Any other type goes through ChangeType, e.g. "true" becomes a bool and "0.5" a float.
        return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    static void Show(GameObject g)
    {
        Transform t = g.transform;
        // "(hidden)" marks an object that is inactive in the hierarchy, whether through itself or
        // through a parent.
        Console.WriteLine(g.name + ": position " + t.position + " rotation " + t.eulerAngles + " scale " + t.localScale
            + " active " + g.activeSelf + (g.activeInHierarchy ? "" : " (hidden)"));
        foreach (Component c in g.GetComponents<Component>().Where(c => !(c is Transform)))
        {
            // A component's text is printed only when its type, or a base class below
            // UnityEngine.Object, overrides ToString.
            bool described = c.GetType().GetMethod("ToString").DeclaringType != typeof(UnityEngine.Object);
            Console.WriteLine("  " + c.GetType().Name + (described ? ": " + c : "")
                + (c is Behaviour b && !b.enabled ? " (disabled)" : ""));
        }
        // Only direct children are listed, by name.
        foreach (Transform child in t)
            Console.WriteLine("  child " + child.name);
    }
}
