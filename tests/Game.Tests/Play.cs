using System;
using System.IO;
using UnityEngine;

// Drives the example's scenes as a user does: the same commands as the start program, with what it prints.
static class Play
{
    /// <summary>A fresh engine and save folder, the example's scenes, and the named scene loaded.</summary>
    public static void Start(string scene)
    {
        Engine.Fresh();
        Program.Register();
        Player.LoadScene(scene);
        Do("wait 0.1");
    }

    /// <summary>Plays command lines (one per line) and returns what the program printed.</summary>
    public static string Do(string commands)
    {
        var old = Console.Out;
        var text = new StringWriter();
        Console.SetOut(text);
        try { foreach (var line in commands.Split('\n')) Program.Do(line); }
        finally { Console.SetOut(old); }
        return text.ToString();
    }

    public static string Screen() => Do("screen");

    /// <summary>The lobby, with what opens on the way (intro, banner, more games, attendance) closed by the back key
    /// until it is ready with nothing open.</summary>
    public static void Lobby(bool ready = true)
    {
        Start("LobbyScene");
        SceneMain main = Singleton<SceneMain>.I;
        for (int i = 0; ready && i < 15 && !(main.m_UI_SATATE == SceneMain.UI_STATE.READY_TOUCH && main.m_PopupParent.childCount == 0); i++)
            Do("key Escape\nwait 1");
    }
}
