/*
 * Runs one match-puzzle board as a Unity component. Init loads map data for the selected stage,
 * then Map_Init finds the layer and template children, and Map_Make builds tiles and blocks,
 * applies map settings and rerolls colors until the board starts with no match. Each frame Update
 * checks whether any tile is still moving or being refilled, drives a state machine (MISSION,
 * PLAYING_READY, PLAYING_MOVEING, RESULT, CLOSED) through SetState, resolves pending bombs in
 * BoomCheck and routes mouse input to the tile under the pointer. Blocks, bombs and obstructions
 * are recycled through pool lists, while m_BLOCK_LIST holds every live piece. Hints come from a
 * random search for a playable move, and the board is shuffled when that search finds none.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


//#####################################################################################################################
//#####################################################################################################################
//#####################################################################################################################
public class MatchPuzzle_engine : MonoBehaviour, MonoBehaviour_Event
{
	//***************************************************************************************
	// 
	// CREATED, MISSION, PLAYING_READY, PLAYING_MOVEING, RESULT, CLOSED
	// 
	//***************************************************************************************

	public enum UI_STATE	        { CREATED, MISSION, PLAYING_READY, PLAYING_MOVEING, RESULT, CLOSED };
	                                    
	/// <summary>
	/// Current phase. Change it through SetState so that the hint is stopped and the entry actions
	/// for the new phase run; Update only reads it.
	/// </summary>
	public UI_STATE                 m_UI_STATE                  = MatchPuzzle_engine.UI_STATE.CREATED;
	/// <summary>
	/// Used for every screen-to-world conversion and raycast in click handling. It is dereferenced
	/// without a null check, so it must be assigned before any input arrives.
	/// </summary>
	public Camera                   m_mainCam                   = null;


	//***************************************************************************************
	// 
	// MAP 타입 정의
	// 
	//***************************************************************************************
	const int                       SPOT_SIZE                   = 16;
	/// <summary>
	/// Local coordinate used on both axes to park pooled pieces. They are moved out of view rather
	/// than deactivated.
	/// </summary>
	const int                       UNVIEW_POS                  = 1000;

	public int                      m_stage_seed                = 1;
    public float                    m_difficulty                = 0;
    public int                      m_stage_num                 = 1;


    //***************************************************************************************
    // 
    // 컨트롤            타입 정의
    // 
    //***************************************************************************************
    public enum CONTROL_TYPE        { SWIPE, BLAST, DRAG, SWIPE_BLAST };
    /// <summary>
    /// With DRAG, click handling picks the tile under the pointer again on every held and release
    /// frame. The other values keep the tile that was picked on mouse down.
    /// </summary>
    public CONTROL_TYPE             m_control_type              = CONTROL_TYPE.BLAST;

    public enum MOUSE_EVENT         { DOWN, DRAG, UP };
                                    

    //***************************************************************************************
    // 
    // MAP 타입 정의
    // 
    //***************************************************************************************
    public enum MAP_TYPE            { SQUARE, SQUARE_R, HEXA, HEXA_R };
	/// <summary>
	/// Selects the tile template, which Map_Init looks up by this enum's name, as well as the
	/// collider radius and the spacing and angles that Map_Init_Tile uses.
	/// </summary>
	public MAP_TYPE					m_tile_type					= MAP_TYPE.HEXA;
	public int                      m_tile_W                    = 8;
	public int                      m_tile_H                    = 9;
	/// <summary>
	/// Distance between neighbouring tile centres in local units. Map_Init also derives the tile
	/// collider radius from it.
	/// </summary>
	public int						m_tile_Gap					= 82;
	/// <summary>
	/// Static, so its value is shared by every engine instance.
	/// </summary>
	public static float				m_Block_Size				= Global_Manager.TILE_SIZE;
    /// <summary>
    /// Map_Init_Tile overwrites this and m_angle_start for each map type, so any value set in the
    /// inspector is replaced.
    /// </summary>
    public int						m_angle_gap					= 360;
    public int						m_angle_start				= 0;

    public float                    m_gravity                   = 1;
    public int                      m_block_color               = 5;
    public bool						m_isNewGen					= true;


    //***************************************************************************************
    // 
    // Object
    // 
    //***************************************************************************************

    public Transform                m_block_layer               = null;
	public GameObject				m_block_obj					= null;
	public GameObject				m_boom_obj					= null;
	public GameObject				m_obstruct_obj				= null;
	public GameObject				m_top_obj					= null;
	public GameObject				m_root_obj					= null;
	public GameObject				m_line_obj					= null;

	public Transform                m_tile_layer                = null;
	public Transform 				m_ui_layer					= null;
	public GameObject				m_tile_obj					= null;

	/// <summary>
	/// Tile picked on mouse down. Outside DRAG mode it receives the later drag and up events.
	/// Hammer handling sets it back to null during a hold.
	/// </summary>
	public MatchPuzzle_tile			m_clickObj					= null;
    private Vector3					m_mousePos;
    /// <summary>
    /// Offset from the pointer to the picked tile's centre, taken at press time. It is added to
    /// each later pointer position so the tile keeps the point where it was grabbed.
    /// </summary>
    private Vector3					m_mouseGap;

    public int                       m_SR_DRAG_Boom_Maximum      = 3;



    //***************************************************************************************
    // 
    // Other
    // 
    //***************************************************************************************
    public bool                     m_ItemHammerClicked         = false;
    /// <summary>
    /// While true, Update skips the per-tile motion checks, and Update_ClickObject ignores input on
    /// frames where any key or button is held.
    /// </summary>
    public bool                     m_ItemMixClicked            = false;
    /// <summary>
    /// Set only by SetResult, after every remaining swap has been turned into a bomb. The RESULT
    /// case in Update waits for it before it starts counting toward CLOSED.
    /// </summary>
    private bool                    m_result_end                = false;
    public bool                     m_playing_Tutorial			= false;

    /// <summary>
    /// Seconds the board has stayed still. PLAYING_MOVEING and RESULT share it, and it resets to 0
    /// whenever a tile is moving.
    /// </summary>
    float							_wait_timer					= 0f;
    /// <summary>
    /// Seconds spent idle in PLAYING_READY. Entering that state sets it to 0; showing a hint sets
    /// it to -2.
    /// </summary>
    float							_hint_timer					= 0f;

    /// <summary>
    /// Handle that lets Start_Ready_Start ignore repeat calls. Update calls Start_Ready_Start on
    /// every MISSION frame, so without it SetReady would be started again and again.
    /// </summary>
    Coroutine coroutine_ready_start = null;

    /// <summary>
    /// Marks a pending bomb resolution. While it is set, Update adds frame time to m_BoomTimer, and
    /// BoomCheck fires once that timer passes 0.3 s.
    /// </summary>
    public bool m_isBoom = false;
    public float m_BoomTimer = 0;

    /// <summary>
    /// Index into m_TILE_LIST of the tile found by the last successful Check_IsMatching. hint_ang
    /// is its direction in degrees (0, 90, 180 or 270), or -1 for a bomb that counts as a move on
    /// its own.
    /// </summary>
    private int hint_tile_num;
    private int hint_ang;
    #region 구버전
    
    //***************************************************************************************
    // 
    // string result
    // 
    //***************************************************************************************
    public string 					m_result					= string.Empty;



    //***************************************************************************************
    // 
    // TILE List
    // 
    //***************************************************************************************
    public List<MatchPuzzle_tile>	m_TILE_LIST					= new List<MatchPuzzle_tile>();
	/// <summary>
	/// Every live piece, whether block, bomb or obstruction. The Pop methods add to it and the Push
	/// methods remove from it, so a pooled piece is never listed here.
	/// </summary>
	public List<MatchPuzzle_block>	m_BLOCK_LIST				= new List<MatchPuzzle_block>();
	public List<MatchPuzzle_tile>	m_BOOM_LIST					= new List<MatchPuzzle_tile>();




    //***************************************************************************************
    // 
    // POOL List
    // 
    //***************************************************************************************
    public List<MatchPuzzle_block>			m_POOL_BLOCK			= new List<MatchPuzzle_block>();
	/// <summary>
	/// Inactive bombs and obstructions waiting for reuse. Pop takes from the front and Push appends
	/// at the back.
	/// </summary>
	public List<MatchPuzzle_boom>			m_POOL_BOOM				= new List<MatchPuzzle_boom>();
	public List<MatchPuzzle_obstruct>		m_POOL_OBSTRUCT			= new List<MatchPuzzle_obstruct>();






    //***************************************************************************************
    // 
    // 공용(임시)
    // 
    //***************************************************************************************
    public List<MatchPuzzle_tile>	m_LINK_TILE					= new List<MatchPuzzle_tile>();
	public List<GameObject>			m_LINK_LINE_OBJ				= new List<GameObject>();
	public List<GameObject>			m_LINK_SPOT_OBJ				= new List<GameObject>();
	#endregion

	#region 스와이프 부스트 전용
	public bool m_SR_SQUARE_Is_Diagonal_link = true;
	public bool m_SR_SWIPE_ChainBlow = true;
	public bool m_SR_SWIPE_Canceler = true;
	public int m_SR_SWIPE_Boom_Minimum = 3;
	#endregion
	//#####################################################################################################################
	//
	//	Function
	//
	//#####################################################################################################################
	public void Init () {
		// Map key built from the selected planet, tree and level joined by underscores; for
		// example, planet 2, tree 1 and level 5 give "2_1_5". It is loaded here, before Map_Make
		// calls Setting_Map on the same manager.
		Singleton<MapData_Manager>.I.Init (Global_Manager.m_Select_Stage.m_Planet_Num + "_" + Global_Manager.m_Select_Stage.m_Tree_Num + "_" + Global_Manager.m_Select_Stage.m_Level_Num);

		// Map_Init must come first: it fills the template references that Map_Make checks for
		// null.
		Map_Init ();
		Map_Make ();
	}

    //#####################################################################################################################
    //
    //	Function
    //
    //#####################################################################################################################
    private void Update()
	{
		//***************************************************************************************
		// 이동중 체크
		//***************************************************************************************
		bool iList_AniEndState = true;

        // During MISSION and PLAYING_READY, or while the mix item is active, motion is not checked
        // and iList_AniEndState stays true. Otherwise each tile is asked whether it has finished
        // moving and whether it still needs a refill, and either answer can clear the flag.
        if (!m_ItemMixClicked && m_UI_STATE != UI_STATE.MISSION && m_UI_STATE != UI_STATE.PLAYING_READY)
        {
            foreach (MatchPuzzle_tile _tile in m_TILE_LIST)
            {
                if (!_tile.isEnd_Moving())
                    iList_AniEndState = false;
            }

            foreach (MatchPuzzle_tile _tile in m_TILE_LIST)
            {
                if (_tile.Check_Supply())
                    iList_AniEndState = false;
            }
            

            // Runs on every tile each checked frame, after both checks.
            foreach (MatchPuzzle_tile _tile in m_TILE_LIST)
                _tile.IsStop_PlayDrop();
        }

        // The bomb timer is advanced before BoomCheck reads it in the same frame.
        if(m_isBoom)
        {
            m_BoomTimer += Time.deltaTime;
        }

        // Runs in every state, including RESULT and CLOSED, so a pending bomb pass always fires
        // once its delay has elapsed.
        BoomCheck();
        switch (m_UI_STATE)
		{
			case UI_STATE.CREATED:		break;
			case UI_STATE.MISSION:
			{
                // MISSION waits until the guide popup is gone and then starts the ready countdown.
                // Because this repeats every frame, it relies on the guard in Start_Ready_Start.
                if (Singleton<Match3_Manager>.I.m_POPUP_Guide == null)
                {
                    if (m_UI_STATE == UI_STATE.MISSION)
                    {
                        Start_Ready_Start();

                    }
                }
			}
			break;
			case UI_STATE.PLAYING_READY:
            {
                // The combo count is reset on every frame spent waiting for the player.
                Singleton<Match3_Manager>.I.Init_Combo();

                // In the tutorial, a game over returns at once, which skips the hint timer and
                // click handling for that frame. Otherwise the game counts as a success only if
                // the score bar has reached 1.
                if(Singleton<Match3_Manager>.I.CheckGameOver() == true)
                {
                    if (m_playing_Tutorial)
                        return;

                    bool isSucess = Singleton<Match3_Manager>.I.m_ProgressBar_Score.value >= 1;
                    Singleton<Match3_Manager>.I.ShowResultFont(isSucess);
                    SetState(UI_STATE.RESULT);
                }

				// After 5 idle seconds a hint is shown and the timer restarts at -2, so the next
				// hint comes 7 seconds later, unless a state change resets the timer to 0.
				_hint_timer	+= Time.deltaTime;

				if(_hint_timer > 5f)
				{
					_hint_timer = -2f;
					StartHint();
				}

			} break;
			case UI_STATE.PLAYING_MOVEING:
			{
				// Returns to PLAYING_READY only after the board has been still for more than 0.3 s
				// and no effect is pending. For example, 0.35 s of stillness passes the check on
				// the next frame, while any motion resets the count.
				if(iList_AniEndState == true)
				{
                    if(_wait_timer > 0.3f && Singleton<Match3_Manager>.I.CheckWaitEffect() == false)
                    {
                        _wait_timer = 0f;
                        SetState(UI_STATE.PLAYING_READY);
                    }

                    _wait_timer += Time.deltaTime;
                }
				else _wait_timer = 0f;

			} break;
			case UI_STATE.RESULT:
            {
                // Closes only after SetResult has finished its swap conversion and the board has
                // been still for more than 2 s with no effect pending.
                if (iList_AniEndState == true && m_result_end == true)
                {
                    if (_wait_timer > 2f && Singleton<Match3_Manager>.I.CheckWaitEffect() == false)
                    {
                        _wait_timer = 0f;
                        SetState(UI_STATE.CLOSED);
                    }

                    _wait_timer += Time.deltaTime;
                }
                else _wait_timer = 0f;

            } break;
			case UI_STATE.CLOSED:		break;
		}

        // Runs in every state; Update_ClickObject applies its own gating for popups and items.
        Update_ClickObject();


        if(m_UI_STATE == UI_STATE.PLAYING_READY)
        {
            if (Input.GetKeyUp(KeyCode.Escape))
            {
            }
        }
    }

    //#####################################################################################################################
    //
    //	State 제어 관련
    //
    //#####################################################################################################################
    // get
    public UI_STATE GetState()
	{
		return m_UI_STATE;
	}
	// set
	public void SetState(UI_STATE _state)
	{
        // Every transition first stops the hint shown on the last hint tile, so no hint keeps
        // playing across a state change.
        StopHint();

        // Assigned before the switch. The nested SetState calls inside the cases assign it again,
        // so after SetState(CREATED) the state has already moved on to MISSION or further.
        m_UI_STATE = _state;

		switch(m_UI_STATE)
		{
			case UI_STATE.CREATED:
			{
				// CREATED is only a passing step; it moves straight on to MISSION.
				SetState(UI_STATE.MISSION);

			} break;
			case UI_STATE.MISSION:
			{
                // Planet 0 is the tutorial. It initializes the tutorial manager and goes straight
                // to PLAYING_READY, with no guide popup and no countdown.
                if (Global_Manager.m_Select_Stage.m_Planet_Num == 0) // 튜토리얼
                {
                    Singleton<Tutorial_Manager>.I.Initialization();
                    SetState(UI_STATE.PLAYING_READY);
                }
                else
                {
                    // Outside the tutorial the tutorial manager object is destroyed (once: a rebuild comes here again).
                    if (Singleton<Tutorial_Manager>.I != null) Destroy(Singleton<Tutorial_Manager>.I.gameObject);

                    string planet_tree = Global_Manager.m_Select_Stage.m_Planet_Num + "_" + Global_Manager.m_Select_Stage.m_Tree_Num;
                    // The callback either shows the guide for this planet and tree key, after
                    // which Update's MISSION case starts the countdown once the popup closes, or
                    // starts the countdown directly. The state stays MISSION until then.
                    Global_Manager.m_Guide_Info.CheckIsWatchedGuide(this, planet_tree, (bool isWatched) => 
                    {
                        if(isWatched == false)
                        {
                            Singleton<Match3_Manager>.I.ShowGuidePopup(planet_tree);
                        }
                        else
                        {
                            Start_Ready_Start();
                        }
                    });
                }
            } break;

			case UI_STATE.PLAYING_READY:
			{
                // Entering PLAYING_READY restarts the hint clock and searches for a playable move.
                // If there is none, Check_IsMatching shuffles and later moves the state to
                // PLAYING_MOVEING.
                _hint_timer = 0f;
                Check_IsMatching();
			} break;
			case UI_STATE.PLAYING_MOVEING:
			{
			} break;
			case UI_STATE.RESULT:
			{
                // A full score bar runs SetResult, which turns the remaining swaps into bombs.
                // Otherwise the fail popup appears after 2 s. Invoke finds Show_Fail by its name
                // as a string, so renaming that method breaks this call.
                if(Singleton<Match3_Manager>.I.m_ProgressBar_Score.value >= 1f)
                {
                    StartCoroutine(SetResult());
                }
                else
                {
                    Invoke("Show_Fail", 2f);
                }

			}
			break;
			case UI_STATE.CLOSED:
			{
				// Update reaches CLOSED only after SetResult has set m_result_end, so the failure
				// branch stays in RESULT with its popup.
				Show_Clear ();
            }
			break;
		}
    }

    public void Start_Ready_Start()
    {
        // Calls after the first one are ignored, because the stored handle is never cleared.
        if (this.coroutine_ready_start != null)
            return;

        this.coroutine_ready_start = StartCoroutine(SetReady());
    }

    //#####################################################################################################################
    //
    //	Map 컨트롤 - 즉시 체크할 것(당장 결과가 필요함)
    //
    //#####################################################################################################################

    public void BoomCheck()
    {
        // After 0.3 s of pending time, all checked flags are cleared. Then, for each swipe bomb
        // type in enum order, every tile is asked to match for that type. If the game is not
        // already in RESULT, the state becomes PLAYING_MOVEING so that Update waits for the board
        // to settle.
        if (m_isBoom && m_BoomTimer > 0.3f)
        {
            // Clearing first makes every tile's m_isChecked start out false for this pass.
            Map_CHECK_RESET();
            m_BoomTimer = 0;
            m_isBoom = false;

            foreach (MatchPuzzle_tile.SWIPE_BOOM_TYPE _kind in System.Enum.GetValues(typeof(MatchPuzzle_tile.SWIPE_BOOM_TYPE)))
            {
                foreach (MatchPuzzle_tile _tile in m_TILE_LIST)
                    _tile.Tile_Match(_kind);
            }

            if (m_UI_STATE != UI_STATE.RESULT)
                SetState(UI_STATE.PLAYING_MOVEING);
        }
    }
    IEnumerator SetReady()
    {
        // Waits 1 s and shows the ready label, then waits for the length of the label's current
        // animator state on layer 0. After that it shows the pause button, hides the label and
        // starts play.
        yield return new WaitForSeconds(1);
        Singleton<Match3_Manager>.I.m_Font_ReadyStart.gameObject.SetActive(true);
        yield return new WaitForSeconds(Singleton<Match3_Manager>.I.m_Font_ReadyStart.GetCurrentAnimatorStateInfo(0).length);
        Singleton<Match3_Manager>.I.m_Button_Pause.SetActive(true);
        Singleton<Match3_Manager>.I.m_Font_ReadyStart.gameObject.SetActive(false);
        SetState(UI_STATE.PLAYING_READY);
    }

    IEnumerator SetResult()
    {
        // Starts with the bombs already on the board, so they are detonated along with the new
        // ones.
        List<MatchPuzzle_block> _listBoom = new List<MatchPuzzle_block>(); 

        foreach(MatchPuzzle_tile _tile in m_TILE_LIST)
        {
            if (_tile.m_block != null && _tile.m_block.m_type == MatchPuzzle_block.BLOCK_TYPE.BOOM)
                _listBoom.Add(_tile.m_block);
        }

        // Each remaining swap turns one randomly chosen plain block into a bomb, 0.2 s apart, with
        // the counter and its label decremented first.
        while (Singleton<Match3_Manager>.I.m_SWICH_COUNT > 0)
        {
            Singleton<Match3_Manager>.I.m_SWICH_COUNT--;
            Singleton<Match3_Manager>.I.m_Label_SwichCount.text = Singleton<Match3_Manager>.I.m_SWICH_COUNT.ToString();
            
            List<int> _checklist = new List<int>();

            // Candidates are the first 64 tiles, or every tile when there are fewer. Each
            // candidate is drawn once, without replacement.
            for (int i = 0; i < 64 && i < m_TILE_LIST.Count; ++i)
                _checklist.Add(i);

            while (_checklist.Count > 0)
            {
                int rand = Random.Range(0, _checklist.Count);

                // A tile without a plain block is removed from the candidates. If none are left,
                // the swap counter is set to 0, which also ends the outer loop.
                if (m_TILE_LIST[_checklist[rand]].m_block != null &&
                    m_TILE_LIST[_checklist[rand]].m_block.m_type == MatchPuzzle_block.BLOCK_TYPE.BLOCK)
                {
                    m_TILE_LIST[_checklist[rand]].ChangeBoomBlock();
                    yield return new WaitForSeconds(0.2f);

                    // Read after ChangeBoomBlock, so the block stored here is the tile's new bomb.
                    _listBoom.Add(m_TILE_LIST[_checklist[rand]].m_block);
                    break;
                }
                else
                {
                    _checklist.RemoveAt(rand);
                    if (_checklist.Count == 0)
                        Singleton<Match3_Manager>.I.m_SWICH_COUNT = 0;
                }
            }
        }

        // Lets the RESULT case in Update start its 2 s count toward CLOSED.
        m_result_end = true;



        // Repeats until the state leaves RESULT. Each pass appends every bomb in m_BLOCK_LIST to
        // _listBoom, waits 0.3 s if any were found, then fires each listed bomb that is still on a
        // tile and has finished dropping, 0.2 s apart.
        while (m_UI_STATE == UI_STATE.RESULT)
        {
            bool isAdd = false;
            foreach (MatchPuzzle_block _block in m_BLOCK_LIST)
            {
                if (_block.m_type == MatchPuzzle_block.BLOCK_TYPE.BOOM)
                {
                    isAdd = true;
                    _listBoom.Add(_block);
                }
            }

            if(isAdd == true)
                yield return new WaitForSeconds(0.3f);

            foreach(MatchPuzzle_block _boom in _listBoom)
            {
                // Unity's overloaded null check also filters out bombs whose objects were
                // destroyed.
                if (_boom != null)
                {
                    foreach (MatchPuzzle_tile _tile in m_TILE_LIST)
                    {
                        // A bomb that has been returned to the pool is on no tile, so it is
                        // skipped.
                        if (_boom == _tile.m_block)
                        {
                            if(_boom.IsEnd_PlayDrop(_tile, false))
                            {
                                _boom.Call_Effect(_tile);
                                yield return new WaitForSeconds(0.2f);
                                break;
                            }
                        }
                    }
                }
            }

            // Yields one frame per pass, so a pass that fires nothing does not spin within a
            // single frame.
            yield return null;
        }
    }

    void Show_Fail()
    {
        Singleton<Match3_Manager>.I.Show_Fail_POPUP();
    }

    void Show_Clear()
    {
        Singleton<Result_Manager>.I.ShowResultPanel();
    }

    public void Event(MSG_TYPE _msg_type, MSG_paser _msg)
    {

    }

    //#####################################################################################################################
    //
    //	Map 컨트롤 - Map 관련
    //
    //#####################################################################################################################
    // INIT
    public void Map_Init()
	{
		// Clears the status text, the block and bomb pools and both live lists before the old
		// children are destroyed.
		m_result = string.Empty;

		m_POOL_BLOCK.Clear();			
		m_POOL_BOOM.Clear();
		m_TILE_LIST.Clear();
		m_BLOCK_LIST.Clear();

		// Layers are found by child name on this object. A missing child makes the later calls
		// fail.
		m_tile_layer = transform.Find("Layer_Tile");
        m_block_layer = transform.Find("Layer_Block");
        m_ui_layer = transform.Find("Layer_Ui");
        // Removes the tiles and pieces left from an earlier build.
        NGUITools.DestroyChildren(m_tile_layer);
        NGUITools.DestroyChildren(m_block_layer);

        Transform iTransform_Group = transform.Find("Group_Instance");
		// The tile template sits under a child named exactly after the map type enum value (for
		// example "HEXA"). A new map type therefore needs a child with that name.
		m_tile_obj = iTransform_Group.Find(m_tile_type.ToString()).Find("Ani_타일").gameObject;
		m_block_obj = iTransform_Group.Find("OBJ_블럭").gameObject;
		m_boom_obj = iTransform_Group.Find("OBJ_폭탄").gameObject;
		m_obstruct_obj = iTransform_Group.Find("OBJ_방해").gameObject;
        m_top_obj = iTransform_Group.Find("OBJ_상단").gameObject;
        m_root_obj = iTransform_Group.Find("OBJ_최상단").gameObject;
        m_line_obj = iTransform_Group.Find("OBJ_라인").gameObject;

        switch (m_tile_type)
		{
			case MAP_TYPE.SQUARE:
			case MAP_TYPE.SQUARE_R:
			{
				// Square tiles get a radius of 0.45 × gap, so 36.9 for a gap of 82; hex tiles use
				// 0.5 × gap, so 41.
				m_tile_obj.GetComponent<CircleCollider2D>().radius = (m_tile_Gap * 0.5f) * 0.9f;
			} break;

			case MAP_TYPE.HEXA:
			case MAP_TYPE.HEXA_R:
			{
				m_tile_obj.GetComponent<CircleCollider2D>().radius = m_tile_Gap * 0.5f;
			} break;
		}

        // The template group is active only from here until Map_Make hides it again.
        iTransform_Group.gameObject.SetActive(true);
    }

	// MAKE
	public void Map_Make()
	{
        Transform iTransform_Group = transform.Find("Group_Instance");
        // Hides the templates so they are neither visible nor hit by raycasts during play.
        iTransform_Group.gameObject.SetActive(false);

        // A missing template stops the build with an "err|" status, before any state change.
        if (m_block_obj == null || m_tile_obj == null || m_boom_obj == null || m_obstruct_obj == null)
		{
			m_result = "err|Map 재생성 실패 - 오브젝트 Null !!";
			Debug.Log(m_result);

			return;
		}
        // Set before the tiles and blocks are built, so the entry actions for MISSION, and for
        // planet 0 also PLAYING_READY, run before the board exists.
        SetState(UI_STATE.CREATED);

        //***************************************************************************************
        // TILE 생성
        //***************************************************************************************
        Map_Init_Tile();

		//***************************************************************************************
		// BLOCK 생성
		//***************************************************************************************
		Map_Init_Block();

        //***************************************************************************************
        // 맵 데이터 설정
        //***************************************************************************************
        Singleton<MapData_Manager>.I.Setting_Map(this);
        //***************************************************************************************
        // 매칭 없이 생성되도록
        //***************************************************************************************
        SetNotMatching();

        //***************************************************************************************
        // 생성 완료 
        //***************************************************************************************
        m_result = "msg|" + System.DateTime.Now.ToString("[HH:mm:ss] ") + "생성 성공 !!";
	}

	/// <summary>
	/// Scans the tiles in order. At the first plain block whose color completes a match, it rerolls
	/// that block's color and starts over from tile 0. It returns only when a full pass finds no
	/// match; for example, a hit at tile 3 rerolls that block and the scan begins again at tile 0.
	/// </summary>
	public void SetNotMatching()
	{
		while(true)
		{
			bool iMatching = false;
			for (int i=0; i<m_TILE_LIST.Count; ++i)
			{
				// Empty tiles, bombs and obstructions are never rerolled.
				if (m_TILE_LIST[i].m_block == null || m_TILE_LIST[i].m_block.m_type != MatchPuzzle_block.BLOCK_TYPE.BLOCK) continue;
				else
				{
					iMatching = m_TILE_LIST[i].CheckLink(m_TILE_LIST[i].m_block.m_color);
                    if (iMatching)
                    {
                        m_TILE_LIST[i].m_block.ResetColor();
                        break;
                    }
				}
			}
			
			if(iMatching == false)
				break;
		}
	}

	// MAP 초기화 - 레이아웃 생성 [위치값 정하기 >> 사용할 타일만 만들기]
	private void Map_Init_Tile()
	{
        // ***************************************************************************************
        // 초기 생성 위치
        // ***************************************************************************************
        float iMake_plus_x = 0f;
        float iMake_plus_y = 0f;

        // ***************************************************************************************
        // 기본 정의 값 - 육각형 / 4각형 결정 (TILE 간 Angle, Sp_x, Sp_y)
        // ***************************************************************************************
        switch (m_tile_type)
		{
			// Covers HEXA and any other type not listed. Columns are √3/2 × gap apart and rows one
			// gap apart; for a gap of 82 that gives about 71.01 by 82.
			default:
			{
				m_angle_start = 0;
                m_angle_gap = 60;
				iMake_plus_x = (Mathf.Pow(3, .5f) * m_tile_Gap) / 2;
				iMake_plus_y = m_tile_Gap;
			} break;

			// The hex layout rotated by 30°: row and column spacing are swapped compared with
			// HEXA.
			case MAP_TYPE.HEXA_R:
			{
				m_angle_start = 30;
                m_angle_gap = 60;
				iMake_plus_x = m_tile_Gap;
				iMake_plus_y = (Mathf.Pow(3, .5f) * m_tile_Gap) / 2;
			} break;

			case MAP_TYPE.SQUARE:
			{
				m_angle_start = 0;
                m_angle_gap = 90;
				iMake_plus_x = m_tile_Gap;
				iMake_plus_y = m_tile_Gap;
			} break;

			// Squares rotated by 45° are spaced √2 × gap on both axes, about 115.97 for a gap of
			// 82.
			case MAP_TYPE.SQUARE_R:
			{
				m_angle_start = 45;
                m_angle_gap = 90;
                iMake_plus_x = (Mathf.Pow(2, .5f) * m_tile_Gap);
				iMake_plus_y = (Mathf.Pow(2, .5f) * m_tile_Gap);
			} break;
		}

        // ***************************************************************************************
        // TILE 생성
        // ***************************************************************************************
        GameObject newTile = Instantiate(m_tile_obj, m_tile_layer);
        // For an even count, the first tile is shifted half a step on that axis. For example, with
        // W = 8 and a step of 71.01, it starts at x ≈ 35.5.
        newTile.transform.localPosition = new Vector3((m_tile_W % 2 == 0 ? iMake_plus_x / 2 : 0),
                                                      (m_tile_H % 2 == 0 ? iMake_plus_y / 2 : 0));
        // Passes the full extents, width times step and height times step. For a hex 8×9 board
        // with a gap of 82, that is about 568.1 by 738.
        newTile.GetComponent<MatchPuzzle_tile>().Tile_Make(this, m_angle_start, m_angle_gap, (m_tile_W * iMake_plus_x), (m_tile_H * iMake_plus_y), (m_tile_Gap));
    }

	// MAP 초기화 - Block 위치 맞추기
	private void Map_Init_Block()
	{
		// Each registered tile refills its block.
		foreach (MatchPuzzle_tile iTile in m_TILE_LIST)
		{
			iTile.Block_Regen ();
		}
    }

	//
	private bool Map_CHECK_IS_END()
	{
		// Returns true only when every tile is checked, which includes an empty list.
		foreach (MatchPuzzle_tile iTile in m_TILE_LIST)
            if (iTile.m_isChecked == false)
               return false;

        return true;
	}

	// 
	public void Map_CHECK_RESET()
	{
		foreach (MatchPuzzle_tile iTile in m_TILE_LIST)
			iTile.m_isChecked = false;
	}

    /// <summary>
    /// Walks the tiles in random order, each exactly once, and looks for a move. A movable,
    /// unlocked plain block is tested against each neighbour listed in m_Dic_BoomLink that is not
    /// listed in m_Dic_LineLink. A bomb of nonzero kind counts as a move immediately, while a
    /// kind-0 bomb needs a movable plain neighbour. The first move found is stored for the hint.
    /// </summary>
    private void Check_IsMatching()
    {
        // In the tutorial no search runs, so no hint is chosen and the board is never shuffled.
        if (m_playing_Tutorial)
            return;

        // With no pieces on the board there is nothing to search, so the game goes straight to the
        // moving state.
        if (m_BLOCK_LIST.Count == 0)
        {
            SetState(UI_STATE.PLAYING_MOVEING);
            return;
        }

        List<int> check_index = new List<int>();
        for (int i = 0; i < m_TILE_LIST.Count; ++i)
            check_index.Add(i);

        while (check_index.Count > 0)
        {
            int rand = Random.Range(0, check_index.Count);

            MatchPuzzle_tile _tile = m_TILE_LIST[check_index[rand]];
            if (_tile.m_isLocked == false && _tile.m_block != null && _tile.m_block.m_type == MatchPuzzle_block.BLOCK_TYPE.BLOCK && _tile.m_block.m_isMoveing == true)
            {
                for (int iAng = 0; iAng < 360; iAng += 90)
                {
                    if (!m_TILE_LIST[check_index[rand]].m_Dic_BoomLink.ContainsKey(iAng))
                        continue;

                    if(m_TILE_LIST[check_index[rand]].m_Dic_LineLink.ContainsKey(iAng))
                        continue;

                    _tile = m_TILE_LIST[check_index[rand]].m_Dic_BoomLink[iAng];
                    // The neighbour is tested with the origin's color and block together with the
                    // neighbour's own color. Only a true result records a hint.
                    if (_tile.m_isLocked == false && _tile.m_block != null && _tile.m_block.m_type == MatchPuzzle_block.BLOCK_TYPE.BLOCK && _tile.m_block.m_isMoveing == true &&
                        _tile.CheckLink(m_TILE_LIST[check_index[rand]].m_block.m_color, m_TILE_LIST[check_index[rand]].m_block, _tile.m_block.m_color) == true)
                    {
                        hint_tile_num = check_index[rand];
                        hint_ang = iAng;
                        return;
                    }
                }
            }
            else if (_tile.m_isLocked == false && _tile.m_block != null && _tile.m_block.m_type == MatchPuzzle_block.BLOCK_TYPE.BOOM)
            {
                if (_tile.m_block.m_color != 0)
                {
                    hint_tile_num = check_index[rand];
                    hint_ang = -1;
                    return;
                }

                if (_tile.m_block.m_isMoveing == true)
                {
                    for (int iAng = 0; iAng < 360; iAng += 90)
                    {
                        if (!_tile.m_Dic_BoomLink.ContainsKey(iAng))
                            continue;

                        MatchPuzzle_tile _link = _tile.m_Dic_BoomLink[iAng];
                        if (_link.m_isLocked == false && _link.m_block != null && _link.m_block.m_type == MatchPuzzle_block.BLOCK_TYPE.BLOCK && _link.m_block.m_isMoveing == true)
                        {
                            hint_tile_num = check_index[rand];
                            hint_ang = -1;
                            return;
                        }
                    }
                }
            }
            // The examined tile is removed from the candidates, so the loop ends after at most one
            // visit per tile.
            check_index.RemoveAt(rand);
        }

        // No tile offered a move, so the board is shuffled.
        StartCoroutine(Shuffle());
        return;
    }

    /// <summary>
    /// Shows the no-moves label, waits for its animation to end and then 1 s more, hides it, and
    /// rerolls the color of every plain block. It then flags a bomb pass so that any matches
    /// created by the new colors are resolved.
    /// </summary>
    IEnumerator Shuffle()
    {
        Singleton<Match3_Manager>.I.m_Label_NoMoreMoves.SetActive(true);
        Animation _ani = Singleton<Match3_Manager>.I.m_Label_NoMoreMoves.GetComponent<Animation>();
        while (_ani.isPlaying)
            yield return null;

        yield return new WaitForSeconds(1f);
        Singleton<Match3_Manager>.I.m_Label_NoMoreMoves.SetActive(false);

        for (int i = 0; i < m_BLOCK_LIST.Count; ++i)
            if (m_BLOCK_LIST[i].m_type == MatchPuzzle_block.BLOCK_TYPE.BLOCK)
                m_BLOCK_LIST[i].ResetColor();

        m_isBoom = true;

        // BoomCheck fires only after the timer passes 0.3 s. When no pass was already pending, the
        // timer is 0 here, so the matches are resolved by Update on a later frame.
        BoomCheck();

        yield return new WaitForSeconds(0.5f);

        // After the board settles, Update returns to PLAYING_READY, which searches for a move
        // again.
        SetState(UI_STATE.PLAYING_MOVEING);
    }

    void StartHint()
    {
        // The hint comes from the last successful Check_IsMatching search, which the tutorial
        // skips: it shows its own finger instead.
        if (m_playing_Tutorial)
            return;
        m_TILE_LIST[hint_tile_num].m_block.Start_Hint(hint_ang);
    }

    void StopHint()
    {
        // Bounds and null checks, because the hint index can be past the end of the list or point
        // at a tile that no longer holds a block.
        if(m_TILE_LIST.Count > hint_tile_num &&
           (m_TILE_LIST[hint_tile_num].m_block != null))
            m_TILE_LIST[hint_tile_num].m_block.Stop_Hint();
    }

    public void Tutorial_Lock(Vector2 pos_1, Vector2 pos_2)
    {
        // Only tiles whose coordinates equal one of the two positions stay unlocked. All others
        // are locked, which also removes them from the hint search.
        foreach (MatchPuzzle_tile _tile in m_TILE_LIST)
        {
            if ((_tile.x == pos_1.x && _tile.y == pos_1.y) ||
                (_tile.x == pos_2.x && _tile.y == pos_2.y))
            {
                _tile.m_isLocked = false;
            }
            else
            {
                _tile.m_isLocked = true;
            }
        }
    }
    public void Tutorial_Unlock()
    {
        // Unlocks the tiles of the engine registered with Match3_Manager.
        foreach (MatchPuzzle_tile _tile in Singleton<Match3_Manager>.I.m_engine.m_TILE_LIST)
            _tile.m_isLocked = false;
    }



    //#####################################################################################################################
    //
    //	Map 컨트롤 - 객체 선택
    //
    //#####################################################################################################################
    private void Update_ClickObject()
    {
        // Input is ignored only on frames where a key or button is held while the mix item or a
        // popup is active.
        if (Input.anyKey && (m_ItemMixClicked == true || Singleton<Match3_Manager>.I.IsEnablePOPUP()))
            return;

        //***************************************************************************************
        // Mouse Down
        //***************************************************************************************
        if (Input.GetMouseButtonDown(0))
		{
			// A press stops any hint that is showing.
			StopHint();

			m_clickObj = GetClickedMatchPuzzleTile();
			if (m_clickObj != null)
			{
				m_mousePos = m_mainCam.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0));
                m_mouseGap = new Vector3(m_clickObj.transform.position.x - m_mousePos.x, m_clickObj.transform.position.y - m_mousePos.y, 0);
				m_clickObj.MouseEvent(MOUSE_EVENT.DOWN, new Vector3(m_mousePos.x, m_mousePos.y, 0) + m_mouseGap);
			}
        }

        //***************************************************************************************
        // Mouse Drag
        //***************************************************************************************
        if (Input.GetMouseButton(0))
		{
			// While the hammer is held, its effect follows the tile under the pointer. Away from
			// the tiles, the effect is moved out once the pointer leaves its area. m_clickObj is
			// cleared so that no tile gets drag events while the hammer is in use.
			if(m_ItemHammerClicked)
			{
				m_clickObj = GetClickedMatchPuzzleTile ();

				if(m_clickObj != null)
				{
					Singleton<Item_Manager>.I.Move_Hammer_Effect (m_clickObj, m_clickObj.transform.localPosition);
				}
				else
				{
					if (Singleton<Item_Manager>.I.IsMoveOut_Hammer_Effect (Camera.main.ScreenToWorldPoint(Input.mousePosition)))
					{
						Singleton<Item_Manager>.I.MoveOut_Hammer_Effect ();
					}
				}

				m_clickObj = null;
			}

			// In DRAG mode each frame's drag event goes to whichever tile is currently under the
			// pointer.
			if(m_control_type == CONTROL_TYPE.DRAG)
				m_clickObj = GetClickedMatchPuzzleTile();

			if (m_clickObj != null)
			{
				m_mousePos = m_mainCam.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0));
				m_clickObj.MouseEvent(MOUSE_EVENT.DRAG, new Vector3(m_mousePos.x, m_mousePos.y, 0) + m_mouseGap);
			}
        }

        //***************************************************************************************
        // Mouse Drop
        //***************************************************************************************
        if (Input.GetMouseButtonUp(0))
		{
			if(m_ItemHammerClicked)
			{
				m_clickObj = GetClickedMatchPuzzleTile ();

				// On release, the tile Item_Manager has marked for the hammer takes the place of
				// the tile under the pointer. With neither, the hammer is disabled.
				if(Singleton<Item_Manager>.I.m_Hammer_tile != null)
				{
					m_clickObj = Singleton<Item_Manager>.I.m_Hammer_tile;
				}

				if (m_clickObj == null)
				{
					Singleton<Item_Manager>.I.Disable_Hammer ();
				}
			}

			if(m_control_type == CONTROL_TYPE.DRAG)
				m_clickObj = GetClickedMatchPuzzleTile();

            if (m_clickObj != null)
			{
				m_mousePos = m_mainCam.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0));
				m_clickObj.MouseEvent(MOUSE_EVENT.UP, new Vector3(m_mousePos.x, m_mousePos.y, 0) + m_mouseGap);
			}
            else
            {
                // A DRAG release off the tiles ends the chain at its last linked tile, using the
                // last recorded pointer position. If nothing was linked, the chain is simply
                // cleared.
                if(m_control_type == CONTROL_TYPE.DRAG)
                {
                    if (m_LINK_TILE.Count > 0)
                        m_LINK_TILE[m_LINK_TILE.Count - 1].MouseEvent(MOUSE_EVENT.UP, new Vector3(m_mousePos.x, m_mousePos.y, 0) + m_mouseGap);
                    else
                        Init_Drag();
                }
            }
        }
	}

    //***************************************************************************************
    // 마우스 클릭된 TILE 얻어오기
    //***************************************************************************************
    private MatchPuzzle_tile GetClickedMatchPuzzleTile()
    {
        return GetClickedMatchPuzzleTile(Input.mousePosition);
    }

    /// <summary>
    /// Goes through all 2D hits in the order they are returned. A UITexture reached before any tile
    /// blocks the click, so overlay UI takes priority over the board.
    /// </summary>
    private MatchPuzzle_tile GetClickedMatchPuzzleTile (Vector2 _pos)
	{
		Ray ray = m_mainCam.ScreenPointToRay(_pos);

        RaycastHit2D[] hits = Physics2D.RaycastAll(ray.origin, ray.direction);
		foreach (RaycastHit2D _cast in hits)
		{
			if (_cast.transform.GetComponent<UITexture>() != null)
				return null;

			if (_cast.transform.GetComponent<MatchPuzzle_tile>() != null)
				return _cast.transform.GetComponent<MatchPuzzle_tile>();
		}

		return null;
    }

    private GameObject GetClickedObject()
	{
        // Returns the object of the first 2D collider hit by the ray, if there is one.
        Ray ray = m_mainCam.ScreenPointToRay(Input.mousePosition);
        RaycastHit2D hit = Physics2D.Raycast(ray.origin, ray.direction, Mathf.Infinity);

        if (hit.collider != null) {
			return hit.collider.gameObject;
		}

		return null;
    }


    //#####################################################################################################################
    //
    //	Map 컨트롤 - 저장소
    //
    //#####################################################################################################################
    // PUSH_POOL
    public void PushPOOL_BLOCK (MatchPuzzle_block _block) {
		// The Push methods take the piece off the live list, park it at UNVIEW_POS and append it
		// to its pool, leaving it active.
		m_BLOCK_LIST.Remove (_block);
        _block.transform.localPosition =  new Vector3(UNVIEW_POS, UNVIEW_POS);
		m_POOL_BLOCK.Add (_block);
	}
	public void PushPOOL_BOOM (MatchPuzzle_boom _block) {
		m_BLOCK_LIST.Remove (_block);
        _block.transform.localPosition = new Vector3(UNVIEW_POS, UNVIEW_POS);
        m_POOL_BOOM.Add (_block);
	}
	public void PushPOOL_OBSTRUCT (MatchPuzzle_obstruct _block) {
		m_BLOCK_LIST.Remove (_block);
        _block.transform.localPosition = new Vector3(UNVIEW_POS, UNVIEW_POS);
        m_POOL_OBSTRUCT.Add (_block);
	}

	// POP_POOL
	public MatchPuzzle_block PopPOOL_BLOCK (MatchPuzzle_tile _tile)
	{
		// Reuses the oldest pooled block, or creates one under the block layer. Either way the
		// block is registered as live, bound to the tile and typed before Block_Make runs.
		if(m_POOL_BLOCK.Count > 0)
		{
			MatchPuzzle_block _block = m_POOL_BLOCK[0];

			m_POOL_BLOCK.RemoveAt(0);

			m_BLOCK_LIST.Add(_block);
			_block.m_Tile = _tile;
            _block.m_type = MatchPuzzle_block.BLOCK_TYPE.BLOCK;
            _block.Block_Make(this);

            return _block;
		}
		else
		{
            GameObject iGameObj = Instantiate(m_block_obj, m_block_layer);
			MatchPuzzle_block _block = iGameObj.GetComponent<MatchPuzzle_block>();

			m_BLOCK_LIST.Add(_block);
			_block.m_Tile = _tile;
            _block.m_type = MatchPuzzle_block.BLOCK_TYPE.BLOCK;
            _block.Block_Make(this);

			return _block;
		}
	}

	public MatchPuzzle_boom PopPOOL_BOOM (MatchPuzzle_tile.SWIPE_BOOM_TYPE _BoomType, MatchPuzzle_tile _tile)
	{
		if(m_POOL_BOOM.Count > 0)
		{
			MatchPuzzle_boom _block = m_POOL_BOOM[0];

			m_POOL_BOOM.RemoveAt(0);

			m_BLOCK_LIST.Add(_block);
            _block.m_Tile = _tile;
            _block.m_type = MatchPuzzle_block.BLOCK_TYPE.BOOM;
            // The bomb kind is stored as m_color. Check_IsMatching treats any nonzero value as a
            // bomb that counts as a move on its own.
            _block.m_color = (int)_BoomType;
            _block.Block_Make(this);

			return _block;
		}
		else
		{
            GameObject iGameObj = Instantiate(m_boom_obj, m_block_layer);
			MatchPuzzle_boom _block = iGameObj.GetComponent<MatchPuzzle_boom>();

			m_BLOCK_LIST.Add(_block);
            _block.m_Tile = _tile;
            _block.m_type = MatchPuzzle_block.BLOCK_TYPE.BOOM;
            _block.m_color = (int)_BoomType;
            _block.Block_Make(this);

			return _block;
		}
	}

	public MatchPuzzle_obstruct PopPOOL_OBSTRUCT (OBSTRUCT_KIND _ObstructKind, MatchPuzzle_tile _tile)
	{
		// An END kind never takes from the pool; it always creates a new piece.
		if(m_POOL_OBSTRUCT.Count > 0 && _ObstructKind != OBSTRUCT_KIND.END)
		{
			MatchPuzzle_obstruct _block = m_POOL_OBSTRUCT[0];

			m_POOL_OBSTRUCT.RemoveAt(0);

			m_BLOCK_LIST.Add(_block);
            _block.m_Tile = _tile;
            _block.m_type = MatchPuzzle_block.BLOCK_TYPE.OBSTRUCT;
            _block.m_color = (int)_ObstructKind;
            _block.Block_Make(this);

			return _block;
		}
		else
		{
            GameObject iGameObj = Instantiate(m_obstruct_obj, m_block_layer);
			MatchPuzzle_obstruct _block = iGameObj.GetComponent<MatchPuzzle_obstruct>();

			m_BLOCK_LIST.Add(_block);
            _block.m_Tile = _tile;
            _block.m_type = MatchPuzzle_block.BLOCK_TYPE.OBSTRUCT;
            _block.m_color = (int)_ObstructKind;
            _block.Block_Make(this);

			return _block;
		}
	}

    public MatchPuzzle_top Create_Top()
    {
        // Created without pooling. Top pieces go under the block layer; root and line pieces go
        // under the tile layer.
        GameObject iGameObj = Instantiate(m_top_obj, m_block_layer);
        return iGameObj.GetComponent<MatchPuzzle_top>();
    }

    public MatchPuzzle_root Create_Root()
    {
        GameObject iGameObj = Instantiate(m_root_obj, m_tile_layer);
        return iGameObj.GetComponent<MatchPuzzle_root>();
    }

    public MatchPuzzle_line Create_Line()
    {
        GameObject iGameObj = Instantiate(m_line_obj, m_tile_layer);
        return iGameObj.GetComponent<MatchPuzzle_line>();
    }

    //#####################################################################################################################
    //
    //	Other 컨트롤
    //
    //#####################################################################################################################
    // Link TILE 초기화
    public void Init_Drag () {
		// Empties the chain of linked tiles, so the next drag starts a new chain.
		m_LINK_TILE.Clear ();
	}
}
