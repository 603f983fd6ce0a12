using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// A stage started from the lobby: items, score and wish, fail, clear and growth, tutorial, pause and bottle.
public class StageTests
{
    const string Ui = "UI Root/Match3_Manager/Panel_UI/", Pop = "UI Root/Match3_Manager/Panel_POPUP/", Shop = Pop + "PopupShopLite(Clone)/";
    static Match3_Manager M3 => Match3_Manager.I;
    static bool Ready() => M3.m_engine.GetState() == MatchPuzzle_engine.UI_STATE.PLAYING_READY;

    public StageTests() { Engine.NewProcess(); }

    // The lobby's start button: the tutorial stage of planet 0, or (skipping it) a stage of planet 1 past its guide.
    static void Stage(bool tutorial = false, System.Action beforeStart = null)
    {
        Play.Lobby();
        Play.Do("tap UI Root/Bottom/OnGameStartButtonClicked\nwait 8");
        if (tutorial) return;
        Play.Do("tap UI Root/Tutorial_Manager/SkipBtnClicked\nwait 8\ntap UI Root/PopupParent/PopupOk_Reward(Clone)/m_BtnOk\nwait 2");
        beforeStart?.Invoke();
        Play.Do("tap UI Root/Bottom/OnGameStartButtonClicked\nwait 8\ntap " + Pop + "Popup_Guide/OK\nwait 4");
        Assert.Equal(1, Global_Manager.m_Select_Stage.m_Planet_Num);
        Assert.True(Ready());
    }

    // A saved player value (offline, the load finishes at once).
    static string Saved(string key)
    {
        var d = new Dictionary<string, string> { { key, "" } };
        for (var e = Net_ST.I.OFF_Load(d, null); e.MoveNext();) { }
        return d[key];
    }

    // Plays a swap that makes exactly one run of three and nothing else, of the colour if there is one; the score it
    // added and the colour.
    static (int, int) Swap(int colour)
    {
        Engine.Until(Ready);
        var g = new int[8, 8];
        foreach (MatchPuzzle_tile t in M3.m_engine.m_TILE_LIST)
            g[t.x, t.y] = t.m_block != null && t.m_block.m_type == MatchPuzzle_block.BLOCK_TYPE.BLOCK ? t.m_block.m_color : -1 - t.x - 8 * t.y;
        int Run(int x, int y, int dx, int dy)
        {
            int n = 1;
            for (int s = -1; s <= 1; s += 2)
                for (int i = 1; x + s * dx * i is >= 0 and < 8 && y + s * dy * i is >= 0 and < 8 && g[x + s * dx * i, y + s * dy * i] == g[x, y]; i++) n++;
            return n;
        }
        for (int pass = 0; pass < 2; pass++, colour = -1)
        for (int y = 0; y < 8; y++) for (int x = 0; x < 8; x++) foreach (var (x2, y2) in new[] { (x + 1, y), (x, y + 1) })
        {
            if (x2 > 7 || y2 > 7 || g[x, y] < 0 || g[x2, y2] < 0) continue;
            (g[x, y], g[x2, y2]) = (g[x2, y2], g[x, y]);
            var runs = new[] { (Run(x, y, 1, 0), g[x, y]), (Run(x, y, 0, 1), g[x, y]), (Run(x2, y2, 1, 0), g[x2, y2]), (Run(x2, y2, 0, 1), g[x2, y2]) }.Where(r => r.Item1 >= 3).ToList();
            (g[x, y], g[x2, y2]) = (g[x2, y2], g[x, y]);
            if (runs.Count != 1 || runs[0].Item1 != 3 || (colour >= 0 && runs[0].Item2 != colour)) continue;
            int moves = M3.m_SWICH_COUNT, added = Added(() => Play.Do($"drag {62.5 + 85 * x} {687.5 - 85 * y} {62.5 + 85 * x2} {687.5 - 85 * y2}"));
            Assert.Equal(moves - 1, M3.m_SWICH_COUNT);
            return (added, runs[0].Item2);
        }
        throw new Xunit.Sdk.XunitException("no swap");
    }

