/*
 * Drives the lobby's popups with Play scripts (tap, type, key, wait, background, screen). Results
 * are checked three ways: the screen dump, live scene objects found by path, and player values
 * read back through the offline loader. Tests that need the server wrap their body in Online,
 * which stops the server when the body returns or throws. The rule tests reach private fields and
 * shared statics by reflection (the paid store, shop rows, a click time) and put the shared ones
 * back in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// Lobby, part 2: pets, gacha, shop, bottle, TV and exit popup, options, social, coupon and the other buttons,
// played through the example's lobby; then the rules they rest on.
public class LobbyPopupTests
{
    /// <summary>
    /// Both are read anew on each use rather than kept, because NewProcess replaces m_Player_Info
    /// with a new object before every test.
    /// </summary>
    static SceneMain Main => Singleton<SceneMain>.I;
    static UserInfoData Info => Global_Manager.m_Player_Info;

    /// <summary>
    /// xUnit makes a new instance for each test, so every test starts from reset statics; the save
    /// files are left as they are.
    /// </summary>
    public LobbyPopupTests() => Engine.NewProcess();

    // The lobby, ready with nothing open.
    static void Lobby()
    {
        Play.Lobby();
        // A popup left over from the lobby's start would fail here, rather than make a later tap
        // by path such as PopupOk_Custom(Clone) hit the wrong object.
        Assert.Equal(0, Main.m_PopupParent.childCount);
    }

    // A player value as saved.
    static string Val(string key) { var d = new Dictionary<string, string> { { key, null } }; Engine.Run(Net_ST.I.OFF_Load(d, null, false), () => true); return d[key]; }
    /// <summary>
    /// These are the four item types the bottle can give. Tests compare the saved counts before and
    /// after to learn which type came and how many.
    /// </summary>
    static readonly ShopItemType[] Prizes = { ShopItemType.Shuffle, ShopItemType.Hammer, ShopItemType.Star, ShopItemType.Heart };
    /// <summary>
    /// Reads the count saved under the shop's key string for the type; int.Parse throws if that
    /// value is missing or not a number.
    /// </summary>
    static int Num(ShopItemType type) => int.Parse(Val(ScriptPopupShopLite.ShopItemTypeToString(type)));
    /// <summary>
    /// Runs the source text through the current language table, so an assertion matches whichever
    /// language is active.
    /// </summary>
    static string T(string korean) => STM.I.Trans(korean);
    /// <summary>
    /// GameObject.Find returns null for a missing or inactive object, so a wrong path fails here
    /// with a null reference.
    /// </summary>
    static string Label(string path) => GameObject.Find(path).GetComponent<UILabel>().text;
    /// <summary>
    /// Only the player data changes; the scene shows the pet after something rebuilds from petInfo.
    /// </summary>
    static void Own(int pet, int level) => Info.petInfo[pet] = new UserInfoData.PetInfo { isOpen = true, level = level };
    /// <summary>
    /// The using kills the server process even when an assertion inside play throws.
    /// </summary>
    static void Online(Action play) { using (Engine.Server()) play(); }

    [Fact]
    public void PetIsDeployedOntoAPlanetSlot()
    {
        Lobby();
        Own(3, 1);
        // Own only changed data, so the first planet's pet slots are rebuilt from the new petInfo
        // before the taps.
        Main.m_Group_Planets.GetChild(0).GetComponent<Object_Planet>().RefreshPetSlot();
        // The empty slot's arrow opens the list in select mode; a pet not met yet only gives a hint.
        Assert.Contains(T("아직 만나지 못한 친구야"), Play.Do("tap Group_Planets/0/m_Layer_Pet/0/화살표\nwait 1\ntap m_Pet_Table/2\nwait 1\nscreen"));
        // -1 marks an empty slot: tapping the unmet pet in table row 2 deployed nothing.
        Assert.Equal(-1, Info.petDeployInfoList[0]);
        Play.Do("tap PopupOk_Custom(Clone)/m_BtnOk\nwait 1\ntap m_Pet_Table/3\nwait 1\ntap PopupPetList(Clone)/Close\nwait 2");
        // After the list closes, the saved JSON pairs slot indices with pet ids: slot 0 holds pet
        // 3 and slot 1 is still empty (-1).
        Assert.Equal("{\"InfoList\":[[0,3],[1,-1]]}", Val("pet_deploy_info"));
        Assert.True(GameObject.Find("Group_Planets/0/m_Layer_Pet/0/팻").activeInHierarchy);
        // Find skips inactive objects, so null means the arrow is hidden or removed now that the
        // slot holds a pet.
        Assert.Null(GameObject.Find("Group_Planets/0/m_Layer_Pet/0/화살표"));
    }

    [Fact]
    public void PetListShowsTheSkillBalloonAndLockedPets()
    {
        Lobby();
        Own(1, 2);
        string s = Play.Do("tap Top/팻도감\nwait 1\ntap m_Pet_Table/1\nwait 1\nscreen");
        // Line breaks become spaces because the regex dot does not match a newline. The pattern
        // wants 10% before the next-level text and 15% after it, the values for pet 1 at level 2.
        Assert.Matches("10%.*" + T("다음 레벨") + ".*15%", Label("PetInfoDummy(Clone)/Box/택스트").Replace("\n", " "));
        Assert.Equal("jam_2", GameObject.Find("PetInfoDummy(Clone)/Box/택스트/Icon1").GetComponent<UISprite>().spriteName);
        // The screen dump writes a label's line break as a backslash and an n, hence the escaped
        // join between the two texts.
        Assert.Contains("m_Pet_Table/4/howToGetText: " + T("시작의 행성") + "\\n" + T("클리어"), s);
        // Row 4 (not owned) carries a lock sprite; row 1 (owned through Own) has none.
        Assert.True(GameObject.Find("m_Pet_Table/4/lockSprite") != null && GameObject.Find("m_Pet_Table/1/lockSprite") == null);
        // A locked pet (won by clearing a planet) does nothing when tapped.
        Assert.DoesNotContain("PopupOk", Play.Do("tap m_Pet_Table/4\nwait 1\nscreen"));
    }

    [Fact]
    public void GachaDrawsForStarsAndDailyAfterAnAd()
    {
        Lobby();
        // 150 stars cover one normal draw; the saved 50 afterwards shows it cost 100.
        Net_ST.I.INVEN_GEM = 150;
        Assert.Contains("m_Celebrate_Text: " + T("축하합니다"),
            Play.Do("tap Top/팻도감\nwait 1\ntap OnNormalGacha\nwait 1\ntap PopupOk_Custom(Clone)/m_BtnOk\nwait 2\nscreen"));
        Assert.Equal("50", Val("gem"));
        // Whichever pet the draw picked, it is the only open one and must appear in the saved
        // pet_info as [id,1,1].
        Assert.Contains("[" + Info.petInfo.Single(p => p.Value.isOpen).Key + ",1,1]", Val("pet_info"));
        // 50 stars are not enough for another: the offer to open the shop instead.
        Assert.Contains(T("별이 부족해 상점으로 이동할까?"), Play.Do("tap PopupGachaResult(Clone)/Close\nwait 2\ntap OnNormalGacha\nwait 1\nscreen"));
        // Cancel declines the shop offer. The daily draw then runs after the ad, whose log line
        // appears in the Play output.
        Assert.Contains("watched to the end", Play.Do("tap PopupOk_Custom(Clone)/m_BtnCancel\nwait 1\ntap OnDailyGacha\nwait 1\ntap PopupOk_Custom(Clone)/m_BtnOk\nwait 2"));
        // Levels summed over all pets: the normal draw and the daily draw add one each, giving 2
        // whether they hit one pet or two.
        Assert.Equal(2, Info.petInfo.Values.Sum(p => p.level));
        // DAILY_GACHA_TIME is saved as DateTime ticks. It must lie between 19.9 and 20 hours
        // ahead, so the next free draw waits 20 h.
        Assert.InRange((new DateTime(long.Parse(Net_ST.I.LOADTEXT("DAILY_GACHA_TIME", "0"))) - DateTime.Now).TotalHours, 19.9, 20);
        // The next free draw waits: a countdown instead.
        Play.Do("tap PopupGachaResult(Clone)/Close\nwait 2\ntap OnDailyGacha\nwait 1");
        // The countdown reads hours:minutes:seconds; 19:59 allows for the seconds spent since the
        // draw.
        Assert.Matches("19:59:\\d\\d", Label("PopupOk_Custom(Clone)/m_smallTextLabel"));
    }

    [Fact]
    public void ShopSellsForAnAdForStarsAndNotForUnpaidMoney() => Online(() =>
    {
        Lobby();
        // Item_1 is the ad item: after the ad, the reward popup shows x15, and the save holds 15
        // stars.
        Assert.Contains("PopupOk_Reward(Clone)/m_textLabel: x15",
            Play.Do("tap Top/Show_Shop\nwait 1\ntap Item_1/buyButton\nwait 1\ntap PopupOk_Custom(Clone)/m_BtnOk\nwait 2\nscreen"));
        Assert.Equal("15", Val("gem"));
        // The item then waits about five minutes. 4:5x or 5:00 allows for the frames since the
        // purchase, and its button is disabled meanwhile.
        Assert.Matches(@"Item_1/priceText: (4:5\d|5:00)", Play.Do("tap PopupOk_Reward(Clone)/m_BtnOk\nwait 1\nscreen"));
        Assert.False(GameObject.Find("Item_1/buyButton").GetComponent<UIButton>().enabled);
        // Item_2 costs money. With the store unpaid the purchase fails, the log says so, and the
        // stars stay at 15.
        string money = Play.Do("tap Item_2/buyButton\nwait 1\nscreen");
        Assert.Contains("not paid", money);
        Assert.Contains("PopupOk(Clone)/m_textLabel: " + T("구매 실패"), money);
        Assert.Equal(15, Net_ST.I.INVEN_GEM);
        Net_ST.I.INVEN_GEM = 100;
        // With 100 stars, the right tab's Item_3 costs 30 (100 to 70), and the saved hearts read
        // 10.
        Play.Do("tap PopupShopLite(Clone)/PopupOk(Clone)/m_BtnOk\nwait 1\ntap 오른쪽탭\ntap Item_3/buyButton\nwait 1\ntap PopupOk_Custom(Clone)/m_BtnOk\nwait 2");
        Assert.Equal(("10", "70"), (Val("heart"), Val("gem")));
        Assert.Contains("보상 15개를 받았습니다.", Play.Do("tap PopupOk_Reward(Clone)/m_BtnOk\nwait 1\ntap Show_VideoAd\nwait 2\nscreen"));
        // The video ad adds 15 stars: 70 + 15 = 85.
        Assert.Equal(85, Net_ST.I.INVEN_GEM);
        Assert.Contains("Tapjoy: offerwall shown", Play.Do("tap PopupShopLite(Clone)/PopupOk(Clone)/m_BtnOk\nwait 1\ntap Show_Tapjoy\nwait 2"));
        // The restore button answers with the purchase-restore popup.
        Assert.Contains("PopupOk(Clone)/m_titleLabel: 결제 복구", Play.Do("tap Show_Restore\nwait 1\nscreen"));
    });

    [Fact]
    public void BottleCrossesTheLobbyAndGivesARewardAfterTheAd() => Online(() =>
    {
        Lobby();
        Transform bottle = GameObject.Find("Object_Bottle(Clone)").transform;
        float x = bottle.localPosition.x;
        // Until steps frames for up to 10 s, so a bottle that never moves fails with "not done in
        // time".
        Engine.Until(() => bottle.localPosition.x != x);   // it drifts across (after its pause between passes)
        // Declining the letter gives nothing.
        Play.Do("tap Object_Bottle(Clone)/bottleObj\nwait 1\ntap PopupOk_Custom(Clone)/m_BtnCancel\nwait 1");
        Assert.Equal(0, Main.m_PopupParent.childCount);
        // The four counts are taken before the claim. The label must show their total gain; for
        // example, 3 more hammers gives x3.
        int[] before = Prizes.Select(Num).ToArray();
        string s = Play.Do("tap Object_Bottle(Clone)/bottleObj\nwait 1\ntap PopupOk_Custom(Clone)/m_BtnOk\nwait 2\nscreen");
        Assert.Contains("PopupOk_Reward(Clone)/m_textLabel: x" + Prizes.Select((t, j) => Num(t) - before[j]).Sum(), s);
        // A non-empty LAST_BOTTLE_TIME shows the claim time was saved.
        Assert.NotEqual("", Net_ST.I.LOADTEXT("LAST_BOTTLE_TIME", ""));
    });

    [Fact]
    public void TvStripAndExitPopupShowTheServersGamesAndTheVisitReward() => Online(() =>
    {
        Lobby();
        // Three seconds of frames let the TV load the server's game list and its icons.
        Play.Do("wait 3");
        // The saved list version is 1, the one the server sent.
        Assert.Equal("1", Net_ST.I.LOADTEXT("OFFERWALL_VER", ""));
        foreach (string row in new[] { "Item_0", "Item_1" })
            Assert.NotNull(GameObject.Find("Object_TV(Clone)/m_item_panel/m_item_table/" + row + "/poster").GetComponent<UITexture>().mainTexture);
        Assert.True(Directory.GetFiles(Path.Combine(Application.persistentDataPath, "Banner")).Length >= 2);   // the icons, cached
        // A tap on an entry opens a store link carrying a referrer tag; the digit accepts any of
        // the listed ids.
        Assert.Matches(@"OpenURL: market://details\?id=10000000\d&referrer=ow_", Play.Do("tap Object_TV(Clone)/m_item_panel/m_item_table/Item_0"));
        // Escape in the lobby opens the exit popup, which lists the same games.
        Assert.Contains("m_textLabel: 게임을 종료 하시겠습니까?", Play.Do("key Escape\nwait 1\nscreen"));
        Assert.Matches(@"OpenURL: market://details\?id=10000000\d", Play.Do("tap PopupExit(Clone)/m_item_panel/m_item_table/Item_1"));
        // Back from our company's page more than 5 s after the click: 20 stars once a day.
        var clickTime = typeof(ScriptPopupExit).GetField("m_clickTime", BindingFlags.Instance | BindingFlags.NonPublic);
        ScriptPopupExit exit = GameObject.Find("PopupExit(Clone)").GetComponent<ScriptPopupExit>();
        Play.Do("tap PopupExit(Clone)/Click_OUR_COMPANY");
        clickTime.SetValue(exit, DateTime.Now.AddSeconds(-6));
        Assert.Contains("PopupOk_Reward(Clone)/m_textLabel: x20", Play.Do("background 0\nwait 1\nscreen"));
        // The second click, again backdated 6 s, gives nothing because the reward is once a day,
        // and the stars stay at 20.
        Play.Do("tap PopupOk_Reward(Clone)/m_BtnOk\nwait 1\ntap PopupExit(Clone)/Click_OUR_COMPANY");
        Assert.Equal("20", Val("gem"));
        clickTime.SetValue(exit, DateTime.Now.AddSeconds(-6));
        Assert.DoesNotContain("PopupOk_Reward", Play.Do("background 0\nwait 1\nscreen"));
        // OK in the exit popup quits, which shows up as Application.Quit in the output.
        Assert.Contains("Application.Quit", Play.Do("tap PopupExit(Clone)/m_BtnOk"));
    });

    [Fact]
    public void OptionsToggleShowLabelsMailLinkAndReplayTheIntro() => Online(() =>
    {
        Lobby();
        // One tap on each toggle; the labels and the STD flags then all read off.
        string s = Play.Do("tap Top/Show_Option\nwait 1\ntap Button_BGM\ntap Button_FX\ntap Button_NOTI\nwait 1\nscreen");
        Assert.Contains("m_Label_version: Ver.1 (sv.", s);
        Assert.Contains("m_Label_username: ID : " + Net_ST.I.m_LoginId, s);
        Assert.Contains("Button_NOTI/OnOff텍스트: OFF", s);
        Assert.False(STD.I.OPTION_BGM || STD.I.OPTION_FX || STD.I.OPTION_NOTI);
        // The support link is a mail link whose subject carries the login id.
        Assert.Matches("OpenURL: mailto:support@example.com\\?subject=.*" + Net_ST.I.m_LoginId, Play.Do("tap Button_Support"));
        Assert.Contains("소셜 계정이 등록되었습니다.", Play.Do("tap Button_Social\nwait 1\nscreen"));
        // Registering a social account saves its type under SOCIAL_TYPE.
        Assert.Equal("facebook", Net_ST.I.LOADTEXT("SOCIAL_TYPE", ""));
        // A second tap while the intro replays is ignored.
        Play.Do("tap PopupOption(Clone)/PopupOk(Clone)/m_BtnOk\nwait 1\ntap ShowIntro\nwait 2\ntap ShowIntro\nwait 1");
        // A single synopsis under the options popup shows that the second tap added none.
        Assert.Single(GameObject.Find("PopupOption(Clone)").transform.GetComponentsInChildren<ScriptPopupSynopsis>());
        Assert.True(Main.m_isReplayingIntro);
        // Escape ends the replay, and 4 s lets it close and clear the flag.
        Play.Do("key Escape\nwait 4");
        Assert.False(Main.m_isReplayingIntro);
    });

    // The language picked in the options is the one the next texts come out in; the flag view closes by its button.
    [Fact]
    public void LanguagePickedInTheOptionsTranslatesTheNextTexts()
    {
        Lobby();
        // Each round picks a language, closes the flag view, and then reads the shop's free-item
        // price, which must be in the language just picked.
        foreach (var (lang, free) in new[] { ("KO", "무료"), ("EN", "Free") })
        {
            Play.Do($"tap Top/Show_Option\nwait 1\ntap Button_Language\nwait 1\ntap PopupLanguage(Clone)/m_grid/{lang}\nwait 1\n" +
                "tap Button_Flag\nwait 1\ntap PopupPanel(Clone)/Close\nwait 1");
            // Neither the language list nor the flag panel may stay open.
            Assert.DoesNotMatch("PopupLanguage|PopupPanel", Play.Screen());
            Assert.Contains("priceText: " + free, Play.Do("key Escape\nwait 1\ntap Top/Show_Shop\nwait 1\nscreen"));
            // Escape closes the shop so the next round starts from the lobby.
            Play.Do("key Escape\nwait 1");
        }
    }

    // Leaving the account: "no" keeps it; "yes" removes it on the server and the boot starts a new guest with the same
    // Google sign-in, which no longer finds the old account.
    [Fact]
    public void LeavingTheAccountStartsAgainAsANewGuest() => Online(() =>
    {
        Lobby();
        string id = Net_ST.I.m_LoginId;
        // The 50 stars show, after "no", that the account and its save are untouched.
        Net_ST.I.INVEN_GEM = 50;
        Play.Do("tap Top/Show_LeaveAccount\nwait 1\ntap PopupOk(Clone)/m_BtnCancel\nwait 1");
        Assert.Equal((id, "50"), (Net_ST.I.m_LoginId, Val("gem")));
        // Ten seconds cover the server removing the account and the whole boot back to the lobby.
        Play.Do("tap Top/Show_LeaveAccount\nwait 1\ntap PopupOk(Clone)/m_BtnOk\nwait 10");
        Assert.Contains("StarCount: 0", Play.Screen());
        Assert.NotEqual(id, Net_ST.I.m_LoginId);
        // The new guest id, different from the old one, starts with G.
        Assert.StartsWith("G", Net_ST.I.m_LoginId);
    });

    [Fact]
    public void SocialShareMediaMailNicknameRankingCouponAndRating() => Online(() =>
    {
        Lobby();
        // Several buttons are tapped in one script. Each logs its own line, so the checks below
        // hold in any order.
        string s = Play.Do("tap Top/Show_Social\nwait 1\ntap Show_Achievement\ntap Show_Leaderboard\ntap PopupSocial(Clone)/Close\nwait 1\n" +
            "tap Top/Show_Message\ntap Top/Click_Media\ntap Top/Click_Media");
        foreach (string heard in new[] { "achievements UI", "leaderboard UI LeaderboardId", "Share: ", G.BuildSettings.ShareLink, "OpenURL: https://www.youtube.com/", "OpenURL: https://www.facebook.com/" })
            Assert.Contains(heard, s);
        // The typed inquiry is sent, and the success popup answers.
        Assert.Contains("문의메일 발송성공", Play.Do("tap Top/Show_SandMail\nwait 1\ntype PopupText(Clone)/m_textInput 하트가 부족해요\ntap Button_OK\nwait 2\nscreen"));
        // Ranking asks for a nickname first.
        Play.Do("tap PopupOk(Clone)/m_BtnOk\nwait 1\ntap Top/Show_Ranking\nwait 1\ntype PopupText(Clone)/m_textInput 별지기\ntap Button_OK\nwait 2\ntap PopupOk(Clone)/m_BtnOk\nwait 1");
        // The nickname typed on the first ranking call is kept in STD.
        Assert.Equal("별지기", STD.I.m_myNick);
        // The second call shows the ranking popup with the nickname before the score.
        Assert.Contains("PopupRanking(Clone)/m_scoreLabel: 별지기 : ", Play.Do("tap Top/Show_Ranking\nwait 1\nscreen"));
        // An empty coupon code is a wrong code.
        Assert.Contains("쿠폰 번호가 올바르지 않습니다.", Play.Do("key Escape\nwait 1\ntap Top/Coupon\nwait 1\ntap Click_UseCoupon\nwait 1\nscreen"));
        // The rating popup comes on the fifth call.
        Play.Do("tap PopupCoupon(Clone)/PopupOk(Clone)/m_BtnOk\nwait 1\nkey Escape\nwait 1\ntap Top/Show_FiveStar\ntap Top/Show_FiveStar\ntap Top/Show_FiveStar\ntap Top/Show_FiveStar\nwait 1");
        Assert.DoesNotContain("PopupFiveStar", Play.Screen());
        Assert.Contains("OpenURL: market://details?id=", Play.Do("tap Top/Show_FiveStar\nwait 1\ntap Button_RATING\nwait 1"));
        // Rating opens the store and saves "end" under FIVE_STAR_VIEW.
        Assert.Equal("end", Net_ST.I.LOADTEXT("FIVE_STAR_VIEW", ""));
    });

    [Fact]
    public void BootSchedulesTheHeartsFullPushUnlessNotificationsAreOff()
    {
        foreach (bool noti in new[] { true, false })
        {
            // Each round is a new install with 2 hearts. The boot always cancels pending
            // notifications, and it schedules the hearts-full one only when OPTION_NOTI is on.
            Engine.Fresh(); Program.Register();
            Net_ST.I.INVEN_HEART = 2;
            STD.I.OPTION_NOTI = noti;
            Player.LoadScene("CiScene");
            string boot = Play.Do("wait 1");
            Assert.Contains("Notifications: all cancelled", boot);
            // The delay is 5400 s; 539x allows for the time the boot took.
            Assert.Equal(noti, Regex.IsMatch(boot, @"Notifications: scheduled heart_full in (539\d|5400) s"));
        }
    }

    // Rules ---------------------------------------------------------------------------------------------------

    [Fact]
    public void GachaDrawsOnlyPetsBelowTheirLevelCapAndStopsWhenAllAreAtIt()
    {
        Lobby();
        // Pets 1 and 3 are at the cap of 5 and pet 2 is at 4, so the only possible draw is pet 2,
        // which then reaches 5.
        Own(1, 5); Own(2, 4); Own(3, 5);
        Net_ST.I.INVEN_GEM = 300;
        Assert.Contains("m_Pet_Name: Kitty", Play.Do("tap Top/팻도감\nwait 1\ntap OnNormalGacha\nwait 1\ntap PopupOk_Custom(Clone)/m_BtnOk\nwait 2\nscreen"));
        Assert.Equal(5, Info.petInfo[2].level);
        // In the same list and after it is opened again, no draw is offered.
        Play.Do("tap PopupGachaResult(Clone)/Close\nwait 2\ntap OnNormalGacha\ntap OnDailyGacha\nwait 1");
        Assert.DoesNotContain("PopupOk_Custom", Play.Screen());
        Play.Do("tap PopupPetList(Clone)/Close\nwait 2\ntap Top/팻도감\nwait 1\ntap OnNormalGacha\ntap OnDailyGacha\nwait 1");
        Assert.DoesNotContain("PopupOk_Custom", Play.Screen());
        // Only the one draw was paid: 300 − 100 = 200.
        Assert.Equal(200, Net_ST.I.INVEN_GEM);
        Assert.Equal(new[] { 5, 5, 5 }, new[] { 1, 2, 3 }.Select(p => Info.petInfo[p].level));
    }

    // With the store set to paid (a test's own call), the money item grants its stars and saves them.
    [Fact]
    public void PaidMoneyItemGrantsAndSavesItsStars()
    {
        Lobby();
        FieldInfo paid = typeof(Billing).GetField("s_isPaid", BindingFlags.Static | BindingFlags.NonPublic);
        // s_isPaid is a private static; the finally puts it back so other tests see an unpaid
        // store.
        paid.SetValue(null, true);
        try { Assert.Contains("PopupOk_Reward(Clone)/m_textLabel: x110", Play.Do("tap Top/Show_Shop\nwait 1\ntap Item_2/buyButton\nwait 2\nscreen")); }
        finally { paid.SetValue(null, false); }
        // The reward label and the saved stars both read 110.
        Assert.Equal("110", Val("gem"));
    }

    // Free-heart hours sold for money go onto the saved timer (JSON) as those bought with stars do, twice over.
    [Fact]
    public void PaidFreeHeartHoursAddUpOnTheSavedTimer()
    {
        Lobby();
        FieldInfo paid = typeof(Billing).GetField("s_isPaid", BindingFlags.Static | BindingFlags.NonPublic);
        ShopItemInfoData item = Global_Manager.m_Shop_Item_Res.Single(i => i.itemType == ShopItemType.Heart_Free);
        (item.buyType, item.price) = (ShopItemType.Money, 1200);
        paid.SetValue(null, true);
        try
        {
            for (int i = 0; i < 2; i++)
                Assert.Contains("PopupOk_Reward(Clone)/m_textLabel: 1H", Play.Do("tap Top/Show_Shop_Heart\nwait 1\ntap Item_6/buyButton\nwait 2\nscreen\ntap PopupOk_Reward(Clone)/m_BtnOk\nwait 1\ntap PopupShopLite(Clone)/Close\nwait 2"));
        }
        finally { paid.SetValue(null, false); (item.buyType, item.price) = (ShopItemType.Star, 60); }
        // The saved JSON holds a non-empty first entry and 2 as the second.
        Assert.Matches("\\{\"Info\":\\[\".+\",\"2\"\\]\\}", Val("item_heartFreeCount"));
        // Two hours on the timer, less the seconds since, so it reads 119:5x.
        Assert.Contains("HeartTime: 119:5", Play.Screen());
    }

    [Fact]
    public void ShopRefusesShortStarsAddsFreeHeartHoursAndCountsDownTheAdItem()
    {
        Lobby();
        Net_ST.I.INVEN_GEM = 50;
        // 50 stars fall short of the row's 60, so the refusal shows and no stars are taken.
        Assert.Contains("m_textLabel: " + T("별이 부족해!"), Play.Do("tap Top/Show_Shop_Heart\nwait 1\ntap Item_6/buyButton\nwait 1\ntap PopupOk_Custom(Clone)/m_BtnOk\nwait 1\nscreen"));
        Assert.Equal("50", Val("gem"));
        Net_ST.I.INVEN_GEM = 120;
        // 120 stars buy two hours at 60 each, leaving 0.
        for (int i = 0; i < 2; i++)
            Play.Do("tap PopupOk(Clone)/m_BtnOk\ntap PopupOk_Reward(Clone)/m_BtnOk\nwait 1\ntap Item_6/buyButton\nwait 1\ntap PopupOk_Custom(Clone)/m_BtnOk\nwait 1");
        Assert.Equal("0", Val("gem"));
        Assert.Matches("\\{\"Info\":\\[\".+\",\"2\"\\]\\}", Val("item_heartFreeCount"));
        // With hours on the timer, the hearts are free.
        Assert.True(Singleton<CheckHeartFree>.I.isFree);
        // The ad item: "free" when due, minutes and seconds while it waits (saved).
        Assert.Contains("Item_1/priceText: " + T("무료"), Play.Do("tap PopupOk_Reward(Clone)/m_BtnOk\nwait 1\ntap 왼쪽탭\nwait 1\nscreen"));
        // The ad row's next show time is moved 90 s ahead in memory. The shop then shows 1:29 or
        // 1:30, and the saved ticks match within one second.
        Global_Manager.m_Shop_Item_Res[0].nextShowTime = DateTime.Now.AddSeconds(90).Ticks;
        Assert.Matches(@"Item_1/priceText: 1:(29|30)", Play.Do("wait 0.1\nscreen"));
        Assert.Equal(DateTime.Now.AddSeconds(90).Ticks, long.Parse(Net_ST.I.LOADTEXT("FREE_AD_1_NEXTSHOW", "0")), (double)TimeSpan.TicksPerSecond);
    }

    [Fact]
    public void BottleRewardsFollowTheirWeights() => Online(() =>
    {
        Lobby();
        // Show_BottleAD is private. Invoking it runs the ad, the roll and the save at once, so the
        // 500 rolls need no frames.
        var show = typeof(SceneMain).GetMethod("Show_BottleAD", BindingFlags.Instance | BindingFlags.NonPublic);
        var tally = new Dictionary<string, int>();
        for (int i = 0; i < 500; i++)
        {
            int[] before = Prizes.Select(Num).ToArray();
            show.Invoke(Main, null);   // the ad, the roll and the save run at once
            int[] gain = Prizes.Select((t, j) => Num(t) - before[j]).ToArray();
            // The key is the type that gained and the total gain, for example "Heart 1".
            string got = Prizes[Array.FindIndex(gain, g => g != 0)] + " " + gain.Sum();
            tally[got] = tally.GetValueOrDefault(got) + 1;
            // Every 50 rolls the reward popups are destroyed, and a short wait runs a frame so
            // Unity's deferred Destroy takes effect.
            if (i % 50 == 49) { for (int c = 0; c < Main.m_PopupParent.childCount; c++) UnityEngine.Object.Destroy(Main.m_PopupParent.GetChild(c).gameObject); Play.Do("wait 0.1"); }
        }
        // Every prize comes up; the heart (weight 20 of 100) about a fifth of the time.
        Assert.Equal(SceneMain.BottleResult.Select(r => r.Value.Key + " " + r.Value.Value).OrderBy(x => x), tally.Keys.OrderBy(x => x));
        // A weight of 20 in 100 gives about 100 hearts in 500 rolls; 60 to 140 leaves room for
        // chance.
        Assert.InRange(tally["Heart 1"], 60, 140);
    });

    [Fact]
    public void CouponAnswersEachShowTheirPopup() => Online(() =>
    {
        Lobby();
        Play.Do("tap Top/Coupon\nwait 1");
        // The codes run in order on one open popup. WELCOME2024 is refused as used after
        // welcome-2024, and the second of each pair is refused after the first.
        foreach (var (code, text) in new[] { ("welcome-2024", "쿠폰이 정상 등록 되었습니다."), ("WELCOME2024", "이미 사용된 쿠폰입니다"),
            ("PREORDER1", "쿠폰이 정상 등록"), ("PREORDER2", "다른 [봄맞이 이벤트] 사전예약쿠폰을 이미 사용하셨습니다."),
            ("EVENTA", "쿠폰이 정상 등록"), ("EVENTB", "같은 종류의 쿠폰을 이미 사용하셨습니다."), ("OLDCOUPON", "쿠폰의 유효기간이 만료되었습니다.") })
            Assert.Contains(text, Play.Do("type m_textbox_coupon_id " + code + "\ntap Click_UseCoupon\nwait 1\nscreen\ntap PopupCoupon(Clone)/PopupOk(Clone)/m_BtnOk\nwait 1"));
    });

    [Fact]
    public void OptionsPersistAndTheLobbyMusicFollowsThem()
    {
        Lobby();
        Play.Do("wait 1");
        // The lobby music must be playing before it is switched off.
        Assert.True(SoundManager.IsPlayingSound("bgm_lobby"));
        Play.Do("tap Top/Show_Option\nwait 1\ntap Button_BGM\ntap Button_FX\nwait 1");
        // Next start, with the same saves: no lobby music and no effects.
        Player.Reset(); Program.Register(); Player.LoadScene("LobbyScene");
        Play.Do("wait 3");
        Assert.False(STD.I.OPTION_BGM || STD.I.OPTION_FX);
        // The notification toggle was not tapped, so it is still on.
        Assert.True(STD.I.OPTION_NOTI);
        Assert.DoesNotContain(SoundManager.GetPlayingSpeaker("bgm_lobby"), s => s != null);   // (speakers of the last run are gone)
        // With effects off, PlayEffectSound returns null.
        Assert.Null(SoundManager.PlayEffectSound("Effect_Loading"));
    }
}
