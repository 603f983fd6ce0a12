/*
 * Runs a lightweight shop popup in which each item button buys with a rewarded video ad, a
 * real-money store purchase or stars (the gem balance). The popup waits in CREATED until the
 * shadow's fade-in tween stops, then accepts touches in READY_TOUCH. A buy click moves it to
 * START_BUY, and confirmation popups call back into CallBack by name. BuyProcessStart then loads
 * the item's stored value, adds the purchased amount and saves it back. Every finishing popup
 * routes to BuyProcessEnd, which returns the popup to READY_TOUCH. Close plays the closing tween,
 * and Closed destroys the object once the shadow has faded.
 */
using UnityEngine;


using System;
using System.Collections.Generic;

using System.Collections;

using System.Linq;


public class ScriptPopupShopLite : MonoBehaviour, MonoBehaviour_Event
{

    /// <summary>
    /// Lifecycle of the popup. Touch input and Close are accepted only in READY_TOUCH, and
    /// START_BUY blocks both until a purchase finishes or is cancelled.
    /// </summary>
    public enum UI_STATE
    {
        CREATED,					// 처음 생성 됨
        READY_TOUCH,				// 터치 준비 완료 됨
        START_BUY,                  // 구매 버튼 입력 시
        CLOSE_ANI,					// 팝업 종료 시 Ani 중간
        CLOSED						// 팝업 종료 시 Ani 완료
    };


    /// <summary>
    /// Current lifecycle state. It is read every frame by Update and checked before any buy or
    /// close request is handled.
    /// </summary>
    public UI_STATE m_UI_SATATE;
    public GameObject m_sprite_shadow;
    public GameObject m_star_Label_Obj;
    public UILabel m_Label_Gem;
    public UISprite m_Popup_Frame;

    public List<GameObject> m_tabButtonList;
    public List<GameObject> m_tabItemList;
    public List<ShopItemButton> m_shopItemBtnList;
    /// <summary>
    /// The item whose purchase is in progress. It is set by OnBuyButtonClick, read by every
    /// BuyProcessStart callback, and cleared only by BuyProcessEnd.
    /// </summary>
    protected ShopItemInfoData m_buyClickedItem;
    /// <summary>
    /// Set by TabClicked, so that Start does not override a tab that was already chosen before
    /// Start ran.
    /// </summary>
    protected bool isTabInit = false;

    /// <summary>
    /// Subscribes to the currency-spend event, which Closed removes again. It binds each item
    /// button to the entry at the same index of Global_Manager.m_Shop_Item_Res, so that list must
    /// hold at least as many entries as there are buttons.
    /// </summary>
    void Start()
    {
        G.EventSystem.RegisterListener<OnSpendTapjoyCurrency>(OnSpendTapjoyCurrency);
        m_UI_SATATE = UI_STATE.CREATED;

        for (int i = 0; i < m_shopItemBtnList.Count; i++)
        {
            // Each button reports its item back through OnBuyButtonClick, which is where every
            // purchase starts.
            m_shopItemBtnList[i].InitItemButton(Global_Manager.m_Shop_Item_Res[i], OnBuyButtonClick);
        }

        if (!isTabInit)
        {
            TabClicked(m_tabButtonList[0]);
        }
    }


    /// <summary>
    /// Entry point for popups created with the method name "CallBack". "아이템구매_Yes" starts the
    /// purchase and "아이템구매_End" ends it, whichever button was pressed. Any other string is only
    /// logged.
    /// </summary>
    public void CallBack(string _type)
    {

        Debug.Log("CallBack: " + _type);

        switch (_type)
        {
            case "아이템구매_Yes":
                BuyProcessStart();
                break;
            case "아이템구매_End":
                BuyProcessEnd();
                break;
            default:
                break;
        }
    }


    // 화면 갱신
    void Update()
    {
        switch (m_UI_SATATE)
        {
        case UI_STATE.CREATED:
            // The open animation is treated as finished once the shadow's TweenAlpha is no longer
            // active and enabled, and only then do touches unlock.
            if (m_sprite_shadow.GetComponent<TweenAlpha>().isActiveAndEnabled == false)
                m_UI_SATATE = UI_STATE.READY_TOUCH;
            break;
        case UI_STATE.READY_TOUCH:
            break;
        }

        // Refreshed every frame, so gem changes made by purchases or the spend event show up
        // without an explicit call.
        m_Label_Gem.text = Net_ST.I.INVEN_GEM.ToString();

        // The back key closes the popup only when it is idle, never during a purchase or the close
        // animation.
        if (m_UI_SATATE == UI_STATE.READY_TOUCH && STM.I.Is_PRESS_BACK(this)) Close();
    }






