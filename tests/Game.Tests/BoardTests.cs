using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using S = MatchPuzzle_engine.UI_STATE;

// The board of GameScene: a stage's start, swaps and matches, bombs, obstacles, hint and reshuffle. Stage 010103
// (map 1_1_3: bomb shapes and bombs) and 010202 (map 1_2_2: obstacles, glass, lines) have fixed colours, so their
// first moves play the same every run.
public class BoardTests
{
    const string Pop = "UI Root/Match3_Manager/Panel_POPUP/";
    static Match3_Manager M3 => Match3_Manager.I;
    static MatchPuzzle_engine Eng => M3.m_engine;
    static MatchPuzzle_tile T(int x, int y) => Eng.m_TILE_LIST.First(t => t.x == x && t.y == y);
    static MatchPuzzle_block B(int x, int y) => T(x, y).m_block;
    static bool Plain(MatchPuzzle_block b) => b != null && b.m_type == MatchPuzzle_block.BLOCK_TYPE.BLOCK;
    static string Swipe(int x, int y, int dx, int dy) => Play.Do($"drag {62.5 + 85 * x} {687.5 - 85 * y} {62.5 + 85 * (x + dx)} {687.5 - 85 * (y + dy)}");
    static void Settle() => Engine.Until(() => Eng.GetState() == S.PLAYING_READY && M3.m_Layer_Product.childCount == 0);
    static void Score(int expected) { Engine.Until(() => M3.GetScore() >= expected); Play.Do("wait 0.1"); Assert.Equal(expected, M3.GetScore()); }

    // The lobby of a new install (the game's statics forgotten as the fresh save folder is).
    static void NewInstall()
    {
        Engine.NewProcess();
        Play.Start("LobbyScene");
    }

    // A stage started from the lobby as the grow screen's next button does (SetGame), past its guide.
    static void Stage(string id)
    {
        NewInstall();
        Global_Manager.SetGame(id, Singleton<SceneMain>.I, null);
        Play.Do($"wait 3\ntap {Pop}Popup_Guide/OK\nwait 3");
        Assert.Equal(S.PLAYING_READY, Eng.GetState());
    }

    // The board holds what the stage's map file says: fixed colours, obstructions, bombs, tops, glass and lines, and as
    // many random stones, chains and bubbles as its header asks; no line of three is left.
    static void AssertBoardIsMap()
    {
        StageData st = Global_Manager.m_Select_Stage;
        string[] map = File.ReadAllLines(Path.Combine(Application.dataPath, "Resources/MapData", $"{st.m_Planet_Num}_{st.m_Tree_Num}_{st.m_Level_Num}.txt"));
        int Header(int line, int i) => int.Parse(map[line].Split(',')[i]);
        int[] Cell(int x, int y) => map[5 + y].Split('|')[x].Split(',').Select(int.Parse).ToArray();
        Assert.Equal(64, Eng.m_TILE_LIST.Select(t => t.x * 8 + t.y).Distinct().Count());
        int stones = 0, tops = 0, lines = 0;
        foreach (MatchPuzzle_tile t in Eng.m_TILE_LIST)
        {
            int[] c = Cell(t.x, t.y);
            MatchPuzzle_block b = t.m_block;
            if (c[0] == 2 && b.m_type == MatchPuzzle_block.BLOCK_TYPE.OBSTRUCT) { stones++; Assert.Equal(6 + Header(1, 0), b.m_color); }
            else if (c[0] == 2) Assert.Equal(c[1] == 7 ? b.m_color : c[1] - 1, b.m_color);
            else Assert.Equal(c[0] == 1 ? c[1] : new[] { 0, 1, 0, 3, 2 }[c[1]], b.m_color);
            if (Plain(b)) Assert.InRange(b.m_color, 0, st.m_KIND_COUNT - 1);
            if (b.m_top_obj != null) tops++; else Assert.True(c[2] % 5 == 0);
            Assert.Equal(c[3] == 1, t.m_root != null && t.m_isLocked);
            lines += t.m_Dic_LineLink.Count;
            Assert.False(Plain(b) && t.CheckLink(b.m_color));
        }
        Assert.Equal(Header(1, 1), stones);
        Assert.Equal(Header(2, 1) + Header(3, 1) + map.Skip(5).Take(8).SelectMany(l => l.Split('|')).Count(c => c.Split(',').Length == 4 && c.Split(',')[2] is not ("0" or "5")), tops);
        Assert.Equal(2 * map.Skip(14).SelectMany(l => l.Split('|')).Count(v => v is "1" or "2"), lines);   // a line links both its tiles
    }

