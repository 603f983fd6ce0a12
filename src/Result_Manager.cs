/*
 * Runs the stage result screen. ShowResultPanel activates the panel and calls Init, which splits
 * the score into stage, bonus and pet rows, hides rows that are empty and starts the count
 * sequence. Wait_ShowScore records the experience through SetResultPoint, which saves planet
 * progress, unlocks the next planet and gives the first-clear reward. It then counts each row up
 * in MoveScore with staggered starts, while Update shows the running sum in the total label. A
 * back press sets m_isSkip, which cuts every wait and count short, and a second back press acts as
 * Next. A rewarded ad adds the same total again, and Next hands the planet object over to
 * Grow_Manager.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Result_Manager : Singleton<Result_Manager>
{
    public TweenPosition[] m_List_Tweener;
    public GameObject m_Next_Button;
    public GameObject m_AD_Button;
    public UILabel m_Label_total;
    public UILabel m_Label_stage_clear;
    public UILabel m_Label_game_bonus;
    public UILabel m_Label_pet_bonus;
    public UILabel m_Label_ad_bonus;
    public int m_stage_clear;
    public int m_game_bonus;
    public int m_pet_bonus;
    public int m_ad_bonus;
    public UITexture m_Texture_BG;
    public Transform m_Bottom_Line;
    float m_waitSeconds = 1f;
    bool m_movescore = false;

    /// <summary>
    /// These row amounts are fixed in Init; the public m_stage_clear and similar fields hold the
    /// animated values as they count up.
    /// </summary>
    int _stage; int _bonus; int _pet; int m_Total = 0;
    bool m_isSkip;
    /// <summary>
    /// The vertical shift used both to close gaps left by hidden rows and to place the bottom line
    /// under the last row.
    /// </summary>
    const float BOTTOM_EMPTY_SPACE = 65f;

    void Init()
    {
        // A heart is given back unless the game started free, and only while the player is below
        // the maximum.
        if (!Match3_Manager.isHeartFreeStart && Net_ST.I.INVEN_HEART < Net_ST.I.INVEN_HEART_MAX)
        {
            Dictionary<string, string> _dic = new Dictionary<string, string>();
            _dic.Add(ScriptPopupShopLite.ShopItemTypeToString(ShopItemType.Heart), (Net_ST.I.INVEN_HEART + 1).ToString());
            StartCoroutine(Net_ST.I.OFF_Save(_dic));
        }

        Match3_Manager.I.SaveStarCount();
        Match3_Manager.I.m_Bottle_Obj.SetShow(false);

        _stage = Global_Manager.m_Select_Stage.m_GOAL_SCORE;
        // With a goal of 1000, a score of 1300 and a pet value of 10, stage is 1000, bonus 300 and
        // pet 130 (the value is read as a percent of the full score), for a total of 1430.
        _bonus = Match3_Manager.I.GetScore() - _stage;
        _pet = (int)(Match3_Manager.I.GetScore() * (Match3_Manager.I.CheckPetAbilityPoint(PetSkillType.PER_CLEAR) * 0.01f));
        m_Total = _stage + _bonus + _pet;

        // Each hidden row moves the rows below it up by 65, so when both are hidden the ad row
        // rises 130.
        if (_bonus <= 0)
        {
            m_waitSeconds++;
            m_Label_game_bonus.transform.parent.gameObject.SetActive(false);

            SetLabelPosition(m_Label_pet_bonus.transform.parent, BOTTOM_EMPTY_SPACE);
            SetLabelPosition(m_Label_ad_bonus.transform.parent, BOTTOM_EMPTY_SPACE);
        }

        if (_pet <= 0)
        {
            m_waitSeconds++;
            m_Label_pet_bonus.transform.parent.gameObject.SetActive(false);

            SetLabelPosition(m_Label_ad_bonus.transform.parent, BOTTOM_EMPTY_SPACE);
        }

        ShowScore();
    }

    void SetLabelPosition(Transform _transform, float _value)
    {
        Vector3 _position = _transform.localPosition;
        _position.y += _value;
        _transform.localPosition = _position;
    }

    public void ShowResultPanel()
    {
        gameObject.SetActive(true);
        Init();

        foreach (TweenPosition _tween in m_List_Tweener)
        {
            // A non-zero target is pushed outward by how far the background differs from 720x1280;
            // for example a target x of -300 with a width of 800 becomes -380, while axes at zero
            // stay zero.
            float _fX = Mathf.Abs(_tween.to.x) > 0f ? (_tween.to.x + Mathf.Abs(m_Texture_BG.width - 720f) * Mathf.Sign(_tween.to.x)) : 0f;
            float _fY = Mathf.Abs(_tween.to.y) > 0f ? (_tween.to.y + Mathf.Abs(m_Texture_BG.height - 1280f) * Mathf.Sign(_tween.to.y)) : 0f;

            _tween.to = new Vector3(_fX, _fY);
            _tween.ResetToBeginning();
            _tween.PlayForward();
            _tween.enabled = true;
        }
    }

    public void ShowScore()
    {
        StartCoroutine(Wait_ShowScore());
    }

    IEnumerator Wait_ShowScore()
    {
        // Waits up to about one second before counting, or less if skipped.
        for (float _timer = 0f; _timer < 1; _timer += Time.deltaTime)
        {
            if (m_isSkip) break;
            yield return 0;
        }

        Grow_Manager.game_exp = m_Total;
        SetResultPoint(Grow_Manager.game_exp);

        // Post-increment staggers the starts at 0, 1 and 2 seconds; the wait then lasts one second
        // per shown row, so with three rows the buttons appear after 3 s.
        float _delay = 0f;
        StartCoroutine(MoveScore(m_Label_stage_clear, (int x) => m_stage_clear = x, _stage, _delay++));
        if (_bonus > 0) StartCoroutine(MoveScore(m_Label_game_bonus, (int x) => m_game_bonus = x, _bonus, _delay++));
        if (_pet > 0) StartCoroutine(MoveScore(m_Label_pet_bonus, (int x) => m_pet_bonus = x, _pet, _delay++));
        yield return StartCoroutine(WaitSeconds(_delay));

        m_Next_Button.SetActive(true);
        m_AD_Button.SetActive(true);

        // Planet 0 is the tutorial planet, so the tutorial takes over the result step there.
        if (Global_Manager.m_Select_Stage.m_Planet_Num == 0)
        {
            Tutorial_Manager.I.StartResult();
        }
    }

    void Update()
    {
        // While any count is running, the total label shows the sum of the animated row values.
        if (m_movescore)
        {
            m_Label_total.text = GetTotal().ToString();
        }

        // The first back press skips the animations and the second one proceeds as Next.
        if (STM.I.Is_PRESS_BACK(this))
        {
            if (!m_isSkip) m_isSkip = true;
            else Next_Clicked();
        }
    }

    /// <summary>
    /// The popup calls this by name with the action string that AD_Clicked passed in; any other
    /// string does nothing.
    /// </summary>
    public void CallBack(string _type)
    {
        Debug.Log("CallBack: " + _type);
        switch (_type)
        {
            case "광고시청":
                AD_Load();
                break;
            default:
                break;
        }
    }

    void SetResultPoint(int _Total)
    {
        bool isFirstGameClear = false;

        // Result points add up across calls, so an ad reward adds to the earlier total.
        if (Global_Manager.m_Result_Data == null)
        {
            Global_Manager.m_Result_Data = new Global_Manager.GameEndResult { resultPoint = _Total };
        }
        else
        {
            Global_Manager.m_Result_Data.resultPoint += _Total;
        }

        int _intPlanetFullExp = Global_Manager.m_Player_Info.planetInfo[Global_Manager.m_Select_Stage.m_Planet_Num].planetFullExp;

        // 첫 게임인지 체크
        if (Global_Manager.m_Select_Stage.m_Planet_Num == 0 && _intPlanetFullExp == 0)
        {
            isFirstGameClear = true;
        }

        _intPlanetFullExp += _Total;
        // The cap is the sum of grow experience over this planet's stages whose level number is 1;
        // three such stages of 500 each cap it at 1500.
        int _intMaxLevelExp = Global_Manager.m_STAGE_Dictionary.Values.Where(item => item.m_Planet_Num == Global_Manager.m_Select_Stage.m_Planet_Num && item.m_Level_Num == 1).Sum(item => item.m_PLANTS_GROW_EXP);

        if (_intPlanetFullExp >= _intMaxLevelExp)
        {
            _intPlanetFullExp = _intMaxLevelExp;
        }

        int _intPlanetProgress = 0; int _intPlantLevel = 1;
        Global_Manager.m_Planet_Res[Global_Manager.m_Select_Stage.m_Planet_Num].CalcPlanetProgress(_intPlanetFullExp, out _intPlanetProgress, out _intPlantLevel);

        // Reaching the unlock level opens the next planet only if some stage exists for it, and
        // creates its info entry when it is missing.
        if (_intPlantLevel >= Match3_Manager.I.m_Object_Planet.UNLOCK_LEVEL)
        {
            int nextPlanetId = Global_Manager.m_Select_Stage.m_Planet_Num + 1;

            if (Global_Manager.m_STAGE_Dictionary.Values.Any(item => item.m_Planet_Num == nextPlanetId))
            {
                if (!Global_Manager.m_Player_Info.planetInfo.ContainsKey(nextPlanetId))
                {
                    Global_Manager.m_Player_Info.planetInfo.Add(nextPlanetId, new UserInfoData.PlanetInfo());
                }

                if (!Global_Manager.m_Player_Info.planetInfo[nextPlanetId].isOpen)
                {
                    Global_Manager.m_Player_Info.planetInfo[nextPlanetId].isOpen = true;
                }
            }
        }

        Global_Manager.m_Player_Info.planetInfo[Global_Manager.m_Select_Stage.m_Planet_Num].planetFullExp = _intPlanetFullExp;

        Dictionary<string, string> _dic = new Dictionary<string, string>();
        // The whole planet info is serialized, so the value written just above is included in the
        // save.
        _dic.Add("planet_info", Global_Manager.m_Player_Info.PlanetInfoToJson());

        // 첫번째 플레이에 보너스! 
        if (isFirstGameClear)
        {
            Tutorial_Manager.isReward = true;
            // The star item is saved as the current gem count plus 50.
            _dic.Add(ScriptPopupShopLite.ShopItemTypeToString(ShopItemType.Star), (Net_ST.I.INVEN_GEM + 50).ToString());
        }
        else Tutorial_Manager.isReward = false;

        StartCoroutine(Net_ST.I.OFF_Save(_dic));

        Debug.Log("Result Point : " + Global_Manager.m_Result_Data.resultPoint);
    }

    int GetTotal()
    {
        return m_stage_clear + m_game_bonus + m_pet_bonus + m_ad_bonus;
    }

    public void AD_Clicked()
    {
        STM.I.PopupYesNo(this, Match3_Manager.I.m_Panel_POPUP, STM.I.Trans("안내"), STM.I.Trans("성장 포인트 2배 획득"), _text2: STM.I.Trans("( 짧은 광고 시청 후 보상을 받을 수 있습니다 )"), "CallBack", "광고시청");
    }

    void AD_Load()
    {
        GameObject _loading = STM.I.PopupLoading(transform);
        // On success the skip flag is reset so the ad row can count up; experience and result
        // points grow by m_Total again, and the total label ends at twice m_Total.
        StartCoroutine(G.Ads.RewardAd.ProcessShow((RewardAdResult res) =>
        {
            if (res.IsSuccess)
            {
                Destroy(_loading);

                m_isSkip = false;
                Grow_Manager.game_exp += m_Total;
                SetResultPoint(m_Total);
                StartCoroutine(MoveScore(m_Label_ad_bonus, (int x) => m_ad_bonus = x, m_Total, 0));

                // The button is hidden so the reward cannot be claimed twice.
                m_AD_Button.SetActive(false);
            }
            else
            {
                Destroy(_loading);
                STM.I.PopupOk(this, Match3_Manager.I.m_Panel_POPUP, STM.I.Trans("안내"), STM.I.Trans("실패"));
            }
        }, string.Empty));
    }

    public void Move_BottomLine(float to_y)
    {
        TweenPosition tween = m_Bottom_Line.GetComponent<TweenPosition>();

        // The line only moves down: a target above its current goal is ignored, and the tween
        // starts from where the line is now.
        if (to_y - BOTTOM_EMPTY_SPACE > tween.to.y)
        {
            return;
        }

        tween.from.y = m_Bottom_Line.transform.localPosition.y;
        tween.to.y = to_y - BOTTOM_EMPTY_SPACE;
        tween.ResetToBeginning();
        tween.enabled = true;
        tween.PlayForward();
    }

    public void Next_Clicked()
    {
        if (Global_Manager.m_Select_Stage.m_Planet_Num == 0)
        {
            Tutorial_Manager.I.ResultSkip();
        }

        StartCoroutine(ChangeGrowScene());
    }

    IEnumerator ChangeGrowScene()
    {
        // The panel's own tween plays in reverse while the grow screen starts and takes over the
        // planet object.
        UITweener tween = GetComponent<UITweener>();
        tween.ResetToBeginning();
        tween.PlayReverse();
        tween.enabled = true;

        Grow_Manager.I.gameObject.SetActive(true);
        Grow_Manager.I.Init();

        float timer = 0f;

        AnimatedAlpha alpha = Grow_Manager.I.GetComponent<AnimatedAlpha>();

        Match3_Manager.I.m_Object_Planet.transform.parent = Grow_Manager.I.m_Panel_Planet;
        Match3_Manager.I.m_Object_Planet.GetComponent<UIPlayTween>().Play(true);
        // Each child is switched off and on again, so its OnDisable and OnEnable handlers run once
        // more.
        Match3_Manager.I.m_Object_Planet.transform.GetChild(0).gameObject.SetActive(false);
        Match3_Manager.I.m_Object_Planet.transform.GetChild(0).gameObject.SetActive(true);
        Match3_Manager.I.m_Object_Planet.transform.GetChild(1).gameObject.SetActive(false);
        Match3_Manager.I.m_Object_Planet.transform.GetChild(1).gameObject.SetActive(true);
        Match3_Manager.I.gameObject.SetActive(false);

        UIPanel _panel = Grow_Manager.I.m_Panel_Planet.GetComponent<UIPanel>();
        Vector2 _offset = _panel.clipOffset;
        // Over about one second the grow screen fades in and the clip offset slides from 0 to
        // -200; alpha is forced to 1 afterwards because timer can overshoot.
        while (timer < 1)
        {
            timer += Time.deltaTime;
            alpha.alpha = timer;
            _offset.y = Mathf.Lerp(0, -200, timer);
            _panel.clipOffset = _offset;
            yield return null;
        }

        Match3_Manager.I.m_Object_Planet.ShowButterfly();
        alpha.alpha = 1;
        Grow_Manager.I.Progress();
        this.gameObject.SetActive(false);
    }

    IEnumerator MoveScore(UILabel _label, System.Action<int> _score, int _goal, float _delay)
    {
        yield return StartCoroutine(WaitSeconds(_delay));
        _label.transform.parent.gameObject.SetActive(true);
        Move_BottomLine(_label.transform.parent.localPosition.y);

        bool loopEnd = false;
        float timer = 0f;

        while (!loopEnd)
        {
            // A skip jumps to the end value; the loop runs one more pass after reaching 1, so the
            // exact goal is written.
            if (m_isSkip) { timer = 1; }
            if (timer >= 1f) { loopEnd = true; }
            int _current = (int)Mathf.Lerp(0, _goal, timer);
            _score(_current);
            _label.text = _current.ToString();
            timer += Time.deltaTime;
            yield return 0;
            // The flag stays set until one frame after the last value, so Update shows the final
            // total.
            m_movescore = true;
        }

        yield return null;
        m_movescore = false;
    }

    IEnumerator WaitSeconds(float _delay)
    {
        // A skip ends the wait at once.
        for (float _timer = 0f; _timer < _delay; _timer += Time.deltaTime)
        {
            if (m_isSkip) break;
            yield return 0;
        }
    }
}
