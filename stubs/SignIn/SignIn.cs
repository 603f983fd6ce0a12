// Stand-in for the platforms' sign-in SDKs (Google Play Games, Game Center, Facebook login): no account
// server; signing in to any service succeeds at once with the one local player.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class SignIn
{
    public const string PlayerId = "local-player", PlayerName = "Local Player";

    private static readonly HashSet<string> _signedIn = new HashSet<string>();

    public static void Authenticate(string service, Action<bool> done)
    {
        _signedIn.Add(service);
        Debug.Log(service + " sign-in: " + PlayerId);
        done(true);
    }

    public static bool IsSignedIn(string service) { return _signedIn.Contains(service); }

    public static void SignOut(string service) { _signedIn.Remove(service); }

    public static void ShowAchievements(string service) { Debug.Log(service + ": achievements UI"); }

    public static void ShowLeaderboard(string service, string id) { Debug.Log(service + ": leaderboard UI " + id); }
}
