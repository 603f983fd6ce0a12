using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Spine.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Lobby, part 1: the start-up chain, browsing the planets, starting a stage, growth after a stage, hearts and the
// saved values, played through the example's lobby; then the rules they rest on.
public class LobbyTests
{
    static SceneMain Main => Singleton<SceneMain>.I;
    static UserInfoData Info => Global_Manager.m_Player_Info;
    static string T(string korean) => STM.I.Trans(korean);

    public LobbyTests() => Engine.NewProcess();

    // The program started anew on the same save.
    static void Restart()
    {
        Engine.NewProcess(); Player.Reset(); Program.Register();
        Player.LoadScene("LobbyScene");
        Play.Do("wait 1");
    }

    static string Saved(string key)
    {
        var d = new Dictionary<string, string> { { key, "" } };
        Engine.Run(Net_ST.I.OFF_Load(d, null, false), () => true);
        return d[key];
    }

    static string[] Dots() => Enumerable.Range(0, Main.m_Page_Parent.childCount).Select(i => Main.m_Page_Parent.GetChild(i).GetComponent<UISprite>().spriteName).ToArray();

    // ------------------------------------------------------------------------------------------------ the jobs

    [Fact]
    public void OfflineStartUpLoadsThePlayerOnceAndWaitsForTheIntro()
    {
        Play.Lobby(ready: false);
        // Offline the chain falls back to loading the player here; the intro plays and nothing opens over it.
        string s = Play.Do("wait 2\nscreen");
        Assert.Contains("popup: UI Root/PopupParent/PopupSynopsis(Clone)", s);
        Assert.DoesNotContain("PopupOk", s);
        Assert.Equal(SceneMain.UI_STATE.LOAD_PLAYERINFO, Main.m_UI_SATATE);
        s = Play.Do("key Escape\nwait 3\nscreen");
        Assert.Equal(SceneMain.UI_STATE.READY_TOUCH, Main.m_UI_SATATE);
        Assert.Contains("PopupOk(Clone)/m_titleLabel: 주간 출석", s);
        Assert.Contains("HeartCount: 5", s);
        // Started anew, the intro is not shown again.
        Restart();
        Assert.DoesNotContain("PopupSynopsis", Play.Screen());
        Assert.Equal(SceneMain.UI_STATE.READY_TOUCH, Main.m_UI_SATATE);
    }

    [Fact]
    public void OnlineStartUpJoinsLinksAndStepsThroughTheNoticesSkeletonJsonAsks()
    {
        using (Engine.Server())
        {
            Play.Lobby(ready: false);
            STD.I.m_skeleton_json = "{\"view_bigbanner\":true,\"view_moregame\":true,\"view_attendance\":false}";
            try
            {
                Engine.Until(() => Main.m_UI_SATATE == SceneMain.UI_STATE.LOAD_PLAYERINFO);
                // No account: the social login is unknown, so a guest joins, logs in and links the platform id.
                Assert.Equal("google", Net_ST.I.LOADTEXT("SOCIAL_TYPE"));
                Assert.Equal(Net_ST.I.LOADTEXT("LOGIN_UID"), Net_ST.I.m_LoginId);
                Assert.NotEqual("", Net_ST.I.m_LoginId);
                Assert.Contains("popup: UI Root/PopupParent/PopupBigBanner(Clone)", Play.Do("wait 1\nkey Escape\nwait 3\nscreen"));
                Assert.Contains("PopupExit(Clone)/m_titleLabel: 추천 게임", Play.Do("tap PopupBigBanner(Clone)/Close\nwait 2\nscreen"));
                Play.Do("tap PopupExit(Clone)/Close\nwait 2");
                Assert.Equal(SceneMain.UI_STATE.READY_TOUCH, Main.m_UI_SATATE);
                Assert.Contains("PopupOk(Clone)/m_titleLabel: 주간 출석", Play.Screen());
            }
            finally { STD.I.m_skeleton_json = ""; }
        }
    }