    // ---------------------------------------------------------------------------------------------- one per job

    [Fact]
    public void StartingAStageFromTheLobbyBuildsItsMapAndRunsTheReadySequence()
    {
        NewInstall();
        Play.Do("wait 1\nkey Escape\nwait 2\ntap UI Root/PopupParent/PopupOk(Clone)/m_BtnOk\nwait 1\ntap UI Root/Bottom/OnGameStartButtonClicked\nwait 8");
        Play.Do("tap UI Root/Tutorial_Manager/SkipBtnClicked\nwait 8\ntap UI Root/PopupParent/PopupOk_Reward(Clone)/m_BtnOk\nwait 2");
        Assert.Contains("popup: " + Pop + "Popup_Guide", Play.Do("tap UI Root/Bottom/OnGameStartButtonClicked\nwait 8\nscreen"));
        Assert.Equal(S.MISSION, Eng.GetState());                       // the guide holds the ready sequence
        AssertBoardIsMap();
        Play.Do($"tap {Pop}Popup_Guide/OK\nwait 1.2");
        Assert.True(M3.m_Font_ReadyStart.gameObject.activeSelf);       // "Ready, start"
        Play.Do("wait 1");
        Assert.True(Eng.GetState() == S.PLAYING_READY && M3.m_Button_Pause.activeSelf);
    }

    [Fact]
    public void ASwipeThatMatchesClearsScoresAndRefillsAndOneThatDoesNotSwapsBack()
    {
        Stage("010103");
        MatchPuzzle_block a = B(0, 0), b = B(1, 0);
        Swipe(0, 0, 1, 0);                                              // no match: a harmless mistake
        Settle();
        Assert.Same(a, B(0, 0)); Assert.Same(b, B(1, 0));
        Assert.Equal((20, 0), (M3.m_SWICH_COUNT, M3.GetScore()));

        Swipe(1, 6, 0, 1);                                              // three of colour 0 in row 6
        Assert.Equal((19, 40), (M3.m_SWICH_COUNT, M3.GetScore()));
        Assert.All(new[] { 1, 2, 3 }, x => Assert.Equal(MatchPuzzle_block.BLOCK_STATE.DIE, B(x, 6).m_STATE));
        Engine.Until(() => M3.m_Layer_Product.childCount == 3);          // they fly to the score bar
        Settle();
        Assert.True(M3.GetScore() >= 80);                                // the fall lines up three of colour 1 in row 3
        Assert.All(Eng.m_TILE_LIST, t => Assert.NotNull(t.m_block));
        Assert.DoesNotContain(Eng.m_TILE_LIST, t => Plain(t.m_block) && t.CheckLink(t.m_block.m_color));
    }

    [Fact]
    public void ATappedRowBombClearsItsRowAndSetsOffTheColumnBombItHits()
    {
        Stage("010103");
        var column = (MatchPuzzle_boom)B(1, 5);
        Play.Do("touch 62.5 262.5");
        Assert.Equal(19, M3.m_SWICH_COUNT);
        Score(13 * 40);                                                 // row 5 and column 1, less the two bombs
        Assert.True(column.m_isBoom);
    }

    [Fact]
    public void MatchesNextToObstaclesWearThemDown()
    {
        Stage("010202");
        MatchPuzzle_block rock = B(0, 7), stone = B(1, 7), moss = B(2, 7), chained = B(1, 6);
        Swipe(2, 5, 0, 1);                                              // three of colour 0 in row 6, over row 7
        Score(40 + 400);                                                // the moss pays 10 blocks a hit
        Assert.Equal(2, stone.m_health);
        Assert.Same(rock, B(0, 7)); Assert.Equal(1, rock.m_health);      // a lock takes no harm
        Assert.Same(chained, B(1, 6)); Assert.Equal(1, chained.m_top_obj.m_health);   // in the run: its chain took the hit
        Assert.Same(moss, B(2, 7));
    }