    // 실시간 업데이트 이벤트 발생 시 대응 코드
    public void Event(MSG_TYPE _msg_type, MSG_paser _msg)
    {
        // 공통적으로 처리하는 이벤트 목록들
        STM.I.Default_Event(this, this.transform, _msg_type, _msg);
    }

    /// <summary>
    /// Any GameObject not named "왼쪽탭" selects the right tab. The left tab moves the frame to y 20
    /// with height 870, and the right tab moves it to y -70 with height 1050.
    /// </summary>
    public void TabClicked(GameObject _go)
    {
        isTabInit = true;

        bool isLeft = (_go.name == "왼쪽탭");

        ChangeTabButtonState(m_tabButtonList[0].transform, isLeft);
        ChangeTabButtonState(m_tabButtonList[1].transform, !isLeft);

        Vector3 localPos = m_Popup_Frame.transform.localPosition;
        localPos.y = isLeft ? 20f : -70f;
        m_Popup_Frame.transform.localPosition = localPos;

        m_Popup_Frame.height   = isLeft ? 870 : 1050;

        m_tabItemList[0].SetActive(isLeft);
        m_tabItemList[1].SetActive(!isLeft);

        // The blur strength follows the shadow's current alpha on a 0–255 scale. For example,
        // alpha 0.5 gives (int)127.5 = 127.
        m_sprite_shadow.GetComponent<MaskedUIBlurController>().SetBlurValue(
            (int)(m_sprite_shadow.GetComponent<UI2DSprite>().alpha * 255f));
    }

    /// <summary>
    /// Highlights an active tab with the "btn_tap_1" sprite and a shadowed label. The button needs
    /// a child named "Label".
    /// </summary>
    protected void ChangeTabButtonState(Transform btn, bool isEnable)
    {
        btn.GetComponent<UIButton>().normalSprite   = isEnable ? "btn_tap_1" : "btn_tap_2";
        btn.FindChild("Label").GetComponent<UILabel>().effectStyle = isEnable ? UILabel.Effect.Shadow : UILabel.Effect.None;
    }

    /// <summary>
    /// Only one purchase can run at a time: the state check and the switch to START_BUY drop any
    /// clicks made while a buy is pending.
    /// </summary>
    public void OnBuyButtonClick(ShopItemInfoData item)
    {
        if (m_UI_SATATE != UI_STATE.READY_TOUCH) return;
        m_UI_SATATE = UI_STATE.START_BUY;
        m_buyClickedItem = item;
        // Ad rewards ask for confirmation first. Money purchases skip confirmation because the
        // store shows its own flow.
        if (item.buyType == ShopItemType.Free_AD)
        {
            STM.I.PopupYesNo(this, this.transform, STM.I.Trans("동영상 광고"),
                                                    STM.I.Trans("동영상 광고 보고 별 받기"),
                                                    STM.I.Trans("( 짧은 광고 시청 후 보상을 받을 수 있습니다 )"),
                                                    "CallBack", "아이템구매_Yes", "CallBack", "아이템구매_End");
        }
        else if (item.buyType == ShopItemType.Money)
        {
            CallBack("아이템구매_Yes");
        }
        else
        {
            // The shown quantity is count + bonusCount, so count 3 with bonus 1 reads as 4.
            // Heart_Free items use the hours wording.
            string message = string.Format(STM.I.Trans(item.itemType == ShopItemType.Heart_Free ? "{0} {1}시간 을(를) 구입 할까요?" : "{0} {1}개 을(를) 구입 할까요?"), STM.I.Trans(item.name), item.count + item.bonusCount);
            STM.I.PopupYesNo(this, this.transform, STM.I.Trans("아이템 구입"),
              message,
                                                    string.Format(STM.I.Trans("( [c][FF0000]{0}[-][/c] 별이 사용 됩니다 )"), item.price),
                                                    "CallBack", "아이템구매_Yes", "CallBack", "아이템구매_End");
        }
    }