    [Fact]
    public void PlanetsScrollByDragAndArrowsWithTheirNamePetSlotsAndDots()
    {
        Play.Lobby();
        Info.petInfo[3] = new UserInfoData.PetInfo { isOpen = true, level = 1 };
        Info.PlacePet(3, 0);
        string s = Play.Do("drag 600 640 100 640 Group_Planets/0/baseClipPanel/planetBaseSprite\nwait 2\nscreen");
        Assert.Contains("Bottom/PlanetName: " + T("초록 행성"), s);
        Assert.Contains("Group_Planets/1/Locked: Locked", s);
        Assert.Equal(new[] { "icon_page_2", "icon_page_1", "icon_page_2" }, Dots());
        // A coming-soon planet, tapped and centred, says so, and the start button does nothing there.
        s = Play.Do("tap Group_Planets/2\nwait 1\ntap OnGameStartButtonClicked\nwait 2\nscreen");
        Assert.Contains("Group_Planets/2/ComingSoon: Coming soon", s);
        Assert.Contains("Bottom/PlanetName: " + T("얼음 행성"), s);
        Assert.Contains("HeartCount: 5", s);
        Assert.Equal(SceneMain.UI_STATE.READY_TOUCH, Main.m_UI_SATATE);
        // Back by a drag the other way and the arrow: planet 0 again, with the pet placed meanwhile in its slot.
        s = Play.Do("drag 100 640 600 640 Group_Planets/2/baseClipPanel/planetBaseSprite\nwait 2\ntap ScrollBack\nwait 1\nscreen");
        Assert.Contains("Bottom/PlanetName: " + T("시작의 행성"), s);
        Assert.Equal(new[] { "icon_page_1", "icon_page_2", "icon_page_2" }, Dots());
        Assert.Equal("pet_puppy_SkeletonData", GameObject.Find("Group_Planets/0/m_Layer_Pet/0/팻").GetComponent<SkeletonAnimation>().skeletonDataAsset.name);
    }

    [Fact]
    public void StartSpendsAHeartAndChangesToAStageOfTheTreeLevelThroughTheLoadingOverlay()
    {
        Play.Lobby();
        Play.Do("tap OnGameStartButtonClicked\nwait 2.2");
        Assert.Equal("4", Saved("heart"));
        Assert.False(Match3_Manager.isHeartFreeStart);
        Assert.NotNull(GameObject.Find("Loading"));
        Play.Do("wait 3");
        Assert.Equal("GameScene", SceneManager.GetActiveScene().name);
        Assert.Equal("000101", Global_Manager.m_Select_Stage.m_ID);
    }

    [Theory]
    [InlineData(false), InlineData(true)]
    public void WithNoHeartsTheAdOfferOrFreeHeartTimeStartsTheStageWithoutAHeart(bool freeTime)
    {
        Play.Lobby();
        Net_ST.I.INVEN_HEART = 0;
        if (freeTime) Info.heartFreeInfo = new UserInfoData.HeartFreeInfo { startTime = DateTime.Now, freeTime = 1 };
        string s = Play.Do("wait 0.1\ntap OnGameStartButtonClicked\nwait 1\nscreen");
        Assert.Equal(!freeTime, s.Contains("m_titleLabel: " + T("하트 부족")));
        if (!freeTime) Play.Do("tap PopupOk_Custom(Clone)/m_BtnOk");
        Play.Do("wait 4");
        Assert.Equal("GameScene", SceneManager.GetActiveScene().name);
        Assert.Equal("0", Saved("heart"));
        if (freeTime) Assert.True(Match3_Manager.isHeartFreeStart);
    }

    [Fact]
    public void AfterAStageThePlanetGrowsGrantsItsPetAndScrollsToTheNextPlanet()
    {
        // As the game's result leaves it: planet 0's first tree full (1000 exp, all of it from this stage), planet 1 open.
        Engine.NewProcess();
        Global_Manager.m_Select_Stage = Global_Manager.m_STAGE_Dictionary["000101"];
        Info.planetInfo[0].planetFullExp = 1000;
        Info.planetInfo[1] = new UserInfoData.PlanetInfo { isOpen = true };
        Global_Manager.m_Result_Data = new Global_Manager.GameEndResult { resultPoint = 1000 };
        Global_Manager.m_IsScrollPlanetView = true;
        Play.Start("LobbyScene");
        string s = Play.Do("wait 2\nscreen");
        Assert.DoesNotContain("Group_Planets/0/progress", s);                 // a full tree hides its share
        Assert.Contains("PopupClearPetGain(Clone)/m_Pet_Name: " + T("Owl"), s);
        Assert.Equal("{\"InfoList\":[[4,1,1]]}", Saved("pet_info"));
        Engine.Until(() => Global_Manager.m_Result_Data == null, 30);
        Play.Do("wait 1");
        Assert.Equal(1, Main.m_Scroll_Planet.scrollIndex);
        Assert.False(Global_Manager.m_IsScrollPlanetView);
    }

