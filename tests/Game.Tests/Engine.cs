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
    }

    public static void Fresh()
    {
        foreach (var f in Directory.GetFiles(Application.persistentDataPath)) File.Delete(f);
        Player.Reset();
    }

    public static void Run(IEnumerator routine, Func<bool> done, float seconds = 10f)
    {
        G.App.StartCoroutine(routine);
        for (int i = 0; i < seconds / Player.FrameTime && !done(); i++) Player.Step();
        Assert.True(done(), "the coroutine did not finish in time");
    }
}