    [Fact]
    public void AnIdleBoardShowsAHintAndABoardWithNoMoveIsReshuffled()
    {
        Stage("010101");
        Play.Do("wait 2.5");                                            // idle for about 4 s since the ready sequence
        float idle = Time.time;
        Engine.Until(() => Eng.m_BLOCK_LIST.Any(b => b.transform.localEulerAngles.z != 0));   // a block wobbles
        Assert.InRange(Time.time - idle, 0.3f, 1.5f);                   // after 5 s idle

        foreach (MatchPuzzle_tile t in Eng.m_TILE_LIST) t.m_block.SetColor((t.x + t.y) % 5);   // no swap makes three
        string painted = string.Join("", Eng.m_TILE_LIST.Select(t => t.m_block.m_color));
        Swipe(0, 0, 1, 0);
        Engine.Until(() => M3.m_Label_NoMoreMoves.activeSelf);
        Engine.Until(() => !M3.m_Label_NoMoreMoves.activeSelf);
        Settle();
        Assert.NotEqual(painted, string.Join("", Eng.m_TILE_LIST.Select(t => t.m_block.m_color)));
        Assert.Equal(20, M3.m_SWICH_COUNT);
    }

    // ---------------------------------------------------------------------------------------------- the rules

    [Theory]
    [InlineData("010102")] [InlineData("010103")] [InlineData("010201")] [InlineData("010202")] [InlineData("010301")]
    public void EveryStageBuildsItsMapFile(string id)
    {
        Stage(id);
        AssertBoardIsMap();
    }

    [Theory]
    [InlineData(2, 6, 0, 1, 2, 7, 0, 160)]     // five in a row: colour bomb
    [InlineData(0, 1, 1, 0, 1, 3, 1, 80)]      // three across and three down: 3x3 bomb (it falls two rows)
    [InlineData(6, 3, 0, 1, 6, 4, 2, 80)]      // four across: row bomb
    [InlineData(5, 2, -1, 0, 4, 3, 3, 80)]     // four down: column bomb (it falls a row)
    public void EachMatchShapeMakesItsBomb(int x, int y, int dx, int dy, int bx, int by, int kind, int score)
    {
        Stage("010103");
        Swipe(x, y, dx, dy);
        Score(score);                                                   // 40 a run of three, doubled for each block more
        Settle();
        Assert.Equal((MatchPuzzle_block.BLOCK_TYPE.BOOM, kind), (B(bx, by).m_type, B(bx, by).m_color));
    }

    [Theory]
    [InlineData(0, 5, 1, 0, 13, 1)]    // row and column bomb: missiles four ways, row 5 and column 1
    [InlineData(6, 6, 1, 0, 9, 1)]     // two 3x3 bombs: the 5x5 round (7,6); the colour bomb there is immune
    [InlineData(7, 6, 0, 1, 6, 1)]     // a 3x3 bomb onto the colour bomb: no combo, the 3x3 fires (and the other)
    [InlineData(0, 5, 0, -1, 7, 1)]    // a row bomb swapped with a plain block fires where it lands, row 4
    [InlineData(6, 7, 1, 0, 14, 0)]    // a plain block onto the colour bomb: its twelve of colour 0, and four in row 4
                                       // (worth two) that column 6 lines up as it falls into the bomb's place
    public void SwappedBombsGoOffAndCombine(int x, int y, int dx, int dy, int kills, int colourBombsLeft)
    {
        Stage("010103");
        Swipe(x, y, dx, dy);
        Assert.Equal(19, M3.m_SWICH_COUNT);
        Score(kills * 40);
        Settle();
        Assert.Equal(colourBombsLeft, Eng.m_BLOCK_LIST.Count(b => b.m_type == MatchPuzzle_block.BLOCK_TYPE.BOOM && b.m_color == 0));
    }

