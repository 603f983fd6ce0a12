using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using State = MatchPuzzle_block.BLOCK_STATE;

// The map tool (paint, save, load, browse; its file read by the game) and the debug control panel with the cheats.
// The tool saves under Application.dataPath/MapData and the game reads Resources/MapData (the tests' own copy of
// Assets): the files made here go after each test.
public class MapToolTests : IDisposable
{
    static readonly string Saved = Path.Combine(Application.dataPath, "MapData"), Game = Path.Combine(Application.dataPath, "Resources", "MapData");
    public MapToolTests() => Engine.NewProcess();

    public void Dispose()
    {
        foreach (string f in new[] { Saved + "/1_1_9.txt", Saved + "/0_1_9.txt", Game + "/1_1_9.txt" }) File.Delete(f);
    }

    static MapTool_Manager Tool()
    {
        Play.Start("MapToolScene");
        Play.Do("type Inputs/Input_planet 1\ntype Inputs/Input_level 1\ntype Inputs/Input_pattern 9");
        return MapTool_Manager.I;
    }

    static TileData Cell(int x, int y) => MapTool_Manager.I.m_Panel_Map.GetChild(y * 8 + x).GetComponent<TileData>();
    static LineData Line(Transform panel, int i) => panel.GetChild(i).GetComponent<LineData>();
    static string Name(MapTool_Manager m) => m.m_Info_planet + "_" + m.m_Info_level + "_" + m.m_Info_pattern;

    // The tool saves 1_1_9: colour (x + 2y) % 5 + 1 (no three in a line) with the changes; the game gets a copy.
    static void SaveMap(Action change = null)
    {
        Tool();
        for (int y = 0; y < 8; y++) for (int x = 0; x < 8; x++) Cell(x, y).SetKind(BLOCK_KIND.NORMAL, (x + 2 * y) % 5 + 1);
        change?.Invoke();
        Play.Do("tap Buttons/OnSaveButtonClicked");
        Directory.CreateDirectory(Game);
        File.Copy(Saved + "/1_1_9.txt", Game + "/1_1_9.txt", true);
    }

    // Plays stage 1-1 on level 9 (the saved map), past the guide and the ready sequence (or up to the guide).
    static MatchPuzzle_engine Stage(bool play = true)
    {
        Global_Manager.m_Select_Stage = new StageData { m_ID = "010109", m_Planet_Num = 1, m_Tree_Num = 1, m_Level_Num = 9, m_GOAL_SCORE = 1500, m_SWICH_COUNT = 20, m_KIND_COUNT = 5 };
        Global_Manager.m_GAME_TYPE = Match3_Manager.GAME_TYPE.SWICHING;
        Play.Start("GameScene");
        Play.Do(play ? "wait 4\ntap Popup_Guide/OK\nwait 4" : "wait 4");
        return Match3_Manager.I.m_engine;
    }

    // A colour-5 group of four at (0,0) (1,0) (1,1) (2,1), and a colour-2 diagonal (4,4) (5,5) (6,6).
    static void Groups() => SaveMap(() =>
    {
        foreach (var (x, y) in new[] { (0, 0), (1, 0), (1, 1) }) Cell(x, y).SetKind(BLOCK_KIND.NORMAL, 5);
        foreach (int i in new[] { 4, 5, 6 }) Cell(i, i).SetKind(BLOCK_KIND.NORMAL, 2);
    });

    static MatchPuzzle_tile Tile(int x, int y) => Match3_Manager.I.m_engine.m_TILE_LIST.First(t => t.x == x && t.y == y);
    // "x,y" in board cells to screen pixels (the UI root makes one unit a pixel).
    static string Px(string cell)
    {
        int[] c = cell.Split(',').Select(int.Parse).ToArray();
        Vector3 p = Tile(c[0], c[1]).transform.position * (Screen.height / 2f);
        return FormattableString.Invariant($"{p.x + Screen.width / 2f} {p.y + Screen.height / 2f}");
    }
    static string In(State s) => string.Join(" ", Match3_Manager.I.m_engine.m_TILE_LIST.Where(t => t.m_block != null && t.m_block.m_STATE == s).Select(t => t.x + "," + t.y).OrderBy(c => c));

