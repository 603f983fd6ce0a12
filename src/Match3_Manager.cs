/*
 * Runs one match-three stage: it reads the selected stage from Global_Manager, starts the puzzle
 * engine, and then tracks score, remaining moves or seconds, the color request, effects and popups
 * as the engine reports matches through SetScore, MinusRequestCount and Subtract_SwichCount. Every
 * score passes through ShowScoreBar, which adds pet bonuses to m_score and restarts MoveScore to
 * animate the label and progress bar toward the new total. Update drives the time-attack
 * countdown, the request delay, the dark-frame timeout and back-button handling. Shared flags tie
 * these paths together: is_request_disable marks a finished request, is_requestOn holds a request
 * hidden by the result screen, and Time.timeScale is zeroed by the pause popup and restored by
 * Disable_POPUP. Every exit to the lobby goes through Wait_ChangeScene, which may first show an
 * interstitial ad based on the persisted ad_count.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using static G.Ads;
using Newtonsoft.Json;

public class Match3_Manager : Singleton<Match3_Manager> {

    public MatchPuzzle_engine m_engine;

    public enum GAME_TYPE : int
    {
        SWICHING = 0,
        TIMEATTACK
    }

	/// <summary>
	/// Copied from Global_Manager in Start. SWICHING limits play by m_SWICH_COUNT moves and
	/// TIMEATTACK by m_timer seconds, and both modes show their limit in m_Label_SwichCount.
	/// </summary>
	public GAME_TYPE                m_GAME_TYPE;
	/// <summary>
	/// Divisor for the progress bar, so a bar value of 1 means the goal is reached and
	/// CheckGameOver and CheckMouseClick treat the stage as cleared.
	/// </summary>
	private int                     m_GOAL_SCORE;
	
	public Object_InGamePlanet      m_Object_Planet;
    [Header ("Layer")]
	public Transform                m_Layer_Product;
	public Transform                m_Layer_Effect;
    public UITweener                m_Frame_Red;
    public UITweener                m_Frame_Dark;
	public Animator                 m_Font_ReadyStart;
	public Transform                m_Font_Result;
    public GameObject               m_Label_NoMoreMoves;
    public Transform                m_Panel_UI;
    public Transform                m_Panel_POPUP;
    private int                     m_score;
    /// <summary>
    /// Indexed by match length minus one in SetScore, so its 8 slots count matches of length 3
    /// through 8; Init_Combo zeroes it.
    /// </summary>
    private int[]                   m_combo_count;
 
    [Header ("Request")]
    public GameObject               m_Request;
    public Transform                m_Request_Anchor;
    public UILabel                  m_Request_Label;
    public UISprite                 m_Request_Sprite;
    private int                     m_request_color;
    private int                     m_request_num;
    /// <summary>
    /// Keeps the request's starting count, because m_request_num counts down to zero; Init_Request
    /// bases the completion bonus on this value.
    /// </summary>
    private int                     m_request_num_caching;
    /// <summary>
    /// Delay before the next request. Update subtracts seconds from it in TIMEATTACK, while
    /// Subtract_SwichCount subtracts one per move in SWICHING.
    /// </summary>
    private float                   m_request_wait;
    /// <summary>
    /// Seconds left in TIMEATTACK, starting at 60 in Start and lowered by Update.
    /// </summary>
    private float                   m_timer;

    [Header ("Request_Complete")]
    public GameObject               m_Request_Complete;
    public UILabel                  m_Request_Complete_Label;
    
    [Header ("Swiching")]
    public int                      m_SWICH_COUNT;
	public UILabel                  m_Label_SwichCount;

    [Header ("Score")]
	public UIProgressBar            m_ProgressBar_Score;
	public UITweener                m_Score_Effect;
	public UILabel                  m_Label_GoalScore;
	public UILabel                  m_Label_NowScore;
	
    [Header ("Star")]
    public UILabel                  m_Label_Star_Count;
    public Transform                m_Sprite_Star_Count;
	
    [Header ("특수 블럭")]
    public float                    m_MissleSpeed;

    [Header ("파티클 리스트")]
    public List<Transform>          m_List_Particle;

    [Header("Pool_Manager")]
    public Pool_Manager             m_Effect_Boom;
    public Pool_Manager             m_Effect_Charging;
    public Pool_Manager             m_Effect_JamParticle;
    public Pool_Manager             m_Effect_LINE;
    public Pool_Manager             m_Effect_Bomb;
    public Pool_Manager             m_Effect_Target;
    public Pool_Manager             m_Effect_L_LINE;
    public Pool_Manager             m_Effect_Particle;
    public Pool_Manager             m_Effect_Star;
    public Pool_Manager             m_Effect_Sparkle;
    public Pool_Manager             m_Effect_Leap;
    public Pool_Manager             m_Effect_Trail;
    public Pool_Manager             m_Effect_PickupStar;

    [Header("Texture")]
    public List<Texture>            m_list_texture;
    public Texture                  m_star_texture;

    /// <summary>
    /// Time the current request has been visible while the engine waits in PLAYING_READY; Update
    /// resets it every 5 seconds or when either condition stops.
    /// </summary>
    float m_touchtimer;
    /// <summary>
    /// Time since the dark frame was last turned on; Update turns the frame off after 2 seconds,
    /// and SetFrameDark(true) resets it to extend that time.
    /// </summary>
    float m_Darktimer;

    [Header("팝업")]
    public GameObject m_Button_Pause;
    public GameObject m_POPUP_Fail;
    public GameObject m_POPUP_Pause;
    public GameObject m_POPUP_Pause_Out;
    public GameObject m_POPUP_Guide;
    
    /// <summary>
    /// Popups registered by name through SetPOPUP, so IsEnablePOPUP can tell whether any of them is
    /// open.
    /// </summary>
    Dictionary<string, GameObject> m_POPUP_Dictionary = new Dictionary<string, GameObject>();

    public bool m_isPlayingDark = false;
    public bool m_isPlayingSparkle = false;

    bool m_isScoreUp = false;
    /// <summary>
    /// The running MoveScore coroutine, kept so ShowScoreBar can stop it before starting a new one.
    /// </summary>
    Coroutine m_handle_score;

    /// <summary>
    /// Parallel to pet_abilityPoint: slot i has skill type pet_skill_type[i] with
    /// pet_abilityPoint[i] percent of bonus.
    /// </summary>
    public PetSkillType[] pet_skill_type;
    public int[] pet_abilityPoint;

    int m_star_count = 0;
    /// <summary>
    /// Becomes true after the fail popup is first shown, so Show_Fail_POPUP lays it out differently
    /// on later failures.
    /// </summary>
    public bool isRetry = false;

    public Object_Bottle m_Bottle_Obj = null;
    public static bool isHeartFreeStart = false;
    /// <summary>
    /// Stage entries since the last interstitial ad; Start loads it, adds one and saves it, and
    /// Wait_ChangeScene compares it to Global_Manager.m_FullAd_StageCount.
    /// </summary>
    public int AD_COUNT = 0;

    /// <summary>
    /// Center of the random request size: with 10, ShowRequest asks for 9, 10 or 11 blocks.
    /// </summary>
    public int m_ref_request_num;

	// Use this for initialization
	void Start () {
        // Adds one to the persisted death_stage counter on every scene start, and saves it before
        // the stage check below can return to the lobby.
        int stage = int.Parse(Net_ST.I.LOADTEXT("death_stage", "0")) + 1;
        Dictionary<string, string> data = new Dictionary<string, string>() { { "death_stage", stage.ToString() } };
        StartCoroutine(Net_ST.I.OFF_Save(data));

        // int.TryParse leaves AD_COUNT at 0 when the stored text does not parse, so the count
        // restarts from 1.
        int.TryParse(Net_ST.I.LOADTEXT("ad_count", "0"), out AD_COUNT);
        AD_COUNT++;
        Net_ST.I.SAVETEXT("ad_count", AD_COUNT.ToString());

        m_score = 0;
        m_timer = 60f;
        m_touchtimer = 0f;
        m_Darktimer = 0f;
        // Everything below reads Global_Manager.m_Select_Stage, so with no stage selected the
        // scene goes straight back to the lobby.
        if (Global_Manager.m_Select_Stage == null)
        {
            SceneManager.LoadScene("LobbyScene");
            return;
        }
        else
        {
            m_GAME_TYPE = Global_Manager.m_GAME_TYPE;
            m_GOAL_SCORE = Global_Manager.m_Select_Stage.m_GOAL_SCORE;
            m_SWICH_COUNT = Global_Manager.m_Select_Stage.m_SWICH_COUNT;
        }

        m_combo_count = new int[8];
                
        // The engine needs its block color count before Init.
        m_engine.m_block_color = Global_Manager.m_Select_Stage.m_KIND_COUNT;
        m_engine.Init();
        m_Label_GoalScore.text = m_GOAL_SCORE.ToString ();
        m_ProgressBar_Score.Set ((float)m_score / (float)m_GOAL_SCORE, true);
        m_Label_SwichCount.text = m_SWICH_COUNT.ToString ();

        m_ref_request_num = 10;
        // With no request showing, this only sets the first delay: 10 to 20 seconds in TIMEATTACK
        // or 4 moves in SWICHING.
        Init_Request();

        m_Object_Planet.Init(Global_Manager.m_Select_Stage.m_Planet_Num, 0);

        m_Button_Pause.SetActive(false);

        SoundManager.PlayBGM(new List<string>() { "bgm_puzzle" }, true);
        // Lowers every speaker playing the puzzle BGM to 0.3 volume once playback has begun.
        foreach (SoundManager.Speaker item in SoundManager.GetPlayingSpeaker("bgm_puzzle"))
        {
            item.volume = 0.3f;
        }

        // Loads the bottle prefab under the UI panel and wires OnBottleClicked as its click
        // handler.
        m_Bottle_Obj = NGUITools.AddChild(this.m_Panel_UI.gameObject, Resources.Load<GameObject>("Prefabs/Lobby/Object_Bottle")).GetComponent<Object_Bottle>();
        m_Bottle_Obj.InitBottle(580, 450, 5f, OnBottleClicked);
        m_Bottle_Obj.SetShow(true);
	}
	
	// Update is called once per frame
	void Update () {
        // The bottle is shown only while the network is connected, checked every frame.
        bool isConnect = Net_ST.I.IsConnect();
        if (isConnect == true)
        {
            if (m_Bottle_Obj != null)
            {
                m_Bottle_Obj.gameObject.SetActive(true);
            }
        }
        else
        {
            if (m_Bottle_Obj != null)
            {
                m_Bottle_Obj.gameObject.SetActive(false);
            }
        }

        if (m_isPlayingDark)
        {
            m_Darktimer += Time.deltaTime;
            if (m_Darktimer > 2f)
            {
                SetFrameDark(false);
            }
        }

        // The countdown stops once the game is over or while a wait effect is shown. It also stops
        // while paused, because Time.deltaTime is 0 when Time.timeScale is 0.
        if (m_GAME_TYPE == GAME_TYPE.TIMEATTACK)
        {
            if (CheckGameOver() == false)
            {
                if(CheckWaitEffect() == false)
                {
                    m_timer -= Time.deltaTime;
                    // The label shows whole seconds by truncation, so 9.7 seconds shows as "9".
                    m_Label_SwichCount.text = ((int)m_timer).ToString();

                    // The request delay runs only while no request is on screen, so a shown
                    // request holds the timer.
                    if (m_request_wait > 0 && m_Request.activeSelf == false)
                    {
                        m_request_wait -= Time.deltaTime;
                    }

                    if (m_request_wait <= 0 && m_Request.activeSelf == false)
                    {
                        ShowRequest();
                    }

                    // Once enabled, the red frame stays on; ShowResultFont is what hides it.
                    if (m_timer < 10f)
                    {
                        m_Frame_Red.enabled = true;
                    }
                }
            }
        }

        // While a request is visible and the engine is waiting for input, ShowRequestBlock is
        // called every 5 seconds.
        if (m_Request.activeSelf == true && m_engine.GetState() == MatchPuzzle_engine.UI_STATE.PLAYING_READY)
        {
            m_touchtimer += Time.deltaTime;
            if(m_touchtimer > 5f)
            {
                m_touchtimer = 0f;
                ShowRequestBlock();
            }
        }
        else
        {
            m_touchtimer = 0f;
        }

        // The back button closes the topmost layer first: fail popup exits to the lobby, pause
        // closes the confirm-exit popup if it is open and otherwise the pause popup, and during
        // play it opens pause.
        if(STM.I.Is_PRESS_BACK(this))
        {
            if (m_POPUP_Fail.activeSelf == true)
            {
                Button_Exit_Clicked();
            }
            else if (m_POPUP_Pause.activeSelf == true)
            {
                Disable_POPUP(m_POPUP_Pause_Out.activeSelf == true ? m_POPUP_Pause_Out : m_POPUP_Pause);
            }
            else if (m_Button_Pause.activeSelf == true)
            {
                OnClicked_Pause_POPUP();
            }
        }
    }

    /// <summary>
    /// Adds the full goal score in one step. SCORE_NONE picks no typed bonus, but SCORE_ALL pet
    /// points still add to it.
    /// </summary>
    public void CheatClear()
    {
        ShowScoreBar(m_GOAL_SCORE, PetSkillType.SCORE_NONE);
    }

    /// <summary>
    /// Sets the current mode's limit to zero and turns on the red frame, so CheckGameOver reports
    /// game over once m_Layer_Product is empty.
    /// </summary>
    public void CheatFail()
    {
        if (m_GAME_TYPE == GAME_TYPE.SWICHING)
        {
            m_SWICH_COUNT = 0;
            m_Label_SwichCount.text = m_SWICH_COUNT.ToString();
            m_Frame_Red.enabled = true;
        }
        else if (m_GAME_TYPE == GAME_TYPE.TIMEATTACK)
        {
            m_timer = 0;
            m_Label_SwichCount.text = ((int)m_timer).ToString();
            m_Frame_Red.enabled = true;
        }
    }

    /// <summary>
    /// Takes a '|'-separated command and acts on its first part. OnBottleClicked passes "CallBack"
    /// and "편지읽기" to its yes/no popup, and that text matches the only case here, which starts the
    /// bottle ad.
    /// </summary>
    public void CallBack(string _type)
    {
        Debug.Log("CallBack: " + _type);
        if (string.IsNullOrEmpty(_type) == true) { return; }

        string[] split = _type.Split('|');        

        switch (split[0])
        {
            case "편지읽기":
                {
                    Show_BottleAD();
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Adds or replaces the popup under _name, so registering the same popup again does not throw a
    /// duplicate-key error.
    /// </summary>
    public void SetPOPUP(string _name, GameObject _popup)
    {
        if (m_POPUP_Dictionary.ContainsKey(_name) == false)
        {
            m_POPUP_Dictionary.Add(_name, _popup);
        }
        else
        {
            m_POPUP_Dictionary[_name] = _popup;
        }
    }

    /// <summary>
    /// Null entries are skipped, so a destroyed popup does not count as open.
    /// </summary>
    public bool IsEnablePOPUP()
    {
        foreach (var item in m_POPUP_Dictionary)
        {
            if (item.Value != null && item.Value.activeSelf == true)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Maps a block color index to its pet score type. Index 0 to 5 matches the request sprite
    /// "jam_" + (index + 1), and any other index, including -1, gives SCORE_ALL.
    /// </summary>
    static PetSkillType GetColorToType(int _color)
    {
        switch (_color)
        {
            case 0: { return PetSkillType.SCORE_YELLOW; }
            case 1: { return PetSkillType.SCORE_RED; }
            case 2: { return PetSkillType.SCORE_BLUE; }
            case 3: { return PetSkillType.SCORE_PUPPLE; }
            case 4: { return PetSkillType.SCORE_GREEN; }
            case 5: { return PetSkillType.SCORE_BROWN; }
            default: { return PetSkillType.SCORE_ALL; }
        }
    }

    /// <summary>
    /// Sums the points of every pet slot whose type matches, so two slots of the same type stack.
    /// pet_abilityPoint must be at least as long as pet_skill_type.
    /// </summary>
    public int CheckPetAbilityPoint(PetSkillType _type)
    {
        int result = 0;
        for (int i = 0; i < pet_skill_type.Length; i++)
        {
            if (pet_skill_type[i] == _type)
            {
                result += pet_abilityPoint[i];
            }
        }
        return result;
    }

    /// <summary>
    /// True when the goal is reached or no moves remain, in either mode.
    /// </summary>
    public bool CheckMouseClick()
    {
        if(m_ProgressBar_Score.value >= 1f)
        {
            return true;
        }

        if(m_SWICH_COUNT <= 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Counts as over only when m_Layer_Product has no children, and then in either mode when the
    /// goal is reached or the limit runs out. A true result covers both clearing and failing.
    /// </summary>
    public bool CheckGameOver()
    {
        if (m_Layer_Product.childCount != 0)
        {
            return false;
        }

        if (m_GAME_TYPE == GAME_TYPE.SWICHING)
        {
            if (m_ProgressBar_Score.value >= 1f)
            {
                return true;
            }

            if (m_SWICH_COUNT <= 0)
            {
                return true;
            }
        }
        else if (m_GAME_TYPE == GAME_TYPE.TIMEATTACK)
        {
            if (m_timer <= 0)
            {
                return true;
            }
            if (m_ProgressBar_Score.value >= 1f)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True while the dark frame, the ready/start text or the no-more-moves label is showing;
    /// Update holds the time-attack countdown during these.
    /// </summary>
    public bool CheckWaitEffect()
    {
        return m_isPlayingDark || m_Font_ReadyStart.gameObject.activeSelf || m_Label_NoMoreMoves.activeSelf;
    }

    /// <summary>
    /// Ends play visually: it hides the pause button, plays the counter tweens once in reverse over
    /// 0.7 seconds, and hides the red frame. Child 0 of m_Font_Result is shown on clear and child 1
    /// on failure, with child 2 shown on clear as well. A visible request is hidden and noted in
    /// is_requestOn so Continue can bring it back.
    /// </summary>
    public void ShowResultFont (bool _clear)
    {
        m_Button_Pause.SetActive(false);
        foreach (var item in m_Label_SwichCount.parent.GetComponentsInChildren<UITweener>())
        {
            item.style = UITweener.Style.Once;
            item.duration = 0.7f;
            item.PlayReverse();
            item.enabled = true;
        }

        m_Frame_Red.GetComponent<UISprite>().alpha = 0f;
        m_Frame_Red.enabled = false;

        if (m_Request.activeSelf == true)
        {
            is_requestOn = true;
            m_Request.SetActive(false);
        }

        m_Font_Result.gameObject.SetActive(true);
        if (_clear)
        {
            m_Font_Result.GetChild(0).gameObject.SetActive(true);
        }
        else
        {
            m_Font_Result.GetChild(1).gameObject.SetActive(true);
        }

        m_Object_Planet.SetCharAnimation(new string[] { _clear == true ? "jump" : "lose", _clear == true ? "jump" : "lose" }, true);

        if (_clear == true)
        {
            m_Font_Result.GetChild(2).gameObject.SetActive(true);
        }
        else
        {
            SoundManager.PlayEffectSound("Effect_Lose");
        }
    }

    public void Init_Combo ()
    {
        for (int i = 0; i < m_combo_count.Length; i++)
        {
            m_combo_count[i] = 0;
        } 
    }

    public int GetScore ()
    {
        return m_score;
    }
	
	/// <summary>
	/// A block of the active request's color scores nothing here. GetRequestColor returns -1 with
	/// no request showing, and the _color &gt;= 0 test keeps that -1 from matching a negative
	/// _color.
	/// </summary>
	public void SetScore (int _value, int _color, bool _isNotMatch = false)
    {
        //요청색상이랑 나와의 색상이랑 같은지 확인
        bool isRequestColor = false;
        if (is_request_disable == false)
        {
            if (_color >= 0 && _color == GetRequestColor())
            {
                isRequestColor = true;
            }
        }

        if(isRequestColor == true)
        {
            return;
        }

        // A match of length n counts in slot n - 1 and scores m_basic_score times 2 to the power n
        // - 3. For example, 5 blocks give mul 4 and length 3 gives mul 1; shorter lengths skip the
        // loop and also get mul 1.
        if(_isNotMatch == false)
        {
            if (_value >= 3)
            {
                m_combo_count[_value - 1]++;
            }

            int mul = 1;

            for (int i = 0; i < _value - 3; i++)
            {
                mul *= 2;
            }

            ShowScoreBar(Global_Manager.m_basic_score * mul, GetColorToType(_color));
        }
        else
        {
            ShowScoreBar(_value * Global_Manager.m_basic_score, GetColorToType(_color));
        }
	}

    /// <summary>
    /// Adds pet bonuses as percentages of _score, one from the type's points and one from SCORE_ALL
    /// points, truncated to int. For example, 100 points with 10 typed and 5 SCORE_ALL points add
    /// 115 to m_score, and 115 is returned so callers can display it.
    /// </summary>
    int ShowScoreBar(int _score, PetSkillType _type)
    {
        float petBonus = (((float)_score * ((float)CheckPetAbilityPoint(_type) * 0.01f)) + ((float)_score * ((float)CheckPetAbilityPoint(PetSkillType.SCORE_ALL) * 0.01f)));
        m_score += _score + (int)petBonus;
        // Restarting MoveScore from the displayed _current means rapid scores blend into one
        // count-up instead of running in parallel.
        if (m_handle_score != null)
        {
            StopCoroutine(m_handle_score);
        }
        m_handle_score = StartCoroutine(MoveScore());

        return _score + (int)petBonus;
    }

    /// <summary>
    /// Tutorial version of ShowRequest with a fixed request: color 1 (sprite "jam_2") and a count
    /// of 3.
    /// </summary>
    public void Tutorial_Request()
    {
        m_request_wait = 0;
        m_Request.SetActive(true);
        is_request_disable = false;
        Animation ani = m_Request.GetComponent<Animation>();
        ani["request_create"].speed = 1;
        ani["request_create"].time = 0;
        ani.Play("request_create");

        m_request_color = 1;
        m_Request_Sprite.spriteName = "jam_" + (m_request_color + 1);
        m_request_num = m_request_num_caching = 3;
        SetRequestLabel(m_request_num.ToString());
    }

    /// <summary>
    /// Runs when a request reaches zero. If a live request is showing, it marks the request done,
    /// awards m_GOAL_SCORE times 2 percent per requested block and plays the completion display.
    /// Either way it sets the next request delay.
    /// </summary>
    void Init_Request ()
    {
        if (m_Request.activeSelf && is_request_disable == false)
        {
            is_request_disable = true;
            SoundManager.PlayEffectSound("Effect_Request_Sunshine");
            // For example, a goal of 10000 with 10 requested blocks gives 10000 × 0.2 = 2000
            // points before pet PER_MISSION bonuses.
            int _score = System.Convert.ToInt32(m_GOAL_SCORE * (m_request_num_caching * 2 * 0.01f));
            StartCoroutine(DisableRequest(ShowScoreBar(_score, PetSkillType.PER_MISSION)));
            StartCoroutine(CreateParticle(m_Effect_Leap));
        }
        m_request_wait = m_GAME_TYPE == GAME_TYPE.TIMEATTACK ? Random.Range(10f, 20f) : 4f;

        if (m_request_wait <= 0 && m_Request.activeSelf == false && m_SWICH_COUNT >= 3)
        {
            ShowRequest();
        }
    }

    /// <summary>
    /// Set when the result screen hides a visible request, and cleared by Continue when it shows
    /// the request again.
    /// </summary>
    bool is_requestOn = false;
    /// <summary>
    /// True from request completion until the next ShowRequest; SetScore and MinusRequestCount
    /// check it instead of m_Request.activeSelf, because the request object stays visible while
    /// DisableRequest animates.
    /// </summary>
    bool is_request_disable = false;

    /// <summary>
    /// Shows a new request by playing its create animation forward from the start and then picking
    /// its color and size.
    /// </summary>
    void ShowRequest ()
    {
        m_Request.SetActive (true);
        is_request_disable = false;
        Animation ani = m_Request.GetComponent<Animation>();
        ani["request_create"].speed = 1;
        ani["request_create"].time = 0;
        ani.Play ("request_create");

        // Random.Range with ints excludes the upper bound, so the color is 0 to m_KIND_COUNT - 1.
        m_request_color = Random.Range (0, Global_Manager.m_Select_Stage.m_KIND_COUNT);
        m_Request_Sprite.spriteName = "jam_" + (m_request_color + 1);
        // Ints again exclude the upper bound, giving m_ref_request_num - 1 to m_ref_request_num +
        // 1.
        m_request_num = m_request_num_caching = Random.Range(m_ref_request_num - 1, m_ref_request_num + 2);
        SetRequestLabel(m_request_num.ToString());

        ShowRequestBlock();
    }

    /// <summary>
    /// Plays the request's create animation backwards from its end to close it, then shows the
    /// completion panel with _score for one second, closes that the same way and finally hides
    /// both. The waits use scaled time, so the sequence halts while Time.timeScale is 0.
    /// </summary>
    IEnumerator DisableRequest(int _score)
    {
        Animation request = m_Request.GetComponent<Animation>();
        request["request_create"].speed = -1;
        request["request_create"].time = request["request_create"].length;
        request.Play("request_create");
        yield return new WaitForSeconds(request["request_create"].length);

        m_Request_Complete.SetActive(true);
        Animation ani = m_Request_Complete.GetComponent<Animation>();
        ani["request_create"].speed = 1;
        ani["request_create"].time = 0;
        ani.Play("request_create");
        m_Request_Complete_Label.text = _score.ToString();

        yield return new WaitForSeconds(1f);

        ani["request_create"].speed = -1;
        ani["request_create"].time = ani["request_create"].length;
        ani.Play("request_create");
        yield return new WaitForSeconds(ani["request_create"].length);

        m_Request_Complete.SetActive(false);
        m_Request.SetActive(false);
    }

    void ShowRequestBlock()
    {
    }

    /// <summary>
    /// Returns -1 whenever the request object is hidden, so callers can compare colors without
    /// checking visibility first.
    /// </summary>
    public int GetRequestColor ()
    {
        if (m_Request.activeSelf == false) { return -1; }
        return this.m_request_color;
    }

    /// <summary>
    /// Once the request is done, each block pays m_basic_score plus pet bonus instead. Otherwise
    /// the count drops by one, and reaching zero completes the request through Init_Request.
    /// </summary>
    public void MinusRequestCount(int _color)
    {
        if (is_request_disable == true)
        {
            ShowScoreBar(Global_Manager.m_basic_score, GetColorToType(_color));
            return;
        }

        m_request_num--;
        SetRequestLabel(m_request_num.ToString());
        if (m_request_num <= 0)
        {
            Init_Request();
        }
    }

    /// <summary>
    /// Always adds one star and adds a second when the roll is 51 to 99, which is 49 of the 100
    /// possible values.
    /// </summary>
    public void PlusStarCount()
    {
        m_star_count++;
        int rnd = Random.Range(0, 100);
        if(rnd > 50) { m_star_count++; }
        this.m_Label_Star_Count.text = "x" + m_star_count.ToString();
        this.m_Sprite_Star_Count.GetComponent<Animation>().Play();
    }

    /// <summary>
    /// Loads the stored star total, treating empty as 0, adds this stage's m_star_count and saves
    /// the sum. The save runs only inside the load callback, so it always follows the load.
    /// </summary>
    public void SaveStarCount()
    {
        Dictionary<string, string> loadData = new Dictionary<string, string>();
        loadData.Add(ScriptPopupShopLite.ShopItemTypeToString(ShopItemType.Star), "0");

        StartCoroutine(Net_ST.I.OFF_Load(loadData, () => 
        {
            int starAmount = string.IsNullOrEmpty(loadData[ScriptPopupShopLite.ShopItemTypeToString(ShopItemType.Star)]) ? 0 : int.Parse(loadData[ScriptPopupShopLite.ShopItemTypeToString(ShopItemType.Star)]);
            starAmount += m_star_count;
            Dictionary<string, string> saveData = new Dictionary<string, string>();
            saveData.Add(ScriptPopupShopLite.ShopItemTypeToString(ShopItemType.Star), starAmount.ToString());
            StartCoroutine(Net_ST.I.OFF_Save(saveData));
        }));        
    }

    void SetRequestLabel(string _s)
    {
        m_Request_Label.text = _s;
        // Moves the anchor 10 units left for each character past the first, so "10" sits at -10
        // and "9" at 0.
        m_Request_Anchor.localPosition = new Vector3((_s.Length - 1) * -10, 0);
    }
    /// <summary>
    /// The score shown so far, kept between MoveScore runs so a restarted count-up begins where the
    /// last one stopped.
    /// </summary>
    int _current = 0;
    IEnumerator MoveScore ()
    {
        // m_isScoreUp stays true when ShowScoreBar stops this coroutine early, so the bar's tween
        // is played forward once per burst of scores and reversed only when a run finishes.
        if (m_isScoreUp == false)
        {
            m_isScoreUp = true;
            this.m_ProgressBar_Score.GetComponent<UIPlayTween>().Play(true);
        }

        int startScore = _current;
        var nowTime = 0f;
        var maxTime = 1f;
        var loopBreak = false;
        while (loopBreak == false)
        {
            nowTime += Time.deltaTime;
            if (nowTime > maxTime)
            {
                nowTime = maxTime;
                loopBreak = true;
            }

            // Interpolates over one second of scaled time from the shown score to m_score. For
            // example, from 200 to 500 at 0.5 seconds the label shows 350.
            float lerpValue = Mathf.Lerp(startScore, m_score, (nowTime / maxTime));
            _current = (int)lerpValue;
            m_Label_NowScore.text = _current.ToString();
            m_ProgressBar_Score.value = (lerpValue / (float)m_GOAL_SCORE);

            yield return null;
        }

        // Snaps the label and bar to the exact total, since the last frame's lerp value was
        // truncated.
        m_isScoreUp = false;
        _current = m_score;
        this.m_ProgressBar_Score.GetComponent<UIPlayTween>().Play(false);
        m_ProgressBar_Score.value = (float)m_score / (float)m_GOAL_SCORE;
        m_Label_NowScore.text = m_score.ToString();
    }

    /// <summary>
    /// Time attack has no move limit, so this returns at once in that mode.
    /// </summary>
    public void Subtract_SwichCount ()
    {
        if (m_GAME_TYPE == GAME_TYPE.TIMEATTACK)
        {
            return;
        }

        m_SWICH_COUNT = (m_SWICH_COUNT - 1) > 0 ? (m_SWICH_COUNT - 1) : 0 ;
        m_Label_SwichCount.text = m_SWICH_COUNT.ToString ();

        // In SWICHING the request delay counts moves, and a request appears only if at least 3
        // moves remain.
        if (m_request_wait > 0 && m_Request.activeSelf == false)
        {
            m_request_wait -= 1;
        }

        if (m_request_wait <= 0 && m_Request.activeSelf == false && m_SWICH_COUNT >= 3)
        {
            ShowRequest();
        }

        // At exactly 5 moves left, the counter tweens start ping-ponging and the red frame turns
        // on. Above 5 each move only pulses the counter briefly through TweenSwich, and below 5
        // the ping-pong simply continues.
        if (m_SWICH_COUNT == 5)
        {
            foreach (var item in m_Label_SwichCount.parent.GetComponentsInChildren<UITweener>())
            {
                item.style = UITweener.Style.PingPong;
                item.duration = 0.7f;
                item.PlayForward();
                item.enabled = true;
            }

            m_Frame_Red.enabled = true;
            // 카운트 팅팅거리는 모션 + 빨간색쪽 프레임
        }
        else if (m_SWICH_COUNT > 5)
        {
            StartCoroutine(TweenSwich());
        }
    }

    /// <summary>
    /// Plays the counter's tween forward, then reverses it after 0.3 scaled seconds.
    /// </summary>
    IEnumerator TweenSwich()
    {
        UIPlayTween tween = m_Label_SwichCount.parent.GetComponent<UIPlayTween>();
        tween.Play(true);
        yield return new WaitForSeconds(0.3f);
        tween.Play(false);
    }

    /// <summary>
    /// Turning on the dark frame sets m_isPlayingDark, which pauses the time-attack countdown
    /// through CheckWaitEffect.
    /// </summary>
    public void SetFrameDark(bool isEnable)
    {
        m_isPlayingDark = isEnable;

        // When the frame is already on, this only resets the 2-second timeout so it stays longer.
        if (isEnable == true && m_Frame_Dark.enabled == true)
        {
            m_Darktimer = 0;
            return;
        }

        if(isEnable == true)
        {
            this.m_Frame_Dark.duration = 0.5f;
            this.m_Frame_Dark.PlayForward();
        }
        else
        {
            m_Darktimer = 0;
            this.m_Frame_Dark.duration = 0.2f;
            this.m_Frame_Dark.PlayReverse();
        }
        
        // Resetting before enabling makes the tween start fresh in the chosen direction: 0.5
        // seconds forward to show it, 0.2 seconds in reverse to hide it.
        this.m_Frame_Dark.ResetToBeginning();
        this.m_Frame_Dark.enabled = true;
    }
    
    public void PlaySkeletonAni()
    {
        this.m_Object_Planet.SetCharAnimation(new string[] { "jump", "jump" }, false);
    }

    /// <summary>
    /// Only one sparkle effect plays at a time; other pools may overlap freely.
    /// </summary>
    public void CreateParticleSystem(Pool_Manager _pool)
    {
        if (_pool == m_Effect_Sparkle && m_isPlayingSparkle == true)
        {
            return;
        }

        StartCoroutine(CreateParticle(_pool));
    }

    /// <summary>
    /// Takes a particle object from the pool, waits until its ParticleSystem stops playing, then
    /// returns it to the same pool and clears the sparkle flag.
    /// </summary>
    IEnumerator CreateParticle(Pool_Manager _pool)
    {
        if (_pool == m_Effect_Sparkle)
        {
            m_isPlayingSparkle = true;
        }

        ParticleSystem particle = _pool.Get(null).GetComponent<ParticleSystem>();

        while (particle.isPlaying)
        {
            yield return null;
        }

        if (_pool == m_Effect_Sparkle)
        {
            m_isPlayingSparkle = false;
        }

        _pool.Push(particle.gameObject);
    }

    /// <summary>
    /// Setting Time.timeScale to 0 freezes deltaTime-based timers and scaled waits. Registering the
    /// popup lets IsEnablePOPUP see it.
    /// </summary>
    public void OnClicked_Pause_POPUP()
    {
        Time.timeScale = 0f;
        m_POPUP_Pause.SetActive(true);
        m_POPUP_Pause.GetComponent<UIPlayTween>().Play(true);
        SetPOPUP("pause", m_POPUP_Pause);
    }

    /// <summary>
    /// Time.timeScale must be 1 before the coroutine starts, or WaitForSeconds(0.4f) would never
    /// end while paused.
    /// </summary>
    public void Disable_POPUP(GameObject _panel)
    {
        Time.timeScale = 1f;
        StartCoroutine(Wait_Disable_POPUP(_panel));
    }

    /// <summary>
    /// Plays the closing tween, waits for it, then hides the panel.
    /// </summary>
    IEnumerator Wait_Disable_POPUP(GameObject _panel)
    {
        _panel.GetComponent<UIPlayTween>().Play(false);
        yield return new WaitForSeconds(0.4f);
        _panel.SetActive(false);
        // The confirm-exit popup closed over the pause popup: the game stays paused, unless it is
        // leaving the scene.
        if (m_POPUP_Pause.activeSelf && !Global_Manager.m_IsSceneChange) Time.timeScale = 0f;
    }

    /// <summary>
    /// On a second or later failure, the popup is resized and rearranged, with child 1 hidden; the
    /// first showing keeps the default layout and sets isRetry.
    /// </summary>
    public void Show_Fail_POPUP()
    {
        if(isRetry == true)
        {
            m_POPUP_Fail.GetComponent<UISprite>().MakePixelPerfect();
            m_POPUP_Fail.transform.GetChild(0).transform.localPosition = new Vector3(0, 172f);
            m_POPUP_Fail.transform.GetChild(1).gameObject.SetActive(false);
            m_POPUP_Fail.transform.GetChild(2).transform.localPosition = new Vector3(0, 30f);
            m_POPUP_Fail.transform.GetChild(3).transform.localPosition = new Vector3(0, -90f);
        }
        isRetry = true;
        m_POPUP_Fail.SetActive(true);
        SetPOPUP("fail", m_POPUP_Fail);
    }

    /// <summary>
    /// Resumes after a failure: it brings back a request hidden by the result screen, clears the
    /// result text and resets the character's idle animations.
    /// </summary>
    public void Continue()
    {
        if (is_requestOn)
        {
            is_requestOn = false;
            m_Request.SetActive(true);
        }
        // Setting 6 and then subtracting one leaves 5 moves, and reaching exactly 5 replays the
        // warning tweens and red frame. In time attack Subtract_SwichCount returns at once, so
        // only m_SWICH_COUNT changes.
        this.m_SWICH_COUNT = 6;
        Subtract_SwichCount();
        this.m_Font_Result.gameObject.SetActive(false);
        this.m_Font_Result.GetChild(0).gameObject.SetActive(false);
        this.m_Font_Result.GetChild(1).gameObject.SetActive(false);
        this.m_Object_Planet.SetCharAnimation(new string[] { "idle_2", "idle" }, true);
    }

    /// <summary>
    /// Shows a loading popup during the rewarded ad. On success the game continues, the engine goes
    /// back to PLAYING_READY and the fail popup closes; on failure an OK popup is shown. The
    /// loading popup is destroyed in both cases.
    /// </summary>
    public void Button_AD_Clicked()
    {
        GameObject _loading = STM.I.PopupLoading(this.transform);

        StartCoroutine(RewardAd.ProcessShow(res =>
        {
            if (res.IsSuccess == true)
            {
                Destroy(_loading);

                this.Continue();
                this.m_engine.SetState(MatchPuzzle_engine.UI_STATE.PLAYING_READY);
                this.m_POPUP_Fail.SetActive(false);
            }
            else
            {
                Destroy(_loading);

                STM.I.PopupOk(this, this.transform, STM.I.Trans("안내"), STM.I.Trans("실패"), null, null);
            }
        }, ""));
    }

    /// <summary>
    /// Restores Time.timeScale to 1 before leaving the scene, after any interstitial ad from
    /// Wait_ChangeScene.
    /// </summary>
    public void Button_Exit_Clicked()
    {
        StartCoroutine(Wait_ChangeScene(() =>
        {
            Time.timeScale = 1;
            this.ChangeScene("LobbyScene", new List<string>() { "bgm_puzzle" });
        }));
    }

    /// <summary>
    /// Opens the confirm-exit popup over the pause popup and registers it.
    /// </summary>
    public void Button_Puase_Exit_Clicked()
    {
        m_POPUP_Pause_Out.SetActive(true);
        m_POPUP_Pause_Out.GetComponent<UIPlayTween>().Play(true);
        SetPOPUP("pause_out", m_POPUP_Pause_Out);
    }

    /// <summary>
    /// Closing the confirm-exit popup restores Time.timeScale before the scene change; the existing
    /// comment in Wait_Disable_POPUP covers why pause is not reapplied.
    /// </summary>
    public void Button_Pause_OK_Clicked()
    {
        StartCoroutine(Wait_ChangeScene(() =>
        {
            Disable_POPUP(m_POPUP_Pause_Out);
            this.ChangeScene("LobbyScene", new List<string>() { "bgm_puzzle" });
        }));
    }

    /// <summary>
    /// Shows an interstitial ad once the stage-entry count reaches
    /// Global_Manager.m_FullAd_StageCount, resetting and saving the count first. For example, with
    /// a limit of 3, the third stage entry triggers an ad on exit. _action runs after the ad
    /// finishes, or right away when no ad is due.
    /// </summary>
    IEnumerator Wait_ChangeScene(System.Action _action)
    {
        if (Global_Manager.m_FullAd_StageCount <= Singleton<Match3_Manager>.I.AD_COUNT)
        {
            Debug.Log("전면광고 시작");
            Singleton<Match3_Manager>.I.AD_COUNT = 0;
            Net_ST.I.SAVETEXT("ad_count", Singleton<Match3_Manager>.I.AD_COUNT.ToString());
            yield return StartCoroutine(InterstitialAd.ProcessShow("전면광고", b =>
            {
                Debug.Log("전면광고 끝");
            }));
        }
        _action();
    }

    /// <summary>
    /// Looks up the guide's sprite prefix by planet_tree in GuideSpriteName, which needs that key
    /// to exist, and applies it to the sprite animation at child 1 of child 1.
    /// </summary>
    public void ShowGuidePopup(string planet_tree)
    {
        m_POPUP_Guide.SetActive(true);
        SetPOPUP("guide", m_POPUP_Guide);

        UISpriteAnimation ani = m_POPUP_Guide.transform.GetChild(1).GetChild(1).GetComponent<UISpriteAnimation>();
        ani.namePrefix = Global_Manager.m_Guide_Info.GuideSpriteName[planet_tree];

        StartCoroutine(GuideAnimation(ani));
    }

    /// <summary>
    /// Replays the guide animation with a 0.2-second gap for as long as the guide popup stays
    /// active.
    /// </summary>
    IEnumerator GuideAnimation(UISpriteAnimation ani)
    {
        while (m_POPUP_Guide != null && m_POPUP_Guide.activeSelf == true)
        {
            while (ani.isPlaying)
            {
                yield return null;
            }
            yield return new WaitForSeconds(0.2f);
            ani.ResetToBeginning();
            ani.Play();
        }
    }

    /// <summary>
    /// Does nothing offline; otherwise asks the player, through STM's yes/no popup, whether to
    /// watch an ad for the bottle reward.
    /// </summary>
    public void OnBottleClicked()
    {
        if (Net_ST.I.IsConnect() == false)
        {
            return;
        }

        STM.I.PopupYesNo(this
            , m_Panel_POPUP
            , STM.I.Trans("유리병 편지")
            , STM.I.Trans("신비한 느낌의 편지, 읽어 볼 까?")
            , _text2: STM.I.Trans("( 짧은 광고 시청 후 보상을 받을 수 있습니다 )"), "CallBack", "편지읽기");
    }

    /// <summary>
    /// Checks connectivity again, because the player may have gone offline while the yes/no popup
    /// was open.
    /// </summary>
    protected void Show_BottleAD()
    {
        if (Net_ST.I.IsConnect() == false)
        {
            STM.I.PopupOk(this
                , m_Panel_POPUP
                , "네트워크 연결"
                , "네트워크 연결에 실패했습니다.", null, null);
            return;
        }

        StartCoroutine(RewardAd.ProcessShow(res =>
        {
            if (res.IsSuccess == true)
            {
                // Stores a tick value 5 minutes ahead under LAST_BOTTLE_TIME after a successful
                // ad.
                long lastTick = System.DateTime.Now.AddMinutes(5).Ticks;
                Net_ST.I.SAVETEXT("LAST_BOTTLE_TIME", lastTick.ToString());

                // Picks a BottleResult entry by weight: each Key is a share out of 100, subtracted
                // from the roll until the roll is smaller. For example, weights 50, 30, 20 and a
                // roll of 65 give 65 → 15 → index 1.
                int num = Random.Range(0, 100);
                int listIndex = 0;
                for (listIndex = 0; listIndex < SceneMain.BottleResult.Count; listIndex++)
                {
                    if (num < SceneMain.BottleResult[listIndex].Key)
                    {
                        break;
                    }

                    num -= SceneMain.BottleResult[listIndex].Key;
                }

                // Adds the chosen item's amount to its stored total by loading, adding and saving
                // in order, and the result popup opens only after the save completes.
                Dictionary<string, string> loadData = new Dictionary<string, string>();
                loadData.Add(ScriptPopupShopLite.ShopItemTypeToString(SceneMain.BottleResult[listIndex].Value.Key), "0");

                StartCoroutine(Net_ST.I.OFF_Load(loadData, () =>
                {
                    int amount = string.IsNullOrEmpty(loadData[ScriptPopupShopLite.ShopItemTypeToString(SceneMain.BottleResult[listIndex].Value.Key)])
                            ? 0
                            : int.Parse(loadData[ScriptPopupShopLite.ShopItemTypeToString(SceneMain.BottleResult[listIndex].Value.Key)]);
                    amount += SceneMain.BottleResult[listIndex].Value.Value;

                    Dictionary<string, string> saveData = new Dictionary<string, string>();
                    saveData.Add(ScriptPopupShopLite.ShopItemTypeToString(SceneMain.BottleResult[listIndex].Value.Key), amount.ToString());

                    StartCoroutine(Net_ST.I.OFF_Save(saveData, () => {

                        STM.I.PopupOk(this
                            , m_Panel_POPUP
                            , STM.I.Trans("안내")
                            , SceneMain.BottleResult[listIndex].Value.Key, SceneMain.BottleResult[listIndex].Value.Value, null);
                    }));
                }));
            }
            else
            {
                STM.I.PopupOk(this
                    , m_Panel_POPUP
                    , STM.I.Trans("안내")
                    , STM.I.Trans("실패"), null, null);
            }
        }, ""));
    }
}