    [Fact]
    public void HammerBoughtInTheShopStrikesOnceAndShuffleSpendsItsCount()
    {
        Stage();
        Assert.Contains("popup: " + Shop.TrimEnd('/'), Play.Do("tap " + Ui + "Item_Manager/Clicked_Item_Hammer\nwait 1\nscreen"));
        Play.Do($"tap {Shop}오른쪽탭_Items/Item_5/buyButton\nwait 1\ntap {Shop}PopupOk_Custom(Clone)/m_BtnOk\nwait 2\ntap {Shop}PopupOk_Reward(Clone)/m_BtnOk\nwait 1\ntap {Shop}Close\nwait 1");
        Assert.Equal(3, Net_ST.I.INVEN_HAMMER);
        Assert.Equal(10, Net_ST.I.INVEN_GEM);
        int moves = M3.m_SWICH_COUNT;
        // A tile whose 3x3 holds plain blocks only (the stage may have random stones).
        var (hx, hy) = Enumerable.Range(1, 6).SelectMany(x => Enumerable.Range(1, 6).Select(y => (x, y))).First(c =>
            M3.m_engine.m_TILE_LIST.Count(t => System.Math.Abs(t.x - c.x) <= 1 && System.Math.Abs(t.y - c.y) <= 1
                && t.m_block != null && t.m_block.m_type == MatchPuzzle_block.BLOCK_TYPE.BLOCK) == 9);
        Play.Do($"tap {Ui}Item_Manager/Clicked_Item_Hammer\nwait 1\ntouch {62.5 + 85 * hx} {687.5 - 85 * hy}\nwait 3");
        Assert.Equal("2", Saved("item_hammer"));                  // one hammer for one tap
        Assert.True(M3.GetScore() >= 9 * 40);                      // the 3x3 around the tile
        Assert.Equal(moves, M3.m_SWICH_COUNT);

        Engine.Until(Ready);
        Net_ST.I.INVEN_MIX = 1;
        string board = string.Join(",", M3.m_engine.m_TILE_LIST.Select(t => t.m_block?.m_color));
        Assert.Contains("Clicked_Item_Mix/Count: 1", Play.Do("wait 0.1\nscreen"));    // the count follows the inventory
        Play.Do("tap " + Ui + "Item_Manager/Clicked_Item_Mix\nwait 4");
        Assert.Equal("0", Saved("item_shuffle"));
        Assert.NotEqual(board, string.Join(",", M3.m_engine.m_TILE_LIST.Select(t => t.m_block?.m_color)));
        Assert.Equal(moves, M3.m_SWICH_COUNT);
        Engine.Until(Ready);
        Assert.Contains("popup: " + Shop.TrimEnd('/'), Play.Do("tap " + Ui + "Item_Manager/Clicked_Item_Mix\nwait 1\nscreen"));
    }

    [Fact]
    public void MatchesScoreWithDeployedPetsAndAWishComesAfterFourMoves()
    {
        Stage(beforeStart: () => Deploy(1, 3));                    // Bunny (red, 5 %), Puppy (all colours, 2 %)
        Assert.Equal(-1, M3.GetRequestColor());
        for (int i = 0; i < 4; i++)
        {
            var (added, colour) = Swap(i == 0 ? 1 : 0);            // colour 0 scores too before any wish
            Assert.Equal(colour == 1 ? 42 : 40, added);            // red: 40 + 5 % + 2 %, others 40 + 0.8, truncated
        }
        Assert.InRange(M3.GetRequestColor(), 0, 4);
        Assert.Contains(Ui + "Request/Anchor/Label_Request: ", Play.Screen());
    }