    [Fact]
    public void MapTool_PaintsSavesLoadsAndBrowsesALevel()
    {
        MapTool_Manager m = Tool();
        Play.Do("tap Palette/Button_Close\ntap Panel_Map/TileData(Clone)[9]\ntap Palette/Button_Line\nkey Space\ntap Panel_Line_vertical/LineData(Clone)[0]\n" +
                "type Inputs/Input_STONE_num 2\ntap Buttons/OnSaveButtonClicked");
        string[] file = File.ReadAllLines(Saved + "/1_1_9.txt");
        Assert.Equal(new[] { "1_1_9", "1,2", "1,0", "1,0", "s" }, file.Take(5).Select(l => l.TrimStart('\uFEFF')));
        Assert.StartsWith("0,0,0,0|1,1,0,0|0,0,0,0|", file[6]);
        Assert.Equal("2|0|0|0|0|0|0|", file[15]);

        // New empties the board; loading a level that has no file says so and changes nothing.
        string screen = Play.Do("tap Buttons/OnNewButtonClicked\ntype Inputs/Input_planet 1\ntype Inputs/Input_level 1\ntap Buttons/OnLoadButtonClicked\nscreen");
        Assert.Contains("Popup/Main: 1_1_0에 해당하는 파일이 없습니다.", screen);
        Assert.Equal(0, Cell(1, 1).m_block_num);
        screen = Play.Do("tap Popup/OnPopupButtonClicked\ntype Inputs/Input_pattern 9\ntap Buttons/OnLoadButtonClicked\nscreen");
        Assert.Contains("Popup/Header: 불러오기 성공", screen);
        Assert.Equal((BLOCK_KIND.OBSTRUCT, 1), (Cell(1, 1).m_kind_Block, Cell(1, 1).m_block_num));
        Assert.Equal(LINE_KIND.IRON, Line(m.m_Panel_Line_vertical, 0).m_kind_line);
        Assert.Equal("2", m.m_Input_STONE_num.value);

        // An empty planet box is saved as planet 0; Next and Prev walk the saved files in the folder's order.
        Play.Do("tap Popup/OnPopupButtonClicked\ntype Inputs/Input_planet\ntap Buttons/OnSaveButtonClicked");
        Assert.True(File.Exists(Saved + "/0_1_9.txt"));
        string[] names = new DirectoryInfo(Saved).GetFiles("*.txt").Select(f => f.Name[..^4]).ToArray();
        string[] first = names[0].Split('_');
        Play.Do($"type Inputs/Input_planet {first[0]}\ntype Inputs/Input_level {first[1]}\ntype Inputs/Input_pattern {first[2]}\ntap Buttons/OnNextButtonClicked");
        Assert.Equal(names[1], Name(m));
        Play.Do("tap Buttons/OnPreviewButtonClicked");
        Assert.Equal(names[0], Name(m));
    }

    [Fact]
    public void ControlPanel_SwitchesTheModeAndColoursOfARunningStage()
    {
        Groups();
        MatchPuzzle_engine eng = Stage();
        foreach (string mode in new[] { "SWIPE_BLAST", "DRAG", "BLAST" })
        {
            Play.Do("tap Match_Control/Set_Control_" + mode);
            Assert.Equal(mode, eng.m_control_type.ToString());
        }
        string screen = Play.Do("tap Match_Control/Set_Color_DOWN\ntap Match_Control/Set_Color_DOWN\ntap Match_Control/Set_Color_DOWN\n" +
                                "tap Match_Control/Set_Color_DOWN\nscreen");
        Assert.Contains("Match_Control/Colors: 2", screen);
        Play.Do($"touch {Px("0,0")}\ntouch {Px("0,0")}\nwait 3");
        // The top cells of the blasted group hold new blocks (nothing falls into row 0), now of two colours.
        Assert.All(new[] { Tile(0, 0), Tile(1, 0) }.Select(t => t.m_block).Where(b => b.m_type == MatchPuzzle_block.BLOCK_TYPE.BLOCK),
            b => Assert.InRange(b.m_color, 0, 1));
        Assert.Equal(20, Match3_Manager.I.m_SWICH_COUNT);
    }

    // Palette kinds: pressing a kind's button again (or Space) steps its number, painted on the next cell.
    [Theory]
    [InlineData("Button_Normal", "1 2 3 4 7 1")]          // with random count 4: 1..4, then 7 (a random colour)
    [InlineData("Button_Special", "1 2 3 4 1")]
    [InlineData("Button_Close", "1 2 3 4 5 6 7 8 9 10 1")]
    [InlineData("Button_Top", "CHAIN_1 CHAIN_2 BUBBLE_1 BUBBLE_2 CHAIN_1")]
    [InlineData("Button_Root", "GLASS GLASS")]
    [InlineData("Button_Line", "WOOD IRON WOOD")]
    [InlineData(null, "1 2 3 4 5 6 7 0")]                  // nothing picked: a cell's own number steps, wrapping to empty
    public void PaletteKinds_Cycle(string button, string expected)
    {
        MapTool_Manager m = Tool();
        Play.Do("type Inputs/Input_rand 4");
        string[] want = expected.Split(' ');
        for (int i = 0; i < want.Length; i++)
        {
            bool line = button == "Button_Line";
            Play.Do(button == null ? "tap Panel_Map/TileData(Clone)[0]" : (i == 2 ? "key Space" : "tap Palette/" + button) + "\n" +
                    (line ? "tap Panel_Line_horizontal/LineData(Clone)[" : "tap Panel_Map/TileData(Clone)[") + i + "]");
            TileData c = Cell(button == null ? 0 : i, 0);
            string got = line ? Line(m.m_Panel_Line_horizontal, i).m_kind_line.ToString()
                : button == "Button_Top" ? c.m_kind_Top.ToString() : button == "Button_Root" ? c.m_kind_Root.ToString() : c.m_block_num.ToString();
            Assert.Equal(want[i], got);
        }
    }

