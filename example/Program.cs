// Host example: plays Unity's part (scenes and prefabs built in code) and runs a frame loop driven by typed commands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

public static class Example
{
    // Registers every scene builder and every Resources.Load path with the engine stand-in.
    public static void RegisterAll()
    {
        Scenes.RegisterAll();
        Prefabs.RegisterAll();
    }
}

/// <summary>
/// Reads one command per line from standard input and drives Host frame by frame. Errors the game
/// logs during each command are printed once, right after it.
/// </summary>
public static class Program
{
    /// <summary>
    /// Index of the next Host.errors entry still to be printed.
    /// </summary>
    static int errorsShown;
    /// <summary>
    /// The game assembly comes first: FindType returns a game type before an engine type of the
    /// same short name, and IsData accepts only the game's types.
    /// </summary>
    static readonly Assembly[] assemblies = { typeof(CarController).Assembly, typeof(GameObject).Assembly };

    public static int Main(string[] args)
    {
        // Without GAME_DATA_PATH, data goes to ".motogame" in the user's profile folder.
        string data = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
        if (string.IsNullOrEmpty(data)) data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".motogame");
        Directory.CreateDirectory(data);
        Host.Reset();
        Host.dataPath = data;
        Host.ReloadPlayerPrefs();
        Example.RegisterAll();
        // The command list is printed only when a person is typing.
        if (!Console.IsInputRedirected) Console.WriteLine("commands: load <scene> | run <s> | key <KeyCode> down|up | touch x,y[,dx,dy] ...|none | drag <object> <dx> <dy> | tilt <x> <y> <z> | call <Type>.<method> [args] | tap <toggle> | show <Type>|<object> | quit");
        string line = Console.ReadLine();
        // Input that ends before any line runs the boot sequence instead.
        if (line == null) { Boot(); return 0; }
        // Inside do-while, continue jumps to the condition, so blank and "#" lines still read the
        // next line.
        do {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            if (line == "quit" || line == "exit") break;
            // A failing command prints "! <line>: <message>" and the loop goes on with the next
            // line.
            try { Execute(line); } catch (Exception e) { Console.WriteLine("! " + line + ": " + Inner(e).Message); }
            FlushErrors();
        } while ((line = Console.ReadLine()) != null);
        return 0;
    }

    // No input: boot the loader and run until the main menu is up, then show it. On a first run the intro plays
    // as a player would take it: the controls tutorial is closed and the gas held until the ride ends.
    static void Boot()
    {
        Execute("load loader");
        // The check runs until it returns true or 300 seconds pass. It closes any open tutorial
        // and holds UpArrow only while the loaded level is "scenario", releasing it everywhere
        // else.
        bool up = Host.RunUntil(() => {
            FlushErrors();
            if (Object.FindObjectOfType<TutorialController>() != null && TutorialController.isOpen) TutorialController.closeActiveTutorial();
            Host.SetKey(KeyCode.UpArrow, Application.loadedLevelName == "scenario");
            return Object.FindObjectOfType<MenuController>() != null;
        }, 300f);
        FlushErrors();
        Console.WriteLine(up ? "menu is up after " + Time.realtimeSinceStartup.ToString("0.0") + " s" : "menu not up after 300 s");
        if (up) Execute("show MenuController");
    }

    static void Execute(string line)
    {
        // Main skips empty lines, and Split never returns an empty array for a non-empty line, so
        // w[0] exists.
        string[] w = Split(line);
        switch (w[0]) {
            case "load": Need(w, 2); Host.LoadScene(w[1]); Console.WriteLine("loaded " + w[1]); break;
            case "run":
                Need(w, 2);
                // The check never returns true, so run always takes the full number of seconds,
                // printing errors as they come.
                Host.RunUntil(() => { FlushErrors(); return false; }, Num(w[1]));
                Console.WriteLine("t=" + Time.realtimeSinceStartup.ToString("0.00") + " s");
                break;
            case "key":
                Need(w, 3);
                // Anything but "down" or "up" throws from inside the conditional.
                Host.SetKey(Parse<KeyCode>(w[1]), w[2] == "down" ? true : w[2] == "up" ? false : throw new ArgumentException("down or up, not " + w[2]));
                break;
            // "none" clears all touches; otherwise each remaining word is one finger.
            case "touch": Need(w, 2); Host.SetTouches(w[1] == "none" ? new Touch[0] : w.Skip(1).Select(Finger).ToArray()); break;
            case "drag": Need(w, 4); Drag(w[1], new Vector2(Num(w[2]), Num(w[3]))); break;
            case "tilt": Need(w, 4); Host.acceleration = new Vector3(Num(w[1]), Num(w[2]), Num(w[3])); break;
            case "call": Need(w, 2); Call(w); break;
            case "tap": Need(w, 2); Tap(w[1]); break;
            case "show": Need(w, 2); Show(w[1]); break;
            default: throw new ArgumentException("unknown command '" + w[0] + "' (load, run, key, touch, drag, tilt, call, tap, show, quit)");
        }
    }

    static void Call(string[] w)
    {
        // Splitting at the last dot keeps namespaced types whole, as in "A.B.Type.method". A dot
        // at index 0 or no dot is rejected.
        int dot = w[1].LastIndexOf('.');
        if (dot < 1) throw new ArgumentException("expected <Type>.<method>");
        Type type = FindType(w[1].Substring(0, dot)) ?? throw new ArgumentException("no type " + w[1].Substring(0, dot));
        string name = w[1].Substring(dot + 1);
        int n = w.Length - 2;
        // A method fits when it has at most n required parameters and at least n in all.
        // FlattenHierarchy also includes inherited static members.
        MethodInfo[] ms = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy)
            .Where(m => m.Name == name && m.GetParameters().Count(p => !p.IsOptional) <= n && m.GetParameters().Length >= n).ToArray();
        if (ms.Length == 0) throw new ArgumentException("no method " + name + " with " + n + " argument(s) on " + type.Name);
        // Among the fits, the one with the fewest parameters wins.
        MethodInfo method = ms.OrderBy(m => m.GetParameters().Length).First();
        object target = null;
        if (!method.IsStatic) {
            target = Object.FindObjectOfType(type);
            // The cast uses Unity's equality, which also counts a destroyed object as null.
            if ((Object)target == null) throw new ArgumentException("no active " + type.Name + " in the scene");
        }
        ParameterInfo[] ps = method.GetParameters();
        object[] values = new object[ps.Length];
        // Trailing parameters not given take their declared defaults. m(int a, bool b = true)
        // called with "3" gets {3, true}.
        for (int i = 0; i < ps.Length; i++) values[i] = i < n ? Arg(w[i + 2], ps[i].ParameterType) : ps[i].DefaultValue;
        object result;
        try { result = method.Invoke(target, values); } catch (TargetInvocationException e) { throw e.InnerException; }
        // An enumerator from an instance MonoBehaviour method starts as a coroutine on that
        // object; otherwise any non-void result is printed.
        if (result is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
        else if (method.ReturnType != typeof(void)) Console.WriteLine(w[1] + " = " + (result is Object o && o != null ? o.GetType().Name + " " + o.name : Format(result)));
    }

    // A finger's tap on a scene toggle: it flips (its group keeps one on) and the handler the scene wired runs.
    // A toggle of that name wins over other objects of the same name; one that is not interactable takes no tap.
    static void Tap(string name)
    {
        // The first search accepts only toggles. The second search only chooses between the two
        // error messages.
        GameObject go = FindObject(name, g => g.GetComponent<UnityEngine.UI.Toggle>() != null)
            ?? throw new ArgumentException(FindObject(name) == null ? "no scene object named " + name : name + " is not a toggle");
        UnityEngine.UI.Toggle toggle = go.GetComponent<UnityEngine.UI.Toggle>();
        if (!toggle.interactable) throw new ArgumentException(name + " is not interactable");
        toggle.isOn = !toggle.isOn;
    }

    // One finger of a touch command: x,y or x,y,dx,dy (position and movement this frame, in pixels).
    static Touch Finger(string group)
    {
        // Parsing uses the invariant culture, so "." is the decimal point. "10,20" gives position
        // (10,20) and zero movement.
        float[] v = group.Split(',').Select(Num).ToArray();
        if (v.Length != 2 && v.Length != 4) throw new ArgumentException("a finger is x,y or x,y,dx,dy, not " + group);
        return new Touch { position = new Vector2(v[0], v[1]), deltaPosition = v.Length == 4 ? new Vector2(v[2], v[3]) : Vector2.zero };
    }

    // A finger's drag over the named object: begin-drag, then the move spread over ten frames, then end-drag,
    // sent to the object's enabled drag handlers in component order (as the event system does).
    static void Drag(string name, Vector2 move)
    {
        GameObject go = FindObject(name) ?? throw new ArgumentException("no scene object named " + name);
        if (!go.activeInHierarchy) throw new ArgumentException(name + " is off");
        // Only components on the object itself count. Disabled behaviours are dropped; components
        // without an enabled flag are kept.
        Component[] hs = go.GetComponentsInChildren<Component>(false)
            .Where(c => c.gameObject == go && (c is IBeginDragHandler || c is IDragHandler || c is IEndDragHandler) && (!(c is Behaviour b) || b.enabled)).ToArray();
        if (hs.Length == 0) throw new ArgumentException(name + " has no drag handler");
        // The event data has no event system and never gets a position; only its delta is set.
        PointerEventData data = new PointerEventData(null);
        foreach (IBeginDragHandler h in hs.OfType<IBeginDragHandler>()) h.OnBeginDrag(data);
        // A move of (100, -50) becomes (10, -5) on each of the ten frames.
        data.delta = move / 10;
        for (int i = 0; i < 10; i++) {
            foreach (IDragHandler h in hs.OfType<IDragHandler>()) h.OnDrag(data);
            // One frame runs after each round of drag events.
            Host.Step();
        }
        foreach (IEndDragHandler h in hs.OfType<IEndDragHandler>()) h.OnEndDrag(data);
        Console.WriteLine("dragged " + name + " by " + move + ": " + string.Join(", ", hs.Select(h => h.GetType().Name)));
    }

    /// <summary>
    /// Converts one command word to a parameter's type.
    /// </summary>
    static object Arg(string s, Type t)
    {
        if (t == typeof(string)) return s;
        if (t == typeof(bool)) return bool.Parse(s);
        if (t == typeof(int)) return int.Parse(s);
        if (t == typeof(float)) return Num(s);
        if (t == typeof(double)) return (double)Num(s);
        // Enum names match without regard to case.
        if (t.IsEnum) return Enum.Parse(t, s, true);
        if (typeof(GameObject) == t || typeof(Component).IsAssignableFrom(t)) {
            GameObject go = FindObject(s) ?? throw new ArgumentException("no scene object named " + s);
            if (t == typeof(GameObject)) return go;
            // The generic GetComponent<T>() is found by reflection and then bound to t.
            MethodInfo get = typeof(GameObject).GetMethods().First(m => m.Name == "GetComponent" && m.IsGenericMethod && m.GetParameters().Length == 0);
            object c = get.MakeGenericMethod(t).Invoke(go, null);
            if ((Object)c == null) throw new ArgumentException(s + " has no " + t.Name);
            return c;
        }
        // Any other reference type gets null and the word is ignored; other value types are
        // rejected.
        if (!t.IsValueType) return null;
        throw new ArgumentException("cannot pass '" + s + "' as " + t.Name);
    }

    // The named scene object (of those that fit, if given), active ones first (what GameObject.Find or an inspector reference would give).
    static GameObject FindObject(string name, Func<GameObject, bool> fits = null)
    {
        // The first active match returns at once. Failing that, the first inactive match in
        // traversal order is returned.
        GameObject inactive = null;
        foreach (GameObject go in AllObjects())
            if (go.name == name && (fits == null || fits(go))) { if (go.activeInHierarchy) return go; if (inactive == null) inactive = go; }
        return inactive;
    }

    static IEnumerable<GameObject> AllObjects()
    {
        // A depth-first walk from every root in Host.sceneObjects. The seen set keeps a root that
        // is also someone's child from being yielded twice.
        var seen = new HashSet<GameObject>();
        var stack = new Stack<Transform>(Host.sceneObjects.Where(g => g != null).Select(g => g.transform));
        while (stack.Count > 0) {
            Transform t = stack.Pop();
            if (!seen.Add(t.gameObject)) continue;
            yield return t.gameObject;
            // Children are pushed in reverse so they pop in child-index order.
            for (int i = t.childCount - 1; i >= 0; i--) stack.Push(t.GetChild(i));
        }
    }

    static void Show(string typeName)
    {
        // A type name wins. Only when no type matches is the word taken as an object name.
        Type type = FindType(typeName);
        if (type == null) {
            GameObject go = FindObject(typeName) ?? throw new ArgumentException("no type or scene object " + typeName);
            Console.WriteLine(go.name + " " + Format(go) + ", position " + go.transform.position + ", rotation " + go.transform.eulerAngles);
            return;
        }
        Object obj = typeof(Object).IsAssignableFrom(type) ? Object.FindObjectOfType(type) : null;
        // "(none active)" is shown only for component types with no instance.
        Console.WriteLine(type.Name + (obj != null ? " (" + obj.name + ")" : typeof(Component).IsAssignableFrom(type) ? " (none active)" : ""));
        if (obj != null)
            foreach (FieldInfo f in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
                Console.WriteLine("  " + f.Name + " = " + Format(f.GetValue(obj)));
        foreach (FieldInfo f in type.GetFields(BindingFlags.Public | BindingFlags.Static))
            if (!f.IsLiteral) Console.WriteLine("  static " + f.Name + " = " + Format(f.GetValue(null)));
        foreach (PropertyInfo p in type.GetProperties(BindingFlags.Public | BindingFlags.Static))
            if (p.GetIndexParameters().Length == 0 && p.CanRead) {
                // A getter that throws shows the exception type, for example
                // "<NullReferenceException>".
                object v; try { v = p.GetValue(null); } catch (Exception e) { v = "<" + Inner(e).GetType().Name + ">"; }
                // A static property that returns the very object already listed is not printed
                // again.
                if (!ReferenceEquals(v, obj)) Console.WriteLine("  static " + p.Name + " = " + Format(v));
            }
    }

    static string Format(object v, int depth = 0)
    {
        // Unity's == counts destroyed objects as null, so they print as null too.
        if (v is Object o && o == null) return "null";
        switch (v) {
            case null: return "null";
            case string s: return "\"" + s + "\"";
            // Floats keep up to three decimals: 1.23456 prints "1.235".
            case float f: return f.ToString("0.###");
            case UnityEngine.UI.Text t: return "\"" + t.text + "\"" + (t.gameObject.activeInHierarchy ? "" : " (hidden)");
            case UnityEngine.UI.Toggle tg: return tg.isOn ? "checked" : "unchecked";
            case UnityEngine.UI.Slider sl: return sl.value.ToString("0.###");
            case GameObject go: return go.activeInHierarchy ? "on" : "off";
            case AudioSource a: return "AudioSource on " + a.gameObject.name + " (volume " + a.volume.ToString("0.##") + (a.isPlaying ? ", playing)" : ")");
            case Component c: return c.GetType().Name + " on " + c.gameObject.name;
            case Object uo: return uo.GetType().Name + " " + uo.name;
            // A top-level list shows at most eight items, so a list of 12 ends with ", … 12". Data
            // items go one per line.
            case IList list when depth == 0:
                string sep = list.Count > 0 && list[0] != null && IsData(list[0].GetType()) ? ",\n    " : ", ";
                return "[" + string.Join(sep, list.Cast<object>().Take(8).Select(x => Format(x, 1))) + (list.Count > 8 ? ", … " + list.Count : "") + "]";
            // A list nested in another value shows only its type and count, for example
            // "List`1(3)".
            case IList list: return list.GetType().Name + "(" + list.Count + ")";
        }
        Type t2 = v.GetType();
        if (t2.IsPrimitive || t2.IsEnum || t2.Namespace == "UnityEngine" || t2.IsValueType) return v.ToString();
        // A serializable field object (a racer card, a race): its fields, one level deep.
        if (depth < 2 && IsData(t2))
            return t2.Name + " { " + string.Join(", ", t2.GetFields(BindingFlags.Public | BindingFlags.Instance).Select(f => f.Name + " = " + Format(f.GetValue(v), 2))) + " }";
        // A data object inside a list (depth 1) shows its fields, which are formatted at depth 2.
        // A data object in such a field prints only its type name.
        return t2.Name;
    }

    /// <summary>
    /// Unlike Build's test, this one accepts only classes from the game assembly and excludes
    /// delegates.
    /// </summary>
    static bool IsData(Type t) { return t.IsClass && t.IsSerializable && t.Assembly == assemblies[0] && !typeof(Delegate).IsAssignableFrom(t) && !typeof(IEnumerable).IsAssignableFrom(t); }

    static void FlushErrors()
    {
        for (; errorsShown < Host.errors.Count; errorsShown++) {
            Exception e = Inner(Host.errors[errorsShown]);
            // An exception that was never thrown has no stack trace, so no location is printed.
            string at = e.StackTrace == null ? "" : e.StackTrace.Split('\n')[0].Trim();
            Console.WriteLine("error: " + e.GetType().Name + ": " + e.Message + " " + at);
        }
    }

    /// <summary>
    /// Matches the short or full name and returns the first hit in assembly order.
    /// </summary>
    static Type FindType(string name)
    {
        foreach (Assembly a in assemblies)
            foreach (Type t in a.GetTypes())
                if (t.Name == name || t.FullName == name) return t;
        return null;
    }

    /// <summary>
    /// Words split on whitespace; "..." keeps spaces in one word. `call T.m "a b" 3` gives call,
    /// T.m, a b, 3. An unclosed quote runs to the end of the line.
    /// </summary>
    static string[] Split(string line)
    {
        var parts = new List<string>();
        for (int i = 0; i < line.Length;) {
            if (char.IsWhiteSpace(line[i])) { i++; continue; }
            if (line[i] == '"') { int e = line.IndexOf('"', i + 1); if (e < 0) e = line.Length; parts.Add(line.Substring(i + 1, e - i - 1)); i = e + 1; continue; }
            int end = i; while (end < line.Length && !char.IsWhiteSpace(line[end])) end++;
            parts.Add(line.Substring(i, end - i)); i = end;
        }
        return parts.ToArray();
    }

    /// <summary>
    /// n counts the command word, so drag's Need(w, 4) asks for three arguments.
    /// </summary>
    static void Need(string[] w, int n) { if (w.Length < n) throw new ArgumentException(w[0] + " needs " + (n - 1) + " argument(s)"); }
    static float Num(string s) { return float.Parse(s, System.Globalization.CultureInfo.InvariantCulture); }
    /// <summary>
    /// Accepts enum names in any case, or their numbers.
    /// </summary>
    static T Parse<T>(string s) where T : struct { return (T)Enum.Parse(typeof(T), s, true); }
    /// <summary>
    /// Unwraps nested reflection wrappers down to the first exception of another kind.
    /// </summary>
    static Exception Inner(Exception e) { while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException; return e; }
}
