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
            case "touch": Drag(F(a[1]), F(a[2]), F(a[1]), F(a[2])); break;
            case "drag": Drag(F(a[1]), F(a[2]), F(a[3]), F(a[4])); break;
            case "key": if (Enum.TryParse(a[1], true, out KeyCode k)) Player.PressKey(k); else Console.WriteLine("Error: no key " + a[1]); break;
            case "screen": ShowScreen(); break;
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
    static void Tap(string path)
    {
        GameObject go = GameObject.Find(path);
        if (go == null) Console.WriteLine("Error: no active object " + path);
        else go.transform.SendMessage("OnClick");
    }

    // Press at (x1, y1), move in ten steps to (x2, y2), release; a touch is a drag that does not move.
    static void Drag(float x1, float y1, float x2, float y2)
    {
        for (int i = 0; i <= 10; i++)
        {
            Player.SetMouse(Vector3.Lerp(new Vector3(x1, y1), new Vector3(x2, y2), i / 10f), true);
            Frame();
            if (x1 == x2 && y1 == y2) break;
        }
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
        foreach (string row in GameScenes.Board()) Console.WriteLine(row);
    }

    static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
}