    [Fact]
    public void SavedMap_LoadsInTheGameAsTheSameBoard()
    {
        SaveMap(() =>
        {
            for (int n = 1; n <= 3; n++) Cell(n, 1).SetKind(BLOCK_KIND.OBSTRUCT, n == 3 ? 5 : n);
            for (int n = 1; n <= 4; n++) Cell(n, 3).SetKind(BLOCK_KIND.SPECIAL, n);
            Cell(2, 6).SetKind(TOP_KIND.CHAIN_2);
            Cell(3, 6).SetKind(TOP_KIND.BUBBLE_1);
            Cell(7, 7).SetKind(ROOT_KIND.GLASS);
            Line(MapTool_Manager.I.m_Panel_Line_vertical, 0).SetKind(LINE_KIND.WOOD);     // between (0,0) and (1,0)
            Line(MapTool_Manager.I.m_Panel_Line_horizontal, 55).SetKind(LINE_KIND.IRON);  // between (7,6) and (7,7)
            Play.Do("type Inputs/Input_STONE_health 2\ntype Inputs/Input_STONE_num 1");
        });
        var tool = Enumerable.Range(0, 64).Select(i => Cell(i % 8, i / 8))
            .Select(c => (c.m_kind_Block, c.m_block_num, c.m_kind_Top, c.m_kind_Root, c.m_sprite_block.spriteName)).ToArray();
        MatchPuzzle_engine eng = Stage();

        var boom = new[] { "", "EDGE", "L_LINE", "S_LINE_COL", "S_LINE_ROW" };
        int stones = 0;
        foreach (MatchPuzzle_tile t in eng.m_TILE_LIST)
        {
            var c = tool[t.y * 8 + t.x];
            MatchPuzzle_block b = t.m_block;
            if (c.m_kind_Block == BLOCK_KIND.NORMAL && b.m_type == MatchPuzzle_block.BLOCK_TYPE.OBSTRUCT && b.m_color == (int)OBSTRUCT_KIND.STONE_2) { stones++; continue; }
            if (c.m_kind_Block == BLOCK_KIND.NORMAL) Assert.Equal((MatchPuzzle_block.BLOCK_TYPE.BLOCK, c.m_block_num - 1), (b.m_type, b.m_color));
            if (c.m_kind_Block == BLOCK_KIND.OBSTRUCT) Assert.Equal((MatchPuzzle_block.BLOCK_TYPE.OBSTRUCT, c.m_block_num), (b.m_type, b.m_color));
            if (c.m_kind_Block == BLOCK_KIND.OBSTRUCT && c.m_block_num <= 2) Assert.Equal(c.spriteName, b.m_Sprite.spriteName);   // the locks look alike
            if (c.m_kind_Block == BLOCK_KIND.SPECIAL) Assert.Equal(boom[c.m_block_num], ((MatchPuzzle_tile.SWIPE_BOOM_TYPE)b.m_color).ToString());
            Assert.Equal(c.m_kind_Top, b.m_top_obj == null ? TOP_KIND.NONE : b.m_top_obj.m_type);
            Assert.Equal(c.m_kind_Root == ROOT_KIND.GLASS, t.m_root != null);
        }
        Assert.Equal(1, stones);
        Assert.Equal(LINE_KIND.WOOD, Tile(0, 0).m_Dic_LineLink[90].m_type);
        Assert.Equal(LINE_KIND.IRON, Tile(7, 6).m_Dic_LineLink[180].m_type);
        Assert.Equal(4, eng.m_TILE_LIST.Sum(t => t.m_Dic_LineLink.Count));   // each line on the two tiles it parts
    }

