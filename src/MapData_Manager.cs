/*
 * Loads a stage layout from a text asset under Resources/MapData and builds the board from it.
 * Init allocates an 8x8 tile grid, an 8x7 vertical-line grid and a 7x8 horizontal-line grid, all
 * indexed [y][x], then calls LoadData. LoadData reads a header of health/count pairs for stones,
 * chains and bubbles, then sections split by "e" for tiles, vertical lines and horizontal lines.
 * Setting_Map randomly places the stones, chains and bubbles over eligible cells. For each engine
 * tile it then takes the matching block, obstruction or bomb from the engine pools and adds top
 * overlays, glass roots and edge lines. Init has to run before Setting_Map.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

/// <summary>
/// Four integer codes for one cell, read straight from the map file.
/// </summary>
public struct MAPData
{
    public int             m_block;
    public int             m_color;
    public int             m_top;
    public int             m_root;

    public void SetKind(int _block, int _color, int _top, int _root)
    {
        m_block     = _block;
        m_color     = _color;
        m_top       = _top;
        m_root      = _root;
    }
}

public class MapData_Manager : Singleton<MapData_Manager>
{
    struct Tile_XY
    {
        public int x;
        public int y;

        public Tile_XY(int _x, int _y)
        {
            x = _x;
            y = _y;
        }
    }

    MAPData[][]     m_Map;
    /// <summary>
    /// Each vertical-line row holds 7 entries and there are 7 horizontal-line rows, so edge lines
    /// sit between the 8 cells.
    /// </summary>
    int[][]         m_line_vertical;
    int[][]         m_line_horizontal;
    
    /// <summary>
    /// These come from the header lines: health sets the variant code and num sets how many are
    /// placed at random.
    /// </summary>
    int             _stone_health;
    int             _stone_num;
    int             _chain_health;
    int             _chain_num;
    int             _bubble_health;
    int             _bubble_num;

    #region Public_Method
    public void Init(string _name)
    {	
        m_Map               = new MAPData[8][];
        m_line_vertical     = new int[8][];
        m_line_horizontal    = new int[7][];

        for (int i = 0; i < m_Map.Length; i++)
        {
            m_Map[i] = new MAPData[8];
            if (i < m_line_vertical.Length)
                m_line_vertical[i] = new int[7];
            if (i < m_line_horizontal.Length)
                m_line_horizontal[i] = new int[8];
        }        

        LoadData(_name);
    }

    /// <summary>
    /// Picks num random cells without repeats. It stops early when candidates run out, so fewer
    /// than num cells may be chosen; with none left it picks none.
    /// </summary>
    void RandomSetting(List<Tile_XY> _randXY, List<Tile_XY> _listXY, int num, List<Tile_XY> _stoneXY = null, bool isBlock = true)
    {
        // i counts only accepted cells, and each draw removes its candidate. Cells never repeat,
        // and the loop ends once candidates run out.
        for (int i = 0; i < num && _randXY.Count > 0;)
        {
            int _index = Random.Range(0, _randXY.Count);
            int _x = _randXY[_index].x;
            int _y = _randXY[_index].y;

            _randXY.RemoveAt(_index);
            if(isBlock)
            {                
                // Stones only go on cells whose block code is 2.
                if (m_Map[_y][_x].m_block == 2)
                {
                    _listXY.Add(new Tile_XY(_x, _y));
                    i++;
                }
            }
            else
            {
                // Chains and bubbles need a coloured cell (not 0 or 8, which hold no block) with
                // block type above 1 that is not a stone and has a top of 0 or 5.
                if(m_Map[_y][_x].m_color != 0 && m_Map[_y][_x].m_color != 8 && m_Map[_y][_x].m_block != 0 && m_Map[_y][_x].m_block != 1 && !_stoneXY.Contains(new Tile_XY(_x, _y)))
                {
                    if (m_Map[_y][_x].m_top == 0 || m_Map[_y][_x].m_top == 5)
                    {
                        _listXY.Add(new Tile_XY(_x, _y));
                        i++;
                    }
                }
            }

            if (_randXY.Count <= 0)
                break;
        }
    }
    
    public void Setting_Map(MatchPuzzle_engine _engine)
    {
        // Stones draw from one list, while chains and bubbles share the second list, so a chain
        // and a bubble never land on the same cell.
        List<Tile_XY> xy_list        = new List<Tile_XY>();
        List<Tile_XY> xy_list_2     = new List<Tile_XY>();

        for (int y = 0; y < m_Map.Length; y++)
        {
            for (int x = 0; x < m_Map[y].Length; x++)
            {
                xy_list.Add(new Tile_XY(x, y));
                xy_list_2.Add(new Tile_XY(x, y));
            }
        }

        List<Tile_XY> _stone_listXY     = new List<Tile_XY>();
        List<Tile_XY> _chain_listXY     = new List<Tile_XY>();
        List<Tile_XY> _bubble_listXY    = new List<Tile_XY>();        

        // Stones are placed first so the chain and bubble draws can exclude their cells.
        RandomSetting(xy_list, _stone_listXY, _stone_num, null, true);
        RandomSetting(xy_list_2, _chain_listXY, _chain_num, _stone_listXY, false);
        RandomSetting(xy_list_2, _bubble_listXY, _bubble_num, _stone_listXY, false);

        foreach ( MatchPuzzle_tile _tile in _engine.m_TILE_LIST )
        {            
            int _block  = m_Map[_tile.y][_tile.x].m_block;
            int _color  = m_Map[_tile.y][_tile.x].m_color;
            if(_stone_listXY.Contains(new Tile_XY(_tile.x, _tile.y)))
            {
                _block = 1;
                // Turns the cell into an obstruction whose kind depends on health. For example,
                // health 1 gives color 7 and health 3 gives 9.
                _color = 7 + (_stone_health - 1);
            }
            // Block code 2 is a normal block, 1 an obstruction and 3 a bomb. Any other code leaves
            // the tile without a block.
            switch( _block )
            {
                case 2:
                    // Colors 0 and 8 get no block, and 7 gets a block without SetColor. Any other
                    // color sets color - 1, so map color 3 becomes block color 2.
                    if( _color == 0 ) // BLANK TILE
                    {
                    }
                    else if( _color == 7 )
                    {
                        _tile.m_block = _engine.PopPOOL_BLOCK( _tile );
                        _tile.m_block.transform.localPosition
                                      = _tile.transform.localPosition;
                        _tile.SetState( MatchPuzzle_tile.TILE_STATE.READY );
                    }
                    else if( _color == 8 )
                    {
                    }
                    else
                    {
                        _tile.m_block = _engine.PopPOOL_BLOCK( _tile );
                        _tile.m_block.transform.localPosition
                                      = _tile.transform.localPosition;
                        _tile.SetState( MatchPuzzle_tile.TILE_STATE.READY );

                        _tile.m_block.SetColor( _color - 1 );
                    }
                    break;
                case 1 : // OBSTRUCT
                    _tile.m_block = _engine.PopPOOL_OBSTRUCT( (OBSTRUCT_KIND)( _color ), _tile );
                    _tile.m_block.transform.localPosition
                                      = _tile.transform.localPosition;
                    break;
                case 3 : // BOOM
                    // Bomb colors map as 4 to row line, 3 to column line, 1 to edge and 2 to L
                    // line.
                    switch( _color )
                    {
                        case 4 :
                            _tile.m_block = _engine.PopPOOL_BOOM( MatchPuzzle_tile.SWIPE_BOOM_TYPE.S_LINE_ROW, _tile );
                            break;
                        case 3 :
                            _tile.m_block = _engine.PopPOOL_BOOM( MatchPuzzle_tile.SWIPE_BOOM_TYPE.S_LINE_COL, _tile );
                            break;
                        case 1 :
                            _tile.m_block = _engine.PopPOOL_BOOM( MatchPuzzle_tile.SWIPE_BOOM_TYPE.EDGE, _tile );
                            break;
                        case 2 :
                            _tile.m_block = _engine.PopPOOL_BOOM( MatchPuzzle_tile.SWIPE_BOOM_TYPE.L_LINE, _tile );
                            break;
                    }
                    _tile.m_block.transform.localPosition
                                      = _tile.transform.localPosition;
                    break;
                default :
                    break;
            }

            // A top overlay is added when a chain or bubble was chosen here, or when the tile has
            // a block and the map's own top code is neither 0 nor 5.
            if(_chain_listXY.Contains(new Tile_XY(_tile.x, _tile.y)) || _bubble_listXY.Contains(new Tile_XY(_tile.x, _tile.y)) || 
                (_tile.m_block != null && m_Map[_tile.y][_tile.x].m_top != 0 && m_Map[_tile.y][_tile.x].m_top != 5 ))
            {
                int _top = m_Map[_tile.y][_tile.x].m_top;
                if(_chain_listXY.Contains(new Tile_XY(_tile.x, _tile.y)))
                {
                    // Chain tops start at code 1 and bubble tops at 3, each plus health - 1. For
                    // example, a bubble with health 2 gets top 4.
                    _top = 1 + (_chain_health - 1);
                }
                if(_bubble_listXY.Contains(new Tile_XY(_tile.x, _tile.y)))
                {
                    _top = 3 + (_bubble_health - 1);
                }

                _tile.m_block.m_top_obj 
                    = _engine.Create_Top().Init( (TOP_KIND)( _top ), _tile.m_block );
            }

            // A root code of 1 adds a glass root under the tile.
            if(m_Map[_tile.y][_tile.x].m_root == 1)
            {
                _engine.Create_Root().Init( ROOT_KIND.GLASS, _tile );
            }

            // The bounds checks are needed because the line grids are one short in one direction.
            // Codes 0 and 3 create no line. The true argument marks horizontal.
            if (_tile.y < m_line_horizontal.Length && _tile.x < m_line_horizontal[_tile.y].Length
                && m_line_horizontal[_tile.y][_tile.x] != 0 && m_line_horizontal[_tile.y][_tile.x] != 3)
                _engine.Create_Line().Init( (LINE_KIND)( m_line_horizontal[_tile.y][_tile.x]), _tile.x, _tile.y, true, _engine.m_TILE_LIST );
            if (_tile.y < m_line_vertical.Length && _tile.x < m_line_vertical[_tile.y].Length
                && m_line_vertical[_tile.y][_tile.x] != 0 && m_line_vertical[_tile.y][_tile.x] != 3)
                _engine.Create_Line().Init( (LINE_KIND)( m_line_vertical[_tile.y][_tile.x] ), _tile.x, _tile.y, false, _engine.m_TILE_LIST );
        }
    }
    #endregion

    /// <summary>
    /// The file is read as: one skipped line, header lines up to "s", then data rows. An "e" line
    /// ends a section.
    /// </summary>
    void LoadData( string _name )
    {
        string _path = "MapData/" + _name;
        StreamReader _sr = null;
        try
        {
            TextAsset _mapdata =
                Resources.Load<TextAsset>( _path );
            _sr = new StreamReader( new MemoryStream( _mapdata.bytes ) );

            _sr.ReadLine();

            string _txt = _sr.ReadLine();

            int type = 0;

            // The first three header lines fill stone, chain and bubble in that order. Any further
            // lines before "s" are ignored.
            while (_txt != "s")
            {
                string[] _fields = _txt.Split(',');

                switch(type)
                {
                    case 0:
                        _stone_health = int.Parse(_fields[0]);
                        _stone_num = int.Parse(_fields[1]);
                        break;
                    case 1:
                        _chain_health = int.Parse(_fields[0]);
                        _chain_num = int.Parse(_fields[1]);
                        break;
                    case 2:
                        _bubble_health = int.Parse(_fields[0]);
                        _bubble_num = int.Parse(_fields[1]);
                        break;
                }
       
                _txt = _sr.ReadLine();
                type++;
            }

            int index = 0;
            int x = 0;
            int y = 0;

            while( !_sr.EndOfStream )
            {
                string _text = _sr.ReadLine();
                // An "e" line resets the row and column and moves on to the next grid. Sections
                // after the third are read but not stored.
                if( _text == "e" )
                {
                    x = y = 0;
                    index++;
                }
                if( _text == "s" || _text == "e" || _text == null )
                    continue;
                
                string[] _line = _text.Split( '|' );
                foreach( string _t in _line )
                {
                    string[] _fields = _t.Split( ',' );
                    // The last '|'-separated piece of each row is not read. A row that splits into
                    // 9 pieces fills x 0 to 7.
                    if( x == _line.Length - 1 )
                        break;
                    switch( index )
                    {
                        case 0 :    // Tile
                            // A tile piece holds block, color, top and root as comma-separated
                            // integers.
                            m_Map[y][x].SetKind( int.Parse( _fields[0] )
                                               , int.Parse( _fields[1] )
                                               , int.Parse( _fields[2] )
                                               , int.Parse( _fields[3] ) );
                            break;
                        case 1 :    // Line - vertical
                            m_line_vertical[y][x]
                                = int.Parse( _fields[0] );
                            break;
                        case 2 :    // Line - horizontal
                            m_line_horizontal[y][x]
                                = int.Parse( _fields[0] );
                            break;
                        default :
                            break;
                    }
                    x++;
                }
                x = 0;
                y++;
            }
            _sr.Close();
        }
        catch( IOException e )
        {
            // Only IOException is caught and logged. Other exceptions, such as a FormatException
            // from int.Parse, reach the caller after finally runs.
            Debug.Log( e );
        }
        finally
        {
            // Dispose runs on every path, including after an exception partway through reading.
            if( _sr != null )
                _sr.Dispose();
        }
    }
}