    /// <summary>
    /// Runs the purchase for m_buyClickedItem, chosen by its buyType. Buy types other than Free_AD,
    /// Money and Star match no case. The granted amount is always count + bonusCount. Each
    /// successful branch loads the item's stored value, adds that amount, saves it, and ends with
    /// an OK popup whose close calls CallBack("아이템구매_End").
    /// </summary>
    public void BuyProcessStart()
    {
        switch (m_buyClickedItem.buyType)
        {
            case ShopItemType.Free_AD:
                {
                    var _loading = STM.I.PopupLoading(this.transform);
                    // The loading popup is destroyed in both the success and failure branches of
                    // the ad result.
                    StartCoroutine(G.Ads.RewardAd.ProcessShow(contents=>{
                        if (contents.IsSuccess)
                        {
                            // For ad items the price field holds the cooldown in seconds. A price
                            // of 300 makes the ad available again five minutes from now.
                            m_buyClickedItem.nextShowTime = DateTime.Now.AddSeconds(m_buyClickedItem.price).Ticks;
                            var loadData = new Dictionary<string, string>();
                            // The key is seeded with "0", and the load callback reads this same
                            // dictionary entry back.
                            loadData.Add(ShopItemTypeToString(m_buyClickedItem.itemType), "0");

                            StartCoroutine(Net_ST.I.OFF_Load(loadData, () =>
                            {
                                // An empty stored value counts as 0. Otherwise it is parsed by
                                // item type, so the total becomes stored + count + bonusCount.
                                int isConsumeValue = string.IsNullOrEmpty(loadData[ShopItemTypeToString(m_buyClickedItem.itemType)]) ? 0 : ShopItemTypeStringParseToInt(m_buyClickedItem.itemType, loadData[ShopItemTypeToString(m_buyClickedItem.itemType)]);
                                isConsumeValue += m_buyClickedItem.count + m_buyClickedItem.bonusCount;

                                var saveData = new Dictionary<string, string>();
                                saveData.Add(ShopItemTypeToString(m_buyClickedItem.itemType), isConsumeValue.ToString());

                                StartCoroutine(Net_ST.I.OFF_Save(saveData, () =>
                                {
                                    UnityEngine.Object.Destroy(_loading);
                                    Net_ST.I.Call_LogAdd(this, "상점 - 광고 시청", 1);
                                    STM.I.PopupOk(this, transform, STM.I.Trans("안내"),
                                                                   m_buyClickedItem.itemType,
                                                                   m_buyClickedItem.count + m_buyClickedItem.bonusCount,
                                                                   new EventDelegate(() =>
                                                                   {
                                                                       CallBack("아이템구매_End");
                                                                   }));
                                }));
                            }));
                        }
                        else
                        {
                            Destroy(_loading);
                            STM.I.PopupOk(this, transform, STM.I.Trans("안내"),
                                                            STM.I.Trans("실패"),
                                                            "CallBack", "아이템구매_End");
                        }
                    }, string.Empty));
                }
                break;
            case ShopItemType.Money:
                {
                    var _loading = STM.I.PopupLoading(this.transform);
                    // The store product is matched by a won price equal to the item's price. First
                    // throws if no product has that price.
                    var item2 = G.GameSettings.InAppProducts.First(i => i.PriceKrw == m_buyClickedItem.price);
                    G.Store.BuyItem(item2.Key, this.transform, (res) =>
                    {
                        if (res.IsSuccess)
                        {
                            var loadData = new Dictionary<string, string>();
                            loadData.Add(ShopItemTypeToString(m_buyClickedItem.itemType), "0");

                            StartCoroutine(Net_ST.I.OFF_Load(loadData, () =>
                            {
                                var saveData = new Dictionary<string, string>();
                                var savedValue = loadData[ShopItemTypeToString(m_buyClickedItem.itemType)];
                                // Free-heart time is kept as a JSON timer rather than a number, so
                                // it is extended through AddHeartFreeHours instead of by integer
                                // addition.
                                if (m_buyClickedItem.itemType == ShopItemType.Heart_Free)
                                {
                                    saveData.Add(ShopItemTypeToString(m_buyClickedItem.itemType), AddHeartFreeHours(savedValue));
                                }
                                else
                                {
                                    int isConsumeValue = string.IsNullOrEmpty(savedValue) ? 0 : ShopItemTypeStringParseToInt(m_buyClickedItem.itemType, savedValue);
                                    isConsumeValue += m_buyClickedItem.count + m_buyClickedItem.bonusCount;
                                    saveData.Add(ShopItemTypeToString(m_buyClickedItem.itemType), isConsumeValue.ToString());
                                }

                                StartCoroutine(Net_ST.I.OFF_Save(saveData, () =>
                                {
                                    UnityEngine.Object.Destroy(_loading);
                                    Net_ST.I.Call_LogAdd(this, string.Format("상점 - {0}, {1}원 상품 구입", ShopItemTypeToKorean(m_buyClickedItem.itemType), m_buyClickedItem.price), 1);
                                    STM.I.PopupOk(this, transform, STM.I.Trans("구매 완료"),
                                                                   m_buyClickedItem.itemType,
                                                                   m_buyClickedItem.count + m_buyClickedItem.bonusCount,
                                                                   new EventDelegate(() =>
                                                                   {
                                                                       CallBack("아이템구매_End");
                                                                   }));
                                }));
                            }));
                        }
                        else
                        {
                            UnityEngine.Object.Destroy(_loading);
                            STM.I.PopupOk(this, transform, STM.I.Trans("구매 실패"),
                                                            STM.I.Trans("구매 실패"),
                                                            "CallBack", "아이템구매_End");
                        }
                    });
                }
                break;
            case ShopItemType.Star:
                    // The balance is checked here, before loading. The new gem value is computed
                    // from INVEN_GEM at the moment the load completes.
                    if (Net_ST.I.INVEN_GEM >= m_buyClickedItem.price)
                    {
                        var _loading = STM.I.PopupLoading(this.transform);
                        var loadData = new Dictionary<string, string>();
                        loadData.Add(ShopItemTypeToString(m_buyClickedItem.itemType), "0");

                        StartCoroutine(Net_ST.I.OFF_Load(loadData, () =>
                        {
                            if (m_buyClickedItem.itemType == ShopItemType.Heart_Free)
                            {
                                var heartFreeString = loadData[ShopItemTypeToString(m_buyClickedItem.itemType)];
                                var saveData = new Dictionary<string, string>();
                                saveData.Add(ShopItemTypeToString(m_buyClickedItem.itemType), AddHeartFreeHours(heartFreeString));
                                // Deducts the price in the same save as the item, so 100 gems and
                                // a price of 30 save "70" together with the extended timer.
                                saveData.Add("gem", (Net_ST.I.INVEN_GEM - m_buyClickedItem.price).ToString());
                                StartCoroutine(Net_ST.I.OFF_Save(saveData, () =>
                                {
                                    UnityEngine.Object.Destroy(_loading);
                                    Net_ST.I.Call_LogAdd(this, string.Format("상점 - {0}, {1}원 상품 구입", ShopItemTypeToKorean(m_buyClickedItem.itemType), m_buyClickedItem.price), 1);
                                    STM.I.PopupOk(this, transform, STM.I.Trans("구매 완료"),
                                                                   m_buyClickedItem.itemType,
                                                                   m_buyClickedItem.count + m_buyClickedItem.bonusCount,
                                                                   new EventDelegate(() =>
                                                                   {
                                                                       CallBack("아이템구매_End");
                                                                   }));
                                }));
                            }
                            else
                            {
                                int isConsumeValue = string.IsNullOrEmpty(loadData[ShopItemTypeToString(m_buyClickedItem.itemType)]) ? 0 : ShopItemTypeStringParseToInt(m_buyClickedItem.itemType, loadData[ShopItemTypeToString(m_buyClickedItem.itemType)]);
                                isConsumeValue += m_buyClickedItem.count + m_buyClickedItem.bonusCount;

                                var saveData = new Dictionary<string, string>();
                                saveData.Add(ShopItemTypeToString(m_buyClickedItem.itemType), isConsumeValue.ToString());
                                saveData.Add("gem", (Net_ST.I.INVEN_GEM - m_buyClickedItem.price).ToString());

                                StartCoroutine(Net_ST.I.OFF_Save(saveData, () =>
                                {
                                    UnityEngine.Object.Destroy(_loading);
                                    Net_ST.I.Call_LogAdd(this, string.Format("상점 - {0}, {1}원 상품 구입", ShopItemTypeToKorean(m_buyClickedItem.itemType), m_buyClickedItem.price), 1);
                                    STM.I.PopupOk(this, transform, STM.I.Trans("구매 완료"),
                                                                   m_buyClickedItem.itemType,
                                                                   m_buyClickedItem.count + m_buyClickedItem.bonusCount,
                                                                   new EventDelegate(()=> 
                                                                   {
                                                                       CallBack("아이템구매_End");
                                                                   }));
                                }));
                            }
                        }));
                    }
                    else
                    {
                        // With too few stars, no loading popup is shown and only the failure popup
                        // appears. Its OK still ends the purchase.
                        STM.I.PopupOk(this, transform, STM.I.Trans("구매 실패"),
                                                        STM.I.Trans("별이 부족해!"),
                                                        "CallBack", "아이템구매_End");
                    }
                break;
        }
    }

