using System;
using System.Collections;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Shared by the tests: a fresh engine with its own save folder, and a way to run a coroutine to its end.
static class Engine
{
    static Engine()
    {
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId));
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

    public static void Fresh()
    {
        foreach (var f in Directory.GetFiles(Application.persistentDataPath)) File.Delete(f);
        Player.Reset();
    }

    public static void Run(IEnumerator routine, Func<bool> done, float seconds = 10f)
    {
        G.App.StartCoroutine(routine);
        Until(done, seconds);
    }
}