    [Fact]
    public void HeartCounterShowsTheRefillTimeOnlineThenTheFreeTimeUntilItEnds()
    {
        using (Engine.Server())
        {
            Play.Lobby();
            Net_ST.I.INVEN_HEART = 3;
            string s = Play.Do("wait 60\nscreen");
            Assert.Contains("HeartCount: 3", s);
            Assert.Matches(@"HeartTime: 2[89]:\d\d", s);
            Assert.Contains("HeartCount: 4", Play.Do("wait 1745\nscreen"));
            // Free hearts: the count gives way to the time left, which runs out on the clock and is then cleared.
            Info.heartFreeInfo = new UserInfoData.HeartFreeInfo { startTime = DateTime.Now.AddHours(-1).AddSeconds(3), freeTime = 1 };
            Engine.Run(Net_ST.I.OFF_Save(new Dictionary<string, string> { { "item_heartFreeCount", Info.HeartFreeToJson() } }), () => true);
            s = Play.Do("wait 0.1\nscreen");
            Assert.Matches("HeartTime: 00:0[12]", s);
            Assert.DoesNotContain("HeartCount", s);
            System.Threading.Thread.Sleep(3100);
            Assert.Contains("HeartCount: 4", Play.Do("wait 0.1\nscreen"));
            Assert.False(Singleton<CheckHeartFree>.I.isFree);
            Assert.Equal("", Saved("item_heartFreeCount"));
        }
    }

    [Fact]
    public void WhatTheLobbyChangedIsThereAfterARestart()
    {
        Play.Lobby();
        Play.Do("tap OnGameStartButtonClicked\nwait 5");
        // The game's result as it leaves it (planet 0 grown by 1000 and saved), then back to the lobby, which grants the pet.
        Info.planetInfo[0].planetFullExp = 1000;
        Engine.Run(Net_ST.I.OFF_Save(new Dictionary<string, string> { { "planet_info", Info.PlanetInfoToJson() } }), () => true);
        Global_Manager.m_Result_Data = new Global_Manager.GameEndResult { resultPoint = 1000 };
        Match3_Manager.I.ChangeScene("LobbyScene", new List<string>());
        Play.Do("wait 4");
        Engine.Until(() => Global_Manager.m_Result_Data == null, 30);
        Restart();
        string s = Play.Screen();
        Assert.Contains("HeartCount: 4", s);
        Assert.DoesNotContain("Group_Planets/0/progress", s);
        Assert.True(Info.petInfo[4].isOpen);
        Assert.DoesNotContain("PopupSynopsis", s);
    }

    // ------------------------------------------------------------------------------------------------ the rules

    [Theory]
    [InlineData(0, 0, 0, 1), InlineData(0, 999, 99, 1), InlineData(0, 1000, 100, 2)]
    [InlineData(1, 1500, 25, 1), InlineData(1, 3000, 50, 2), InlineData(1, 4420, 67, 2), InlineData(1, 7000, 100, 3), InlineData(1, 9000, 100, 3)]
    public void PlanetProgressAndTreeLevelFollowTheExp(int planet, int exp, int progress, int level)
    {
        Global_Manager.m_Planet_Res[planet].CalcPlanetProgress(exp, out int p, out int l);
        Assert.Equal((progress, level), (p, l));
    }

    [Theory]
    [InlineData(900, false), InlineData(1000, true)]    // the tree not full yet; full, but the pet had already
    public void GrowthGrantsNoPetBeforeTheFullTreeNorASecondTime(int exp, bool owned)
    {
        Engine.NewProcess();
        Global_Manager.m_Select_Stage = Global_Manager.m_STAGE_Dictionary["000101"];
        Info.planetInfo[0].planetFullExp = exp;
        if (owned) Info.petInfo[4] = new UserInfoData.PetInfo { isOpen = true, level = 3 };
        Global_Manager.m_Result_Data = new Global_Manager.GameEndResult { resultPoint = 500 };
        Play.Start("LobbyScene");
        Engine.Until(() => Global_Manager.m_Result_Data == null, 30);
        Assert.Equal(exp < 1000, Play.Screen().Contains($"Group_Planets/0/progressBox/progressText: {exp / 10}%"));
        Assert.Equal(owned ? 3 : 0, Info.petInfo.TryGetValue(4, out var pet) ? pet.level : 0);
        Assert.Equal("", Saved("pet_info"));
    }

    [Fact]
    public void PlayerValuesGoToJsonAndBack()
    {
        var a = new UserInfoData();
        a.planetInfo[0] = new UserInfoData.PlanetInfo { isOpen = false, planetFullExp = 1000 };
        a.planetInfo[1] = new UserInfoData.PlanetInfo { isOpen = true, planetFullExp = 4420 };
        a.petInfo[4] = new UserInfoData.PetInfo { isOpen = true, level = 2 };
        a.petInfo[1] = new UserInfoData.PetInfo { isOpen = false, level = 0 };
        a.PlacePet(4, 1);
        a.heartFreeInfo = new UserInfoData.HeartFreeInfo { startTime = new DateTime(2026, 12, 13, 9, 30, 5), freeTime = 3 };
        var b = new UserInfoData();
        b.SetPlanetInfoByJson(a.PlanetInfoToJson()); b.SetPetInfoByJson(a.PetInfoToJson());
        b.SetPetDeployInfoByJson(a.PetDeployInfoToJson()); b.HeartFreeFromJson(a.HeartFreeToJson());
        Assert.True(b.planetInfo[0].isOpen);    // planet 0 is always open
        Assert.Equal((1000, true, 4420), (b.planetInfo[0].planetFullExp, b.planetInfo[1].isOpen, b.planetInfo[1].planetFullExp));
        Assert.Equal((true, 2, false), (b.petInfo[4].isOpen, b.petInfo[4].level, b.petInfo[1].isOpen));
        Assert.Equal(new[] { -1, 4 }, b.petDeployInfoList);
        Assert.Equal((a.heartFreeInfo.startTime, 3), (b.heartFreeInfo.startTime, b.heartFreeInfo.freeTime));
    }

