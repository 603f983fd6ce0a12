/*
 * Plays the boot scene twice and checks that it reaches the lobby both times. With the server
 * running, it taps through the terms popup and expects a planet name, five hearts and a login id.
 * With no server, it expects the lobby with no connection.
 */
using UnityEngine;
using Xunit;

// Boot (CiScene): version check, guest join and login, the terms, the eye-catch, then the lobby.
public class BootTests
{
    [Fact]
    public void BootReachesTheLobbyWithTheServer()
    {
        using (Engine.Server())
        {
            // The system language is set for this boot only, and the finally clears it again so
            // later tests don't inherit it.
            System.Environment.SetEnvironmentVariable("UNITY_SYSTEM_LANGUAGE", "Korean");
            try
            {
                Play.Start("CiScene");
                Play.Do("wait 2");
                Assert.Contains("popup: UI Root/PopupParent/PopupPolicy(Clone)", Play.Screen());
                Play.Do("tap PopupPolicy(Clone)/m_toggle_apply1\ntap PopupPolicy(Clone)/m_toggle_apply2\ntap PopupPolicy(Clone)/Click_Apply\nwait 4");
            }
            finally { System.Environment.SetEnvironmentVariable("UNITY_SYSTEM_LANGUAGE", null); }
            string screen = Play.Screen();
            Assert.Contains("scene: LobbyScene", screen);
            Assert.Contains("UI Root/Bottom/PlanetName: ", screen);
            Assert.Contains("HeartCount: 5", screen);
            Assert.False(string.IsNullOrEmpty(Net_ST.I.m_LoginId));
        }
    }

    [Fact]
    public void BootGoesOfflineWithoutTheServer()
    {
        Play.Start("CiScene");
        Play.Do("wait 6");
        Assert.Contains("scene: LobbyScene", Play.Screen());
        Assert.False(Net_ST.I.IsConnect());
    }
}
