/*
 * Plays the example's lobby through Play to check STM's translation, SoundManager, the popup stack
 * with the back key, and STM.Default_Event's error popups. Each test starts a new engine process
 * in the constructor. InLanguage swaps Net_ST's language through reflection and clears STM's
 * cached column so Trans looks it up again. It restores both afterwards, even if the test fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// For callers: STM.Trans through the lang table, SoundManager, the popup framework with the back key, and
// STM.Default_Event's server-error popups, played through the example's lobby; then the rules they rest on.
public class StmTests
{
    static SceneMain Main => Singleton<SceneMain>.I;

    public StmTests() => Engine.NewProcess();

    // Net_ST's language as if the system language were another; the column is looked up again.
    static void InLanguage(string lang, Action play)
    {
        PropertyInfo p = typeof(Net_ST).GetProperty("m_LANG");
        object old = p.GetValue(Net_ST.I);
        p.SetValue(Net_ST.I, lang);
        STM.I.Lang_X = -1;
        try { play(); }
        finally { p.SetValue(Net_ST.I, old); STM.I.Lang_X = -1; }
    }

    /// <summary>
    /// SingleOrDefault gives null when nothing plays the sound and throws if more than one speaker
    /// does.
    /// </summary>
    static AudioSource Source(string soundId) =>
        SoundManager.GetPlayingSpeaker(soundId).Select(s => s.GetComponent<AudioSource>()).SingleOrDefault();

    // ------------------------------------------------------------------------------------------------ the jobs

    [Theory]
    [InlineData("en", "Starting Planet"), InlineData("ko", "시작의 행성"), InlineData("ar", "بكوك ةيادبلا")]
    public void ThePlanetNameIsShownInTheSystemLanguage(string lang, string shown) => InLanguage(lang, () =>
    {
        // ready: false leaves the lobby's opening popups alone; only the planet name label is
        // read.
        Play.Lobby(ready: false);
        // Carriage returns are dropped so the check that ends in \n holds whatever the line
        // ending.
        Assert.Contains("UI Root/Bottom/PlanetName: " + shown + "\n", Play.Do("wait 3\nscreen").Replace("\r", ""));
    });

    [Fact]
    public void LobbyMusicPlaysAndTheStartButtonFadesItUnderTheLoadingSoundIntoThePuzzleMusic()
    {
        Play.Lobby();
        AudioSource lobby = Source("bgm_lobby");
        Assert.True(lobby.isPlaying);
        Assert.Equal(("bgm_lobby", 1f), (lobby.clip.name, lobby.volume));
        Play.Do("tap OnGameStartButtonClicked\nwait 2.3");
        Assert.Equal("Effect_Loading", Source("Effect_Loading").clip.name);
        // At 2.3 s the loading effect plays while the lobby music is partway through its fade,
        // neither silent nor full.
        Assert.InRange(lobby.volume, 0.01f, 0.99f);
        Play.Do("wait 1.5");
        Assert.Equal("GameScene", SceneManager.GetActiveScene().name);
        Assert.False(SoundManager.IsPlayingSound("bgm_lobby"));
        Assert.Equal(("bgm_puzzle", 0.3f), (Source("bgm_puzzle").clip.name, Source("bgm_puzzle").volume));
    }

    [Fact]
    public void PopupsStackOnTheirParentAnswerTheSenderAndTheBackKeyClosesTheTopOneOnly()
    {
        Play.Lobby();
        Play.Do("tap Top/Show_Option\nwait 1\ntap Top/Show_SandMail\nwait 1");
        var option = GameObject.Find("PopupParent/PopupOption(Clone)");
        var text = GameObject.Find("PopupParent/PopupText(Clone)");
        // The later popup gets the higher depth, 20 then 30, so it draws on top.
        Assert.Equal((20, 30), (option.GetComponent<UIPanel>().depth, text.GetComponent<UIPanel>().depth));
        Play.Do("key Escape\nwait 1");
        // option and text hold the found objects, and Unity's overloaded == reports a destroyed
        // object as null, so this shows that the Escape destroyed only the text popup.
        Assert.True(text == null && option != null);
        Play.Do("key Escape\nwait 1");
        Assert.True(option == null);
        // With nothing open the back key asks whether to quit; its cancel and the text popup's OK call the lobby.
        Assert.Contains("m_titleLabel: 게임종료", Play.Do("key Escape\nwait 1\nscreen"));
        Assert.Contains("CallBack: ok_게임종료취소", Play.Do("tap PopupExit(Clone)/m_BtnCancel\nwait 1"));
        // The typed text follows the callback's return value after a |.
        Assert.Contains("CallBack: ok_건의한다|too slow", Play.Do("tap Top/Show_SandMail\nwait 1\ntype m_textInput too slow\ntap PopupText(Clone)/Button_OK\nwait 1"));
        Assert.Equal(0, Main.m_PopupParent.childCount);
    }

    [Fact]
    public void AServerThatLostTheAccountMidSessionGetsTheLoginFirstErrorPopup()
    {
        // The first server goes away after the lobby logs in; the second has no record of that
        // account.
        using (Engine.Server()) Play.Lobby();
        using (Engine.Server())
        {
            // The client reconnects and sends its login again, which the new server does not know.
            Engine.Until(() => Net_ST.I.IsConnect() && Net_ST.I.m_Q_LoginMsg == "");
            Play.Do("tap Top/Show_Option\nwait 1\ntap Button_Social");
            Engine.Until(() => GameObject.Find("PopupOption(Clone)/PopupOk(Clone)") != null);
            string s = Play.Screen();
            Assert.Contains("PopupOption(Clone)/PopupOk(Clone)/m_titleLabel: 오류", s);
            Assert.Contains("PopupOption(Clone)/PopupOk(Clone)/m_textLabel: 로그인 먼저 해야함", s);
        }
        // Back closes only the error popup nested in the option popup.
        Play.Do("key Escape\nwait 1");
        Assert.Null(GameObject.Find("PopupOption(Clone)/PopupOk(Clone)"));
        Assert.NotNull(GameObject.Find("PopupParent/PopupOption(Clone)"));
    }

    // ------------------------------------------------------------------------------------------------ the rules

    [Theory]
    [InlineData("xx", "게임종료", "Quit Game")]                           // an unknown language reads English
    [InlineData("ko", "게임종료", "게임종료")]
    [InlineData("ZH_TW", "게임종료", "게임종료")]                        // the language's own column (a copy of Korean)
    [InlineData("en", "평화롭고 아름다운 행성들의 나라\n'플래닛 코스모스'", "A land of peaceful, beautiful planets\r\n'Planet Cosmos'")]
    [InlineData("ar", "시작의 행성", "بكوك ةيادبلا")]                      // each Arabic run reversed in its place
    [InlineData("ar", "없는 글 ابج", "없는 글 ابج")]                    // no row: unchanged, not reversed
    public void TransReadsTheLanguageColumnOfTheSourceTextsRow(string lang, string source, string shown) =>
        InLanguage(lang, () => Assert.Equal(shown, STM.I.Trans(source)));

    [Theory]
    [InlineData(true), InlineData(false)]
    public void MusicAndEffectsPlayOnlyWhileTheirOptionIsOn(bool on)
    {
        Play.Lobby();
        // Stopping everything first means only the sounds this test starts are counted.
        SoundManager.StopAllSound();
        STD.I.OPTION_BGM = STD.I.OPTION_FX = on;
        // The short wait lets the lobby react to the changed options before any sound is played.
        Play.Do("wait 0.1");
        SoundManager.Speaker fx = SoundManager.PlayEffectSound("Effect_Swipe"), bgm = SoundManager.PlayBGM(new List<string> { "bgm_intro" });
        // With the option off, both play calls return null.
        Assert.Equal(on, fx != null && bgm != null);
        Assert.Equal(on, SoundManager.IsPlayingSound("Effect_Swipe") && SoundManager.IsPlayingSound("bgm_intro"));
        Assert.Equal(on, SoundManager.IsPlayingSound("bgm_lobby"));             // the lobby restarts its music only if on
        if (on) Assert.Equal("Effect_Swipe", fx.GetComponent<AudioSource>().clip.name);
    }

    [Fact]
    public void BackGivesAYesNoItsCancelAndAnOkItsOkAndEachButtonReportsItsReturn()
    {
        Play.Lobby();
        Transform parent = Main.m_PopupParent;
        // Keeps only the printed CallBack lines, joined by spaces, so each case compares the one
        // answer it produced.
        string Answer(string commands) => string.Join(" ", Play.Do(commands).Split('\n').Where(l => l.StartsWith("CallBack")));
        // The arguments after the texts pair a callback name with the value each button returns:
        // yes first, then no.
        STM.I.PopupYesNo(Main, parent, "t", "x", "CallBack", "예", "CallBack", "아니오");
        // Back on a yes/no gives the no value, as the Close button does below; on an ok popup it
        // gives the ok value.
        Assert.Equal("CallBack: 아니오", Answer("wait 1\nkey Escape\nwait 1"));
        STM.I.PopupYesNo(Main, parent, "t", "x", "CallBack", "예", "CallBack", "아니오");
        Assert.Equal("CallBack: 예", Answer("wait 1\ntap PopupOk(Clone)/m_BtnOk\nwait 1"));
        STM.I.PopupYesNo(Main, parent, "t", "x", "CallBack", "예", "CallBack", "아니오");
        Assert.Equal("CallBack: 아니오", Answer("wait 1\ntap PopupOk(Clone)/Close\nwait 1"));
        STM.I.PopupOk(Main, parent, "t", "x", "CallBack", "확인");
        Assert.Equal("CallBack: 확인", Answer("wait 1\nkey Escape\nwait 1"));
        // Every answered popup has closed itself.
        Assert.Equal(0, parent.childCount);
    }

    /// <summary>
    /// Tokens are parsed by MSG_paser. For a blocked user, a tab separates the end time from the
    /// reason, and the end time is shown only to the hour.
    /// </summary>
    [Theory]
    [InlineData(MSG_TYPE.SERVER_MSG_SERVER_BUSY, "", "서버 혼잡, 20초 뒤에 재시도 바람", false)]
    [InlineData(MSG_TYPE.SERVER_MSG_DB_MAINTENANCE, "06:00까지", "서버 점검중\n06:00까지", false)]
    [InlineData(MSG_TYPE.SERVER_MSG_BLOCK_USER, "2030-01-02-03-04\t욕설", "시스템에 의해 [2030년 01월 02일 03시] 까지\n 게임 접속을 제한 합니다.\n사유 : 욕설", false)]
    [InlineData(MSG_TYPE.SERVER_MSG_DUPLICATE_LOGIN, "", "다른 기기에서 접속, 연결을 종료", true)]
    [InlineData(MSG_TYPE.SERVER_MSG_BAD_CHUNK, "", "청크값이 틀렸음", true)]
    [InlineData(MSG_TYPE.SOCKET_TIMEOUT, "", null, false)]
    [InlineData(MSG_TYPE.SERVER_NOTFOUND, "", null, false)]
    public void ServerErrorsShowTheirPopupAndTheSessionEndingOnesGoBackToTheStart(MSG_TYPE type, string tokens, string text, bool toCi)
    {
        Play.Lobby();
        STM.I.Default_Event(Main, Main.m_PopupParent, type, new MSG_paser(tokens));
        // Socket timeout and server-not-found raise no popup, so those rows stop here.
        Assert.Equal(text == null ? 0 : 1, Main.m_PopupParent.childCount);
        if (text == null) return;
        ScriptPopupOk popup = Main.m_PopupParent.GetComponentsInChildren<ScriptPopupOk>()[0];
        Assert.Equal(("오류", text), (popup.m_titleLabel.GetComponent<UILabel>().text, popup.m_textLabel.GetComponent<UILabel>().text));
        Play.Do("wait 1\ntap PopupOk(Clone)/m_BtnOk\nwait 1");
        // Duplicate login and a bad chunk end the session and go back to CiScene; the other errors
        // stay in the lobby.
        Assert.Equal(toCi ? "CiScene" : "LobbyScene", SceneManager.GetActiveScene().name);
    }
}