    [Fact]
    public void EachObstacleTakesHitsAsItsKindSays()
    {
        Stage("010202");
        MatchPuzzle_block[] all = { B(0, 7), B(1, 7), B(2, 7), B(4, 7), B(5, 7), B(1, 6), B(5, 6) };   // lock, stone, moss, vine, hole, chained, bubbled
        string Health(MatchPuzzle_block b) => b.m_STATE >= MatchPuzzle_block.BLOCK_STATE.DIE ? "x" : b.m_top_obj != null ? "t" + b.m_top_obj.m_health : b.m_health.ToString();
        var seen = new System.Collections.Generic.List<string>();
        for (int hit = 0; hit < 4; hit++)
        {
            foreach (MatchPuzzle_block b in all.Where(b => b.m_STATE < MatchPuzzle_block.BLOCK_STATE.DIE)) b.Call_Effect(b.m_Tile);
            Play.Do("wait 0.05");                                       // a broken chain or bubble is gone at the frame's end
            seen.Add(string.Join(" ", all.Select(Health)) + (all[5].m_isMoveing ? " free" : " held"));
        }
        Assert.Equal(new[] { "1 2 1 3 1 t1 t1 held", "1 1 1 2 1 1 1 free", "1 x 1 1 1 x x free", "1 x 1 x 1 x x free" }, seen);
        Assert.Equal(4 * 400 + 2 * 40, M3.GetScore());                 // the moss pays on every hit
    }

    [Fact]
    public void ARowBombsMissileStopsAtTheHole()
    {
        Stage("010202");
        MatchPuzzle_block stone = B(1, 7), vine = B(4, 7), beyond = B(6, 7), last = B(7, 7);
        Play.Do("touch 317.5 92.5");
        Score(400);                                                     // only the moss pays on row 7
        Settle();
        Assert.Equal((2, 3), (stone.m_health, vine.m_health));
        Assert.Same(beyond, B(6, 7)); Assert.Same(last, B(7, 7));    // beyond the hole
    }

    [Fact]
    public void GlassLocksItsTileAndLinesBlockSwapsUntilTheWoodBreaks()
    {
        Stage("010202");
        MatchPuzzle_block glassed = B(6, 2), left = B(2, 0), ironLeft = B(2, 1);
        Swipe(6, 2, 1, 0); Swipe(2, 0, 1, 0); Swipe(2, 1, 1, 0);         // off the glass, across the wood, across the iron
        Settle();
        Assert.Same(glassed, B(6, 2)); Assert.Same(left, B(2, 0)); Assert.Same(ironLeft, B(2, 1));
        Assert.Equal(22, M3.m_SWICH_COUNT);
        Swipe(7, 0, -1, 0);                                             // column 6 lines up three, the glassed block among them
        Settle();
        Assert.Null(T(6, 2).m_root); Assert.False(T(6, 2).m_isLocked);
        Swipe(4, 2, -1, 0);                                             // column 3: blocks die beside the wood and the iron
        Settle();
        Assert.Empty(T(2, 0).m_Dic_LineLink);
        Assert.True(T(2, 1).m_Dic_LineLink.ContainsKey(90) && T(3, 1).m_Dic_LineLink.ContainsKey(270));
        Assert.Equal(20, M3.m_SWICH_COUNT);
    }

    [Fact]
    public void AnLShapeHitsItsNeighboursOnceAndAStarFliesToTheCounter()
    {
        Stage("010103");
        MatchPuzzle_block vine = Put(1, 0, OBSTRUCT_KIND.VINE_4), star = Put(4, 1, OBSTRUCT_KIND.END);   // over the corner, beside the arm
        Swipe(0, 1, 1, 0);
        Settle();
        Assert.Equal(3, vine.m_health);                                 // not two: the corner tile is handled once
        Assert.DoesNotContain(Eng.m_TILE_LIST, t => t.m_block == star);
        Assert.Matches("^x[12]$", M3.m_Label_Star_Count.text);
    }

    // Replaces the block at (x, y) by an obstruction, as a refill does with a star.
    static MatchPuzzle_block Put(int x, int y, OBSTRUCT_KIND kind)
    {
        MatchPuzzle_tile t = T(x, y);
        Eng.PushPOOL_BLOCK(t.m_block);
        t.m_block = Eng.PopPOOL_OBSTRUCT(kind, t);
        t.m_block.transform.localPosition = t.transform.localPosition;
        return t.m_block;
    }
}
