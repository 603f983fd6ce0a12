/*
 * Runs the match-3 tutorial as one coroutine script: typed speech bubbles that advance on a tap,
 * guided moves, item steps, and a hand-back to normal play. A guided move gives the engine a pair
 * of cells, places four mask sprites, loops a finger hint, and waits until Matching is called and
 * the engine returns to PLAYING_READY. A single isSkip flag, raised by Update on any click or back
 * press, advances text, stops finger hints and shortens waits. A result-screen hint, a growth
 * message sequence and a skip button that saves progress share the bubble and the finger.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;


public class Tutorial_Manager : Singleton<Tutorial_Manager>
{
    public UISprite m_FingerSprite;
    public GameObject m_TextBubble;
    public Transform m_TextBubble_arrow;
    public UILabel m_TextBubble_Text;
    public Transform m_Sprite_up;
    public Transform m_Sprite_down;
    public Transform m_Sprite_right;
    public Transform m_Sprite_left;
    public BoxCollider m_Collider_item_MIX;
    public BoxCollider m_Collider_item_HAMMER;

    /// <summary>
    /// Raised by Update; ShowText, FingerWait and Result clear it, while WaitSeconds only ends
    /// early on it, so one tap can end several waits that overlap.
    /// </summary>
    private bool isSkip;
    private bool isClicked;
    /// <summary>
    /// One-shot: Matching sets it and CheckMatching clears it when read.
    /// </summary>
    private bool isMatching;
    private bool isResultSkip;
    
    private List<int> colorList = new List<int>();
    /// <summary>
    /// Static, so it keeps its value across scenes; SkipBtnClicked sets it true only when the skip
    /// grants the first-time gem bonus.
    /// </summary>
    public static bool isReward = false;

    public void Initialization()
    {
        // Item colliders stay off until their step, and zero masks hide the top and bottom sprites
        // and put both side sprites at x 0.
        Singleton<Match3_Manager>.I.m_engine.m_playing_Tutorial = true;
        m_Collider_item_MIX.enabled = false;
        m_Collider_item_HAMMER.enabled = false;
        SetCollider(0, 0, 0, 0);

        StartCoroutine(Script());
    }

    void Update()
    {
        if (Input.GetMouseButtonDown(0) || STM.I.Is_PRESS_BACK(this)) isSkip = true;
    }

    IEnumerator Script() // 튜토리얼 진행 내용
    {
        yield return StartCoroutine(ShowText("튜토리얼을 시작할 거예요"));
        yield return StartCoroutine(ShowText("잘 보고 따라 해 주세요"));
        yield return StartCoroutine(ShowText("아래에 알록달록 귀여운 블록들은 원소에요"));
        yield return StartCoroutine(ShowText("이 원소들을 잘 조합하면 식물들의 성장 에너지가 된답니다"));
        yield return StartCoroutine(ShowText("그럼 이제 원소들을 조합해 볼까요?"));

        // Hands the engine the pair of cells for this move before the hint starts.
        Singleton<Match3_Manager>.I.m_engine.Tutorial_Lock(new Vector2(2, 3), new Vector2(3, 3));
        // The Vector4 is (up, down, right, left) for SetCollider; here the horizontal masks are
        // centred at x -84.5 with width 169, and the side masks sit at x 0 and -169.
        yield return WaitMatching(
                new Vector4(84.5f, 0, 0, -169),
                new Vector3(-82, -290),
                new Vector3(8, -290),
                1,
                "같은 원소 3개를 매치해 보세요"
                );

        yield return StartCoroutine(ShowText("잘했어요!"));
        yield return StartCoroutine(ShowText("이렇게 성장 에너지를 획득해 식물을 성장시킬 수 있어요"));
        yield return StartCoroutine(ShowText("이번엔 조금 특별한 원소를 만들어 볼 거예요"));

        Singleton<Match3_Manager>.I.m_engine.Tutorial_Lock(new Vector2(5, 2), new Vector2(6, 2));
        yield return WaitMatching(
                new Vector4(169, 84.5f, 253.5f, 84.5f),
                new Vector3(175, -203),
                new Vector3(265, -203),
                1,
                "같은 원소 4개를 매치해 보세요"
                );
        Singleton<Match3_Manager>.I.m_engine.Tutorial_Lock(new Vector2(5, 4), new Vector2(5, 3));
        yield return WaitMatching(
                new Vector4(84.5f, -84.5f, 169, 84f),
                new Vector3(198, -365),
                new Vector3(198, -265),
                1,
                "만들어진 특별한 원소를 이동시켜 보세요"
                );

        yield return StartCoroutine(ShowText("잘했어요!"));
        yield return StartCoroutine(ShowText("이렇게 특별한 원소를 사용하면 성장 에너지를 많이 모을 수 있어요"));
        yield return StartCoroutine(ShowText("이번엔 식물들의 소망을 들어 줄 거예요"));
        // Moves the bubble lower and mirrors its arrow for the request step; it is raised again
        // after the match.
        SetUpDownTextBubble(false);

        Singleton<Match3_Manager>.I.Tutorial_Request();
        Singleton<Match3_Manager>.I.m_engine.Tutorial_Lock(new Vector2(2, 5), new Vector2(3, 5));
        yield return StartCoroutine(ShowText("식물들은 가끔 말풍선 모양으로 필요한 원소를 알려 줘요"));
        yield return StartCoroutine(ShowText("식물이 원하는 원소를 어서 구해주도록 해요"));
        yield return WaitMatching(
                new Vector4(-84.5f, -169, 0, -169),
                new Vector3(-59, -446),
                new Vector3(36, -446),
                1,
                "식물이 원하는 원소를 매치해 보세요"
                );

        SetUpDownTextBubble(true);
        yield return StartCoroutine(ShowText("잘했어요!"));
        yield return StartCoroutine(ShowText("이렇게 식물들의 소망을 들어주면 더욱 빨리 성장한답니다"));
        yield return StartCoroutine(ShowText("이번에는 위급할 때 사용할 아이템에 대해 알려 줄게요"));

        m_Collider_item_MIX.enabled = true;
        // An empty Vector4 hides the top and bottom masks; from equals to, so the finger taps in
        // place.
        yield return WaitMatching(new Vector4(),
            new Vector3(275, 83),
            new Vector3(275, 83),
            1,
            "소용돌이 아이템을 사용해 보세요"
            );
        m_Collider_item_MIX.enabled = false;

        yield return StartCoroutine(ShowText("소용돌이 아이템은 모든 원소를 다시 섞어줘요"));
        yield return StartCoroutine(ShowText("다른 행성에는 방해물들이 있는데 방해물 제거에도 도움이 될 거예요"));
        yield return StartCoroutine(ShowText("이번에는 다음 아이템에 대해 알려 줄게요"));

        Singleton<Match3_Manager>.I.m_engine.Tutorial_Lock(new Vector2(-1, -1), new Vector2(-1, -1));

        m_Collider_item_HAMMER.enabled = true;
        yield return WaitMatching(
                new Vector4(84.5f, 0, 84.5f, 0),
                new Vector3(375, 83),
                new Vector3(120, -290),
                1,
                "뿅망치 아이템을 사용해 보세요"
                );

        m_Collider_item_HAMMER.enabled = false;

        yield return StartCoroutine(ShowText("뿅망치 아이템은 어려운 상황을 극복하는데 도움이 될 거예요"));
        yield return StartCoroutine(ShowText("알려 드린 방법들로 식물을 성장시켜 보세요"));



        SetActiveTextBubble(false);
        SetActiveCollider(false);
        Singleton<Match3_Manager>.I.m_engine.Tutorial_Unlock();

        Singleton<Match3_Manager>.I.m_engine.m_playing_Tutorial = false;
    }

    public void ResultSkip()
    {
        isResultSkip = true;
        // The Result loop still finishes its current one-second wait before it exits.
        m_FingerSprite.gameObject.SetActive(false);
    }

    public void StartResult()
    {
        StartCoroutine(Result());
    }

    IEnumerator Result() // 결과 창 튜토리얼
    {
        m_FingerSprite.gameObject.SetActive(true);
        m_FingerSprite.transform.localPosition = new Vector3(104, -562);
        while (!isResultSkip)
        {
            FingerImageChange("finger_1");
            yield return new WaitForSeconds(1);
            FingerImageChange("finger_2");
            yield return new WaitForSeconds(1);
        }
        isSkip = false;
        m_FingerSprite.gameObject.SetActive(false);
    }

    public Coroutine StartGrow()
    {
        return StartCoroutine(Grow());
    }

    IEnumerator Grow()// 성장 보여줄 동안
    {
        yield return StartCoroutine(WaitSeconds(2));

        yield return StartCoroutine(ShowText("식물이 성장하면서 행성이 정화되고 있어요!"));
        yield return StartCoroutine(ShowText("알려드린 방법으로 많은 행성을 다시 아름답게 가꾸어봐요"));
        yield return StartCoroutine(ShowText("지금까지 튜토리얼을 잘 따라와 주셔서 감사합니다"));
    }

    IEnumerator WaitMatching(Vector4 pos, Vector3 from, Vector3 to, float duration, string text) // 매치 도움말
    {
        // Clears a match reported earlier so that it cannot finish this step.
        isMatching = false;
        SetActiveTextBubble(true);
        // Not awaited, and with _isFinger true, so the tap that skips typing is left set for
        // FingerWait to consume; it is stopped once the match is made.
        Coroutine _hintText = StartCoroutine(ShowText(text, true));
        SetCollider(pos.x, pos.y, pos.z, pos.w);

        // Each pass runs the finger hint until a tap, waits for the button to be released, then
        // checks for a match; a match reported after the release is picked up on the pass after
        // the next tap.
        while (!CheckMatching())
        {
            yield return StartCoroutine(FingerWait(from, to, duration));
            while (!CheckInput()) yield return null;
            
        }
      
        // The hint text is stopped mid-wait; then the masks clear and the step waits until the
        // engine reports PLAYING_READY.
        StopCoroutine(_hintText);
        SetActiveTextBubble(false);
        SetCollider(0, 0, 0, 0);

        while (!CheckEngineState()) yield return null;
    }
    private bool CheckInput()
    {
        // True once the primary button is up, so a swipe is finished before the match check.
        if (Input.GetMouseButton(0)) return false;
        return true;
    }
    public bool CheckEngineState()
    {

        if (Singleton<Match3_Manager>.I.m_engine.GetState() == MatchPuzzle_engine.UI_STATE.PLAYING_READY) return true;
        return false;
    }
    public void Matching()
    {
        isMatching = true;
    }

    private bool CheckMatching()
    {
        if (isMatching)
        {
            isMatching = false;
            return true;
        }

        return false;
    }

    private void FingerImageChange(string spriteName)
    {
        m_FingerSprite.spriteName = spriteName;
    }

    private TweenPosition FingerMovePoint(Vector3 from, Vector3 to, float duration)
    {
        // Adds a new tween on each call; FingerWait destroys it when it ends, so one is added per
        // hint.
        TweenPosition tween = m_FingerSprite.gameObject.AddComponent<TweenPosition>();
        tween.from = from;
        tween.to = to;
        tween.duration = duration;
        tween.style = UITweener.Style.Once;

        return tween;
    }

    private IEnumerator FingerWait(Vector3 from, Vector3 to, float duration) // 손가락 커서 나타나는 시간 만큼
    {
        m_FingerSprite.gameObject.SetActive(true);

        TweenPosition tween = FingerMovePoint(from, to, duration);

        while (!isSkip)
        {
            // Each cycle replays the slide with finger_2, then holds finger_1 for 0.5 s; the waits
            // end on a tap, so the loop stops within a frame of it.
            tween.ResetToBeginning();
            tween.PlayForward();
            tween.enabled = true;

            FingerImageChange("finger_2");
            yield return WaitSeconds(tween.duration);
            FingerImageChange("finger_1");
            yield return WaitSeconds(0.5f);
        }
        
        isSkip = false;
        Destroy(tween);
        m_FingerSprite.gameObject.SetActive(false);
    }

    private void SetActiveTextBubble(bool isEnable)
    {
        m_TextBubble.SetActive(isEnable);
    }

    /// <summary>
    /// Up puts the bubble at y 501 with the arrow turned in the plane; down puts it at y 156 with
    /// the arrow flipped about the vertical axis.
    /// </summary>
    private void SetUpDownTextBubble(bool isUp)
    {
        if (isUp)
        {
            m_TextBubble_arrow.localPosition = new Vector3(34, -173);
            m_TextBubble_arrow.localEulerAngles = new Vector3(0, 0, 180);
            m_TextBubble.transform.localPosition = new Vector3(0, 501, 10);
        }
        else
        {
            m_TextBubble_arrow.localPosition = new Vector3(34, -14);
            m_TextBubble_arrow.localEulerAngles = new Vector3(0, 180);
            m_TextBubble.transform.localPosition = new Vector3(0, 156, 10);
        }
    }

    private IEnumerator ShowText(string _text, bool _isFinger = false)
    {
        SetActiveTextBubble(true);

        // Typing shows one more character every 0.1 s, so a 20-character line takes about 2.1 s,
        // counting the empty first step.
        string text = STM.I.Trans(_text);

        for (int i = 0; i <= text.Length; ++i)
        {
            m_TextBubble_Text.text = text.Substring(0, i);
            yield return StartCoroutine(WaitSeconds(0.1f));
        }
        // A tap during typing makes each remaining wait end at once; clearing it here means a
        // fresh tap is needed to move on.
        isSkip = false;
        while (!isSkip)
            yield return null;

        //_isFinger 일 때 텍스트가 넘어가버려서 수정
        if (!_isFinger)
        {
            isSkip = false;
        }
    }

    private void SetActiveCollider(bool isActive)
    {
        m_Sprite_up.gameObject.SetActive(isActive);
        m_Sprite_down.gameObject.SetActive(isActive);
        m_Sprite_right.gameObject.SetActive(isActive);
        m_Sprite_left.gameObject.SetActive(isActive);
    }

    /// <summary>
    /// For (169, 84.5, 253.5, 84.5) the top mask is at (169, 169) with width 169. A width that
    /// truncates to 0 hides both horizontal masks.
    /// </summary>
    private void SetCollider(float up, float down, float right, float left)
    {
        SetActiveCollider(true);

        m_Sprite_up.localPosition = new Vector3((right + left) * 0.5f, up);
        m_Sprite_up.GetComponent<UIWidget>().width = (int)Mathf.Abs(right - left);
        m_Sprite_down.localPosition = new Vector3((right + left) * 0.5f, down);
        m_Sprite_down.GetComponent<UIWidget>().width = (int)Mathf.Abs(right - left);
        if ((int)Mathf.Abs(right - left) <= 0)
        {
            m_Sprite_up.gameObject.SetActive(false);
            m_Sprite_down.gameObject.SetActive(false);
        }

        m_Sprite_right.localPosition = new Vector3(right, 0);
        m_Sprite_left.localPosition = new Vector3(left, 0);
    }
    public int GetBlockColor()
    {
        // Hands out colors first in, first out; an empty list yields 0.
        if (colorList.Count <= 0) return 0;
        int color = colorList[0];
        colorList.RemoveAt(0);

        return color;
    }

    /// <summary>
    /// Uses scaled time and leaves isSkip set when it breaks, so callers decide when to clear it.
    /// </summary>
    private IEnumerator WaitSeconds(float delay)
    {
        float timer = 0;
        while (timer < delay)
        {
            if (isSkip) break;

            timer += Time.deltaTime;
            yield return null;
        }
    }

    #region Tutorial Skip
    public void SkipBtnClicked()
    {
        // Read before planet 0's exp is overwritten below; true only for planet 0 with no exp yet.
        bool isFirst = Global_Manager.m_Select_Stage.m_Planet_Num == 0 && Global_Manager.m_Player_Info.planetInfo[0].planetFullExp == 0;

        // 첫 클리어 기준으로 해당 스테이지의 오픈 조건 점수 이상 획득했다고 처리
        int addedPoint = 0;
        // Totals m_PLANTS_GROW_EXP over planet 0, level 1 stages and replaces planet 0's exp with
        // the sum; stages of 100 and 50 give 150.
        var stages = Global_Manager.m_STAGE_Dictionary.Values.Where(item => item.m_Planet_Num == 0 && item.m_Level_Num == 1).ToList();
        foreach (StageData stage in stages)
        {
            addedPoint += stage.m_PLANTS_GROW_EXP;
        }

        Global_Manager.m_Player_Info.planetInfo[0].planetFullExp = addedPoint;

        if (!Global_Manager.m_Player_Info.planetInfo.ContainsKey(1))
            Global_Manager.m_Player_Info.planetInfo.Add(1, new UserInfoData.PlanetInfo());
        Global_Manager.m_Player_Info.planetInfo[1].isOpen = true;

        Dictionary<string, string> saveData = new Dictionary<string, string>();

        saveData.Add("planet_info", Global_Manager.m_Player_Info.PlanetInfoToJson());

        if (isFirst)
        {
            isReward = true;
            // The saved value is the new total, current gems plus 50, not the increment.
            saveData.Add(ScriptPopupShopLite.ShopItemTypeToString(ShopItemType.Star), (Net_ST.I.INVEN_GEM + 50).ToString());
        }
        else
            isReward = false;

        // Adds one heart as a new total, unless the game began heart-free or hearts are already at
        // max.
        if (!Match3_Manager.isHeartFreeStart && Net_ST.I.INVEN_HEART < Net_ST.I.INVEN_HEART_MAX)
        {
            saveData.Add(ScriptPopupShopLite.ShopItemTypeToString(ShopItemType.Heart), (Net_ST.I.INVEN_HEART + 1).ToString());
        }

        StartCoroutine(Net_ST.I.OFF_Save(saveData));

        Global_Manager.m_IsScrollPlanetView = true;
        // The lobby opens on the planet view and receives the summed exp as this result's points.
        Global_Manager.m_Result_Data = new Global_Manager.GameEndResult() { resultPoint = addedPoint };
        ChangeScene("LobbyScene", new List<string> { "bgm_puzzle" });
    }
    #endregion
}
