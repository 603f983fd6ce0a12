/*
 * Runs the lobby scene of a planet match-3 game. A UI_STATE machine moves from the policy and
 * login checks (social login, guest login or quick join) through loading saved player data and a
 * first-run intro, then through the notice, other-game and attendance checks, and ends at
 * READY_TOUCH, where lobby input is accepted. SetState does each state's entry work and often
 * chains to the next. Update polls the current state only when no popup other than the eye-catch
 * sits under m_PopupParent. Popup answers reach CallBack as tag strings, and server replies reach
 * Event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Lobby controller reached as a singleton through I. Its public fields are wired in the scene, and
/// Awake loads the popup prefabs it instantiates later through Make_Popup.
/// </summary>
public class SceneMain : Singleton<SceneMain> {
    /// <summary>
    /// The numeric order matters. Check_Online treats the values strictly between CHECK_POLICY and
    /// LOAD_PLAYERINFO as login states. Update plays lobby music from CHECK_NOTICE upward except in
    /// PLAY_GAME. A new state therefore changes behaviour according to where it is inserted.
    /// </summary>
    public enum UI_STATE {
        CREATED = 0,
        CHECK_POLICY = 1,
        CHECK_LOGIN_SOCIAL = 2, // 소셜ID가 있는지 체크한다
        CHECK_JOIN = 3, // 이번 실행에 조인을한다 CHECK_LOGIN_SOCIAL 에서 만약 소셜id가 존재하지 않으면
        CHECK_LOGIN = 4, // 게스트ID로 로그인을 한다 이번 실행에서 소셜로그인을 하지 않는다.
        CHECK_SOCIAL = 5, // 최초의 게스트 계정으로가입시켜 플레이를 하다가 이후 소셜계정 정보를 저장해두고, 해당부분의 조건물을 실행한다
        LOAD_PLAYERINFO = 6, // 서버로 부터 다시 유저정보를 받아온다.
        PLAY_INTRO = 7, //시놉시스(인트로) 재생 중
        CHECK_NOTICE = 8,
        CHECK_OTHRTGAME = 9,
        CHECK_ATTENDANCE = 10,
        READY_TOUCH = 11,
        PLAY_GAME = 12
    }

    /// <summary>
    /// Picks which link Click_Media opens next. NONE holds only until the first call, which chooses
    /// one of the other two at random.
    /// </summary>
    public enum TYPE_MEDIA {
        NONE = 0,
        FACEBOOK = 1,
        YOUTUBE = 2
    }

    /// <summary>
    /// Weighted reward table for the bottle letter. Each Key is a weight, and each Value is an item
    /// type with an amount. The weights add to 100, matching the 0 to 99 roll in Show_BottleAD, so
    /// each weight reads as a percent chance. If the weights summed to less than 100, the clamp
    /// there would give the remainder to the last entry. Entries past a running total of 100 could
    /// never be drawn.
    /// </summary>
    public static List<KeyValuePair<int, KeyValuePair<ShopItemType, int>>> BottleResult = new List<KeyValuePair<int, KeyValuePair<ShopItemType, int>>> {
        new KeyValuePair<int, KeyValuePair<ShopItemType, int>>(12, new KeyValuePair<ShopItemType, int>(ShopItemType.Shuffle, 1)),
        new KeyValuePair<int, KeyValuePair<ShopItemType, int>>(07, new KeyValuePair<ShopItemType, int>(ShopItemType.Shuffle, 2)),
        new KeyValuePair<int, KeyValuePair<ShopItemType, int>>(02, new KeyValuePair<ShopItemType, int>(ShopItemType.Shuffle, 3)),

        new KeyValuePair<int, KeyValuePair<ShopItemType, int>>(12, new KeyValuePair<ShopItemType, int>(ShopItemType.Hammer, 1)),
        new KeyValuePair<int, KeyValuePair<ShopItemType, int>>(07, new KeyValuePair<ShopItemType, int>(ShopItemType.Hammer, 2)),
        new KeyValuePair<int, KeyValuePair<ShopItemType, int>>(02, new KeyValuePair<ShopItemType, int>(ShopItemType.Hammer, 3)),

        new KeyValuePair<int, KeyValuePair<ShopItemType, int>>(12, new KeyValuePair<ShopItemType, int>(ShopItemType.Star, 20)),
        new KeyValuePair<int, KeyValuePair<ShopItemType, int>>(16, new KeyValuePair<ShopItemType, int>(ShopItemType.Star, 30)),
        new KeyValuePair<int, KeyValuePair<ShopItemType, int>>(10, new KeyValuePair<ShopItemType, int>(ShopItemType.Star, 50)),

        new KeyValuePair<int, KeyValuePair<ShopItemType, int>>(20, new KeyValuePair<ShopItemType, int>(ShopItemType.Heart, 1)),
    };

    /// <summary>
    /// Current lobby state, normally changed through SetState so that entry work runs. GameStart
    /// and the ad callback in Show_BottleAD assign it directly and skip that work.
    /// </summary>
    public                 UI_STATE       m_UI_SATATE;
    public                 TYPE_MEDIA     m_MEDIA;
    /// <summary>
    /// Parent of every lobby popup. Its child count is the gate Update uses to pause the state
    /// machine, and it is also the base for the panel depth in Make_Popup.
    /// </summary>
    public                 Transform      m_PopupParent;
    public                 FbNativeAdCoverNgui FbNativeAdCover;
    [Header("뒷배경")]
    public                 UITexture      m_Background_Space;
    public                 UITexture      m_Background_Gradation;
    /// <summary>
    /// Colours blended by scroll position in Update. They are indexed by planet index modulo the
    /// list length, so each list needs at least one entry or the modulo throws.
    /// </summary>
    public                 List<Color>    m_Background_Space_Color;
    public                 List<Color>    m_Background_Gradation_Color;
    [Header("행성스크롤뷰")]
    public                 Lobby_PlanetScroll m_Scroll_Planet;
    public                 Transform      m_Group_Planets;
    public                 GameObject     m_Group_Others;
    [Header("우주오브젝트")]
    public                 GameObject     m_SpaceObj_Parent;
	public                 GameObject     m_UIObj_Parent;
    /// <summary>
    /// The local y positions of these two transforms bound the vertical range passed to InitBottle.
    /// </summary>
    public                 Transform      bottleMinY, bottleMaxY;
	/// <summary>
	/// Same role as the bottle bounds, for the TV object.
	/// </summary>
	public                 Transform      tvMinY, tvMaxY;
    [Header("상단")]
    public                 Transform      m_Heart_Icon;
    public                 UILabel        m_Heart_Count;
    public                 UILabel        m_Heart_Time;
    public                 UILabel        m_Star_Count;
    public                 GameObject     m_InfiniteModeBtnObj;
    [Header("하단")]
    public                 Transform      m_Page_Parent;
    public                 UILabel        m_Planet_Name;
    public                 GameObject     m_Left_Arrow;
    public                 GameObject     m_Right_Arrow;
    public                 Transform      m_Game_Start_Button;
    [Header("Prefabs")]
    public                 GameObject     m_Object_Planet_Prefab;
    public                 GameObject     m_Object_Page;
    public                 GameObject     m_Object_FlyingHeart_Prefab;
    public                 GameObject     m_Object_GameStartAni_Prefab;
	public                 GameObject     m_Object_Comet;
	/// <summary>
	/// Seconds between comets spawned by MakeCometLoop. Each comet is destroyed 5 seconds after it
	/// appears.
	/// </summary>
	public                 float          m_Comet_Create_Time = 10f;
	[Header("Global")]
	public                 UnityEngine.Shader m_Pet_Slot_Spine_Fill_Shader;

    /// <summary>
    /// Static shortcut that reads the shader through the singleton instance I, so it only works
    /// while the lobby instance is alive.
    /// </summary>
    public static          UnityEngine.Shader SpineFillShader
    {
        get { return I.m_Pet_Slot_Spine_Fill_Shader; }
    }

    /// <summary>
    /// Created in Start and kept paused until the intro step in LOAD_PLAYERINFO finishes. Update's
    /// popup gate does not count it as blocking.
    /// </summary>
    protected ScriptPopupEyeCatch eyeCatch;

	/// <summary>
	/// Created lazily by Update on the first connected frame. Afterwards it is toggled with the
	/// connection and hidden while the planet view scrolls.
	/// </summary>
	protected              Object_Bottle  m_Bottle_Obj;
	protected              Object_TV      m_TV_Obj;
    /// <summary>
    /// Set once player data has loaded and AfterInit has run. Update clears it on the next frame
    /// and starts PlanetGrow if there are game results to show.
    /// </summary>
    protected              bool           initComplete = false;
    /// <summary>
    /// Last seen IsScrolling value, so bottle and TV visibility changes only when scrolling starts
    /// or stops, not on every frame.
    /// </summary>
    protected              bool           lastScrolling = false;

    /// <summary>
    /// Child index of the selected planet, or -1 for none. Because it is static, it survives
    /// reloading this scene, and m_Scroll_Planet.Init reopens the lobby on the same planet after a
    /// game.
    /// </summary>
    protected static int m_Selected_Planet_Index = -1;

    protected GameObject m_PopupAttendance;
    protected GameObject m_PopupShop;
    protected GameObject m_PopupRanking;
    protected GameObject m_PopupBigBanner;
    protected GameObject m_PopupOption;
    protected GameObject m_PopupPolicy;
    protected GameObject m_PopupFiveStar;
    protected GameObject m_PopupSocial;
    protected GameObject m_PopupPetList;
	protected GameObject m_PopupIntro;

    /// <summary>
    /// Persisted flag stored as the text "1" or "0" through Net_ST. Any stored text other than "1"
    /// reads as false.
    /// </summary>
    private static      bool introShow
    {
        get { return Net_ST.I.LOADTEXT("Already_Intro_Showed", "0") == "1"; }
        set { Net_ST.I.SAVETEXT("Already_Intro_Showed", value ? "1" : "0"); }
    }

    private void Awake()
    {
        base.Awake();

        // Each prefab is loaded once here and instantiated later. Resources.Load returns null for
        // a wrong path, so the failure would appear only when that popup is opened.
        m_PopupAttendance = Resources.Load<GameObject>("Prefabs/Ui_Popup/PopupAttendance");
        m_PopupShop = Resources.Load<GameObject>("Prefabs/Ui_Popup/PopupShopLite");
        m_PopupRanking = Resources.Load<GameObject>("Prefabs/Ui_Popup/PopupRanking");
        m_PopupBigBanner = Resources.Load<GameObject>("Prefabs/Ui_Popup/PopupBigBanner");
        m_PopupOption = Resources.Load<GameObject>("Prefabs/Ui_Popup/PopupOption");
        m_PopupPolicy = Resources.Load<GameObject>("Prefabs/Ui_Popup/PopupPolicy");
        m_PopupFiveStar = Resources.Load<GameObject>("Prefabs/Ui_Popup/PopupFiveStar");
        m_PopupSocial = Resources.Load<GameObject>("Prefabs/Ui_Popup/PopupSocial");

        m_PopupPetList = Resources.Load<GameObject>("Prefabs/Lobby/PopupPetList");
		m_PopupIntro = Resources.Load<GameObject>("Prefabs/Lobby/PopupSynopsis");
    }

    private void Start()
	{
        // Order matters here. Global services start before the network connects and registers this
        // scene for alerts. The policy view state is reset, and the state is set to CREATED so
        // that the first unblocked Update moves on to CHECK_POLICY.
        G.Init();
        Net_ST.I.Connect(true, this);
        Net_ST.I.Regist_AlertForm(this);
        STD.I.m_isView_MainPolicy = VIEW_STATE.NONE;
        m_UI_SATATE = UI_STATE.CREATED;

        // The eye-catch is paused now. The show_synopsis_ delegate in LOAD_PLAYERINFO resumes it.
        eyeCatch = STM.I.PopupEyecatch(m_PopupParent, false).GetComponent<ScriptPopupEyeCatch>();
        eyeCatch.SetPause(true);

        // With m_MEDIA still NONE, this call only picks the first link at random. No URL is opened
        // at startup.
        Click_Media();
        G.Ads.BannerAd.Start();

        // Planets and page dots are both built from m_Planet_Res in its enumeration order. This
        // keeps child index, page dot index and resource position the same number everywhere.
        CreatePlanetObjList();

		// Comet spawning runs for as long as this object lives.
		StartCoroutine(MakeCometLoop());

        CreatePlanetListUI();
	}

    /// <summary>
    /// Runs after saved player data arrives. Each planet is re-initialised with its own id and
    /// current child index, the view scrolls to the right planet, and OnCenterEvent is called
    /// directly so the selection, name and page dot match the new position.
    /// </summary>
    protected void AfterInit()
    {
        for (int i = 0, iLen = m_Group_Planets.childCount; i < iLen; i++)
        {
            var planetObj = m_Group_Planets.GetChild(i).GetComponent<Object_Planet>();
            planetObj.Init(planetObj.m_ID, i);
        }

        // A stage selected before entering a game brings the view back to that stage's planet.
        if (Global_Manager.m_Select_Stage != null)
        {
            m_Scroll_Planet.ScrollAt(Global_Manager.m_Select_Stage.m_Planet_Num);
        }
        else
        {
            // Picks the highest open planet id. Example: open ids 1, 2 and 3 with five planet
            // children stay 3 after the clamp, and the child named "3" is scrolled to. If no
            // planet is open, Max throws on the empty sequence.
            int maxPlanetId = Global_Manager.m_Player_Info.planetInfo.Where(item => item.Value.isOpen).Select(item => item.Key).Max();
	        maxPlanetId = Mathf.Clamp(maxPlanetId, 0, m_Group_Planets.childCount);
            m_Scroll_Planet.ScrollAt(m_Group_Planets.FindChild(maxPlanetId.ToString()).GetSiblingIndex());
        }

        OnCenterEvent();
    }

    /// <summary>
    /// Adds the bottle under m_UIObj_Parent only when none exists yet, so Update can call this
    /// every connected frame. Clicks on the bottle go to OnBottleClicked.
    /// </summary>
    protected void CreateBottleObj()
    {
        if (m_Bottle_Obj == null)
        {
	        m_Bottle_Obj = NGUITools.AddChild(m_UIObj_Parent, Resources.Load<GameObject>("Prefabs/Lobby/Object_Bottle")).GetComponent<Object_Bottle>();
	  		m_Bottle_Obj.InitBottle(bottleMinY.localPosition.y, bottleMaxY.localPosition.y, _waitTime: 5f, clickCallback: OnBottleClicked);
			m_Bottle_Obj.SetShow(true);
		}
    }

    /// <summary>
    /// Same lazy creation as the bottle, with a 2.5 second wait and no click callback.
    /// </summary>
    protected void CreateTVObj()
    {
        if (m_TV_Obj == null)
        {
	        m_TV_Obj = NGUITools.AddChild(m_UIObj_Parent, Resources.Load<GameObject>("Prefabs/Lobby/Object_TV")).GetComponent<Object_TV>();
	  		m_TV_Obj.InitTV(tvMinY.localPosition.y, tvMaxY.localPosition.y, _waitTime: 2.5f);
			m_TV_Obj.SetShow(true);
		}
    }

    /// <summary>
    /// Rebuilds the planet objects from scratch. One child is added per resource entry, and its
    /// list position is passed as the index. The scroll view is then initialised with the
    /// remembered selection.
    /// </summary>
    protected void CreatePlanetObjList()
    {
        NGUITools.DestroyChildren(m_Group_Planets);

        var list = Global_Manager.m_Planet_Res.Values.ToList();
        for (int i = 0; i < list.Count; i++)
        {
            var planetObj = NGUITools.AddChild(m_Group_Planets.gameObject, m_Object_Planet_Prefab);
            planetObj.GetComponent<Object_Planet>().Init(list[i].index, i);
        }

        m_Scroll_Planet.Init(m_Selected_Planet_Index);
    }

    /// <summary>
    /// Rebuilds one page dot per planet and lays them out with the UIGrid. The arrow states set
    /// here are overwritten by Update each frame from the scroll index.
    /// </summary>
    protected void CreatePlanetListUI()
    {
        m_Left_Arrow.SetActive(false);
        m_Right_Arrow.SetActive(true);

        NGUITools.DestroyChildren(m_Page_Parent);
        for (int i = 0; i < Global_Manager.m_Planet_Res.Count; i++)
        {
            NGUITools.AddChild(m_Page_Parent.gameObject, m_Object_Page);
        }
        m_Page_Parent.GetComponent<UIGrid>().Reposition();
    }

    /// <summary>
    /// Handles a new centred planet. It deselects the previous one, selects the centred one, shows
    /// its translated name, refreshes its pet slots, records its index and highlights its page dot.
    /// The name is taken by position with ElementAt, so it depends on m_Planet_Res enumeration
    /// order matching child order.
    /// </summary>
    public void OnCenterEvent()
    {
        if (m_Selected_Planet_Index != -1) 
		{
			m_Group_Planets.GetChild(m_Selected_Planet_Index).GetComponent<Object_Planet>().SetSelectedPlanet(false);
		}

        var centerTarget = m_Group_Planets.GetChild(m_Scroll_Planet.scrollIndex).GetComponent<Object_Planet>();

        m_Planet_Name.text = STM.I.Trans(Global_Manager.m_Planet_Res.ElementAt(m_Scroll_Planet.scrollIndex).Value.planetName);
        centerTarget.SetSelectedPlanet(true);
        centerTarget.RefreshPetSlot();

        m_Selected_Planet_Index = m_Scroll_Planet.scrollIndex;

        for (int i = 0; i < m_Page_Parent.childCount; i++)
        {
            m_Page_Parent.GetChild(i).GetComponent<UISprite>().spriteName = "icon_page_2";
        }
        m_Page_Parent.GetChild(m_Scroll_Planet.scrollIndex).GetComponent<UISprite>().spriteName = "icon_page_1";
    }

    /// <summary>
    /// Starts a game on the selected planet, but only in READY_TOUCH and only if the player's data
    /// marks that planet open. During a free-heart period the game starts at no cost. Otherwise a
    /// heart is required, and the heart count minus one is saved before the game starts. With no
    /// hearts, a yes/no popup offers a rewarded ad; its answer tag 광고시청후입장 is handled in CallBack.
    /// </summary>
    public void OnGameStartButtonClicked()
    {
        if (m_UI_SATATE != UI_STATE.READY_TOUCH)
            return;

        if (m_Selected_Planet_Index != -1)
        {
			var centerTarget = m_Group_Planets.GetChild(m_Selected_Planet_Index).GetComponent<Object_Planet>();
			
			// ContainsKey is checked first because a planet with no entry in the player's data
			// cannot be indexed.
			if (Global_Manager.m_Player_Info.planetInfo.ContainsKey(centerTarget.m_ID) && Global_Manager.m_Player_Info.planetInfo[centerTarget.m_ID].isOpen)
			{
                if (Singleton<CheckHeartFree>.I.isFree || Net_ST.I.INVEN_HEART > 0)
                {
                    if (!Singleton<CheckHeartFree>.I.isFree)
                    {
                        // Tells the match-3 side whether this run was paid for with a heart or
                        // started free.
                        Match3_Manager.isHeartFreeStart = false;

                        var saveData = new Dictionary<string, string>();

                        // 하트 차감후 서버저장
                        saveData.Add(ScriptPopupShopLite.ShopItemTypeToString(ShopItemType.Heart), (Net_ST.I.INVEN_HEART - 1).ToString());
                        // The save is started but not awaited, so GameStart runs straight away.
                        StartCoroutine(Net_ST.I.OFF_Save(saveData));
                    }
                    else
                    {
                        Match3_Manager.isHeartFreeStart = true;
                    }
                    
                    GameStart(centerTarget.m_ID);
                }
                else
                {
                    STM.I.PopupYesNo(this, m_PopupParent, STM.I.Trans("하트 부족"), STM.I.Trans("동영상 광고 보고 무료입장"),
                        STM.I.Trans("( 짧은 광고 시청 후 보상을 받을 수 있습니다 )"), "CallBack", "광고시청후입장", null, null);
                }
			}
        }
    }

    /// <summary>
    /// Switches to PLAY_GAME first. This blocks further lobby input, and it also stops Update's
    /// lobby music check. It then picks a stage and runs the start sequence.
    /// </summary>
    protected void GameStart(int planetId)
    {
        m_UI_SATATE = UI_STATE.PLAY_GAME;

        int planetProgress;
        int plantLevel = 1;

        // The plant level comes from the accumulated exp. The stage is picked at random among
        // stages of this planet whose tree level matches. If no stage matches, indexing the empty
        // list throws.
        Global_Manager.m_Planet_Res[planetId].CalcPlanetProgress(Global_Manager.m_Player_Info.planetInfo[planetId].planetFullExp, out planetProgress, out plantLevel);

        var currentStageList = Global_Manager.m_STAGE_Dictionary.Values.Where(item => item.m_Planet_Num == planetId && item.m_Tree_Num == plantLevel);
        // Random.Range with int arguments excludes its upper bound, so with three matching stages
        // randIdx is 0, 1 or 2.
        var randIdx = UnityEngine.Random.Range(0, currentStageList.Count());
        var selectedStageId = currentStageList.ToList()[randIdx].m_ID;
        
        Debug.Log(string.Format("Start Stage : id = {0} / plant = {1} / randIdx = {2} / so = {3}", planetId, plantLevel, randIdx, selectedStageId));

        StartCoroutine(StartGameAnimation(selectedStageId, planetId));
    }

	/// <summary>
	/// Tapping any planet other than the selected one scrolls to it over 0.33 seconds. Tapping the
	/// selected one, or tapping outside READY_TOUCH, does nothing.
	/// </summary>
	public void OnPlanetClicked(int planetId, int planetIdx)
	{
		if (m_UI_SATATE != UI_STATE.READY_TOUCH)
            return;

        if (planetIdx != m_Selected_Planet_Index)
		{
			m_Scroll_Planet.ScrollAt(planetIdx, 0.33f);
		}
	}

    /// <summary>
    /// Plays the start sequence and hands off to the game. It locks scrolling, hides the bottle and
    /// TV, flies a heart from the heart icon to the start button over 0.8 seconds, adds the start
    /// overlay, pulls the camera back, and then calls SetGame with the stage, this scene and the
    /// lobby music name.
    /// </summary>
    IEnumerator StartGameAnimation(string stageId, int planetId)
    {
        m_Scroll_Planet.enabled = false;

		if (m_Bottle_Obj != null) m_Bottle_Obj.SetShow(false);
		if (m_TV_Obj != null) m_TV_Obj.SetShow(false);
        
        var heartObj = NGUITools.AddChild(m_PopupParent.gameObject, m_Object_FlyingHeart_Prefab).GetComponent<Object_FlyingHeart>();
        yield return heartObj.FlyHeart(m_Heart_Icon.position, m_Game_Start_Button.position, 0.8f);

        NGUITools.AddChild(m_PopupParent.gameObject, m_Object_GameStartAni_Prefab).GetComponent<ScriptCloseLoading>();

        #region CameraZoomOff
        var nowCamPos = m_Scroll_Planet.viewCamera.transform.localPosition;
        var targetPos = nowCamPos;
        // The camera moves 800 units along local z over about one second. The last frame can push
        // nowTime past 1, but Vector3.Lerp clamps its factor, so the camera ends exactly at
        // targetPos.
        targetPos.z += 800;

        var nowTime = 0f;
        while (nowTime < 1f)
        {
            nowTime += Time.deltaTime;
            m_Scroll_Planet.viewCamera.transform.localPosition = Vector3.Lerp(nowCamPos, targetPos, nowTime);
            yield return null;
        }
        #endregion

		Global_Manager.SetGame<SceneMain>(stageId, this, new List<string> { "bgm_lobby" });
    }

    /// <summary>
    /// Shows growth from the last game. It compares the planet's progress and plant level before
    /// the gained points (full exp minus resultPoint) with the values after them. If both match, it
    /// stops and leaves m_Result_Data set. Otherwise it locks dragging and plays the grow
    /// animation. It may then unlock the planet's reward pet and scroll on to the next planet, and
    /// finally it clears m_Result_Data so the growth is not shown again.
    /// </summary>
    IEnumerator PlanetGrow()
    {
        // Waits one frame before touching the planets, so work starts on the frame after the one
        // that started this coroutine.
        yield return null;

        var targetPlanet = m_Group_Planets.GetChild(m_Selected_Planet_Index).GetComponent<Object_Planet>();

        var currentPlanetRes = Global_Manager.m_Planet_Res[Global_Manager.m_Select_Stage.m_Planet_Num];
        int planetProgress, lastPlanetProgress;
        int plantLevel = 1, lastPlantLevel = 1;
        currentPlanetRes.CalcPlanetProgress(Global_Manager.m_Player_Info.planetInfo[Global_Manager.m_Select_Stage.m_Planet_Num].planetFullExp - Global_Manager.m_Result_Data.resultPoint, out lastPlanetProgress, out lastPlantLevel);
        currentPlanetRes.CalcPlanetProgress(Global_Manager.m_Player_Info.planetInfo[Global_Manager.m_Select_Stage.m_Planet_Num].planetFullExp, out planetProgress, out plantLevel);

        if (planetProgress == lastPlanetProgress && plantLevel == lastPlantLevel)
        {
            // 화면에 진입후 경험치 변동이 없을시
            yield break;
        }
        else
        {
            m_Scroll_Planet.IsDragUpdating = false;

            yield return targetPlanet.StartGrowAnimation(plantLevel, lastPlanetProgress, planetProgress);
            // The reward pet is granted when the plant level reaches the number of tree spine
            // stages and the planet has a pet; -1 means it has none. An entry is created if
            // missing.
            if (plantLevel >= currentPlanetRes.treeSpineNumbers.Length && currentPlanetRes.gainPetId != -1)
            {
                if (!Global_Manager.m_Player_Info.petInfo.ContainsKey(currentPlanetRes.gainPetId))
                {
                    Global_Manager.m_Player_Info.petInfo.Add(currentPlanetRes.gainPetId, new UserInfoData.PetInfo());
                }

                // A pet that is already open is left alone, so the save, popup and picture change
                // happen only on the first unlock.
                if (!Global_Manager.m_Player_Info.petInfo[currentPlanetRes.gainPetId].isOpen)
                {
                    Global_Manager.m_Player_Info.petInfo[currentPlanetRes.gainPetId].isOpen = true;
                    Global_Manager.m_Player_Info.petInfo[currentPlanetRes.gainPetId].level = 1;

                    var _data = new Dictionary<string, string>();
                    _data.Add("pet_info", Global_Manager.m_Player_Info.PetInfoToJson());
                    // The whole pet table is sent as JSON, and the result is not awaited.
                    StartCoroutine(Net_ST.I.OFF_Save(_data));

                    var freePetPopup = Make_Popup(m_PopupParent, Resources.Load<GameObject>("Prefabs/Lobby/PopupClearPetGain"));
                    freePetPopup.GetComponent<ScriptPopupClearPetGain>().InitPopup(currentPlanetRes.gainPetId);
                    
                    // Unity's overloaded null check becomes true once the popup object is
                    // destroyed, so this loop waits until the player closes it.
                    while (freePetPopup != null)
                    {
                        yield return null;
                    }

                    // 신규구매팝업을 본 후에 획득 처리되므로 정확한 그림을 보여주는 부분
                    targetPlanet.ShowHelpMeObj(false, true);
                    yield return new WaitForSeconds(0.5f);
                }
            }

            // m_IsScrollPlanetView is a one-shot request to move on to the next planet. It is
            // cleared before scrolling and is ignored while the last planet is selected.
            if (Global_Manager.m_IsScrollPlanetView && m_Selected_Planet_Index + 1 < Global_Manager.m_Planet_Res.Count)
            {
                Global_Manager.m_IsScrollPlanetView = false;
                m_Scroll_Planet.ScrollAt(m_Selected_Planet_Index + 1, 0.5f);
            }

            m_Scroll_Planet.IsDragUpdating = true;

            // Clearing the result data here is what stops a later initComplete pass from replaying
            // the same growth.
            Global_Manager.m_Result_Data = null;
        }
    }

	/// <summary>
	/// Because timeLeft starts at 0, the first comet appears on the first frame, and after that one
	/// appears every m_Comet_Create_Time seconds. Each comet is placed at a random point of the
	/// ellipse that fills the parent panel's view. Example: a 1280x720 view halves to 640x360, and
	/// a unit-circle sample of (0.5, -0.2) gives a local position of (320, -72).
	/// </summary>
	IEnumerator MakeCometLoop()
	{
		var timeLeft = 0f;
        while (true)
        {
			timeLeft -= Time.deltaTime;
            if (timeLeft <= 0f)
            {
                timeLeft = m_Comet_Create_Time;

                var targetGo = NGUITools.AddChild(m_SpaceObj_Parent, m_Object_Comet);
                var size =  (NGUITools.FindInParents<UIPanel>(m_SpaceObj_Parent).GetViewSize() * 0.5f);

                Vector2  randValue = UnityEngine.Random.insideUnitCircle;
                size.x *= randValue.x;
                size.y *= randValue.y;

                targetGo.transform.localPosition = size;
                // With a 10 second interval and a 5 second lifetime, only one comet exists at any
                // time.
                Destroy(targetGo, 5f);
            }
            yield return null;
        }
	}

    /// <summary>
    /// Replays a grow animation on the first planet child, from 0 to 100 at plant level 11, using
    /// planet resource key 1. It shows that planet's pet popup if the planet has one, then scrolls
    /// to the next planet. The flag is set at the start, so the popup and scroll branch is always
    /// entered.
    /// </summary>
    IEnumerator testCoroutine()
    {
        Global_Manager.m_IsScrollPlanetView = true;

        var targetPlanet = m_Group_Planets.GetChild(0).GetComponent<Object_Planet>();

        var currentPlanetRes = Global_Manager.m_Planet_Res[1];

        m_Scroll_Planet.IsDragUpdating = false;
        yield return targetPlanet.StartGrowAnimation(11, 0, 100);
        if (Global_Manager.m_IsScrollPlanetView)
        {
            if (currentPlanetRes.gainPetId != -1)
            {
                var freePetPopup = Make_Popup(m_PopupParent, Resources.Load<GameObject>("Prefabs/Lobby/PopupClearPetGain"));
                freePetPopup.GetComponent<ScriptPopupClearPetGain>().InitPopup(currentPlanetRes.gainPetId);

                // 신규구매팝업을 본 후에 획득 처리되므로 정확한 그림을 보여주는 부분
                while (freePetPopup != null)
                {
                    yield return null;
                }
                targetPlanet.ShowHelpMeObj(false, true);
            }

            yield return new WaitForSeconds(0.5f);

            if (m_Selected_Planet_Index + 1 < Global_Manager.m_Planet_Res.Count)
            {
                Global_Manager.m_IsScrollPlanetView = false;
                m_Scroll_Planet.ScrollAt(m_Selected_Planet_Index + 1, 0.5f);
            }
        }
        m_Scroll_Planet.IsDragUpdating = true;
    }

    /// <summary>
    /// Arrow button: moves one planet forward over 0.25 seconds. It is ignored while IsDragUpdating
    /// is off, which PlanetGrow uses to lock the view during its animation.
    /// </summary>
    public void ScrollNext()
    {
        if (m_Scroll_Planet.IsDragUpdating)
        {
            m_Scroll_Planet.ScrollAt(m_Scroll_Planet.scrollIndex + 1, 0.25f);
        }
    }

    /// <summary>
    /// Same as ScrollNext, one planet back, under the same lock.
    /// </summary>
    public void ScrollBack()
    {
        if (m_Scroll_Planet.IsDragUpdating)
        {
            m_Scroll_Planet.ScrollAt(m_Scroll_Planet.scrollIndex - 1, 0.25f);
        }
    }

    /// <summary>
    /// Offers the bottle letter only in READY_TOUCH and only while connected. The yes answer
    /// reaches CallBack as 편지읽기, which leads to Show_BottleAD.
    /// </summary>
    public void OnBottleClicked()
	{
        if (m_UI_SATATE != UI_STATE.READY_TOUCH)
            return;

		if (!Net_ST.I.IsConnect())
            return;

        STM.I.PopupYesNo(this, m_PopupParent, STM.I.Trans("유리병 편지"), 
			STM.I.Trans("신비한 느낌의 편지, 읽어 볼 까?"), 
            STM.I.Trans("( 짧은 광고 시청 후 보상을 받을 수 있습니다 )"), "CallBack", "편지읽기", null, null);
	}

    /// <summary>
    /// Receives server messages addressed to this scene. A mail result shows a success or failure
    /// popup. The four listed server message types are ignored here. PUBLIC_VALUE with ad_count
    /// sets the stage count used for full-screen ads. Everything else goes to the shared default
    /// handler.
    /// </summary>
    public override void Event(MSG_TYPE _msg_type, MSG_paser _msg)
    {
        switch (_msg_type)
        {
            case MSG_TYPE.MAIL_ADMIN:
                switch (_msg.NextToken())
                {
                    case "ok":
                        STM.I.PopupOk(this, m_PopupParent,"문의메일 발송성공","빠른시일내 답변 드리겠습니다.");
                        break;
                    default:
                        STM.I.PopupOk(this, m_PopupParent, "메일발송 실패","서버에 문의 메일이 설정되어있지 않습니다.");
                        break;
                }
                break;
            case MSG_TYPE.SERVER_MSG_NOT_FOUND_ID:
            case MSG_TYPE.SERVER_ALERT:
            case MSG_TYPE.SERVER_MSG_LOG_OUT_FIRST:
            case MSG_TYPE.SERVER_MSG_ALREADY_USE_VAL:
                break;

            case MSG_TYPE.PUBLIC_VALUE:
                {
                    switch (_msg.NextToken())
                    {
                        case "ad_count":
                            // int.Parse throws if the server sends a value that is not a number.
                            Global_Manager.m_FullAd_StageCount = int.Parse(_msg.NextToken());
                            break;
                    }
                }
                break;

            default:
                STM.I.Default_Event(this, m_PopupParent, _msg_type, _msg);
                break;
        }
    }

    /// <summary>
    /// Single entry point for popup answers. The tag is split on '|', and the first part picks the
    /// action. For tags that carry user text, the text is everything after the first '|'. Example:
    /// "ok_건의한다|a|b" gives "a|b", and a tag with no '|' gives the whole tag, because IndexOf
    /// returns -1. Tags not listed, such as ok_게임종료취소, fall to default and do nothing.
    /// </summary>
    public void CallBack(string _type)
    {
        Debug.Log(string.Format("CallBack: {0}", _type));

        if (string.IsNullOrEmpty(_type))
            return;

        var @params = _type.Split('|');

        switch (@params[0])
        {
            case "ok_추천게임창닫음":
                STD.I.m_isView_MainOthergame = VIEW_STATE.OPENED;
                break;

            case "ok_게임종료":
                // The network session is closed before the application quits.
                Net_ST.I.Exit();
                Application.Quit();
                break;

            case "ok_로고로이동":
                SceneManager.LoadScene("CiScene");
                break;

            case "ok_탈퇴한다":
                // Account withdrawal issues the server request, resets the local account and logs
                // out, in that order and without waiting for replies. It then loads the logo
                // scene.
                Net_ST.I.Call_KillMe(this);
                Net_ST.I.ACCOUNT_Init();
                Net_ST.I.Call_Logout(this);
                SceneManager.LoadScene("CiScene");
                break;

            case "ok_건의한다":
                var _content = _type.Substring(_type.IndexOf('|') + 1);
                Debug.Log("내용전달 : " + _content);
                Net_ST.I.Call_MailAdmin(this, "건의합니다", _content, "신고");
                break;

            case "ok_닉네임변경_입력":
                // Opens a text input whose OK answer comes back as ok_닉네임변경_요청 followed by the
                // typed name.
                STM.I.PopupText(this, m_PopupParent, "CallBack", "ok_닉네임변경_요청", "닉네임 설정", string.Empty, "변경할 닉네임");
                break;

            case "ok_닉네임변경_요청":
                var _nick = _type.Substring(_type.IndexOf('|') + 1);
                // The nickname is sent to the server, and the local nickname changes only after
                // the server accepts it.
                StartCoroutine(Call_NickChange(_nick));
                break;

            case "ok_약관동의":
                STD.I.m_isView_MainPolicy = VIEW_STATE.OPENED;
                STD.I.MAINMENU_POLICY = true;
                break;

            case "ok_약관거부":
                // Refusing the policy shows a notice whose OK answer returns to the logo scene.
                STM.I.PopupOk(this, m_PopupParent, "게임진행 안내", "약관 동의가 필요합니다.\r\n게임을 종료합니다.", "CallBack", "ok_로고로이동");
                STD.I.m_isView_MainPolicy = VIEW_STATE.NONE;
                break;

            case "ok_전면팝업종료":
                STD.I.m_isView_MainNotice = VIEW_STATE.OPENED;
                break;

            case "ok_출석보상팝업종료":
                // Stores today's date in the same string form that Show_Attendence compares
                // against.
                Net_ST.I.SAVETEXT("ATTENDANCE_DATE", DateTime.Now.Date.ToString());
                STD.I.m_isView_MainAttendance = VIEW_STATE.OPENED;
                break;

            case "ok_내부오퍼월팝업종료":
                STD.I.m_isView_MainOthergame = VIEW_STATE.OPENED;
                break;

            case "ok_소셜로그인시도":
                // Re-enters the login flow, for example after Check_Social logged out in order to
                // switch to an existing social account.
                SetState(UI_STATE.CHECK_LOGIN_SOCIAL);
                break;

            case "편지읽기":
                Show_BottleAD();
                break;

            case "광고시청후입장":
                // Rewarded-ad entry. On success the loading popup is removed and a game starts on
                // the selected planet. This path neither deducts a heart nor sets
                // Match3_Manager.isHeartFreeStart. On failure a notice is shown.
                var _loading = STM.I.PopupLoading(transform);
                StartCoroutine(G.Ads.RewardAd.ProcessShow(res =>
                {
                    if (res.IsSuccess)
                    {
                        Destroy(_loading);
                        GameStart(m_Group_Planets.GetChild(m_Selected_Planet_Index).GetComponent<Object_Planet>().m_ID);
                    }
                    else {
                        Destroy(_loading);
                        STM.I.PopupOk(this, m_PopupParent, STM.I.Trans("안내"), STM.I.Trans("실패"));
                    }
                }));
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Enters a state and runs its entry work. States chain by calling SetState again, directly or
    /// from coroutines and callbacks, so one call may pass through several states. Check_Online
    /// runs first and may switch to LOAD_PLAYERINFO when the connection was lost during login.
    /// </summary>
    private void SetState(UI_STATE _satate)
    {
        m_UI_SATATE = _satate;
        Check_Online();
        if (m_UI_SATATE != _satate) return; // Check_Online went offline and ran LOAD_PLAYERINFO already

        // Debug builds show each state change as a toast.
        if (Debug.isDebugBuild)
            STM.I.ShowToast(m_UI_SATATE.ToString(), "");

        switch (m_UI_SATATE)
        {
            case UI_STATE.CREATED:
                break;

            case UI_STATE.CHECK_POLICY:
                break;

            case UI_STATE.CHECK_LOGIN_SOCIAL:
                StartCoroutine(Check_Login_Social());
                break;

            case UI_STATE.CHECK_JOIN:
                // A successful join goes on to log in. A failed join loads the player's saved data,
                // as offline, without an account.
                StartCoroutine(Net_ST.I.QUICK_JOIN(result => SetState(result.IsSuccess ? UI_STATE.CHECK_LOGIN : UI_STATE.LOAD_PLAYERINFO)));
                break;

            case UI_STATE.CHECK_LOGIN:
                StartCoroutine(Check_Login());
                break;

            case UI_STATE.CHECK_SOCIAL:
                StartCoroutine(Check_Social());
                break;

            case UI_STATE.LOAD_PLAYERINFO:
                // Loads the saved player data. When it arrives, AfterInit re-initialises the
                // planets, and initComplete lets Update start PlanetGrow. The intro step below
                // runs alongside and does not wait for this load.
                Sample_OffLine_GET(() =>
                {
                    AfterInit();
                    initComplete = true;
                });

                // Ends the intro step. It resumes the eye-catch, then goes to the notice checks
                // when online, or straight to READY_TOUCH when offline.
                Action show_synopsis_ = delegate ()
                {
                    if (eyeCatch != null) eyeCatch.SetPause(false);
					if (Net_ST.I.IsConnect())
						SetState(UI_STATE.CHECK_NOTICE);
					else
						SetState(UI_STATE.READY_TOUCH);
                };

                // The intro popup appears only once across runs. The flag is saved before the
                // popup opens, so quitting during the intro does not bring it back.
                if (!introShow)
                {
                    introShow = true;
                    Make_Popup(m_PopupParent, m_PopupIntro).GetComponent<ScriptPopupSynopsis>().callback = show_synopsis_;
                }
                else
                {
                    show_synopsis_();
                }

                Singleton<CheckHeartFree>.I.Init();
				break;

            case UI_STATE.CHECK_NOTICE:
                try
                {
                    // If view_bigbanner is false, the banner step is skipped. If it is true, the
                    // state stays and Update calls Show_BigBanner. A missing key or bad JSON is
                    // logged and also leaves the state unchanged, so the banner is shown.
                    bool isViewBigBanner = (bool)JsonMapper.ToObject(STD.I.m_skeleton_json)["view_bigbanner"];
                    if (!isViewBigBanner)
                    {
						SetState(UI_STATE.CHECK_OTHRTGAME);
					}
                }
                catch
                {
                    Debug.LogError(string.Format("SetState 오류: skeleton_json 에 view_bigbanner 값이 없음"));
                }
                break;

            case UI_STATE.CHECK_OTHRTGAME:
                try
                {
                    // Same pattern for the recommended-games step, keyed on view_moregame.
                    bool isViewMoreGame = (bool)JsonMapper.ToObject(STD.I.m_skeleton_json)["view_moregame"];
                    if (!isViewMoreGame)
                    {
                        SetState(UI_STATE.CHECK_ATTENDANCE);
                    }
                }
                catch
                {
                    Debug.LogError(string.Format("SetState 오류: skeleton_json 에 view_moregame 값이 없음"));
                }
                break;

            case UI_STATE.CHECK_ATTENDANCE:
                try
                {
                    // Same pattern for the attendance step, keyed on view_attendance.
                    bool isViewAttendance = (bool)JsonMapper.ToObject(STD.I.m_skeleton_json)["view_attendance"];
                    if (!isViewAttendance)
                    {
                        SetState(UI_STATE.READY_TOUCH);
                    }
                }
                catch
                {
                    Debug.LogError(string.Format("SetState 오류: skeleton_json 에 view_attendance 값이 없음"));
                }
                break;

            case UI_STATE.READY_TOUCH:
                // The ad_count request is answered in Event under PUBLIC_VALUE.
                Net_ST.I.Call_PublicValue(this,"ad_count");
				
				Net_ST.I.SAVETEXT("IS_FIRST_PLAY", "false");

                STD.I.WeekAttendCheck(this, m_PopupParent);

				// The tutorial reward notice for 50 stars is shown once. The flag is cleared
				// before the popup, so re-entering READY_TOUCH does not repeat it.
				if (Tutorial_Manager.isReward)
				{
					Tutorial_Manager.isReward = false;
                    STM.I.PopupOk(this, m_PopupParent, STM.I.Trans("안내"), ShopItemType.Star, 50);
				}
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Only CHECK_LOGIN_SOCIAL, CHECK_JOIN, CHECK_LOGIN and CHECK_SOCIAL are watched. Losing the
    /// connection in any of them drops the flow to LOAD_PLAYERINFO, which continues without login.
    /// Update calls this each unblocked frame, and SetState calls it on every change.
    /// </summary>
    private void Check_Online()
    {
        // 온라인 감시
        if (UI_STATE.CHECK_POLICY < m_UI_SATATE && m_UI_SATATE < UI_STATE.LOAD_PLAYERINFO)
        {
            if (!Net_ST.I.IsConnect())
            {
                if (Debug.isDebugBuild)
                    STM.I.ShowToast("[오프라인 감지] LOAD_PLAYERINFO 상태로 변환", "");

                SetState(UI_STATE.LOAD_PLAYERINFO);
            }
        }
    }

    /// <summary>
    /// Connection state seen on the previous frame, used to detect the moment the network comes
    /// back.
    /// </summary>
    bool m_lastConnectState = false;
    /// <summary>
    /// While this is set, Update does not start the lobby music.
    /// </summary>
    public bool m_isReplayingIntro;

    /// <summary>
    /// Runs every frame. First come connection-return handling, bottle and TV visibility, the star
    /// count, the one-shot PlanetGrow start, lobby music, the arrows and the background colour.
    /// After that, only when no blocking popup is open, it runs the state polling, the back key and
    /// the scroll-driven bottle and TV visibility.
    /// </summary>
    private void Update()
	{
        var nowConnectState = Net_ST.I.IsConnect();
        // When the connection returns in READY_TOUCH, the login flow runs again if Net_ST holds no
        // login message. Otherwise only the inventory is refreshed.
        if (nowConnectState && !m_lastConnectState && m_UI_SATATE == UI_STATE.READY_TOUCH)
        {
            if (string.IsNullOrEmpty(Net_ST.I.m_Q_LoginMsg))
            {
                SetState(UI_STATE.CHECK_LOGIN_SOCIAL);
            }
            else
            {
                Net_ST.I.Call_InvenMoney(null);
            }
        }
        m_lastConnectState = nowConnectState;

		// The bottle and TV are created on the first connected frame and after that are only
		// activated or deactivated with the connection.
		if(nowConnectState)
		{
			CreateBottleObj();
			CreateTVObj();

            if (m_Bottle_Obj != null) m_Bottle_Obj.gameObject.SetActive(true);
            if (m_TV_Obj != null) m_TV_Obj.gameObject.SetActive(true);
		}
		else
		{
            if (m_Bottle_Obj != null) m_Bottle_Obj.gameObject.SetActive(false);
            if (m_TV_Obj != null) m_TV_Obj.gameObject.SetActive(false);
		}

        m_Star_Count.text = Net_ST.I.INVEN_GEM.ToString();

        if (initComplete)
        {
            // Cleared before use so that PlanetGrow starts at most once per data load.
            initComplete = false;

            if (Global_Manager.m_Result_Data != null)
            {
                StartCoroutine(PlanetGrow());
            }
        }

        if (STD.I.OPTION_BGM)
        {
            // Restarts the lobby music whenever it is not playing, from CHECK_NOTICE through
            // READY_TOUCH, unless the intro is being replayed.
            if (m_UI_SATATE >= UI_STATE.CHECK_NOTICE && m_UI_SATATE != UI_STATE.PLAY_GAME
                    && !m_isReplayingIntro)
            {
                if (!SoundManager.IsPlayingSound("bgm_lobby"))
                    SoundManager.PlayBGM(new List<string> { "bgm_lobby" });
            }
        }

        // Arrows are shown only when there is a planet on that side. With three planets at index
        // 0, only the right arrow shows.
        m_Left_Arrow.SetActive((m_Scroll_Planet.scrollIndex - 1 >= 0));
        m_Right_Arrow.SetActive((m_Scroll_Planet.scrollIndex + 1 < Global_Manager.m_Planet_Res.Count));

        // Blends the background between the two planets around the scroll position. Example:
        // scrollValue 1.4 gives floor 1, ceil 2 and weight 0.4, so the colour is 60% entry 1 and
        // 40% entry 2. The modulo reuses colours when there are more planets than colours.
        float normalizerd = Mathf.Clamp(m_Scroll_Planet.scrollValue, 0, Global_Manager.m_Planet_Res.Count - 1);
        int _floor = Mathf.FloorToInt(normalizerd);
        int _ceil = Mathf.CeilToInt(normalizerd);

        m_Background_Space.color = Color.Lerp(m_Background_Space_Color[_floor % m_Background_Space_Color.Count], m_Background_Space_Color[_ceil % m_Background_Space_Color.Count], normalizerd - _floor);
        m_Background_Gradation.color = Color.Lerp(m_Background_Gradation_Color[_floor % m_Background_Gradation_Color.Count], m_Background_Gradation_Color[_ceil % m_Background_Gradation_Color.Count], normalizerd - _floor);


        // Pause gate: with more than one popup, or one popup that is not the eye-catch, the rest
        // of the frame is skipped. State polling, the back key and the scroll visibility all wait
        // until the popups close.
        if (m_PopupParent.childCount > 1 || (m_PopupParent.childCount == 1 && m_PopupParent.GetChild(0).GetComponent<ScriptPopupEyeCatch>() == null)) return;

        #region SetState Control F
        Check_Online();
        // States that wait on coroutines or callbacks do nothing here. The other checks are polled
        // each frame and move on once their view state turns OPENED.
        switch (m_UI_SATATE)
        {
            case UI_STATE.CREATED:
                SetState(UI_STATE.CHECK_POLICY);
                break;

            case UI_STATE.CHECK_POLICY:
                Show_Policy();
                break;

            case UI_STATE.CHECK_NOTICE:
                Show_BigBanner();
                break;

            case UI_STATE.CHECK_LOGIN_SOCIAL:
            case UI_STATE.CHECK_JOIN:
            case UI_STATE.CHECK_LOGIN:
            case UI_STATE.CHECK_SOCIAL:
            case UI_STATE.LOAD_PLAYERINFO:
            case UI_STATE.PLAY_INTRO:
                break;

            case UI_STATE.CHECK_OTHRTGAME:
                Show_Othergame();
                break;

            case UI_STATE.CHECK_ATTENDANCE:
                Show_Attendence();
                break;

            case UI_STATE.READY_TOUCH:
                break;

            default:
                break;
        }

        if (m_UI_SATATE == UI_STATE.READY_TOUCH && STM.I.Is_PRESS_BACK(this))
        {
            for (int i = 0; i < m_PopupParent.childCount; i++)
            {
                if (Debug.isDebugBuild)
                    STM.I.ShowToast(i.ToString() + " : " + m_PopupParent.GetChild(i).name, "");
            }

            // The exit prompt opens only when no popup of any kind is present, so an eye-catch
            // still on screen also suppresses it.
            if (m_PopupParent.childCount == 0)
                STM.I.PopupExit(this, m_PopupParent, "게임종료", "게임을 종료 하시겠습니까?", "CallBack", "ok_게임종료", "CallBack", "ok_게임종료취소", ScriptPopupExit.POPUP_TYPE.EXIT);
        }

        if (lastScrolling != m_Scroll_Planet.IsScrolling)
        {
            lastScrolling = m_Scroll_Planet.IsScrolling;
            // The bottle and TV hide while the planet view is scrolling and show again when it
            // stops.
            if (m_Bottle_Obj != null) m_Bottle_Obj.SetShow(!lastScrolling);
            if (m_TV_Obj != null) m_TV_Obj.SetShow(!lastScrolling);
        }
        #endregion
    }

    /// <summary>
    /// Tries a social login. With no saved social type, a saved guest id sends the flow to guest
    /// login. Otherwise it signs in to Google on Android or Game Center on iPhone and saves the
    /// account id. If there is still no type, it falls back to guest login. For a server login: an
    /// unknown social id is cleared and guest login runs, any other error offers a restart from the
    /// logo scene, and success reads the nickname and the new-mail value and then loads player
    /// data.
    /// </summary>
    private IEnumerator Check_Login_Social()
    {
        string _s_type = Net_ST.I.LOADTEXT("SOCIAL_TYPE", string.Empty);
        string _s_id = Net_ST.I.LOADTEXT("SOCIAL_ID", string.Empty);

        if (string.IsNullOrEmpty(_s_type))
        {
            #region 자동으로 소셜 계정 생성 및 게스트계정 불러오도록 강제실행
			{
				// An existing guest uid wins over creating a new social link, so a device that
				// played as a guest keeps that account.
				if (!string.IsNullOrEmpty(Net_ST.I.LOADTEXT("LOGIN_UID", string.Empty)))
				{
					Debug.LogWarning("Check_Login_Social 진행중에 소셜이 빈값이라 조인하려했지만 게스트계정이발견되어 로그인으로 이동");
					SetState(UI_STATE.CHECK_LOGIN);
					yield break;
				}
			}

            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    if (!G.Platform.IsAuth(ServiceType.Google))
                    {
                        yield return StartCoroutine(ProcessStartAuth(ServiceType.Google, result =>
                        {
                            Debug.Log("구글 로그인:" + result.IsSuccess);
                        }));
                    }

                    if (G.Platform.IsAuth(ServiceType.Google))
                    {
                        var _info = new SocialInfo();
                        yield return StartCoroutine(G.Platform.ProcessGetSocialInfo(ServiceType.Google, _info));
                        if (_s_id != _info.Id)
                        {
                            _s_type = "google";
                            _s_id = _info.Id;
                            // The type and id are saved only when both are non-empty.
                            if (!string.IsNullOrEmpty(_s_type) && !string.IsNullOrEmpty(_s_id))
                            {
                                Net_ST.I.SAVETEXT("SOCIAL_TYPE", _s_type);
                                Net_ST.I.SAVETEXT("SOCIAL_ID", _s_id);
                            }
                        }
                    }
                    break;
                case RuntimePlatform.IPhonePlayer:
                    if (!G.Platform.IsAuth(ServiceType.GameCenter))
                    {
                        yield return StartCoroutine(ProcessStartAuth(ServiceType.GameCenter, result =>
                        {
                            Debug.Log("게임센터 로그인:" + result.IsSuccess);
                        }));
                    }

                    if (G.Platform.IsAuth(ServiceType.GameCenter))
                    {
                        var _info = new SocialInfo();
                        yield return StartCoroutine(G.Platform.ProcessGetSocialInfo(ServiceType.GameCenter, _info));
                        if (_s_id != _info.Id)
                        {
                            _s_type = "gamecenter";
                            _s_id = _info.Id;
                            if (!string.IsNullOrEmpty(_s_type) && !string.IsNullOrEmpty(_s_id))
                            {
                                Net_ST.I.SAVETEXT("SOCIAL_TYPE", _s_type);
                                Net_ST.I.SAVETEXT("SOCIAL_ID", _s_id);
                            }
                        }
                    }
                    break;
            }               
            #endregion
        }

        if (string.IsNullOrEmpty(_s_type))
        {
            SetState(UI_STATE.CHECK_LOGIN);
            yield break;
        }

        // Tells the server which build is logging in. Any platform other than Android or iPhone is
        // reported as pc_web.
        var _apkType = string.Empty;
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                _apkType = "android_free";
                break;
            case RuntimePlatform.IPhonePlayer:
                _apkType = "ios_free";
                break;
            default:
                _apkType = "pc_web";
                break;
        }

        Net_ST.QueueObj _result = new Net_ST.QueueObj();
        ScriptNet _sander = new ScriptNet();
        Net_ST.I.Call_SocialLogin(_sander, _s_type, _s_id, string.Empty, _apkType);
        yield return StartCoroutine(Net_ST.I.Receive_Coroutine(_sander, _result));
        if (_result.IsError != IS_ERROR.OK)
        {
            if (_result.m_netType == MSG_TYPE.SERVER_MSG_NOT_FOUND_ID)
            {
                #region  소셜정보가 있지만 서버에는 없으므로 소셜정보를지운다
                if (Debug.isDebugBuild)
                    STM.I.ShowToast("네트워크 에러 Check_Login  - 소셜정보가 있지만 서버에는 없으므로 소셜정보를지운다", "");

                Net_ST.I.SAVETEXT("SOCIAL_TYPE", string.Empty);
                Net_ST.I.SAVETEXT("SOCIAL_ID", string.Empty);

                // Check_Login is started directly, not through SetState, so m_UI_SATATE stays
                // CHECK_LOGIN_SOCIAL while it runs, and Check_Online still watches that state.
                StartCoroutine(Check_Login());
                yield break;
                #endregion
            }

            Debug.LogError("네트워크 에러 Check_Login_2: " + _result.m_netType + "[" + _result.m_msg_sand + "]");
            STM.I.Default_Event(this, m_PopupParent, _result.m_netType, _result.m_msg_receive);

            // 소셜 정보는 있는데 게임 상에서 소셜연동을 못하는 경우에는
            // 자동로그인 대신에 다시 시작하도록 만들었습니다. 
            // 이렇게 처리하지 않는 경우 다른 사람과 연동 되는 문제가 발생될 수 있습니다.
            STM.I.PopupOk(this, m_PopupParent, "소셜 로그인 실패", "게임을 재시작 합니다.", "CallBack", "ok_로고로이동");
            yield break;
        }

        Debug.Log("로그인 - " + _result.m_msg_receive.GetText());
        // Reply fields are read by position, so any change in the server's reply layout shifts
        // what lands in the nickname and mail fields.
        _result.m_msg_receive.Skip(4);
        STD.I.m_myNick = _result.m_msg_receive.NextToken();
        _result.m_msg_receive.Skip(6);
        STD.I.m_myNewMail = _result.m_msg_receive.NextToken();

        SetState(UI_STATE.LOAD_PLAYERINFO);

        yield break;
    }

    /// <summary>
    /// Quick guest login. On failure the state moves to CHECK_JOIN and this coroutine stops. On
    /// success the profile data is loaded, and the flow continues to CHECK_SOCIAL.
    /// </summary>
    private IEnumerator Check_Login()
    {
        // The flag is needed because the callback cannot end this coroutine. Without it, the load
        // would run after a failed login that had already moved to CHECK_JOIN.
        bool _skip = false;
        yield return StartCoroutine(Net_ST.I.QUICK_LOGIN(delegate (Net_Result result)
        {
            if (!result.IsSuccess)
            {
                SetState(UI_STATE.CHECK_JOIN);
                _skip = true;
            }
        }));

        if (_skip)
        {
            yield break;
        }

        StartCoroutine(Net_ST.I.OFF_Load(null,
            delegate ()
            {
                // 프로필 정보를 불러옴
                SetState(UI_STATE.CHECK_SOCIAL);
            }, false));
        yield break;
    }

    /// <summary>
    /// Links the signed-in platform account to the current account when its id differs from the
    /// saved one. If the server reports that the social id is already in use, the player is logged
    /// out, the new social id is saved, and a popup leads back to CHECK_LOGIN_SOCIAL to log in as
    /// that account; that branch stops here. Every other outcome continues to LOAD_PLAYERINFO.
    /// </summary>
    private IEnumerator Check_Social()
    {
        string _s_type = Net_ST.I.LOADTEXT("SOCIAL_TYPE", string.Empty);
        string _s_id = Net_ST.I.LOADTEXT("SOCIAL_ID", string.Empty);
        SocialInfo _info = new SocialInfo();
        bool _is_LinkNow = false;

        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                if (!G.Platform.IsAuth(ServiceType.Google))
                {
                    yield return StartCoroutine(ProcessStartAuth(ServiceType.Google, result =>
                    {
                        Debug.Log("구글 로그인:" + result.IsSuccess);
                    }));
                }

                if (G.Platform.IsAuth(ServiceType.Google))
                {
                    yield return StartCoroutine(G.Platform.ProcessGetSocialInfo(ServiceType.Google, _info));

                    if (_s_id != _info.Id)
                    {
                        _is_LinkNow = true;
                        _s_type = "google";
                        _s_id = _info.Id;
                    }
                }
                break;
            case RuntimePlatform.IPhonePlayer:
                if (!G.Platform.IsAuth(ServiceType.GameCenter))
                {
                    yield return StartCoroutine(ProcessStartAuth(ServiceType.GameCenter, result =>
                    {
                        Debug.Log("구글 로그인:" + result.IsSuccess);
                    }));
                }

                if (G.Platform.IsAuth(ServiceType.GameCenter))
                {
                    yield return StartCoroutine(G.Platform.ProcessGetSocialInfo(ServiceType.GameCenter, _info));

                    if (_s_id != _info.Id)
                    {
                        _is_LinkNow = true;
                        _s_type = "gamecenter";
                        _s_id = _info.Id;
                    }
                }
                break;
        }              

        if (_is_LinkNow)
        {
            Net_ST.QueueObj _result = new Net_ST.QueueObj();
            ScriptNet _sander = new ScriptNet();
            Net_ST.I.Call_SocialLink(_sander, _s_type, _s_id, false);
            yield return StartCoroutine(Net_ST.I.Receive_Coroutine(_sander, _result));
            if (_result.IsError != IS_ERROR.OK)
            {
                #region 이미 존재하는 계정일 경우에 로그아웃 후 다시 로그인
                // When the logout itself fails, this branch ends without the popup, and the flow
                // falls through to LOAD_PLAYERINFO.
                if (_result.m_netType == MSG_TYPE.SERVER_MSG_ALREADY_USE_VAL)
                {
                    Net_ST.I.Call_Logout(_sander);
                    yield return StartCoroutine(Net_ST.I.Receive_Coroutine(_sander, _result));
                    if (_result.IsError == IS_ERROR.OK)
                    {
                        // 로그아웃 후 다시 로그인 시도 
                        Net_ST.I.ACCOUNT_Init();
                        Net_ST.I.Call_Logout(this);
                        if (!string.IsNullOrEmpty(_s_type) && !string.IsNullOrEmpty(_s_id))
                        {
                            Net_ST.I.SAVETEXT("SOCIAL_TYPE", _s_type);
                            Net_ST.I.SAVETEXT("SOCIAL_ID", _s_id);
                        }

                        STM.I.PopupOk(this, m_PopupParent, "데이터 동기화", string.Format("[{0}]\r\n{1}", _s_type, _info.Name), "CallBack", "ok_소셜로그인시도");
                        yield break;
                    }
                    #endregion
                }
                else
                {
                    Debug.LogError("네트워크 에러 Check_Social: " + _result.m_netType + "[" + _result.m_msg_sand + "]");
                    STM.I.Default_Event(this, m_PopupParent, _result.m_netType, _result.m_msg_receive);
                }
            }
            else
            {
                // A reply token other than ok leaves the saved social id unchanged, and the
                // failure is only logged.
                string _tResult = _result.m_msg_receive.NextToken();
                if(_tResult == "ok")
                {
                    if (!string.IsNullOrEmpty(_s_type) && !string.IsNullOrEmpty(_s_id))
                    {
                        Net_ST.I.SAVETEXT("SOCIAL_TYPE", _s_type);
                        Net_ST.I.SAVETEXT("SOCIAL_ID", _s_id);
                    }
                }
                else
                {
                    Debug.Log("소셜 연결 실패:" + _tResult);
                }
            }
        }

        SetState(UI_STATE.LOAD_PLAYERINFO);

        yield break;
    }

    /// <summary>
    /// Runs platform authentication and passes the result to the optional callback.
    /// Check_Login_Social and Check_Social only log that result and then check IsAuth themselves,
    /// while Show_Social acts on it.
    /// </summary>
    private IEnumerator ProcessStartAuth(ServiceType serviceType, Action<AuthResult> completeAction = null)
    {
        var authResult = new AuthResult();
        yield return StartCoroutine(G.Platform.ProcessAuth(serviceType, authResult));
        if (completeAction != null)
            completeAction(authResult);
    }

    //테스트 코드
    private IEnumerator Call_NickFind()
    {
        if (!Net_ST.I.IsConnect())
            yield break;

        // Reads the server-side nickname. A yes answer leads through CallBack to the nickname
        // input.
        Net_ST.QueueObj _result = new Net_ST.QueueObj();
        ScriptNet _sander = new ScriptNet();
        Net_ST.I.Call_PrivateValGet(_sander, "nick");


        yield return StartCoroutine(Net_ST.I.Receive_Coroutine(_sander, _result));
        if (_result.IsError != IS_ERROR.OK)
        {
            Debug.LogError("네트워크 에러 Check_PrivateVal_FOR_TEST: " + _result.m_netType + "[" + _result.m_msg_sand + "]");
            STM.I.Default_Event(this, m_PopupParent, _result.m_netType, _result.m_msg_receive);
            yield break;
        }

        string _nick = _result.m_msg_receive.NextToken();

        STM.I.PopupYesNo(this, m_PopupParent, "개인변수[닉] 작업 요령", "현재 닉네임 : [" + _nick + "]?\n닉네임을 변경할까요?", "CallBack", "ok_닉네임변경_입력");
    }

    //테스트 코드
    private IEnumerator Call_NickChange(string _nick)
    {
        // Sets the nickname on the server. Only after success does it update STD.I.m_myNick and
        // confirm to the player. It then passes a dictionary holding the nickname to OFF_Load and
        // logs the dictionary's contents when that completes.
        Debug.Log("변경할 닉네임 : " + _nick);

        Net_ST.QueueObj _result = new Net_ST.QueueObj();
        ScriptNet _sander = new ScriptNet();
        Net_ST.I.Call_PrivateValSet(_sander, "nick", _nick);
        yield return StartCoroutine(Net_ST.I.Receive_Coroutine(_sander, _result));
        if (_result.IsError != IS_ERROR.OK)
        {
            Debug.LogError("네트워크 에러 Check_PrivateVal_FOR_TEST: " + _result.m_netType + "[" + _result.m_msg_sand + "]");
            STM.I.Default_Event(this, m_PopupParent, _result.m_netType, _result.m_msg_receive);
            yield break;
        }

        STD.I.m_myNick = _nick;

        Debug.Log("변경한 닉네임 : " + _nick);
        STM.I.PopupOk(this, m_PopupParent, "닉네임 변경 완료", "[" + _nick + "]");
        
        {
            var _data = new Dictionary<string, string>();
            _data.Add("nick", STD.I.m_myNick);
            StartCoroutine(Net_ST.I.OFF_Load(_data, 
                delegate ()
                {
                    var _log = "[닉네임이 제대로 저장되었나, 확인해보세요]";
                    foreach (string _key in _data.Keys)
                    {
                        _log += "  [" + _key + ":" + _data[_key] + "]";
                    }
                    Debug.LogWarning(_log);
                }, false));                
        }
    }

    /// <summary>
    /// The view state is reset to NONE just before the switch, so the NONE branch is taken. The
    /// flow moves straight to CHECK_LOGIN_SOCIAL, and no policy popup is opened here.
    /// </summary>
    public void Show_Policy()
    {
        STD.I.m_isView_MainPolicy = VIEW_STATE.NONE;
        switch (STD.I.m_isView_MainPolicy)
        {
            case VIEW_STATE.NONE:
                SetState(UI_STATE.CHECK_LOGIN_SOCIAL);
                return;

            case VIEW_STATE.OPENED:
                SetState(UI_STATE.CHECK_LOGIN_SOCIAL);
                break;

            default:
                return;
        }
    }

    /// <summary>
    /// The banner popup opens once and the state is marked SHOWING. Its close answer sets OPENED in
    /// CallBack, and the next unblocked Update moves on to CHECK_OTHRTGAME. While SHOWING, each
    /// poll does nothing.
    /// </summary>
    public void Show_BigBanner()
    {
        switch (STD.I.m_isView_MainNotice)
        {
            case VIEW_STATE.NONE:
                Make_Popup(m_PopupParent, m_PopupBigBanner).GetComponent<ScriptPopupBannerBig>().Init_Callback(this, "CallBack", "ok_전면팝업종료");
                STD.I.m_isView_MainNotice = VIEW_STATE.SHOWING;
                break;

            case VIEW_STATE.OPENED:
                SetState(UI_STATE.CHECK_OTHRTGAME);
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Counts calls in saved text so that the rating popup appears on the fifth. Example: a stored
    /// "4" becomes 5 and opens the popup. A stored "5" becomes 6 and is reset to "0", so counting
    /// starts over. A stored "end", or any text that is not a number (which is then saved as
    /// "end"), stops the popup for good.
    /// </summary>
    public void Show_FiveStar()
    {
        var value = Net_ST.I.LOADTEXT("FIVE_STAR_VIEW", "0");

        if (value == "end")
        {
            CallBack("ok_별점평가종료");
            return;
        }

        int result = 0;
        if (int.TryParse(value, out result))
        {
            ++result;

            Net_ST.I.SAVETEXT("FIVE_STAR_VIEW", result.ToString());

            if (result == 5)
            {
                // 5회를 플레이하면 5점
                Make_Popup(m_PopupParent, m_PopupFiveStar).GetComponent<ScriptPopupFiveStar>().Init_Callback(this, "CallBack", "ok_별점평가종료");
                return;
            }
            else if (result > 5)
            {
                Net_ST.I.SAVETEXT("FIVE_STAR_VIEW", "0");
            }
        }
        else
        {
            Net_ST.I.SAVETEXT("FIVE_STAR_VIEW", "end");
        }

        CallBack("ok_별점평가종료");
    }

    /// <summary>
    /// Works like Show_BigBanner. The popup opens once as SHOWING, its close answer sets OPENED,
    /// and the following poll moves on to CHECK_ATTENDANCE.
    /// </summary>
    public void Show_Othergame()
    {
        switch (STD.I.m_isView_MainOthergame)
        {
            case VIEW_STATE.NONE:
                Show_Othergame_Must();
                STD.I.m_isView_MainOthergame = VIEW_STATE.SHOWING;
                break;

            case VIEW_STATE.OPENED:
                SetState(UI_STATE.CHECK_ATTENDANCE);
                break;

            default:
                break;
        }
    }

    public void Show_Othergame_Must()
    {
        // Both buttons answer ok_추천게임창닫음, which marks the step OPENED.
        STM.I.PopupExit(this, m_PopupParent, "추천 게임", "---", "CallBack", "ok_추천게임창닫음", "CallBack", "ok_추천게임창닫음", ScriptPopupExit.POPUP_TYPE.OTHERS);
    }

    /// <summary>
    /// Both branches of the date check set OPENED, so no attendance popup is opened from here, and
    /// the next unblocked Update moves to READY_TOUCH.
    /// </summary>
    public void Show_Attendence()
    {
        switch (STD.I.m_isView_MainAttendance)
        {
            case VIEW_STATE.NONE:
                if (Net_ST.I.LOADTEXT("ATTENDANCE_DATE", string.Empty) == DateTime.Now.Date.ToString())
                {
                    STD.I.m_isView_MainAttendance = VIEW_STATE.OPENED;
                }
                else
                {
                    STD.I.m_isView_MainAttendance = VIEW_STATE.OPENED;
                }
                break;

            case VIEW_STATE.OPENED:
                SetState(UI_STATE.READY_TOUCH);
                break;

            default:
                break;
        }
    }

    public void Show_Shop()
    {
        if (m_UI_SATATE != UI_STATE.READY_TOUCH)
            return;

        // Available only in READY_TOUCH. The shop prefab is loaded from Resources on each call.
        Make_Popup(m_PopupParent, Resources.Load<GameObject>("Prefabs/Ui_Popup/PopupShopLite"));
    }

    public void Show_Shop_Heart()
    {
        if (m_UI_SATATE != UI_STATE.READY_TOUCH)
            return;

        // Opens the same shop popup, then passes this lobby object to TabClicked.
        Make_Popup(m_PopupParent, Resources.Load<GameObject>("Prefabs/Ui_Popup/PopupShopLite")).GetComponent<ScriptPopupShopLite>().TabClicked(gameObject);
    }

    public void Show_Option()
    {
        if (m_UI_SATATE != UI_STATE.READY_TOUCH)
            return;
        
        STM.I.PopupOption(this, m_PopupParent);
	}

	public void Show_Message()
	{
		Debug.Log("메세지보내기 팝업");
		// Opens the device share sheet with the translated text and the share link from build
		// settings.
		Device.ShareText(STM.I.Trans("퍼즐 플래닛"), STM.I.Trans("지금 같이 즐겨보세요~ 아래 버튼 터치~") + "\n" + G.BuildSettings.ShareLink);
    }

    private IEnumerator Dec_Heart2_AD()
    {
        Net_ST.QueueObj _result = new Net_ST.QueueObj();
        ScriptNet _sander = new ScriptNet();
        Net_ST.I.Clear_Coroutine(this);
        // Spends one heart2 on the server. Only after that succeeds are 50 gems added and the
        // inventory refreshed.
        Net_ST.I.Call_PrivateValAdd(_sander, "heart2", -1);
        yield return StartCoroutine(Net_ST.I.Receive_Coroutine(_sander, _result));
        if (_result.IsError != IS_ERROR.OK)
        {
            Debug.LogError("네트워크 에러 Dec_Heart2: " + _result.m_netType + "[" + _result.m_msg_sand + "]");
            STM.I.Default_Event(this, transform, _result.m_netType, _result.m_msg_receive);
            yield break;
        }
        Net_ST.I.Call_PrivateValAdd(this, "gem", 50);
        Net_ST.I.Call_InvenMoney(this);
        yield break;
    }

    public void Show_Ranking()
    {
        // Ranking needs READY_TOUCH and a connection. Without a nickname, the nickname input opens
        // instead of the ranking.
        if(m_UI_SATATE != UI_STATE.READY_TOUCH || !Net_ST.I.IsConnect())
		{
			return;
		}

		if(string.IsNullOrEmpty(STD.I.m_myNick))
		{
			CallBack("ok_닉네임변경_입력");
		    return;
		}

        GameObject _uip = Make_Popup(m_PopupParent, m_PopupRanking);
        ScriptPopupRanking _sp = _uip.GetComponent<ScriptPopupRanking>();

        _sp.Init("주간 랭킹", "score_week");
    }

    public void Show_Social()
    {
        Debug.Log("소셜 팝업창 호출");

		// A loading popup covers the check and is removed on every outcome. If the game's platform
		// service is not signed in yet, sign-in runs first, and the social popup opens only if it
		// succeeds.
		var _loading = STM.I.PopupLoading(this.transform);
        if (G.Platform.IsAuth(G.Platform.GameType))
        {
            Make_Popup(m_PopupParent, m_PopupSocial);
            Destroy(_loading);
        }
        else
        {
            StartCoroutine(ProcessStartAuth(G.Platform.GameType, result =>
            {
                Debug.Log(G.Platform.GameType.ToString() + " 로그인:" + result.IsSuccess);
                Destroy(_loading);

                if (result.IsSuccess)
                {
                    Make_Popup(m_PopupParent, m_PopupSocial);
                }
                else if(result.IsGameCenterFail)
                {
                    STM.I.PopupOk(this, m_PopupParent.transform, "연결 실패", "Game Center 로그인을 해주세요.");
                }
                else
                {
                    STM.I.PopupOk(this, m_PopupParent, "연결 실패", "소셜 연동에 실패했습니다.");
                }
            }));
        }
    }

    public void Show_Back()
    {
        // Same exit prompt as the back key, for an on-screen button, and it likewise requires no
        // popup to be open.
        if (m_PopupParent.childCount == 0)
            STM.I.PopupExit(this, m_PopupParent, "게임종료", "게임을 종료 하시겠습니까?", "CallBack", "ok_게임종료", "CallBack", "ok_게임종료취소", ScriptPopupExit.POPUP_TYPE.EXIT);
    }

    public void OnPetListBtnClicked()
    {
        // Browse mode with slot -1. A selection change refreshes the selected planet's pet slots.
        var popup = Make_Popup(m_PopupParent, m_PopupPetList).GetComponent<ScriptPopupPetList>();
        popup.InitPopup(false, -1);
        popup.onSelectChangeCallback = PetListChanged;
    }

    public void OnPetSelectClicked(int slotId)
    {
        // Slot selection mode for slotId, refreshing the selected planet's pet slots on a change.
        var popup = Make_Popup(m_PopupParent, m_PopupPetList).GetComponent<ScriptPopupPetList>();
        popup.InitPopup(true, slotId);
        popup.onSelectChangeCallback = PetSelectChanged;
    }

    protected void PetListChanged()
    {
        m_Group_Planets.GetChild(m_Selected_Planet_Index).GetComponent<Object_Planet>().RefreshPetSlot();
    }

    protected void PetSelectChanged()
    {
        m_Group_Planets.GetChild(m_Selected_Planet_Index).GetComponent<Object_Planet>().RefreshPetSlot();
    }

	public void OnRankingModeClicked()
	{
		STM.I.PopupOk(this, m_PopupParent, "안내", "업데이트 예정");
	}
    #region 테스트 코드
    public void Show_Test()
    {
        SceneManager.LoadScene("MainTestScene");
    }

    /// <summary>
    /// Requests the listed keys with default values through OFF_Load. When they come back, each
    /// non-empty value is copied into the inventory counters or the player info, and empty values
    /// leave the current state as it is. For the heart value only the text before the first ':' is
    /// parsed, so both 3 and 3:x give 3. int.Parse throws on non-numeric text. callback runs last,
    /// after every field has been applied.
    /// </summary>
    public void Sample_OffLine_GET(Action callback)
    {
        var _data = new Dictionary<string, string>();
        // 오프라인 플레이의 경우 필요한 와 저장 목록
        _data.Add("nick", string.Empty);
        _data.Add("heart", "0");
        _data.Add("gem", "0");
        _data.Add("item_shuffle", "0");
        _data.Add("item_hammer", "0");
        _data.Add("planet_info", string.Empty);
		_data.Add("pet_info", string.Empty);
		_data.Add("pet_deploy_info", string.Empty);

        StartCoroutine(Net_ST.I.OFF_Load(_data,
            delegate ()
            {
                var tStr = string.Empty;

                #region 알아서 잘 분류해서 저장
                tStr = _data["gem"];
                if (!string.IsNullOrEmpty(tStr))
                {
                    Net_ST.I.INVEN_GEM = int.Parse(tStr);
                }

                tStr = _data["heart"];
                if (!string.IsNullOrEmpty(tStr))
                {
                    Net_ST.I.INVEN_HEART = int.Parse(tStr.Split(':')[0]);
                }

                tStr = _data["item_shuffle"];
                if (!string.IsNullOrEmpty(tStr))
                {
                    Net_ST.I.INVEN_MIX = int.Parse(tStr);
                }

                tStr = _data["item_hammer"];
                if (!string.IsNullOrEmpty(tStr))
                {
                    Net_ST.I.INVEN_HAMMER = int.Parse(tStr);
                }

                tStr = _data["planet_info"];
                if (!string.IsNullOrEmpty(tStr))
				{
					Global_Manager.m_Player_Info.SetPlanetInfoByJson(tStr);
				}
				
				tStr = _data["pet_info"];
                if (!string.IsNullOrEmpty(tStr))
				{
					Global_Manager.m_Player_Info.SetPetInfoByJson(tStr);
				}
				
				tStr = _data["pet_deploy_info"];
                if (!string.IsNullOrEmpty(tStr))
				{
					Global_Manager.m_Player_Info.SetPetDeployInfoByJson(tStr);
				}
				
				#endregion

                callback();
            }, false));       
    }

    public void Sample_OffLine_SET()
    {
        // Saves a fixed gold value of 100 and logs the saved pairs when the save completes.
        var _data = new Dictionary<string, string>();
        // 오프라인 플레이의 경우 필요한 와 저장 목록
        var _log = "[SET]";
        _data.Add("gold", "100");

        StartCoroutine(Net_ST.I.OFF_Save(_data,
            delegate ()
            {
                _log = "[SET]";
                foreach (string _key in _data.Keys)
                {
                    _log += "  [" + _key + ":" + _data[_key] + "]";
                }
                Debug.LogWarning(_log);
            }, false));
    }
    #endregion

    public void Show_BigBanner_reset()
    {
        // Clears the saved big-banner off time.
        Net_ST.I.SAVETEXT("BIG_BANNER_OFFTIME", string.Empty);
    }

    public void Show_LeaveAccount()
    {
        // Confirmation for leaving the account. A yes answer is handled as ok_탈퇴한다 in CallBack.
        STM.I.PopupYesNo(this, m_PopupParent, "안내", 
            "계정 탈퇴를 진행하시겠습니까?\n탈퇴를 결정하신 이후 철회는 불가능합니다.", "CallBack", "ok_탈퇴한다");
    }

    public void Show_SandMail()
    {
        // Free-text report popup. The text comes back after '|' in the ok_건의한다 tag and is mailed
        // to the admin.
        STM.I.PopupText(this, m_PopupParent, "CallBack", "ok_건의한다", "신고및 건의", "이런점이 불만 입니다.", "신고및 건의사항을 적어주세요", true);
    }

	/// <summary>
	/// Alternates between the two media links. Each call opens the current link and switches to the
	/// other, so after the random first pick, clicks go Facebook, YouTube, Facebook, and so on.
	/// </summary>
	public void Click_Media()
	{
		switch(m_MEDIA)
		{
			case TYPE_MEDIA.NONE:
				m_MEDIA = UnityEngine.Random.Range(0, 2) == 0 ? TYPE_MEDIA.FACEBOOK : TYPE_MEDIA.YOUTUBE;
				break;

			case TYPE_MEDIA.FACEBOOK:
				Application.OpenURL(G.BuildSettings.LinkUrl_Media_FACEBOOK);
                m_MEDIA = TYPE_MEDIA.YOUTUBE;
			    break;

            case TYPE_MEDIA.YOUTUBE:
				Application.OpenURL(G.BuildSettings.LinkUrl_Media_YOUTUBE);
                m_MEDIA = TYPE_MEDIA.FACEBOOK;
				break;
		}
	}

    /// <summary>
    /// Shows a rewarded ad for the bottle letter. On success it draws one reward from BottleResult,
    /// loads the saved count for that item, adds the amount and saves it back, and shows the reward
    /// popup only after the save completes. Example: a roll of 25 passes the Shuffle weights 12, 7
    /// and 2, leaving 4, which is below the first Hammer weight of 12, so one hammer is given.
    /// </summary>
    protected void Show_BottleAD()
    {
        if (!Net_ST.I.IsConnect())
        {
            STM.I.PopupOk(this, m_PopupParent, "네트워크 연결", "네트워크 연결에 실패했습니다.");
            return;
        }

        StartCoroutine(G.Ads.RewardAd.ProcessShow(res =>
        {
            // The state is set to READY_TOUCH directly, without entry work, whatever the ad
            // result.
            m_UI_SATATE = UI_STATE.READY_TOUCH;
            if (res.IsSuccess)
            {
                // A time five minutes ahead is stored as ticks under LAST_BOTTLE_TIME.
                var lastCatchTime = DateTime.Now.AddMinutes(5);

                Net_ST.I.SAVETEXT("LAST_BOTTLE_TIME", lastCatchTime.Ticks.ToString());

                var randomPoint = UnityEngine.Random.Range(0, 100);

                var listIndex = 0;

                for (listIndex = 0; listIndex < BottleResult.Count; listIndex++)
                {
                    if (randomPoint < BottleResult[listIndex].Key)
                        break;
                    
                    randomPoint -= BottleResult[listIndex].Key;
                }

                // The clamp keeps the index in range if the loop runs past the last entry, which
                // could only happen if the weights summed to less than 100.
                listIndex = Mathf.Clamp(listIndex, 0, BottleResult.Count - 1);

                var loadData = new Dictionary<string, string> {
                    { ScriptPopupShopLite.ShopItemTypeToString(BottleResult[listIndex].Value.Key), "0" }
                };

                StartCoroutine(Net_ST.I.OFF_Load(loadData, () =>
                {
                    // An empty saved value counts as 0 before the reward amount is added.
                    var currentCount = string.IsNullOrEmpty(loadData[ScriptPopupShopLite.ShopItemTypeToString(BottleResult[listIndex].Value.Key)]) ? 0
                        : ScriptPopupShopLite.ShopItemTypeStringParseToInt(BottleResult[listIndex].Value.Key, loadData[ScriptPopupShopLite.ShopItemTypeToString(BottleResult[listIndex].Value.Key)]);

                    currentCount += BottleResult[listIndex].Value.Value;

                    var saveData = new Dictionary<string, string>
                    {
                        { ScriptPopupShopLite.ShopItemTypeToString(BottleResult[listIndex].Value.Key), currentCount.ToString() }
                    };

                    StartCoroutine(Net_ST.I.OFF_Save(saveData, () =>
                    {
                        STM.I.PopupOk(this, m_PopupParent, STM.I.Trans("안내"), BottleResult[listIndex].Value.Key, BottleResult[listIndex].Value.Value);
                    }, false));
                }, false));
            }
            else
            {
                STM.I.PopupOk(this, m_PopupParent, STM.I.Trans("안내"), STM.I.Trans("실패"));
            }
        }));
    }

    /// <summary>
    /// Instantiates a popup under the parent, with a UIPanel depth above the popups already there.
    /// Example: two existing children give depth 120. The prefab root needs a UIPanel, or setting
    /// the depth throws. Setting transform.parent keeps the world position, and the local scale is
    /// copied from the parent.
    /// </summary>
    public GameObject Make_Popup(Transform popupParent, GameObject popupPrefab)
    {
        var targetDepth = 100 + (popupParent.childCount * 10);

        var targetObj = Instantiate(popupPrefab);
        targetObj.SetActive(true);

        targetObj.transform.parent = popupParent.transform;
        targetObj.transform.localScale = popupParent.transform.localScale;
        targetObj.GetComponent<UIPanel>().depth = targetDepth;

        return targetObj;
    }

    void OnDestroy()
    {
		// Releases shared resources when the lobby object is destroyed.
		AF_STM.I.Resource_Clear();
    }
}