    // More chains asked for than there are blocks: every block is chained, the empty cells (colour 8, which the
    // tool does not write) get none, and no bubble is left to place (as built, before the board with no move is
    // shuffled).
    [Fact]
    public void SavedMap_ChainsAndBubblesGoOnlyOnBlocks()
    {
        SaveMap(() => Play.Do("type Inputs/Input_CHAIN_num 64\ntype Inputs/Input_BUBBLE_num 1"));
        string[] map = File.ReadAllLines(Game + "/1_1_9.txt");
        map[5 + 7] = "2,8,0,0|2,8,0,0|2,8,0,0|" + string.Join("|", map[5 + 7].Split('|').Skip(3));
        File.WriteAllLines(Game + "/1_1_9.txt", map);
        MatchPuzzle_engine eng = Stage(play: false);
        Assert.Equal(new[] { "0,7", "1,7", "2,7" }, eng.m_TILE_LIST.Where(t => t.m_block == null).Select(t => t.x + "," + t.y).OrderBy(c => c));
        Assert.All(eng.m_TILE_LIST.Where(t => t.m_block != null), t => Assert.Equal(TOP_KIND.CHAIN_1, t.m_block.m_top_obj.m_type));
    }

    // Each control mode as the code plays it: which blocks die, and no mode but SWIPE spends a move.
    [Theory]
    [InlineData("BLAST", "touch 1,1", "", "0,0 1,0 1,1 2,1")]                  // the first tap selects the group...
    [InlineData("BLAST", "touch 1,1|touch 0,0", "0,0 1,0 1,1 2,1", "")]        // ...a tap on it blasts it
    [InlineData("DRAG", "drag 4,4 6,6", "4,4 5,5 6,6", "")]                    // a chain of three (diagonals link)
    [InlineData("DRAG", "drag 4,4 5,5", "", "")]                               // two are too few
    [InlineData("SWIPE_BLAST", "drag 0,7 1,7", "0,7 1,7", "")]                 // the swap blasts both colours' groups
    [InlineData("SWIPE", "drag 0,7 1,7", "", "")]                              // no match: the swap goes back
    public void ControlModes_PlayAsTheCodeSays(string mode, string gestures, string dying, string selected)
    {
        Groups();
        Stage();
        Play.Do("tap Match_Control/Set_Control_" + mode);
        foreach (string g in gestures.Split('|'))
            Play.Do(string.Join(" ", g.Split(' ').Select((w, i) => i == 0 ? w : Px(w))));
        Assert.Equal(dying, In(State.DIE));
        Assert.Equal(selected, In(State.SELECT));
        Assert.Equal(20, Match3_Manager.I.m_SWICH_COUNT);
    }

    [Fact]
    public void ColourCount_StaysFromTwoToEight()
    {
        Groups();
        MatchPuzzle_engine eng = Stage();
        Play.Do(string.Concat(Enumerable.Repeat("tap Match_Control/Set_Color_UP\n", 4)));
        Assert.Equal(8, eng.m_block_color);
        Play.Do(string.Concat(Enumerable.Repeat("tap Match_Control/Set_Color_DOWN\n", 7)));
        Assert.Equal(2, eng.m_block_color);
    }

    // The map shape buttons rebuild the running board in the new shape, which then takes input.
    [Fact]
    public void MapShape_RebuildsTheBoard()
    {
        Groups();
        MatchPuzzle_engine eng = Stage();
        Play.Do("tap Match_Control/Set_Map_HEXA\nwait 1");
        Assert.Equal((60, 60), (eng.m_TILE_LIST.Count, eng.m_tile_layer.childCount));   // hex columns of 8 and 7
        Play.Do("tap Match_Control/Set_Map_SQUARE\nwait 1\ntap Match_Control/Set_Control_BLAST");
        Assert.Equal((64, 64, MatchPuzzle_engine.UI_STATE.PLAYING_READY), (eng.m_TILE_LIST.Count, eng.m_tile_layer.childCount, eng.GetState()));
        Play.Do($"touch {Px("1,1")}");
        Assert.Equal("0,0 1,0 1,1 2,1", In(State.SELECT));
    }

    [Theory]
    [InlineData("CheatClear", true)]    // the goal score is added: the stage clears
    [InlineData("CheatFail", false)]    // no moves left: the stage fails
    public void Cheats_EndTheStage(string cheat, bool cleared)
    {
        Groups();
        MatchPuzzle_engine eng = Stage();
        Play.Do("tap Match_Control/" + cheat + "\nwait 5");
        Assert.Equal(cleared, Match3_Manager.I.GetScore() >= 1500);
        Assert.NotEqual(MatchPuzzle_engine.UI_STATE.PLAYING_READY, eng.GetState());
        Assert.Equal(!cleared, Match3_Manager.I.m_POPUP_Fail.activeSelf);
    }
}
