/*
 * Runs a map editor scene with an 8 by 8 tile grid. It builds grids of tile and line objects under
 * UI panels and lets the user pick a block, top, root or line kind from buttons. It saves and
 * loads the whole grid as a text file named "planet_level_pattern.txt" under a MapData folder. UI
 * events change the selection, and OnBlockButtonClicked enters SELECTED, where Update moves a
 * sprite cursor with the mouse. SetState(NONE) restores the tile colliders and full alpha and
 * clears the selection. Loading rebuilds the grids with InitMapData before it applies the parsed
 * values.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Linq;

/// <summary>
/// Holds the three grids and all selection state, and its public On methods are UI event handlers.
/// Save and load both finish through SetState(NONE).
/// </summary>
public class MapTool_Manager : Singleton<MapTool_Manager>
{
    #region .
    /// <summary>
    /// CREATED lasts only while LoadData runs, because LoadData ends in SetState(NONE) on success,
    /// on failure and when the file is missing.
    /// </summary>
    public enum MAPTOOL_STATE // 맵툴 게임의 상태를 나타 냅니다.
    {
        CREATED = 0,
        NONE,
        SELECTED
    }
    /// <summary>
    /// BLOCK is the only kind that uses m_select_block; TOP, ROOT and LINE leave it at
    /// BLOCK_KIND.NONE, which OnFillButtonClicked and GetSelectNum then read.
    /// </summary>
    public enum SELECTED_KIND // 지금 선택한 종류 입니다.
    {
        NONE = 0,
        BLOCK,
        TOP,
        ROOT,
        LINE
    }
    #endregion

    #region .
    public Camera m_camera;                             // 메인 카메라
    /// <summary>
    /// Changed through SetState, except in OnBlockButtonClicked, which writes SELECTED directly so
    /// that the NONE reset of selection and colliders does not run.
    /// </summary>
    public MAPTOOL_STATE m_State;                       // 맵툴의 상태값 입니다.

    #region UI
    public Transform m_Panel_Map;                       // 타일 부모 객체입니다.
    public Transform m_Panel_Line_vertical;             // 라인(수직) 부모 객체입니다.
    public Transform m_Panel_Line_horizontal;           // 라인(수평) 부모 객체입니다.

    /// <summary>
    /// Message popup filled by ShowPopup; Escape in the NONE state or the popup button hides it.
    /// </summary>
    public GameObject m_popup;
    public UILabel m_popup_header;
    public UILabel m_popup_main;

    [Header("Prefab")]
    public GameObject m_TileData_Prefab;               // 타일 기본 프리팹입니다.
    public GameObject m_LineData_Prefab;               // 라인 기본 프리팹입니다.

    [Header("UI")]
    public UISprite m_Cursor;                           // 커서 입니다.
    public UISprite m_Button_Normal;                    // 버튼 : 기본블록
    public UISprite m_Button_Special;                   // 버튼 : 특수블록
    public UISprite m_Button_Close;                     // 버튼 : 장애물
    public UISprite m_Button_Top;                       // 버튼 : 맨 위
    public UISprite m_Button_Root;                      // 버튼 : 밑바닥
    public UISprite m_Button_Line;                      // 버튼 : 선

    [Header("현재 맵 정보")]
    public string m_Info_planet;                        // 행성번호
    public string m_Info_level;                         // 레벨번호
    public string m_Info_pattern;                       // 패턴번호
    public UIInput m_Input_planet;                      // UI Input : 행성번호
    public UIInput m_Input_level;                       // UI Input : 레벨번호
    public UIInput m_Input_pattern;                     // UI Input : 패턴번호
    public UIInput m_Input_rand;                        // UI Input : 랜덤 수

    [Header("내구도")]
    public UIInput m_Input_STONE_health;
    public UIInput m_Input_CHAIN_health;
    public UIInput m_Input_BUBBLE_health;

    [Header("등장 개수")]
    public UIInput m_Input_STONE_num;
    public UIInput m_Input_CHAIN_num;
    public UIInput m_Input_BUBBLE_num;

    [Header("설정 변수")]
    public SELECTED_KIND m_select_kind;                 // 선택 종류입니다.
    public BLOCK_KIND m_select_block;                   // 선택 블록입니다.
    /// <summary>
    /// The three block numbers start at 1 in Start. Space cycles normal through 1..m_rand_num and
    /// then 7, special through 1..4 and obstruct through 1..10.
    /// </summary>
    public int m_normal_num;                            // 선택 기본블록 번호
    public int m_special_num;                           // 선택 특수블록 번호
    public int m_close_num;                             // 선택 장애물 번호
    public TOP_KIND m_top_num;                          // 선택 TOP 번호
    public ROOT_KIND m_root_num;                        // 선택 ROOT 번호
    public LINE_KIND m_line_num;                        // 선택 LINE 번호
    #endregion

    #region 변수
    /// <summary>
    /// Indexed [row][column], 8 by 8; TileData.Init receives the column first.
    /// </summary>
    TileData[][] m_Map;                                 // 전체 맵 데이터
    /// <summary>
    /// 8 rows of 7, one column fewer than the tiles.
    /// </summary>
    LineData[][] m_line_vertical;                       // 전체 라인(수직) 데이터
    /// <summary>
    /// 7 rows of 8, one row fewer than the tiles.
    /// </summary>
    LineData[][] m_line_horizontal;                     // 전체 라인(수평) 데이터
    /// <summary>
    /// Application.dataPath plus "/MapData/", created in Start if it is absent.
    /// </summary>
    string m_dataPath;                                  // 저장 경로
    string m_spriteName;                                // 보여주는 스프라이트 / 참조(되감기 용도)
    /// <summary>
    /// Kept within 1 to 6 by OnRandomInputChanged; it bounds random fills and the normal-block
    /// cycle.
    /// </summary>
    int m_rand_num;                                     // 랜덤 생성 갯수
    #endregion
    #endregion

    #region . 유니티 영역 .
    // 초기화 및 인풋 처리
    void Start()
    {
        // The folder must exist before save, load or the next/previous methods list its files.
        m_dataPath = Application.dataPath + "/MapData/";
        DirectoryInfo di = new DirectoryInfo(m_dataPath);
        if (!di.Exists) di.Create();

        // 초기화
        m_Input_planet.value = m_Info_planet;
        m_Input_level.value = m_Info_level;
        m_Input_pattern.value = m_Info_pattern;

        // With no selection at start, the first button click counts as a change in
        // OnBlockButtonClicked.
        m_select_kind = SELECTED_KIND.NONE;
        m_select_block = BLOCK_KIND.NONE;
        m_normal_num = m_special_num = m_close_num = 1;
        m_top_num = TOP_KIND.CHAIN_1;
        m_root_num = ROOT_KIND.GLASS;
        m_line_num = LINE_KIND.WOOD;

        m_spriteName = null;
        
        // Starts at 6 and is mirrored into the input field, so the field and the value agree from
        // the first frame.
        m_rand_num = 6;
        m_Input_rand.value = m_rand_num.ToString();

        // The grid must exist before SetState(NONE), which sets colliders and alpha on every tile.
        InitMapData();
        SetState(MAPTOOL_STATE.NONE);
    }

    void Update()
    {
        // 키 다운이 발생했을 때
        if(Input.anyKeyDown)
        {
            // Key handling runs only on frames with a key press; cursor tracking below runs on
            // every frame while SELECTED.
            switch (m_State)
            {
                case MAPTOOL_STATE.NONE:
                    // In NONE, Escape only closes an open popup.
                    if(Input.GetKeyDown(KeyCode.Escape) && m_popup.activeSelf)
                    {
                        m_popup.SetActive(false);
                    }
                    break;
                case MAPTOOL_STATE.SELECTED:
                    // ESC키 입력시
                    if(Input.GetKeyDown(KeyCode.Escape))
                    {
                        // Escape leaves selection mode; SetState(NONE) clears the kind, so the
                        // next button click starts a new selection.
                        SetState(MAPTOOL_STATE.NONE);
                    }
                    // 스페이스 바 입력시
                    if(Input.GetKeyDown(KeyCode.Space))
                    {
                        // Space steps to the next number or kind within the current selection and
                        // updates its button and the cursor.
                        ChangeSelectKind();
                    }
                    break;
            }
        }

        // 타일 / 장식 선택시
        if (m_State == MAPTOOL_STATE.SELECTED)
        {
            // Keeps the sprite cursor under the mouse in world space, since ChangeCursor hid the
            // system pointer.
            m_Cursor.transform.position = m_camera.ScreenToWorldPoint(Input.mousePosition);
        }
    }
    #endregion

    #region . 함수 영역 .
    /// <summary>
    /// 초기화 함수
    /// </summary>
    void InitMapData()
    {
        // 초기화 작업
        NGUITools.DestroyChildren(m_Panel_Map);
        NGUITools.DestroyChildren(m_Panel_Line_vertical);
        NGUITools.DestroyChildren(m_Panel_Line_horizontal);

        // 맵 데이터 초기화
        m_Map = new TileData[8][];
        // The old tile and line objects are destroyed above, so repeated calls from New, Load or a
        // failed load do not stack grids.
        m_line_vertical = new LineData[8][];
        m_line_horizontal = new LineData[7][];
        // One loop over the 8 tile rows also fills the shorter line arrays, each guarded by its
        // own length: vertical rows 0..7 get columns 0..6, and horizontal rows 0..6 get columns
        // 0..7.
        for (int i = 0; i < m_Map.Length; i++)
        {
            m_Map[i] = new TileData[8];
            if (i < m_line_vertical.Length)
                m_line_vertical[i] = new LineData[7];
            if (i < m_line_horizontal.Length)
                m_line_horizontal[i] = new LineData[8];

            for (int j = 0; j < m_Map[i].Length; j++)
            {
                // Each clone is parented to its panel and the component is taken from the clone,
                // so the prefab must carry TileData, and the line prefab LineData.
                GameObject clone = Instantiate(m_TileData_Prefab, m_Panel_Map);
                m_Map[i][j] = clone.GetComponent<TileData>();
                m_Map[i][j].Init(j, i);

                if (i < m_line_vertical.Length && j < m_line_vertical[i].Length)
                {
                    clone = Instantiate(m_LineData_Prefab, m_Panel_Line_vertical);
                    m_line_vertical[i][j] = clone.GetComponent<LineData>();
                    // The bool is false here and true for the horizontal grid below.
                    m_line_vertical[i][j].Init(j, i, false);
                }
                if (i < m_line_horizontal.Length && j < m_line_horizontal[i].Length)
                {
                    clone = Instantiate(m_LineData_Prefab, m_Panel_Line_horizontal);
                    m_line_horizontal[i][j] = clone.GetComponent<LineData>();
                    m_line_horizontal[i][j].Init(j, i, true);
                }
            }
        }
        // Every new tile starts as NORMAL with number 0; Save writes such cells with kind 0, and
        // the random button refills them.
        SetAllMapData(BLOCK_KIND.NORMAL, 0);
    }

    /// <summary>
    /// 현재 갯수 확인 함수
    /// </summary>
    /// <returns> 선택한 블록 종류에 따른 번호 값 보내줌 </returns>
    public int GetSelectNum()
    {
        // Returns 0 when no block type is selected, which includes TOP, ROOT and LINE selections.
        switch (m_select_block)
        {
            default:
                return 0;
            case BLOCK_KIND.OBSTRUCT:
                return m_close_num;
            case BLOCK_KIND.NORMAL:
                return m_normal_num;
            case BLOCK_KIND.SPECIAL:
                return m_special_num;
        }
    }

    /// <summary>
    /// 전체 맵의 값 변경
    /// </summary>
    /// <param name="_kind">블록 종류</param>
    /// <param name="_kind_num">해당 종류 번호</param>
    void SetAllMapData(BLOCK_KIND _kind, int _kind_num)
    {
        // Applies the same block kind and number to all 64 tiles.
        for (int i = 0; i < m_Map.Length; i++)
        {
            for (int j = 0; j < m_Map[i].Length; j++)
                m_Map[i][j].SetKind(_kind, _kind_num);
        }
    }

    /// <summary>
    /// 배열 타일 콜라이더 활성화, 비활성화 여부
    /// </summary>
    void SetCollider(BaseData[][] _data, bool _isEnable)
    {
        // Takes rows as BaseData[] so the same loop serves the tile grid and both line grids;
        // callers convert the rows with OfType.
        for (int i = 0; i < _data.Length; i++)
        {
            for (int j = 0; j < _data[i].Length; j++)
                _data[i][j].SetCollider(_isEnable);
        }
    }

    /// <summary>
    /// 전체 타일 알파 값 변경 함수
    /// </summary>
    void SetAlpha(float _alpha, bool _isAll = true)
    {
        // Tiles are always visited, but a line only when the indices fall inside its grid, which
        // skips column 7 for vertical lines and row 7 for horizontal lines.
        for (int i = 0; i < m_Map.Length; i++)
        {
            for (int j = 0; j < m_Map[i].Length; j++)
            {
                m_Map[i][j].SetAlpha(_alpha, _isAll);
                if (i < m_line_vertical.Length && j < m_line_vertical[i].Length)
                    m_line_vertical[i][j].SetAlpha(_alpha, _isAll);
                if (i < m_line_horizontal.Length && j < m_line_horizontal[i].Length)
                    m_line_horizontal[i][j].SetAlpha(_alpha, _isAll);
            }
        }
    }

    /// <summary>
    /// 상태 변환 메서드
    /// </summary>
    /// <param name="_state">상태 값</param>
    void SetState(MAPTOOL_STATE _state)
    {
        m_State = _state;
        switch (m_State)
        {
            case MAPTOOL_STATE.CREATED:
                // LoadData sets NONE itself, so m_State is already NONE when ChangeCursor runs
                // after this case.
                LoadData();
                break;
            case MAPTOOL_STATE.NONE:
                // Re-enables tile colliders and restores full alpha, undoing OnBlockButtonClicked;
                // line colliders are left as they are.
                SetCollider(Enumerable.OfType<BaseData[]>(m_Map).ToArray(), true);
                SetAlpha(1);
                // Clearing the sprite and the kind makes the next button click count as a new
                // selection.
                m_spriteName = null;
                m_select_kind = SELECTED_KIND.NONE;
                m_select_block = BLOCK_KIND.NONE;
                break;
            case MAPTOOL_STATE.SELECTED:
                break;
        }
        // Runs after every state change so the system pointer and the sprite cursor match m_State.
        ChangeCursor();
    }

    /// <summary>
    /// 블록 종류 안에서 바꾸는 함수
    /// </summary>
    void ChangeSelectKind()
    {
        string _spriteName;
        // Only the current kind advances; each branch stores the new sprite in its button and in
        // m_spriteName, so the cursor and a later click on that button reuse it.
        if (m_select_kind == SELECTED_KIND.BLOCK)
        {
            switch (m_select_block)
            {
                case BLOCK_KIND.OBSTRUCT:
                    m_close_num++;
                    // After 10 it wraps back to 1.
                    if (m_close_num == 11)
                        m_close_num = 1;

                    _spriteName = TileData.GetSpriteName(m_select_block, m_close_num);
                    m_Button_Close.spriteName = _spriteName;
                    m_spriteName = _spriteName;
                    break;
                case BLOCK_KIND.NORMAL:
                    m_normal_num++;
                    // Normal numbers run 1..m_rand_num and then 7. With m_rand_num 4, the number
                    // after 4 is 5, which equals 4 + 1, so it jumps to 7; 7 then becomes 8 and
                    // wraps to 1. With 6, 7 is reached directly.
                    if (m_normal_num == 8)
                        m_normal_num = 1;
                    else if (m_normal_num == m_rand_num + 1)
                        m_normal_num = 7;

                    _spriteName = TileData.GetSpriteName(m_select_block, m_normal_num);
                    m_Button_Normal.spriteName = _spriteName;
                    m_spriteName = _spriteName;
                    break;
                case BLOCK_KIND.SPECIAL:
                    m_special_num++;
                    // After 4 it wraps back to 1.
                    if (m_special_num == 5)
                        m_special_num = 1;

                    _spriteName = TileData.GetSpriteName(m_select_block, m_special_num);
                    m_Button_Special.spriteName = _spriteName;
                    m_spriteName = _spriteName;
                    break;
            }
        }
        else if(m_select_kind == SELECTED_KIND.TOP)
        {
            // Steps by the enum's underlying value; END serves only as the wrap mark and is never
            // kept as a selection.
            m_top_num = m_top_num + 1;
            if (m_top_num == TOP_KIND.END)
                m_top_num = TOP_KIND.CHAIN_1;

            _spriteName = TileData.GetSpriteName(m_top_num);
            m_Button_Top.spriteName = _spriteName;
            m_spriteName = _spriteName;
        }
        else if(m_select_kind == SELECTED_KIND.ROOT)
        {
            // Same wrap as TOP, returning to GLASS at END.
            m_root_num = m_root_num + 1;
            if (m_root_num == ROOT_KIND.END)
                m_root_num = ROOT_KIND.GLASS;

            _spriteName = TileData.GetSpriteName(m_root_num);
            m_Button_Root.spriteName = _spriteName;
            m_spriteName = _spriteName;
        }
        else if(m_select_kind == SELECTED_KIND.LINE)
        {
            // Same wrap, returning to WOOD at END.
            m_line_num = m_line_num + 1;
            if (m_line_num == LINE_KIND.END)
                m_line_num = LINE_KIND.WOOD;

            _spriteName = LineData.GetSpriteName(m_line_num);
            m_Button_Line.spriteName = _spriteName;
            m_spriteName = _spriteName;
        }
        // Refreshes the cursor sprite; ChangeCursor shows it only while SELECTED.
        ChangeCursor();
    }
    /// <summary>
    /// 커서 변경 메서드
    /// </summary>
    void ChangeCursor()
    {
        // Active
        if (m_State == MAPTOOL_STATE.SELECTED)
        {
            // Hides the system pointer and shows the NGUI sprite that Update moves to the mouse.
            Cursor.visible = false;
            // 무엇을 선택했냐에 따른 생성
            m_Cursor.gameObject.SetActive(true);
            m_Cursor.spriteName = m_spriteName;
            // Resizes the cursor to the pixel size of its current sprite.
            m_Cursor.MakePixelPerfect();
        }
        // DeActive
        else
        {
            // Outside SELECTED the system pointer returns and the sprite cursor is hidden.
            Cursor.visible = true;
            m_Cursor.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// 팝업 보여주기
    /// </summary>
    /// <param name="_header">상단 헤더</param>
    /// <param name="_main">하단 메인</param>
    void ShowPopup(string _header, string _main)
    {
        // Replaces the text of a popup that is already open rather than stacking a second one.
        m_popup.SetActive(true);
        m_popup_header.text = _header;
        m_popup_main.text = _main;
    }
    #endregion

    #region . 인터페이스 .
    /// <summary>
    /// UI Input 입력 이벤트 및 인풋값 수정
    /// </summary>
    public void OnUIInputChanged()
    {
        // An empty field becomes "0" and is written back, so the file name built from these fields
        // has no empty part after an edit.
        m_Info_planet = string.IsNullOrEmpty(m_Input_planet.value) ? "0" : m_Input_planet.value;
        m_Input_planet.value = m_Info_planet;
        m_Info_level = string.IsNullOrEmpty(m_Input_level.value) ? "0" : m_Input_level.value;
        m_Input_level.value = m_Info_level;
        m_Info_pattern = string.IsNullOrEmpty(m_Input_pattern.value) ? "0" : m_Input_pattern.value;
        m_Input_pattern.value = m_Info_pattern;
        // Editing the fields also drops any active selection.
        SetState(MAPTOOL_STATE.NONE);
    }

    /// <summary>
    /// 버튼 이벤트
    /// </summary>
    public void OnBlockButtonClicked(UISprite _clickSprite)
    {
        // Written directly rather than through SetState, so the NONE reset does not run here.
        m_State = MAPTOOL_STATE.SELECTED;
        // The previous selection is kept to decide below whether this click picks a new kind or
        // repeats the current one.
        SELECTED_KIND _save_kind = m_select_kind;
        BLOCK_KIND _save_block = m_select_block;

        // Default for block, top and root picks: tiles take clicks and lines do not. The LINE
        // branch below swaps this.
        SetCollider(Enumerable.OfType<BaseData[]>(m_Map).ToArray(), true);
        SetCollider(Enumerable.OfType<BaseData[]>(m_line_vertical).ToArray(), false);
        SetCollider(Enumerable.OfType<BaseData[]>(m_line_horizontal).ToArray(), false);
        // Dims every tile and line to 0.3 before the later SetAlpha(1, false) pass.
        SetAlpha(0.3f);
        // Buttons are matched by reference; any other sprite changes no kind but still leaves the
        // state SELECTED.
        if (_clickSprite == m_Button_Normal)
        {
            m_select_kind = SELECTED_KIND.BLOCK;
            m_select_block = BLOCK_KIND.NORMAL;
        }
        else if (_clickSprite == m_Button_Special)
        {
            m_select_kind = SELECTED_KIND.BLOCK;
            m_select_block = BLOCK_KIND.SPECIAL;
        }
        else if (_clickSprite == m_Button_Close)
        {
            m_select_kind = SELECTED_KIND.BLOCK;
            m_select_block = BLOCK_KIND.OBSTRUCT;
        }
        else if (_clickSprite == m_Button_Top)
        {
            m_select_kind = SELECTED_KIND.TOP;
            m_select_block = BLOCK_KIND.NONE;
        }
        else if (_clickSprite == m_Button_Root)
        {
            m_select_kind = SELECTED_KIND.ROOT;
            m_select_block = BLOCK_KIND.NONE;
        }
        else if(_clickSprite == m_Button_Line)
        {
            // Line mode: tiles stop taking clicks and both line grids take them instead.
            SetCollider(Enumerable.OfType<BaseData[]>(m_Map).ToArray(), false);
            SetCollider(Enumerable.OfType<BaseData[]>(m_line_vertical).ToArray(), true);
            SetCollider(Enumerable.OfType<BaseData[]>(m_line_horizontal).ToArray(), true);
            m_select_kind = SELECTED_KIND.LINE;
            m_select_block = BLOCK_KIND.NONE;
        }
        SetAlpha(1, false);
        // 블록 종류나 선택 종류가 변했을 때만 커서 변경, 그대로면 종류 안에서 변경
        if (_save_kind != m_select_kind || _save_block != m_select_block)
        {
            // The button sprite shows the last cycled number, so the cursor resumes from it.
            m_spriteName = _clickSprite.spriteName;
            ChangeCursor();
        }
        else
        {
            ChangeSelectKind();
        }
    }

    /// <summary>
    ///  불러오기 버튼 클릭
    /// </summary>
    public void OnLoadButtonClicked()
    {
        // Loading runs through the state change and uses the file named by the current planet,
        // level and pattern.
        SetState(MAPTOOL_STATE.CREATED);
    }

    /// <summary>
    /// 새로 만들기 버튼 클릭
    /// </summary>
    public void OnNewButtonClicked()
    {
        // Resets the three ids to "0" in both the fields and the stored strings, then rebuilds a
        // fresh grid.
        m_Input_planet.value = m_Info_planet = "0";
        m_Input_level.value = m_Info_level = "0";
        m_Input_pattern.value = m_Info_pattern = "0";
        InitMapData();
        SetState(MAPTOOL_STATE.NONE);
    }

    /// <summary>
    /// 종료하기 버튼 클릭
    /// </summary>
    public void OnQuitButtonClicked()
    {
        Application.Quit();
    }

    /// <summary>
    /// 랜덤 생성 값 입력
    /// </summary>
    public void OnRandomInputChanged()
    {
        m_Input_rand.RemoveFocus();
        // An empty field becomes "0", which then clamps to 1.
        m_Input_rand.value = string.IsNullOrEmpty(m_Input_rand.value) ? "0" : m_Input_rand.value;
        m_rand_num = int.Parse(m_Input_rand.value);

        // Clamps to 1..6 and writes the result back: "9" becomes 6, and "0" or "-3" becomes 1.
        if (m_rand_num <= 0)
            m_rand_num = 1;
        else if (m_rand_num > 6)
            m_rand_num = 6;

        m_Input_rand.value = m_rand_num.ToString();
    }
    /// <summary>
    /// 랜덤 버튼 클릭
    /// </summary>
    public void OnRandomButtonClicked()
    {
        for (int i = 0; i < m_Map.Length; i++)
        {
            for (int j = 0; j < m_Map[i].Length; j++)
            {
                // Redraws only cells that are empty, normal or numbered 0, so numbered special and
                // obstruct blocks stay. Random.Range with ints excludes the upper bound, so the
                // result is 1..m_rand_num.
                if (m_Map[i][j].m_kind_Block == BLOCK_KIND.NONE || m_Map[i][j].m_kind_Block == BLOCK_KIND.NORMAL || m_Map[i][j].m_block_num == 0)
                    m_Map[i][j].SetKind(BLOCK_KIND.NORMAL, UnityEngine.Random.Range(1, m_rand_num + 1));
            }
        }
    }
    /// <summary>
    /// 덮어씌우기 버튼 클릭
    /// </summary>
    public void OnFillButtonClicked()
    {
        // TOP, ROOT and LINE picks leave m_select_block at NONE, so Fill then sets every block to
        // NONE, 0; with nothing selected it does the same.
        switch (m_select_block)
        {
            case BLOCK_KIND.NONE:
                SetAllMapData(m_select_block, 0);
                break;
            case BLOCK_KIND.OBSTRUCT:
                SetAllMapData(m_select_block, m_close_num);
                break;
            case BLOCK_KIND.NORMAL:
                SetAllMapData(m_select_block, m_normal_num);
                break;
            case BLOCK_KIND.SPECIAL:
                SetAllMapData(m_select_block, m_special_num);
                break;
        }
    }
    /// <summary>
    /// 지우기 버튼 클릭
    /// </summary>
    public void OnClearButtonClicked()
    {
        for (int i = 0; i < m_Map.Length; i++)
        {
            for (int j = 0; j < m_Map[i].Length; j++)
            {
                // The switch sits inside the cell loop; with no selection the first cell returns
                // at once and nothing changes.
                switch (m_select_kind)
                {
                    case SELECTED_KIND.NONE:
                        return;
                    case SELECTED_KIND.BLOCK:
                        // Empties only cells whose kind matches the selected block type, whatever
                        // their number.
                        if (m_Map[i][j].m_kind_Block == m_select_block)
                            m_Map[i][j].SetKind(BLOCK_KIND.NONE, 0);
                        break;
                    case SELECTED_KIND.TOP:
                        m_Map[i][j].SetKind(TOP_KIND.NONE);
                        break;
                    case SELECTED_KIND.ROOT:
                        m_Map[i][j].SetKind(ROOT_KIND.NONE);
                        break;
                    case SELECTED_KIND.LINE:
                        // Lines use the tile loop bounds, so the guards skip indices outside the
                        // 8x7 and 7x8 grids.
                        if (i < m_line_vertical.Length && j < m_line_vertical[i].Length)
                            m_line_vertical[i][j].SetKind(LINE_KIND.NONE);
                        if (i < m_line_horizontal.Length && j < m_line_horizontal[i].Length)
                            m_line_horizontal[i][j].SetKind(LINE_KIND.NONE);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// 팝업 닫기 버튼 클릭
    /// </summary>
    public void OnPopupButtonClicked()
    {
        m_popup.SetActive(false);
    }
    #endregion

    #region . 타일 맵 불러오고 저장하기 .
    /// <summary>
    /// 다음 버튼 클릭
    /// </summary>
    public void OnNextButtonClicked()
    {
        // Example: planet "1", level "2" and pattern "0" give "1_2_0.txt".
        string _name = m_Info_planet + "_" + m_Info_level + "_" + m_Info_pattern + ".txt";
        DirectoryInfo di = new DirectoryInfo(m_dataPath);
        // Walks the *.txt list in the order GetFiles returns it and loads the entry after the
        // current name.
        FileInfo[] fi = di.GetFiles("*.txt");
        if (fi.Length != 0)
        {
            // Set once the current file is found, so the next entry is loaded. If the current file
            // is last or not listed, the loop ends and the popup shows.
            bool isNext = false;
            foreach (FileInfo fInfo in fi)
            {
                if(fInfo.Name == _name)
                {
                    isNext = true;
                    Debug.Log(fInfo.Name);
                    continue;
                }
                if(isNext)
                {
                    // Expects names of the form a_b_c.txt; the three underscore parts become the
                    // new planet, level and pattern.
                    string f_name = fInfo.Name.Replace(".txt", string.Empty);
                    string[] tokens = f_name.Split('_');
                    m_Input_planet.value = m_Info_planet = tokens[0];
                    m_Input_level.value = m_Info_level = tokens[1];
                    m_Input_pattern.value = m_Info_pattern = tokens[2];
                    // Passing false suppresses the success popup while browsing.
                    LoadData(false);
                    return;
                }
            }
            ShowPopup("파일 없음", "다음 파일이 없습니다.");
        }
        else
        {
            ShowPopup("파일 없음", "다음 파일이 없습니다.");
        }
    }

    /// <summary>
    /// 이전 버튼 클릭
    /// </summary>
    public void OnPreviewButtonClicked()
    {
        string _name = m_Info_planet + "_" + m_Info_level + "_" + m_Info_pattern + ".txt";
        DirectoryInfo di = new DirectoryInfo(m_dataPath);
        FileInfo[] fi = di.GetFiles("*.txt");
        if (fi.Length != 0)
        {
            bool isNext = false;
            // Same walk as OnNextButtonClicked over the reversed list, so it loads the entry
            // listed just before the current file.
            foreach (FileInfo fInfo in fi.Reverse())
            {
                if (fInfo.Name == _name)
                {
                    isNext = true;
                    Debug.Log(fInfo.Name);
                    continue;
                }
                if (isNext)
                {
                    string f_name = fInfo.Name.Replace(".txt", string.Empty);
                    string[] tokens = f_name.Split('_');
                    m_Input_planet.value = m_Info_planet = tokens[0];
                    m_Input_level.value = m_Info_level = tokens[1];
                    m_Input_pattern.value = m_Info_pattern = tokens[2];
                    LoadData(false);
                    return;
                }
            }
            ShowPopup("파일 없음", "이전 파일이 없습니다.");
        }
        else
        {
            ShowPopup("파일 없음", "이전 파일이 없습니다.");
        }
    }

    /// <summary>
    /// 저장하기 버튼 클릭
    /// </summary>
    public void OnSaveButtonClicked()
    {
        // Base name without extension. It is also written as the file's first line, which LoadData
        // reads and discards.
        string _name = m_Info_planet + "_" + m_Info_level + "_" + m_Info_pattern;
        FileStream fs = null;
        StreamWriter sw = null;
        try
        {
            // FileMode.Create overwrites an existing file of the same name.
            fs = new FileStream(m_dataPath + _name + ".txt", FileMode.Create, FileAccess.Write);
            sw = new StreamWriter(fs, Encoding.UTF8);

            sw.WriteLine(_name);
            Debug.Log("Save Data Path : " + m_dataPath + _name + ".txt");

            // Three "health,count" lines in fixed order STONE, CHAIN, BUBBLE; LoadData maps them
            // by position.
            sw.WriteLine(m_Input_STONE_health.value + "," + m_Input_STONE_num.value); // STONE
            sw.WriteLine(m_Input_CHAIN_health.value + "," + m_Input_CHAIN_num.value); // CHAIN
            sw.WriteLine(m_Input_BUBBLE_health.value + "," + m_Input_BUBBLE_num.value); // BUBBLE

            #region 맵 데이터
            Debug.Log("MapData : ");
            string str = null;
            // Each grid is wrapped in "s" and "e" lines. LoadData counts "e" lines to tell tiles,
            // vertical lines and horizontal lines apart, so this order must match it.
            sw.WriteLine("s");
            for (int i = 0; i < m_Map.Length; i++)
            {
                str = null;
                for (int j = 0; j < m_Map[i].Length; j++)
                {
                    // A cell numbered 0 is written with kind 0 whatever its kind, so it loads back
                    // as kind 0.
                    if (m_Map[i][j].m_block_num == 0)
                        str += "0,";
                    else
                        str += (int)m_Map[i][j].m_kind_Block + ",";

                    str += m_Map[i][j].m_block_num + ",";
                    str += (int)m_Map[i][j].m_kind_Top + ",";
                    str += (int)m_Map[i][j].m_kind_Root;

                    // Each cell ends with "|", so an 8-cell row splits into 9 tokens with an empty
                    // last one, which LoadData skips.
                    str += "|";
                }
                sw.WriteLine(str);
                Debug.Log(str);
            }
            sw.WriteLine("e");
            #endregion

            #region 라인 데이터
            Debug.Log("Line Vertical : ");
            sw.WriteLine("s");
            for (int i = 0; i < m_line_vertical.Length; i++)
            {
                str = null;
                for (int j = 0; j < m_line_vertical[i].Length; j++)
                {
                    // One integer per line cell: 7 per vertical row and 8 per horizontal row.
                    str += (int)m_line_vertical[i][j].m_kind_line + "|";
                }
                sw.WriteLine(str);
                Debug.Log(str);
            }
            sw.WriteLine("e");

            Debug.Log("Line Horizontal : ");
            sw.WriteLine("s");
            for (int i = 0; i < m_line_horizontal.Length; i++)
            {
                str = null;
                for (int j = 0; j < m_line_horizontal[i].Length; j++)
                {
                    str += (int)m_line_horizontal[i][j].m_kind_line + "|";
                }
                sw.WriteLine(str);
                Debug.Log(str);
            }
            sw.WriteLine("e");
            #endregion

            sw.Flush();
            sw.Close();
            fs.Close();

            Debug.Log("저장 완료");
            ShowPopup("저장완료", "저장경로 : " + m_dataPath + _name + ".txt");
        }
        catch(Exception e)
        {
            // On error the message is shown and the streams closed; the finally block still resets
            // the state.
            ShowPopup("오류", e.Message);
            if (sw != null) sw.Close();
            if (fs != null) fs.Close();
        }
        finally
        {
            // Runs after success or error, clearing any selection and restoring tile colliders.
            SetState(MAPTOOL_STATE.NONE);
            if (sw != null) sw.Dispose();
            if (fs != null) fs.Dispose();
        }
    }
    /// <summary>
    /// 파일 불러오기
    /// </summary>
    private void LoadData(bool isShowPopup = true)
    {
        string _name = m_Info_planet + "_" + m_Info_level + "_" + m_Info_pattern;
        // A missing file leaves the current grid untouched and returns to NONE.
        if(!File.Exists(m_dataPath + _name + ".txt"))
        {
            ShowPopup("파일 없음", _name + "에 해당하는 파일이 없습니다.");
            SetState(MAPTOOL_STATE.NONE);
            return;
        }
        // The grid is rebuilt before parsing, so any cell the file does not cover keeps the
        // default NORMAL, 0.
        InitMapData();
        FileStream fs = null;
        StreamReader sr = null;
        try
        {
            fs = new FileStream(m_dataPath + _name + ".txt", FileMode.Open, FileAccess.Read);
            sr = new StreamReader(fs, Encoding.UTF8);
            Debug.Log("데이터 불러오는 중");
            // The first read takes the name line, and the second reads the first counter line.
            string str = sr.ReadLine();
            str = sr.ReadLine();
            int regen_block_cnt = 0;
            // Reads header lines up to the first "s"; regen_block_cnt maps the first three to
            // STONE, CHAIN and BUBBLE by position and ignores any further lines.
            while (str != "s")
            {
                string[] tokens = str.Split(',');
                switch (regen_block_cnt)
                {
                    // STONE
                    case 0:
                        m_Input_STONE_health.value = tokens[0];
                        m_Input_STONE_num.value = tokens[1];
                        break;
                    // CHAIN
                    case 1:
                        m_Input_CHAIN_health.value = tokens[0];
                        m_Input_CHAIN_num.value = tokens[1];
                        break;
                    // BUBBLE
                    case 2:
                        m_Input_BUBBLE_health.value = tokens[0];
                        m_Input_BUBBLE_num.value = tokens[1];
                        break;
                }
                str = sr.ReadLine();
                regen_block_cnt++;
            }
            // 맵의 뎁스
            int depth_cnt = 0;

            // tile의 가로 값
            int row_cnt = 0;

            // 현재 가로에서 타일 세로 위치 값
            int col_cnt = 0;

            // depth_cnt picks the grid (0 tiles, 1 vertical lines, 2 horizontal lines), and
            // row_cnt counts the data lines within it.
            while (!sr.EndOfStream)
            {
                string msg = sr.ReadLine();
                // Each "e" ends a grid: rows restart at 0 and depth moves on to the next grid.
                if(msg == "e")
                {
                    row_cnt = col_cnt = 0;
                    depth_cnt++;
                }
                if (msg == "s" || msg == "e" || msg == null) continue;

                string[] tokens = msg.Split('|');
                for (int i = 0; i < tokens.Length; i++)
                {
                    string[] fields = tokens[i].Split(',');
                    // Stops at the empty token after the trailing "|". For a tile row
                    // tokens.Length is 9, and col_cnt reaches 8 after the last cell, which ends
                    // the row.
                    if (col_cnt == tokens.Length - 1)
                        break;
                    switch (depth_cnt)
                    {
                        // tile
                        case 0:
                            // The cell at row_cnt, col_cnt of the tile grid. Each cell
                            // holds "kind,number,top,root", and each field is parsed to an int and
                            // cast to its enum.
                            m_Map[row_cnt][col_cnt].SetKind((BLOCK_KIND)int.Parse(fields[0]), int.Parse(fields[1]));
                            m_Map[row_cnt][col_cnt].SetKind((TOP_KIND)int.Parse(fields[2]));
                            m_Map[row_cnt][col_cnt].SetKind((ROOT_KIND)int.Parse(fields[3]));
                            break;
                        // line_vertical
                        case 1:
                            // Line cells are single integers, so only fields[0] is used.
                            m_line_vertical[row_cnt][col_cnt].SetKind((LINE_KIND)int.Parse(fields[0]));
                            break;
                        // line_horizontal
                        case 2:
                            m_line_horizontal[row_cnt][col_cnt].SetKind((LINE_KIND)int.Parse(fields[0]));
                            break;
                    }
                    col_cnt++;
                }
                col_cnt = 0;
                row_cnt++;
            }
            Debug.Log("불러오기 성공");
            // Browsing passes false, so only the error popup can appear then.
            if(isShowPopup)
                ShowPopup("불러오기 성공", "불러온 파일 경로 : " + m_dataPath + _name + ".txt");
            sr.Close();
            fs.Close();
        }
        catch (Exception e)
        {
            // A read or parse error shows the message and rebuilds a fresh grid, discarding any
            // cells already loaded.
            ShowPopup("오류", e.Message);
            InitMapData();
            if (sr != null) sr.Close();
            if (fs != null) fs.Close();
        }
        finally
        {
            // Runs whether loading succeeded or failed; when reached through SetState(CREATED),
            // this nested call is what sets NONE.
            SetState(MAPTOOL_STATE.NONE);
            if (sr != null) sr.Dispose();
            if (fs != null) fs.Dispose();
        }
    }
    #endregion
}