    /// <summary>
    /// The only way out of START_BUY. Reached from every OK or No button of the purchase popups.
    /// </summary>
    public void BuyProcessEnd()
    {
        m_buyClickedItem = null;
        m_UI_SATATE = UI_STATE.READY_TOUCH;
    }

    // 몰펫 핀형결제
    public void Shop_Mol_PinPay()
    {
        // Returns immediately unless the build's publisher type is Beltenexmolpay.
        if (G.BuildSettings.PublisherType != PublisherType.Beltenexmolpay) return;

        var store = G.Store.GetMolPayStore();
        store.BuyMolPinPay(100, "Star", (result) =>
        {
            // Shows the credited virtual currency amount on success. Nothing is added to the
            // inventory here.
            STM.I.PopupOk(this, this.transform, "별 구매", result.IsSuccess ? result.VirtualCurrencyAmount.ToString() : "실패");
        });
    }

    // 광고 제거
    public void ShopDetail_Cash_Remove_AD()
    {
        // 일회용 상품 예시
        G.Store.BuyItem("InAppProductNonConsumableTest", transform);
    }

    // 별 구매 0
    public void ShopDetail_Cash_Buy_Gem_0()
    {
        // 소모성 상품 예시
        G.Store.BuyItem("InAppProductConsumableTest", transform, (result) =>
        {
            // Only reports the result: this handler grants no gems itself.
            STM.I.PopupOk(this, this.transform, "별 구매", result.IsSuccess ? "성공" : "실패");
        });
    }

