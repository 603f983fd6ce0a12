using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

// The Unity player's part: registers the scenes and prefabs built in code, loads CiScene (or the scene named on the
// command line), steps frames and plays the commands read from standard input, one per line.
public static class Program
{
    // NGUI's components (widgets and panels are UIRects, tweens UITweeners): auto-filled like engine types.
    static readonly Type[] Ngui = { typeof(UIRect), typeof(UITweener), typeof(UIButton), typeof(UIEventTrigger), typeof(UIToggle),
        typeof(UIInput), typeof(UIProgressBar), typeof(UIScrollView), typeof(UIGrid), typeof(UITable), typeof(UICenterOnChild),
        typeof(UISpriteAnimation), typeof(UIPlayTween), typeof(AnimatedAlpha), typeof(UICamera) };

    static void Main(string[] args)
    {
        Register();
        Player.LoadScene(args.Length > 0 ? args[0] : "CiScene");
        Steps(3);

        string line;
        while (!Player.QuitRequested && (line = Console.ReadLine()) != null && Do(line)) { }
    }

    /// <summary>Registers the scenes and prefabs built in code (the tests call it too).</summary>
    public static void Register()
    {
        Player.IsPluginType = t => t.Assembly == typeof(GameObject).Assembly || (t.Namespace ?? "").StartsWith("Spine")
            || Ngui.Any(n => n.IsAssignableFrom(t));
        Popups.Register();
        CiScene.Register();
        LobbyScene.Register();
        GameScenes.Register();
    }

    /// <summary>Plays one command line, then a few frames; false on quit.</summary>
    public static bool Do(string line)
    {
        string[] a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (a.Length == 0 || a[0].StartsWith("#")) return true;
        Console.WriteLine("> " + line.Trim());
        switch (a[0])
        {
            case "wait": Steps((int)Math.Ceiling(F(a[1]) / Player.FrameTime - 1e-4)); break;
            case "tap": Tap(line.Trim().Substring(3).Trim()); break;
            case "type": Type(a[1], string.Join(" ", a.Skip(2))); break;
            case "touch": Drag(F(a[1]), F(a[2]), F(a[1]), F(a[2])); break;
            case "drag": Drag(F(a[1]), F(a[2]), F(a[3]), F(a[4]), a.Length > 5 ? Find(a[5]) : null); break;
            case "key": if (Enum.TryParse(a[1], true, out KeyCode k)) Player.PressKey(k); else Console.WriteLine("Error: no key " + a[1]); break;
            case "screen": ShowScreen(); break;
            // The app sent to the background for S real seconds (as when a link opens the store), then back.
            case "background": Player.SendApplicationPause(true); Thread.Sleep((int)(F(a[1]) * 1000)); Player.SendApplicationPause(false); break;
            case "quit": return false;
            default: Console.WriteLine("Error: unknown command " + a[0]); break;
        }
        Steps(3);
        return true;
    }

    static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    static void Steps(int n)
    {
        for (int i = 0; i < n && !Player.QuitRequested; i++) Frame();
    }

    // Frames run far faster than real time, but the server stand-in answers in real time: while a request is out,
    // a frame takes its real length.
    static void Frame()
    {
        if (Net_ST.I.Get_State() == SOCKET_STATE.MSGWAITING) Thread.Sleep((int)(Player.FrameTime * 1000));
        Player.Step();
    }

    // A click as NGUI delivers it: the OnClick message to the object (UIButton, UIEventTrigger, UIToggle, game scripts).
    // An object with its collider off takes no click. A path may end in Name[N]: the Nth (from 0) active child so named.
    static void Tap(string path)
    {
        GameObject go = Find(path);
        if (go == null) Console.WriteLine("Error: no active object " + path);
        else if (go.GetComponent<Collider>() is Collider c && !c.enabled) Console.WriteLine("Error: collider off " + path);
        else go.transform.SendMessage("OnClick");
    }

    static GameObject Find(string path)
    {
        int b = path.LastIndexOf('['), s = path.LastIndexOf('/');
        if (b < s || s < 0 || !path.EndsWith("]")) return GameObject.Find(path);
        Transform p = GameObject.Find(path.Substring(0, s))?.transform;
        string name = path.Substring(s + 1, b - s - 1);
        var same = Enumerable.Range(0, p?.childCount ?? 0).Select(i => p.GetChild(i)).Where(t => t.name == name && t.gameObject.activeInHierarchy);
        return same.ElementAtOrDefault(int.Parse(path.Substring(b + 1, path.Length - b - 2)))?.gameObject;
    }

    // Typing into an input (PATH without spaces, then the text, maybe empty): its value, then what its On Submit calls.
    static void Type(string path, string text)
    {
        UIInput input = Find(path)?.GetComponent<UIInput>();
        if (input == null) { Console.WriteLine("Error: no active input " + path); return; }
        input.value = text;
        if (Build.Submit.TryGetValue(input, out EventDelegate ev)) ev.Execute();
    }

    // Press at (x1, y1), move in ten steps to (x2, y2), release; a touch is a drag that does not move. The NGUI
    // object pressed, if named (drag ... PATH), gets OnDragStart as the pointer moves and OnDragEnd on release.
    static void Drag(float x1, float y1, float x2, float y2, GameObject pressed = null)
    {
        for (int i = 0; i <= 10; i++)
        {
            Player.SetMouse(Vector3.Lerp(new Vector3(x1, y1), new Vector3(x2, y2), i / 10f), true);
            Frame();
            if (x1 == x2 && y1 == y2) break;
            if (i == 0) pressed?.transform.SendMessage("OnDragStart");
        }
        if (x1 != x2 || y1 != y2) pressed?.transform.SendMessage("OnDragEnd");
        Player.SetMouse(new Vector3(x2, y2), false);
    }

    // The scene name, the open popups (panels named Popup*), every active label with text, and the game's board.
    static void ShowScreen()
    {
        Console.WriteLine("scene: " + SceneManager.GetActiveScene().name);
        Build.Roots.RemoveAll(r => r == null);
        var roots = Build.Roots.Where(r => r.activeInHierarchy).ToList();
        foreach (UIPanel p in roots.SelectMany(r => r.transform.GetComponentsInChildren<UIPanel>()).Where(p => p.name.StartsWith("Popup") && p.name != "PopupParent"))
            Console.WriteLine("popup: " + PathOf(p.transform));
        foreach (string g in GUI.labels) Console.WriteLine("gui: " + g);
        foreach (UILabel l in roots.SelectMany(r => r.transform.GetComponentsInChildren<UILabel>()).Where(l => l.text != ""))
            Console.WriteLine(PathOf(l.transform) + ": " + l.text.Replace("\r", "").Replace("\n", "\\n"));
        foreach (UIInput i in roots.SelectMany(r => r.transform.GetComponentsInChildren<UIInput>()))
            Console.WriteLine(PathOf(i.transform) + ": [" + i.value + "]");
        foreach (string row in GameScenes.Board()) Console.WriteLine(row);
    }

    static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
}