    // The heart that flies to the start button arcs through a point as far from both ends, off the straight line.
    [Fact]
    public void TheFlyingHeartArcsSymmetricallyBetweenItsEnds()
    {
        Play.Start("LobbyScene");
        var heart = NGUITools.AddChild(Main.m_PopupParent.gameObject, Resources.Load<GameObject>("Inspector/Object_FlyingHeart")).GetComponent<Object_FlyingHeart>();
        Vector2 from = new Vector2(-250, 560), to = new Vector2(0, -560);     // the heart counter to the start button
        var path = new List<Vector2>();
        Engine.Run(heart.FlyHeart(from, to, 0.8f), () => { path.Add(heart.transform.position); return path.Count > 25; });
        Vector2 top = path.OrderBy(p => Math.Abs((to.x - from.x) * (p.y - from.y) - (to.y - from.y) * (p.x - from.x))).Last();
        Assert.InRange((top - from).magnitude - (top - to).magnitude, -1f, 1f);
        Assert.InRange((top - (from + to) * 0.5f).magnitude, 99f, 101f);      // half the control point's 200 off the line
        Assert.Equal(to, path.Last());
    }

    // The planet table and the free-heart time read the same whatever the device's culture, and saved in one
    // culture, the time reads back in another.
    [Fact]
    public void NumbersAndTimesReadTheSameInAnyCulture()
    {
        var invariant = Global_Manager.LoadCSVDataList<PlanetResData>("PropertyData/planet_res");
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        var a = new UserInfoData { heartFreeInfo = new UserInfoData.HeartFreeInfo { startTime = new DateTime(2026, 12, 13, 21, 30, 5), freeTime = 3 } };
        var b = new UserInfoData();
        try
        {
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            string saved = a.HeartFreeToJson();
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            b.HeartFreeFromJson(saved);
            var german = Global_Manager.LoadCSVDataList<PlanetResData>("PropertyData/planet_res");
            Assert.Equal(invariant.Select(p => (string.Join(" ", p.treeSize), p.planetPosition)), german.Select(p => (string.Join(" ", p.treeSize), p.planetPosition)));
        }
        finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
        Assert.Equal(a.heartFreeInfo.startTime, b.heartFreeInfo.startTime);
        Assert.Contains(invariant, p => p.treeSize.Any(s => s != (int)s));   // the table has fractions
    }

    // A deploy slot is a slot of the deploy list, however many pets are owned.
    [Fact]
    public void DeploySlotsAreThoseOfTheDeployList()
    {
        var a = new UserInfoData();
        a.petInfo[3] = new UserInfoData.PetInfo { isOpen = true, level = 1 };
        a.PlacePet(3, 1);                            // one pet owned, in the second slot
        Assert.True(a.IsDeploy(3, 1));
        a.DisplacePet(-1, 1);
        Assert.Equal(new[] { -1, -1 }, a.petDeployInfoList);
        for (int p = 1; p <= 3; p++) a.petInfo[p] = new UserInfoData.PetInfo { isOpen = true, level = 1 };
        Assert.False(a.IsDeploy(3, 2));              // three pets, two slots: slot 2 holds none
    }

    [Fact]
    public void AGuideIsReportedUnwatchedOnceEvenAcrossARestart()
    {
        Engine.Fresh();
        var sender = new GameObject("sender").AddComponent<StaticCoroutineScript>();
        var seen = new List<bool>();
        var guide = new GuideCheck();
        guide.CheckIsWatchedGuide(sender, "2_1", seen.Add);
        guide.CheckIsWatchedGuide(sender, "2_1", seen.Add);
        new GuideCheck().CheckIsWatchedGuide(sender, "2_1", seen.Add);
        new GuideCheck().CheckIsWatchedGuide(sender, "3_1", seen.Add);
        new GuideCheck().CheckIsWatchedGuide(sender, "1_2", seen.Add);    // no guide there
        Assert.Equal(new[] { false, true, true, false, true }, seen);
    }
}