    // 결제 복구
    public void Cash_RESTORE()
    {
        // The first callback reports the overall restore, and the second runs for each restored
        // product, named by its key.
        G.Store.Restore((restoreResult) =>
        {
            STM.I.PopupOk(this, this.transform, "결제 복구", restoreResult.IsSuccess ? "성공" : "실패");
        },
        (restoreProductResult) =>
        {
            STM.I.PopupOk(this, this.transform, restoreProductResult.InAppProductKey + " 결제 복구", restoreProductResult.IsSuccess ? "성공" : "실패");
        });
    }


    // 동영상 광고 보기
    public void Show_VideoAd()
    {
        var _loading = STM.I.PopupLoading(this.transform);
        Debug.Log("OnRewardVideoAdButtonClicked");
        StartCoroutine(G.Ads.RewardAd.ProcessShow(result=> 
        {
            // The same 15 is passed to the result message and to the gem grant, so the two values
            // must stay equal.
            STM.I.PopupOk(this, this.transform, "광고 보상", result.GetAdResultMessage(15));
            if (result.IsSuccess)
            {
                Net_ST.I.Call_PrivateValAdd(this, "gem", 15);
                Net_ST.I.Call_InvenMoney(this);
            }
            // Runs for both success and failure, so the loading popup is always removed.
            UnityEngine.Object.Destroy(_loading);
        }, "동영상 광고 - 상점"));
    }

    // Tap 조이 옵스월 오픈
    public void Show_Tapjoy()
    {
        Debug.Log("탭조이 오퍼월 호출");
        StartCoroutine(LoadingExtension.ProcessShowPlacement(G.TapjoyManager, this.transform));
    }

    // 결제 복원
    public void Show_Restore()
    {
        Cash_RESTORE();
    }

    /// <summary>
    /// Shows a loading popup for two seconds of real time. Because the wait is unscaled, a changed
    /// Time.timeScale does not stretch it.
    /// </summary>
    public IEnumerator ProcessShowLoading(Transform _parent)
    {
        var _loading = STM.I.PopupLoading(_parent);

        yield return new WaitForUnscaledSeconds(2f);

        UnityEngine.Object.Destroy(_loading);
    }

    #region Tapjoy
    /// <summary>
    /// Registered in Start. Adds the event's Balance to the gem value, refreshes the inventory and
    /// shows the amount.
    /// </summary>
    void OnSpendTapjoyCurrency(OnSpendTapjoyCurrency e)
    {
        var title = "탭조이 차감";
        var message = string.Format("{0}Jewel", e.Balance);

        Net_ST.I.Call_PrivateValAdd(this, "gem", e.Balance);
        Net_ST.I.Call_InvenMoney(this);

        Debug.Log(title + " :: " + message);
        STM.I.PopupOk(this, transform, title, message);
    }
    #endregion