    [Fact]
    public void OutOfMovesContinueByAdThenRetrySpendsAHeartAndExitShowsTheInterstitial()
    {
        Stage();
        Play.Do("tap " + Ui + "Match_Control/CheatFail\nwait 4");
        string screen = Play.Screen();
        Assert.Contains("popup: " + Pop + "Popup_Fail", screen);
        Assert.Contains("Popup_Fail/Button_AD_Clicked/Label", screen);
        Play.Do("tap " + Pop + "Popup_Fail/Button_AD_Clicked\nwait 2");
        Assert.Equal(5, M3.m_SWICH_COUNT);
        Assert.Equal(MatchPuzzle_engine.UI_STATE.PLAYING_READY, M3.m_engine.GetState());
        Assert.DoesNotContain("Popup_Fail", Play.Screen());

        Play.Do("tap " + Ui + "Match_Control/CheatFail\nwait 4");
        screen = Play.Screen();
        Assert.Contains("popup: " + Pop + "Popup_Fail", screen);
        Assert.DoesNotContain("Button_AD_Clicked", screen);      // one continue a round
        int hearts = Net_ST.I.INVEN_HEART;
        Play.Do("tap " + Pop + "Popup_Fail/Button_Retry_Clicked\nwait 6");
        Assert.Equal(hearts - 1, Net_ST.I.INVEN_HEART);
        Assert.Equal(20, M3.m_SWICH_COUNT);
        Assert.Contains("scene: GameScene", Play.Screen());

        Play.Do("tap " + Ui + "Match_Control/CheatFail\nwait 4");
        Assert.Contains("전면광고 시작", Play.Do("tap " + Pop + "Popup_Fail/Button_Exit_Clicked\nwait 3"));
        Assert.Contains("scene: LobbyScene", Play.Screen());
        Assert.Equal("0", Net_ST.I.LOADTEXT("ad_count"));
    }

    [Fact]
    public void GoalReachedSpendsMovesAsBombsSavesExpAndGrowsIntoTheNextStage()
    {
        Stage();
        int moves = M3.m_SWICH_COUNT, hearts = Net_ST.I.INVEN_HEART, gems = Net_ST.I.INVEN_GEM;
        Play.Do("tap " + Ui + "Match_Control/CheatClear\nwait 30");
        Assert.Equal(MatchPuzzle_engine.UI_STATE.CLOSED, M3.m_engine.GetState());
        int score = M3.GetScore();
        Assert.True(score > 1500 + moves * 40, "bonus bombs scored " + score);
        string screen = Play.Screen();
        Assert.Contains("Result_Manager/Row_Stage/Value: 1500", screen);
        Assert.Contains("Result_Manager/Row_Game/Value: " + (score - 1500), screen);
        Assert.Contains("Result_Manager/Total: " + score, screen);
        Assert.Contains($"{{\"InfoList\":[[0,1,1000],[1,1,{System.Math.Min(score, 7000)}]", Saved("planet_info"));
        Assert.Equal(hearts + 1, Net_ST.I.INVEN_HEART);
        Assert.Equal(gems + int.Parse(M3.m_Label_Star_Count.text == "" ? "0" : M3.m_Label_Star_Count.text.Substring(1)), Net_ST.I.INVEN_GEM);

        Play.Do("tap UI Root/Result_Manager/Next_Clicked\nwait 15");
        Assert.Contains("Grow_Manager/Button_Next/GOTO_GAME/Label", Play.Screen());
        Play.Do("tap UI Root/Grow_Manager/Button_Next/GOTO_GAME\nwait 8");
        Assert.Contains("scene: GameScene", Play.Screen());
        Assert.Equal(2, Global_Manager.m_Select_Stage.m_Tree_Num);
        Assert.Equal(Global_Manager.m_Select_Stage.m_SWICH_COUNT, M3.m_SWICH_COUNT);
    }

