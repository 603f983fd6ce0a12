/*
 * Shows a popup that lists every pet resource as a slot in a table and runs in one of two modes
 * chosen by InitPopup. Select mode assigns an opened pet to one deploy slot. Browse mode opens a
 * skill balloon under the clicked pet's row and offers a paid draw or a daily ad-rewarded draw.
 * m_UI_SATATE gates input: Update moves CREATED to READY_TOUCH, draws hold DO_GACHA until
 * OnGachaResult, and Close plays a tween that ends in Closed. Yes/no popups answer through
 * CallBack by string key, and isChanged tells Closed whether to fire onSelectChangeCallback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Newtonsoft.Json;

public class ScriptPopupPetList : MonoBehaviour, MonoBehaviour_Event
{
    /// <summary>
    /// Buttons, the back key and Close act only in READY_TOUCH, so the other states block input
    /// while a draw or the close animation runs.
    /// </summary>
    public enum UI_STATE
    {
        CREATED = 0,
        READY_TOUCH,
        DO_GACHA,
        CLOSE_ANI,
        CLOSED,
    }
    public UI_STATE m_UI_SATATE;

    public UIPanel m_Popuop_Panel;

    public GameObject m_Gem_UI;
    public UILabel m_Label_Gem;

    public UILabel m_Select_Title_Text;
    public UILabel m_Now_Bonus_Text;

    public UIPanel m_NonScrollPanelObj;
    public GameObject m_Pet_Slot_Item_Prefab;
    public UITable m_Pet_Table;

    public UIScrollView m_Pet_Scroll;
    public GameObject m_Click_Info_Object_Dummy;
    public Transform m_TopLine;
    public Transform m_BottomLine;
    public GameObject m_Close_Button;

    public GameObject m_Normal_Gacha_Button;
    public GameObject m_Free_Gacha_Button;

    public Action onSelectChangeCallback;
    protected bool isSelectMode;
    protected GameObject selectedItem;
    protected int[] orignalPetDeployInfo;
    protected bool isChanged;
    private Coroutine tweenCoroutine;
    /// <summary>
    /// Index into petDeployInfoList for the slot being edited in select mode; it stays -1 until
    /// InitPopup sets it.
    /// </summary>
    protected int selectSlotId = -1;
    /// <summary>
    /// Dummy table cells inserted after the clicked pet's row; index 1 carries the balloon, and the
    /// list is empty whenever no balloon is shown.
    /// </summary>
    protected List<GameObject> selectInfoObjects = new List<GameObject>();
    /// <summary>
    /// Index into m_Pet_Skill_Block_Icon_Res, parsed from a "(&amp;:n)" tag in the skill text, or
    /// -1 when the text has no tag.
    /// </summary>
    protected int selectInfoBlockImgId = -1;
    /// <summary>
    /// Earliest time the free draw is allowed; MinValue means it is available now.
    /// </summary>
    protected DateTime dailyGachaTime = DateTime.MinValue;
    /// <summary>
    /// Hours added to the current time after a successful ad draw to set the next free draw.
    /// </summary>
    protected double nextGachaHour = 20.0f;

    protected ScriptPopupOk askPopup;

    // Use this for initialization
    void Start()
    {
        // Update switches this to READY_TOUCH on its first run, so the popup takes no input before
        // that.
        m_UI_SATATE = UI_STATE.CREATED;
        m_Pet_Scroll.gameObject.SetActive(true);
    }

    public void InitPopup(bool _isSelectMode, int _selectSlotId)
    {
        // The scroll panel is drawn above the popup panel, and the non-scroll panel that hosts
        // child popups is drawn above both, so those popups cover the list.
        m_Pet_Scroll.GetComponent<UIPanel>().depth = m_Popuop_Panel.depth + 1;
        m_NonScrollPanelObj.depth = m_Popuop_Panel.depth + 2;

        m_Now_Bonus_Text.text = string.Format("보너스 성장 포인트 획득 효과는 중복 적용 됩니다\n[F6B00C]현재 {0}%[-]", 99);
        isSelectMode = _isSelectMode;
        selectSlotId = _selectSlotId;
        // InitList reads isSelectMode and selectSlotId to mark the deployed pet, so it must run
        // after both are assigned.
        InitList();
        m_Select_Title_Text.gameObject.SetActive(isSelectMode);
        m_Gem_UI.SetActive(!isSelectMode);
        m_Normal_Gacha_Button.SetActive(!isSelectMode);
        m_Free_Gacha_Button.SetActive(!isSelectMode);

        if (isSelectMode)
        {
            var closeButtonWidget = m_Close_Button.GetComponent<UIWidget>();
            closeButtonWidget.leftAnchor.absolute = -51;
            closeButtonWidget.rightAnchor.absolute = 51;

            orignalPetDeployInfo = new int[Global_Manager.m_Player_Info.petDeployInfoList.Count];
            Global_Manager.m_Player_Info.petDeployInfoList.CopyTo(orignalPetDeployInfo);
        }
        else
        {
            // Reads ticks that CallBack saved under the same key; the default "0" gives
            // DateTime(0), which equals MinValue, so a player who has never drawn gets the free
            // draw at once.
            dailyGachaTime = new DateTime(long.Parse(Net_ST.I.LOADTEXT("DAILY_GACHA_TIME", "0")));
        }

        // Both draw buttons go inert when no pet can still be raised by a draw; OnNormalGacha and
        // OnDailyGacha check CheckCanGacha again in any case.
        if (!isSelectMode && !CheckCanGacha())
        {
            m_Normal_Gacha_Button.GetComponent<UIButton>().enabled = false;
            m_Normal_Gacha_Button.GetComponent<ShakeButton>().Stop();
            m_Free_Gacha_Button.GetComponent<UIButton>().enabled = false;
            m_Free_Gacha_Button.GetComponent<ShakeButton>().Stop();
        }
        // Hides the banner while the popup is open; OnDestroy shows it again.
        G.Ads.BannerAd.SetViewStateRef(false);
    }

    protected void InitList()
    {
        // One slot per pet resource, in resource order. Each slot is named by its id string, and
        // OnPetItemClick and OnGachaResult find slots by that name. Because item is declared
        // inside the loop, each click lambda captures its own pet.
        for (int i = 0; i < Global_Manager.m_Pet_Res.Count; i++)
        {
            PetInfoData item = Global_Manager.m_Pet_Res[i];

            var slotItem = NGUITools.AddChild(m_Pet_Table.gameObject, m_Pet_Slot_Item_Prefab).GetComponent<PetListSlot>();
            slotItem.gameObject.SetActive(true);

            slotItem.InitSlot(item, () => {
                OnPetItemClick(item.id);
            });
            slotItem.name = item.id.ToString();

            // Indexes petDeployInfoList with selectSlotId, so select mode needs a valid slot index
            // here.
            if (isSelectMode && Global_Manager.m_Player_Info.petDeployInfoList[selectSlotId] == item.id)
            {
                slotItem.SetSelectImg(true);
            }
        }

        m_Pet_Table.Reposition();
        m_Pet_Scroll.ResetPosition();
    }

    public void OnPetItemClick(int id)
    {
        // Pets that are not in petInfo or not opened do nothing. A hint popup appears only for
        // gachaPickable ones. First throws if the id has no resource entry.
        if (!Global_Manager.m_Player_Info.petInfo.ContainsKey(id) || !Global_Manager.m_Player_Info.petInfo[id].isOpen)
        {
            if (Global_Manager.m_Pet_Res.First((PetInfoData item) => { return item.id == id; }).gachaPickable)
            {
                STM.I.PopupOk(this, m_NonScrollPanelObj.transform, STM.I.Trans("만나지 못한 친구"), STM.I.Trans("아직 만나지 못한 친구야"), _text2: STM.I.Trans("( 뽑기를 통해 획득 할 수 있습니다 )"));
            }
            return;
        }
        
        var target = m_Pet_Table.transform.FindChild(id.ToString());
        if (isSelectMode)
        {
            // hasId is read before any displacement, so the final PlacePet depends on the state at
            // click time and not on what the removal steps leave. Each step that runs updates the
            // slot marks and sets isDepChanged.
            bool isDepChanged = false;
            bool hasId = Global_Manager.m_Player_Info.IsDeploy(id, selectSlotId);

            if (Global_Manager.m_Player_Info.IsDeploy(id))
            {
                Global_Manager.m_Player_Info.DisplacePet(id, -1);
                target.GetComponent<PetListSlot>().SetCheckImg(false);
                target.GetComponent<PetListSlot>().SetSelectImg(false);
                isChanged = isDepChanged = true;
            }
            if (!Global_Manager.m_Player_Info.IsDeploy(-1, selectSlotId))
            {
                // The id stored in the edited slot is read before DisplacePet(-1, selectSlotId)
                // runs, so the slot object being cleared is that previous pet's.
                var changeObj = m_Pet_Table.transform.FindChild(Global_Manager.m_Player_Info.petDeployInfoList[selectSlotId].ToString());
                changeObj.GetComponent<PetListSlot>().SetCheckImg(false);
                changeObj.GetComponent<PetListSlot>().SetSelectImg(false);
                Global_Manager.m_Player_Info.DisplacePet(-1, selectSlotId);
                isChanged = isDepChanged = true;
            }
            if (!hasId)
            {
                Global_Manager.m_Player_Info.PlacePet(id, selectSlotId);
                target.GetComponent<PetListSlot>().SetCheckImg(true);
                target.GetComponent<PetListSlot>().SetSelectImg(true);
                isChanged = isDepChanged = true;
            }

            // Saves the deploy list as JSON only when a step ran. isChanged stays set so Closed
            // can fire onSelectChangeCallback.
            if (isDepChanged)
            {
                var saveData = new Dictionary<string, string>();
                saveData.Add("pet_deploy_info", Global_Manager.m_Player_Info.PetDeployInfoToJson());
                StartCoroutine(Net_ST.I.OFF_Save(saveData));
            }
        }
        else
        {
            // Stops any running balloon tween first so two coroutines never resize the same cells.
            if (tweenCoroutine != null)
                StopCoroutine(tweenCoroutine);

            if (selectedItem != null)
            {
                selectedItem.GetComponent<PetListSlot>().SetSelectImg(false);

                // A second click on the open pet collapses the balloon and clears the selection
                // when the tween ends. A click on another pet drops the old cells at once and
                // opens a new balloon.
                if (int.Parse(selectedItem.name) == id)
                {
                    tweenCoroutine = StartCoroutine(TextBoxTween(false, () => {
                        tweenCoroutine = null;
                        DestroyAllDummy();
                        m_Pet_Table.Reposition();
                        selectedItem = null;
                    }));
                    return;
                }
                DestroyAllDummy();
            }

            target.GetComponent<PetListSlot>().SetSelectImg(true);
            selectedItem = target.gameObject;
            // The sibling index is taken after DestroyAllDummy, so it counts only pet slots.
            InitSelectInfo(id, target.GetSiblingIndex());
        }
    }

    protected void DestroyAllDummy()
    {
        for (int i = 0; i < selectInfoObjects.Count; i++)
        {
            // DestroyImmediate removes the cells within this call, so sibling indices computed
            // right after it already exclude them.
            DestroyImmediate(selectInfoObjects[i]);
        }
        selectInfoObjects.Clear();
    }

    protected void InitSelectInfo(int petId, int siblingIndex)
    {
        // Index just past the clicked slot's row. For example, siblingIndex 4 gives (4/3 + 1) * 3
        // = 6, so the three cells sit at 6, 7 and 8, right after the row of slots 3 to 5.
        var rowTableIndexEnd = ((siblingIndex / 3) + 1) * 3;
        for (int i = 0; i < 3; i++)
        {
            var newTextBox = NGUITools.AddChild(m_Pet_Table.gameObject, m_Click_Info_Object_Dummy);
            newTextBox.transform.SetSiblingIndex(rowTableIndexEnd + i);
            // Cells start at zero height and hidden; TextBoxTween grows the middle one.
            newTextBox.GetComponent<UIWidget>().height = 0;
            selectInfoObjects.Add(newTextBox);
            newTextBox.transform.GetChild(0).gameObject.SetActive(false);
        }
        var textBoxObj = selectInfoObjects[1].transform.GetChild(0);
        var arrow = textBoxObj.FindChild("화살표");
        var arrowPosVec = arrow.localPosition;
        var arrowScaleVec = arrow.localScale;
        // Points the balloon arrow at the clicked column: column 0 at x -200, column 1 at x 0 with
        // the second edge sprite, and column 2 at x 200 mirrored by a -1 x scale.
        switch (siblingIndex % 3)
        {
            case 0:
                arrow.GetComponent<UISprite>().spriteName = "balloon_edge_1";
                arrowPosVec.x = -200;
                arrowScaleVec.x = 1;
                break;
            case 1:
                arrow.GetComponent<UISprite>().spriteName = "balloon_edge_2";
                arrowPosVec.x = 0;
                arrowScaleVec.x = 1;
                break;
            case 2:
                arrow.GetComponent<UISprite>().spriteName = "balloon_edge_1";
                arrowPosVec.x = 200;
                arrowScaleVec.x = -1;
                break;
        }
        arrow.localPosition = arrowPosVec;
        arrow.localScale = arrowScaleVec;

        var petInfo = Global_Manager.m_Pet_Res.First((PetInfoData data) => { return data.id == petId; });
        var petLevel = Global_Manager.m_Player_Info.petInfo[petId].level;
        var petInfoText = STM.I.Trans(petInfo.skillInfo);
        // A tag such as "(&:3)" yields block icon 3. Each tag is replaced by spaces around a soft
        // hyphen (U+00AD), and TextBoxTween later finds that mark to place the icon.
        var isBlockImgUse = Regex.IsMatch(petInfoText, "\\(&:\\d+\\)");
        if (isBlockImgUse)
        {
            selectInfoBlockImgId = int.Parse(Regex.Match(Regex.Match(petInfoText, "\\(&:\\d+\\)").Value, "\\d+").Value);
            petInfoText = Regex.Replace(petInfoText, "\\(&:\\d+\\)", "  \u00AD  ");
        }
        else
        {
            selectInfoBlockImgId = -1;
        }

        var textObj = textBoxObj.FindChild("택스트");

        string textBox = string.Empty;
        // Level is used 1-based into skillAbility. At max level only the current line is shown,
        // using index maxLevel - 1. Otherwise, level 2 of 5, for example, shows index 1 as current
        // and index 2 as next.
        if (petLevel >= petInfo.maxLevel)
        {
            textBox = string.Format("[0286CF]{0}[-] [000000]{1}[-]", STM.I.Trans("현재 레벨"),
                string.Format(STM.I.Trans(petInfoText), petInfo.skillAbility[petInfo.maxLevel - 1]));
        }
        else
        {
            textBox = string.Format("[0286CF]{0}[-] [000000]{1}[-]\n\n[CF2D02]{2}[-] [000000]{3}[-]",
                STM.I.Trans("현재 레벨"), string.Format(STM.I.Trans(petInfoText), petInfo.skillAbility[petLevel - 1]),
                STM.I.Trans("다음 레벨"), string.Format(STM.I.Trans(petInfoText), petInfo.skillAbility[petLevel]));
        }
        textObj.GetComponent<UILabel>().text = textBox;

        // The label's first two children are the icons for the current and next lines. At max
        // level the second is hidden, and both start at zero scale so the tween can grow them.
        if (selectInfoBlockImgId != -1)
        {
            var imgObject = textObj.GetChild(0).GetComponent<UISprite>();
            imgObject.spriteName = Global_Manager.m_Pet_Skill_Block_Icon_Res[selectInfoBlockImgId].spriteName;
            imgObject.MakePixelPerfect();
            imgObject.transform.localScale = Vector3.zero;
            imgObject = textObj.GetChild(1).GetComponent<UISprite>();
            if (petLevel >= petInfo.maxLevel)
            {
                imgObject.gameObject.SetActive(false);
            }
            else
            {
                imgObject.spriteName = Global_Manager.m_Pet_Skill_Block_Icon_Res[selectInfoBlockImgId].spriteName;
                imgObject.MakePixelPerfect();
                imgObject.transform.localScale = Vector3.zero;
            }
        }
        // tweenCoroutine is cleared on completion so OnPetItemClick only stops a tween that is
        // still running.
        tweenCoroutine = StartCoroutine(TextBoxTween(true, () => {
            tweenCoroutine = null;
        }));
    }

    /// <summary>
    /// Over 0.2 seconds, resizes the middle cell between 0 and 165 (reversed when closing) and
    /// repositions the table every frame. While opening, whenever the balloon's bottom marker falls
    /// below m_BottomLine, the list scrolls by that frame's growth. For example, if height goes
    /// from 60 to 82.5 in one frame, it scrolls 22.5.
    /// </summary>
    IEnumerator TextBoxTween(bool isOpen, Action callback)
    {
        float minCellHeight = 0;
        float maxCellHeight = 165f;
        if (!isOpen)
        {
            var temp = maxCellHeight;
            maxCellHeight = minCellHeight;
            minCellHeight = temp;
        }

        float nowTime = 0;
        float maxTime = 0.2f;
        Vector3 moveScrollVec = Vector3.zero;

        float lastMovement = minCellHeight;

        var textBoxWidget = selectInfoObjects[1].GetComponent<UIWidget>();
        var textBoxObj = selectInfoObjects[1].transform.GetChild(0);
        var textLabelobj = textBoxObj.FindChild("택스트");
        var textBoxBottomCheckObj = textBoxObj.FindChild("하단검사용");

        bool forceBreak = false;
        while (!forceBreak)
        {
            nowTime += Time.deltaTime;
            // Ends early, still calling the callback, if the cells have been destroyed.
            if (selectInfoObjects.Count <= 0)
            {
                callback();
                yield break;
            }

            // Clamps the last frame to maxTime so the final height lands exactly on the target.
            if (nowTime > maxTime)
            {
                forceBreak = true;
                nowTime = maxTime;
            }

            var lerpVal = Mathf.Lerp(minCellHeight, maxCellHeight, nowTime / maxTime);
            textBoxWidget.height = (int)lerpVal;

            moveScrollVec.y = lerpVal - lastMovement;
            lastMovement = lerpVal;

            textBoxObj.gameObject.SetActive(false);
                m_Pet_Table.Reposition();
                if (isOpen)
                {

                    if (textBoxBottomCheckObj.position.y < m_BottomLine.position.y)
                    {
                        m_Pet_Scroll.MoveRelative(moveScrollVec);
                    }
                }
            textBoxObj.gameObject.SetActive(true);

            // Character indices of the soft-hyphen marks in the label's processed text, with
            // colour symbols stripped. Icon child i is placed at mark i; children beyond the marks
            // are hidden.
            var matchIndexList = Regex.Matches(NGUIText.StripSymbols(textLabelobj.GetComponent<UILabel>().processedText), "\u00AD").Cast<Match>().Select((item) => { return item.Index; }).ToList();

            for (int i = 0, iMax = textLabelobj.childCount; i < iMax; i++)
            {
                if (i < matchIndexList.Count)
                {
                    textLabelobj.GetChild(i).localPosition =
                        textLabelobj.GetComponent<UILabel>().GetCharacterPositionAtIndex(matchIndexList[i] - i * 2, true);
                    // Icon scale follows height / 165 toward 0.5, so icons grow while opening and
                    // shrink while closing.
                    textLabelobj.GetChild(i).localScale = Vector3.Lerp(Vector3.zero, Vector3.one * 0.5f, 
                        lerpVal / Mathf.Abs(maxCellHeight - minCellHeight));
                    textLabelobj.GetChild(i).gameObject.SetActive(true);
                }
                else
                {
                    textLabelobj.GetChild(i).gameObject.SetActive(false);
                }
            }

            yield return null;
        }
        callback();
    }

    public void OnOpenShopPopup()
    {
        Singleton<SceneMain>.I.Show_Shop();
    }

    /// <summary>
    /// True when at least one gachaPickable pet is already in petInfo and below its maxLevel. Pets
    /// the player does not have yet do not count, so a player who owns none of the pickable pets
    /// gets false.
    /// </summary>
    protected bool CheckCanGacha()
    {
        return Global_Manager.m_Pet_Res.Count(
            (PetInfoData item) => {
                return item.gachaPickable && 
                    Global_Manager.m_Player_Info.petInfo.ContainsKey(item.id) && 
                    Global_Manager.m_Player_Info.petInfo[item.id].level < item.maxLevel;
            }) > 0;
    }

    public void OnNormalGacha()
    {
        // A draw may have brought the last drawable pet to its cap since the buttons were set.
        if (m_UI_SATATE != UI_STATE.READY_TOUCH || !CheckCanGacha())
            return;

        // A draw costs 100 gems. Only the draw confirmation is kept in askPopup so PlayGacha can
        // wait for it to fade. Without enough gems, the popup offers the shop, routed through
        // CallBack.
        if (Net_ST.I.INVEN_GEM >= 100)
        {
            askPopup = STM.I.PopupYesNo(this, m_NonScrollPanelObj.transform, STM.I.Trans("동물친구 뽑기"), STM.I.Trans("새로운 동물친구를 만나 볼래?"), 
                _text2: string.Format(STM.I.Trans("( [c][FF0000]{0}[-][/c] 별이 사용 됩니다 )"), 100), "CallBack", "일반뽑기실행").GetComponent<ScriptPopupOk>();
        }
        else
        {
            STM.I.PopupYesNo(this, m_NonScrollPanelObj.transform, STM.I.Trans("별 부족"),
                STM.I.Trans("별이 부족해 상점으로 이동할까?"), _text2: STM.I.Trans("( 상점으로 이동 합니다 )"), "CallBack", "상점열기").GetComponent<ScriptPopupOk>();
        }
    }

    public void OnDailyGacha()
    {
        if (m_UI_SATATE != UI_STATE.READY_TOUCH || !CheckCanGacha())
            return;

        // The free draw is offered once the stored time has passed. Otherwise the popup shows a
        // countdown to dailyGachaTime.
        if (dailyGachaTime <= System.DateTime.Now)
        {
            askPopup = STM.I.PopupYesNo(this, m_NonScrollPanelObj.transform, STM.I.Trans("일일 무료 뽑기"), STM.I.Trans("새로운 동물친구를 만나 볼래?"),
                _text2: STM.I.Trans("( 짧은 광고 시청 후 보상을 받을 수 있습니다 )"), "CallBack", "일일뽑기실행").GetComponent<ScriptPopupOk>();
        }
        else
        {
            STM.I.PopupOk(this, m_NonScrollPanelObj.transform,STM.I.Trans("일일 무료 뽑기"), STM.I.Trans("아직 무료 뽑기를 할 수 없어"), _text2: string.Empty)
                .GetComponent<ScriptPopupOk>().PlayTimer(STM.I.Trans("( {0}:{1}:{2} 후 무료 뽑기 가능 )"), dailyGachaTime);
        }
    }

    protected IEnumerator PlayGacha(bool isNormal)
    {
        // Waits until the confirmation's shadow alpha drops to 0.1 or below before opening the
        // result popup, then holds DO_GACHA until OnGachaResult.
        while(askPopup != null && askPopup.m_sprite_shadow.GetComponent<UI2DSprite>().alpha > 0.1f)
        {
            yield return null;
        }
        askPopup = null;

        m_UI_SATATE = UI_STATE.DO_GACHA;

        var resultPopup = Singleton<SceneMain>.I.Make_Popup(m_NonScrollPanelObj.transform, Resources.Load<GameObject>("Prefabs/Lobby/PopupGachaResult")).GetComponent<ScriptPopupGachaResult>();
        resultPopup.InitPopup(OnGachaResult);
    }
    
    /// <summary>
    /// The keys match the callback names given to PopupYesNo in OnNormalGacha and OnDailyGacha.
    /// </summary>
    public void CallBack(string _type)
    {
        Debug.Log("CallBack: " + _type);

        switch (_type)
        {
            case "일반뽑기실행":
                // Gems are deducted and saved before the draw popup opens.
                Net_ST.I.INVEN_GEM -= 100;
                Net_ST.I.Call_LogAdd(this, "펫 - 일반 뽑기", 1);

                var saveData = new Dictionary<string, string>();
                saveData.Add("gem", Net_ST.I.INVEN_GEM.ToString());
                StartCoroutine(Net_ST.I.OFF_Save(saveData));

                StartCoroutine(PlayGacha(true));
                break;
            case "일일뽑기실행":
                StartCoroutine(G.Ads.RewardAd.ProcessShow((res) => 
                {
                    if (res.IsSuccess)
                    {
                        // The next free time is saved as ticks under the key that InitPopup reads.
                        dailyGachaTime = System.DateTime.Now.AddHours(nextGachaHour);
                        Net_ST.I.SAVETEXT("DAILY_GACHA_TIME", dailyGachaTime.Ticks.ToString());
                        Net_ST.I.Call_LogAdd(this, "펫 - 무료 뽑기", 1);

                        StartCoroutine(PlayGacha(false));
                    }
                    else
                    {
                        // 광고 없음.
                        STM.I.PopupOk(this, m_NonScrollPanelObj.transform, STM.I.Trans("안내"), STM.I.Trans("실패"));
                        // Passing -1 skips the slot update and only returns the state to
                        // READY_TOUCH.
                        OnGachaResult(-1, false);
                    }
                }, string.Empty));
                break;
            case "상점열기":
                OnOpenShopPopup();
                break;
        }
    }

    public void OnGachaResult(int resultId, bool isNewChar)
    {
        // -1 means no draw took place. A new pet is created if needed, opened and set to level 1.
        // For a repeat pet this method changes no level and displays the level already stored in
        // petInfo.
        if (resultId != -1)
        {
            var target = m_Pet_Table.transform.FindChild(resultId.ToString()).GetComponent<PetListSlot>();
            if (isNewChar)
            {
                if (!Global_Manager.m_Player_Info.petInfo.ContainsKey(resultId))
                {
                    Global_Manager.m_Player_Info.petInfo.Add(resultId, new UserInfoData.PetInfo());
                }
                Global_Manager.m_Player_Info.petInfo[resultId].isOpen = true;
                Global_Manager.m_Player_Info.petInfo[resultId].level = 1;
                target.PlaySlotOpenAni();
            }
            else
            {
                target.PlayLevelUpAni();
            }
            target.SetLevel(Global_Manager.m_Player_Info.petInfo[resultId].level);
            StartCoroutine(SlotMoveTween(target.transform));
            isChanged = true;
        }
        m_UI_SATATE = UI_STATE.READY_TOUCH;
    }

    /// <summary>
    /// Scrolls the list so the slot sits fully inside the top and bottom lines, adding half the
    /// slot's height in world units. A slot already between the lines does not move.
    /// </summary>
    private IEnumerator SlotMoveTween(Transform slot)
    {
        var moveValue = 0f;

        if (slot.position.y > m_TopLine.position.y)
        {
            moveValue = m_TopLine.position.y - slot.position.y;
            moveValue -= slot.transform.TransformVector(0, slot.GetComponent<UIWidget>().height * 0.5f, 0).y;
         }
        else if (slot.position.y < m_BottomLine.position.y)
        {
            moveValue = m_BottomLine.position.y - slot.position.y;
            moveValue += slot.transform.TransformVector(0, slot.GetComponent<UIWidget>().height * 0.5f, 0).y;
        }
        else
        {
            yield break;
        }

        float lastLerpValue = moveValue;
        var movement = Vector3.zero;

        float nowTime = 0;
        float moveTime = 0.2f;
        var loopBreak = false;
        while (!loopBreak)
        {
            nowTime += Time.deltaTime;

            if (nowTime > moveTime)
            {
                nowTime = moveTime;
                loopBreak = true;
            }

            // Applies each frame's change in a lerp from moveValue to 0, so the steps add up to
            // moveValue. For example, with moveValue -100, half time gives lerp -50 and a step of
            // -50.
            movement.y = lastLerpValue - Mathf.Lerp(moveValue, 0, nowTime / moveTime);
            lastLerpValue=Mathf.Lerp(moveValue, 0, nowTime / moveTime);
            m_Pet_Scroll.MoveAbsolute(movement);

            yield return null;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Refreshes the gem label every frame and treats the back key as Close, but only in
        // READY_TOUCH.
        switch (m_UI_SATATE)
        {
            case UI_STATE.CREATED:
                m_UI_SATATE = UI_STATE.READY_TOUCH;
                break;

            case UI_STATE.READY_TOUCH:
                break;
        }

        m_Label_Gem.text = Net_ST.I.INVEN_GEM.ToString();

        if (m_UI_SATATE == UI_STATE.READY_TOUCH && STM.I.Is_PRESS_BACK(this))
        {
            Close();
        }
    }

    // Event callback
    public void Event(MSG_TYPE _msg_type, MSG_paser _msg)
    {
        // default event
        STM.I.Default_Event(this, transform, _msg_type, _msg);
    }

    public void Close()
    {
        // Ignored outside READY_TOUCH, so a draw in progress or a second close cannot start
        // another close.
        if (m_UI_SATATE != UI_STATE.READY_TOUCH)
            return;

        m_UI_SATATE = UI_STATE.CLOSE_ANI;
        // The UIPlayTween's animation end calls Closed.
        GetComponent<UIPlayTween>().Play(true);
        m_Pet_Scroll.gameObject.SetActive(false);
        Debug.Log("상점라이트 닫기 요청");
    }
    
    // call by ani play
    public void Closed()
    {
        // Destroy takes effect at the end of the frame, so the callback below still runs. It fires
        // only if a deploy change or a draw happened.
        m_UI_SATATE = UI_STATE.CLOSED;
        Destroy(gameObject);

        if (onSelectChangeCallback != null && isChanged)
		    onSelectChangeCallback();
    }

    void OnDestroy()
    {
        // Restores the banner that InitPopup hid.
        G.Ads.BannerAd.SetViewStateRef(true);
    }
}
