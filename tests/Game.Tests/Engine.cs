using System;
using System.Collections;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Shared by the tests: a fresh engine with its own save folder and its own copy of Assets (the map tool writes
// there), the game server stand-in, and ways to step frames until something is done.
static class Engine
{
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Init()
    {
        string dir = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId), repo = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(repo, "Assets"))) repo = Path.GetDirectoryName(repo);
        foreach (string f in Directory.GetFiles(Path.Combine(repo, "Assets"), "*", SearchOption.AllDirectories))
        {
            string to = Path.Combine(dir, Path.GetRelativePath(repo, f));
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(f, to, true);
        }
        Environment.SetEnvironmentVariable("UNITY_ASSETS_PATH", Path.Combine(dir, "Assets"));
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(dir, "save"));
        Environment.SetEnvironmentVariable("GAME_SERVER_PORT", ServerPort.ToString());
    }

    public const int ServerPort = 7791;

    /// <summary>Starts the game server stand-in on ServerPort; dispose it to stop it.</summary>
    public static IDisposable Server()
    {
        var p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "GameServer.dll") + " " + ServerPort) { RedirectStandardOutput = true });
        Assert.StartsWith("GameServer listening", p.StandardOutput.ReadLine());
        new System.Threading.Thread(() => p.StandardOutput.ReadToEnd()) { IsBackground = true }.Start();
        return new Stop(p);
    }

    sealed class Stop(System.Diagnostics.Process p) : IDisposable
    {
        public void Dispose() { p.Kill(); p.WaitForExit(); }
    }

    /// <summary>Steps frames (with a short real pause, as the server answers in real time) until done.</summary>
    public static void Until(Func<bool> done, float seconds = 10f)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!done() && DateTime.UtcNow < end) { Player.Step(); System.Threading.Thread.Sleep(2); }
        Assert.True(done(), "not done in time");
    }

    /// <summary>A new install: no save, a fresh engine.</summary>
    public static void Fresh()
    {
        foreach (var f in Directory.GetFiles(Application.persistentDataPath)) File.Delete(f);
        Player.Reset();
    }

    /// <summary>The game's statics as a new process starts with them (the test classes' constructors call it).</summary>
    public static void NewProcess()
    {
        const BindingFlags statics = BindingFlags.Static | BindingFlags.NonPublic;
        Global_Manager.m_Player_Info = new UserInfoData();
        (Global_Manager.m_Result_Data, Global_Manager.m_Select_Stage) = (null, null);
        Global_Manager.m_IsSceneChange = Global_Manager.m_IsScrollPlanetView = Tutorial_Manager.isReward = false;
        typeof(Global_Manager).GetField("m_guide_info", statics).SetValue(null, null);
        typeof(SceneMain).GetField("m_Selected_Planet_Index", statics).SetValue(null, -1);
        ((IList)typeof(SoundManager).GetField("speakerList", statics).GetValue(null)).Clear();
        STD.I.m_isView_MainNotice = STD.I.m_isView_MainOthergame = STD.I.m_isView_MainAttendance = VIEW_STATE.NONE;
        STD.I.m_myNick = string.Empty;
        STM.I.Lang_X = -1;
        foreach (ShopItemInfoData item in Global_Manager.m_Shop_Item_Res) item.nextShowTime = 0;
        Net_ST.I.SetDisConnect();
        foreach (string login in new[] { "m_LoginId", "m_Q_LoginMsg" }) typeof(Net_ST).GetProperty(login).SetValue(Net_ST.I, string.Empty);
    }

    public static void Run(IEnumerator routine, Func<bool> done, float seconds = 10f)
    {
        G.App.StartCoroutine(routine);
        Until(done, seconds);
    }
}