    [Fact]
    public void TutorialFirstMatchThenSkipOpensPlanetOneAndPauseBackAndExitWork()
    {
        Stage(tutorial: true);
        Assert.True(M3.m_engine.m_playing_Tutorial);
        Assert.Contains("Clicked_Item_Hammer/Count: 1", Play.Screen());    // free items on the tutorial planet
        Assert.Contains("Error: collider off", Play.Do("tap " + Ui + "Item_Manager/Clicked_Item_Mix"));   // not its step yet
        bool hinted = false;                                                  // the tutorial's finger hints, not the board
        for (int i = 0; i < 5; i++)
        {
            Play.Do("touch 360 1250");
            for (int f = 0; f < 180; f++) { Player.Step(); hinted |= M3.m_engine.m_BLOCK_LIST.Any(b => b.transform.localEulerAngles.z != 0); }
        }
        Assert.False(hinted);
        Play.Do("drag 232.5 432.5 317.5 432.5\nwait 3");                  // the asked swap: (2,3) with (3,3)
        Assert.Equal(19, M3.m_SWICH_COUNT);
        Assert.True(M3.GetScore() >= 40);
        Engine.Until(Ready);
        Assert.Contains("TextBubble/Text: 잘", Play.Do("wait 1\nscreen"));               // "well done"
        Play.Do("tap UI Root/Tutorial_Manager/SkipBtnClicked\nwait 8");
        Assert.Contains("scene: LobbyScene", Play.Screen());
        Assert.True(Global_Manager.m_Player_Info.planetInfo[1].isOpen);
        Assert.Equal(50, Net_ST.I.INVEN_GEM);
        Assert.Equal(0, Net_ST.I.INVEN_MIX + Net_ST.I.INVEN_HAMMER);

        Play.Do("tap UI Root/PopupParent/PopupOk_Reward(Clone)/m_BtnOk\nwait 2\ntap UI Root/Bottom/OnGameStartButtonClicked\nwait 8\ntap " + Pop + "Popup_Guide/OK\nwait 4");
        Assert.Contains("popup: " + Pop + "Popup_Pause", Play.Do("key Escape\nwait 1\nscreen"));
        Assert.Equal(0f, Time.timeScale);
        Play.Do($"tap {Pop}Popup_Pause/Button_Puase_Exit_Clicked\nwait 1\nkey Escape\nwait 1");   // back closes the exit question only
        Assert.False(M3.m_POPUP_Pause_Out.activeSelf);
        Assert.Equal(0f, Time.timeScale);
        Assert.DoesNotContain("Popup_Pause", Play.Do("key Escape\nwait 1\nscreen"));
        Assert.Equal(1f, Time.timeScale);
        int hearts = Net_ST.I.INVEN_HEART;
        Play.Do($"tap {Ui}OnClicked_Pause_POPUP\nwait 1\ntap {Pop}Popup_Pause/Button_Puase_Exit_Clicked\nwait 1\ntap {Pop}Popup_Pause_Out/Button_Pause_OK_Clicked\nwait 3");
        Assert.Contains("scene: LobbyScene", Play.Screen());
        Assert.Equal(hearts, Net_ST.I.INVEN_HEART);                         // the heart spent at the start stays spent
    }

    // Pets owned at level 1 and deployed in slot order, as the pet list does it.
    static void Deploy(params int[] pets)
    {
        for (int i = 0; i < pets.Length; i++) Global_Manager.m_Player_Info.petInfo[pets[i]] = new UserInfoData.PetInfo { isOpen = true, level = 1 };
        for (int i = 0; i < pets.Length; i++) Global_Manager.m_Player_Info.PlacePet(pets[i], i);
    }

    static int Added(System.Action act) { int before = M3.GetScore(); act(); return M3.GetScore() - before; }

    // 40 for three, doubled per extra block, 40 a block killed by an effect; the colour's pet % plus the all-colour %;
    // nothing for the wished colour while the wish is open; the wish pays 2 % of the goal per block asked (+ its pet %).
    [Fact]
    public void ScoreFormulaPetPercentsAndTheWishReward()
    {
        Stage();
        Assert.Equal(40, Added(() => M3.SetScore(3, 0)));         // colour 0 while no wish is shown
        Assert.Equal(80, Added(() => M3.SetScore(4, 2)));
        Assert.Equal(160, Added(() => M3.SetScore(5, 3)));
        Assert.Equal(120, Added(() => M3.SetScore(3, 4, true)));
        Assert.Equal(400, Added(() => M3.SetScore(10, -1, true)));  // an obstruction destroyed
        M3.pet_skill_type = new[] { PetSkillType.SCORE_RED, PetSkillType.SCORE_ALL, PetSkillType.PER_MISSION };
        M3.pet_abilityPoint = new[] { 50, 25, 50 };
        Assert.Equal(70, Added(() => M3.SetScore(3, 1)));         // red: 40 + 50 % + 25 %
        Assert.Equal(50, Added(() => M3.SetScore(3, 2)));
        M3.Tutorial_Request();                                     // a wish for 3 of colour 1
        Assert.Equal(1, M3.GetRequestColor());
        Assert.Equal(0, Added(() => { M3.SetScore(3, 1); M3.MinusRequestCount(1); M3.MinusRequestCount(1); }));
        Assert.Equal(157, Added(() => M3.MinusRequestCount(1)));  // 2 % x 3 of 1500 = 90, + 50 % + 25 %, truncated
        Assert.Equal(70, Added(() => M3.MinusRequestCount(1)));   // a granted wish: the basic score
    }