    // 닫기
    public void Close()
    {
        // Ignored during a purchase or while already closing.
        if (m_UI_SATATE != UI_STATE.READY_TOUCH) return;

        m_UI_SATATE = UI_STATE.CLOSE_ANI;
        m_star_Label_Obj.SetActive(false);
        GetComponent<UIPlayTween>().Play(true);

        Debug.Log("상점라이트 닫기 요청");
    }
    /// <summary>
    /// Destroys the popup only after the shadow has faded below 0.1 alpha, so calls made earlier in
    /// the fade do nothing. Listeners are removed first so the spend event cannot reach a destroyed
    /// object.
    /// </summary>
    public void Closed()
    {
        if (m_sprite_shadow.GetComponent<UI2DSprite>().alpha < 0.1f)
        {
            G.EventSystem.UnregisterListenerAll(this);
            m_UI_SATATE = UI_STATE.CLOSED;
            GameObject.Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// Gives the Korean item name used in purchase log lines. Unlisted types give an empty string.
    /// </summary>
    public static string ShopItemTypeToKorean(ShopItemType type)
    {
        switch (type)
        {
            case ShopItemType.None: return string.Empty;
            case ShopItemType.Free_AD: return "광고";
            case ShopItemType.Money: return "돈";
            case ShopItemType.Star: return "별";
            case ShopItemType.Heart: return "하트";
            case ShopItemType.Shuffle: return "셔플";
            case ShopItemType.Hammer: return "망치";
            case ShopItemType.Heart_Free: return "하트 무제한";
        }
        return string.Empty;
    }

    /// <summary>
    /// Gives the stored-value key for each item type. None, Free_AD and Money have no key and
    /// return an empty string.
    /// </summary>
    public static string ShopItemTypeToString(ShopItemType type)
    {
        switch (type)
        {
            case ShopItemType.Star: return "gem";
            case ShopItemType.Heart: return "heart";
            case ShopItemType.Shuffle: return "item_shuffle";
            case ShopItemType.Hammer: return "item_hammer";
            case ShopItemType.Heart_Free: return "item_heartFreeCount";
        }
        return string.Empty;
    }

    /// <summary>
    /// Heart_Free reuses the heart icon.
    /// </summary>
    public static string ShopItemTypeToSpriteName(ShopItemType type)
    {
        switch (type)
        {
            case ShopItemType.Star: return "icon_star";
            case ShopItemType.Heart: return "icon_heart";
            case ShopItemType.Shuffle: return "item_reset";
            case ShopItemType.Hammer: return "item_hammer";
            case ShopItemType.Heart_Free: return "icon_heart";
        }
        return string.Empty;
    }

    /// <summary>
    /// Adds the clicked item's hours onto the saved free-heart timer, or onto a new one from now when
    /// none is saved, and returns the timer as it is saved (JSON). Stars and money both buy them.
    /// </summary>
    string AddHeartFreeHours(string heartFreeString)
    {
        // A value shorter than 8 characters counts as no saved timer, and a fresh one starts now
        // with 0 hours.
        if (string.IsNullOrEmpty(heartFreeString) || heartFreeString.Length < 8)
        {
            Global_Manager.m_Player_Info.heartFreeInfo = new UserInfoData.HeartFreeInfo();
            Global_Manager.m_Player_Info.heartFreeInfo.startTime = DateTime.Now;
            Global_Manager.m_Player_Info.heartFreeInfo.freeTime = 0;
        }
        else
        {
            Global_Manager.m_Player_Info.HeartFreeFromJson(heartFreeString);
        }

        // Writes into the global player info before the save completes. For example, 2 saved hours
        // plus count 1 and bonus 1 gives 4.
        Global_Manager.m_Player_Info.heartFreeInfo.freeTime += m_buyClickedItem.count + m_buyClickedItem.bonusCount;
        return Global_Manager.m_Player_Info.HeartFreeToJson();
    }

    /// <summary>
    /// Heart values keep only the text before the first ':', so "5:anything" parses to 5. Other
    /// types must be a plain integer, or int.Parse throws.
    /// </summary>
    public static int ShopItemTypeStringParseToInt(ShopItemType type, string value)
    {
        switch (type)
        {
            case ShopItemType.Heart: return int.Parse(value.Split(':')[0]);
        }
        return int.Parse(value);
    }
} 