    // The result adds the clear pet's % of the whole score; the ad adds the total once more; planet exp stops at the
    // sum of its trees' grow exp.
    [Fact]
    public void ResultAddsTheClearPetBonusAndTheAdTotalUpToThePlanetCap()
    {
        Stage(beforeStart: () => Deploy(5));                       // Fox: clear bonus 5 %
        Play.Do("tap " + Ui + "Match_Control/CheatClear\nwait 30");
        int score = M3.GetScore(), pet = (int)(score * (5 * 0.01f)), total = score + pet;
        string screen = Play.Screen();
        Assert.Contains("Result_Manager/Row_Pet/Value: " + pet, screen);
        Assert.Contains("Result_Manager/Total: " + total, screen);
        Play.Do("tap UI Root/Result_Manager/AD_Clicked\nwait 1\ntap " + Pop + "PopupOk_Custom(Clone)/m_BtnOk\nwait 3");
        screen = Play.Screen();
        Assert.Contains("Result_Manager/Row_Ad/Value: " + total, screen);
        Assert.Contains("Result_Manager/Total: " + 2 * total, screen);
        Assert.Equal(System.Math.Min(2 * total, 3000 + 4000), Global_Manager.m_Player_Info.planetInfo[1].planetFullExp);
    }

    // Each round start counts death_stage (player values) and ad_count (local); leaving shows the interstitial only
    // once ad_count reaches the server's stage count, and resets it.
    [Fact]
    public void RoundStartsAreCountedAndTheInterstitialWaitsForTheStageCount()
    {
        Stage();                                                   // two starts: the tutorial, then planet 1
        Assert.Equal("2", Saved("death_stage"));
        Assert.Equal("2", Net_ST.I.LOADTEXT("ad_count"));
        string exit = $"tap {Ui}OnClicked_Pause_POPUP\nwait 1\ntap {Pop}Popup_Pause/Button_Puase_Exit_Clicked\nwait 1\ntap {Pop}Popup_Pause_Out/Button_Pause_OK_Clicked\nwait 3";
        Global_Manager.m_FullAd_StageCount = 3;
        try
        {
            Assert.DoesNotContain("전면광고 시작", Play.Do(exit));
            Play.Do("tap UI Root/Bottom/OnGameStartButtonClicked\nwait 8\ntap " + Pop + "Popup_Guide/OK\nwait 4");
            Assert.Equal("3", Saved("death_stage"));
            Assert.Contains("전면광고 시작", Play.Do(exit));
            Assert.Equal("0", Net_ST.I.LOADTEXT("ad_count"));
        }
        finally { Global_Manager.m_FullAd_StageCount = 0; }
    }

    // The bottle floats by only while connected; reading its letter after the ad adds its reward to the saved count.
    [Fact]
    public void BottleShowsOnlyWhileConnectedAndPaysItsReward()
    {
        Stage();
        Assert.False(M3.m_Bottle_Obj.gameObject.activeSelf);
        using (Engine.Server())
        {
            // Online from the lobby: the connection made there lasts into GameScene.
            Stage();
            Assert.True(M3.m_Bottle_Obj.gameObject.activeSelf);
            string[] keys = { "gem", "heart", "item_hammer", "item_shuffle" };
            int[] before = keys.Select(k => int.Parse("0" + Saved(k))).ToArray();
            Play.Do($"tap {Ui}Object_Bottle(Clone)/bottleObj\nwait 1\ntap {Pop}PopupOk_Custom(Clone)/m_BtnOk");
            Engine.Until(() => GameObject.Find(Pop + "PopupOk_Reward(Clone)") != null);
            int reward = int.Parse(GameObject.Find(Pop + "PopupOk_Reward(Clone)/m_textLabel").GetComponent<UILabel>().text.Substring(1));
            int[] after = keys.Select(k => int.Parse("0" + Saved(k))).ToArray();
            Assert.Equal(new[] { reward }, after.Zip(before, (a, b) => a - b).Where(d => d != 0));
        }
    }
}
