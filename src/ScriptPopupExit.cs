/*
 * Builds a yes/no popup in two layouts. EXIT keeps the OK and Cancel buttons and hides the second
 * item list. OTHERS hides those buttons and the text and shows a close button instead. Each
 * OnEnable resets both item tables to their template rows and starts Check_List, which asks for
 * the offer-wall version, re-downloads and caches the list when the version differs, then clones
 * one row per entry into both tables and loads their icons. Image callbacks set m_tableRepaint so
 * that Update lays out the tables. Update also counts down to m_reloadTime, and OnApplicationPause
 * offers the m_addGem reward after the company link was clicked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using UnityEngine;

public class ScriptPopupExit : MonoBehaviour, MonoBehaviour_Event
{
    public UISprite m_frame;
    public GameObject m_titleLabel;
    public GameObject m_textLabel;
  
    public GameObject m_BtnOk;
    public string m_Ok_return;

    public GameObject m_BtnCancel;
    public string m_Cancel_return;

    public GameObject m_BtnClose;

    public FbNativeAdTarget FbNativeAd;
    public GameObject m_sprite_shadow;
    
    public GameObject m_item_panel;
    public GameObject m_item_table;
    public GameObject m_item_rowObj;
    /// <summary>
    /// Maps row names such as Item_0 to the app ID read from the list. Click_URL looks up the
    /// clicked row's name here.
    /// </summary>
    Dictionary<string, string> m_dicProduct = new Dictionary<string, string>();
    /// <summary>
    /// Holds the template row under its own name plus one clone per list entry. Resets destroy
    /// every entry except the template.
    /// </summary>
    Dictionary<string, GameObject> m_dicRow = new Dictionary<string, GameObject>();

    public GameObject m_3_item_panel;
    public GameObject m_3_item_table;
    public GameObject m_3_item_rowObj;
	public GameObject m_3_item_scroll;
    /// <summary>
    /// The rows here use the same Item_i names as m_dicRow, so clicks on them also resolve through
    /// m_dicProduct.
    /// </summary>
    Dictionary<string, GameObject> m_3_dicRow = new Dictionary<string, GameObject>();

    public AF_SPRITE_ANI m_other_star;
    public UILabel m_other_time;

    /// <summary>
    /// Set by image-load callbacks and cleared by Update, so several finished loads cause only one
    /// repositioning pass per frame.
    /// </summary>
    bool m_tableRepaint = false;
	
	/// <summary>
	/// Both times start a day ahead. The click time keeps the reward check in OnApplicationPause
	/// off until Click_OUR_COMPANY runs, and Start replaces the reload time with the saved one.
	/// </summary>
	DateTime m_clickTime = DateTime.Now.AddDays(1);
	DateTime m_reloadTime = DateTime.Now.AddDays(1);
	/// <summary>
	/// Reward amount shown once the timer expires. CallBack sets it to 0 after saving, so the label
	/// then shows 0.
	/// </summary>
	int m_addGem = 20;

    public enum POPUP_TYPE {
        EXIT = 0,
		OTHERS
    }

    POPUP_TYPE m_popup_type;
    /// <summary>
    /// Start reads m_popup_type to decide on the native ad, so this has to run before the popup's
    /// first frame.
    /// </summary>
    public void init_yes_no(MonoBehaviour _sender, string _Yes_method, string _Yes_return, string _No_method, string _No_return, 
                            string _title, string _text, POPUP_TYPE _view_type)
    {
        m_popup_type = _view_type;
        switch (m_popup_type)
        {
            case POPUP_TYPE.EXIT:
                // The frame shrinks by the hidden panel's height to close the gap; for example, a
                // 600-high frame with a 200-high panel becomes 400.
                m_frame.height -= (int)m_3_item_panel.GetComponent<UIPanel>().height;
                m_3_item_panel.SetActive(false);
				m_3_item_scroll.SetActive(false);
                m_BtnClose.SetActive(false);
                FbNativeAd.gameObject.SetActive(false);
                break;
            case POPUP_TYPE.OTHERS:
                G.Ads.BannerAd.SetViewStateRef (false);
                FbNativeAd.gameObject.SetActive(false);

                m_textLabel.GetComponent<UILabel>().topAnchor.absolute = m_frame.bottomAnchor.absolute + 130;
                m_BtnOk.SetActive(false);
                m_BtnCancel.SetActive(false);
                m_BtnClose.SetActive(true);
                m_textLabel.SetActive(false);
                break;
        }

        // Without a sender and a yes-method no button handlers are added and both return strings
        // stay unset.
        if (_sender != null && _Yes_method != null)
        {
            m_Ok_return = _Yes_return;
            m_Cancel_return = _No_return;

            EventDelegate _btn = new EventDelegate(_sender, _Yes_method);
            // The delegate's first parameter is bound to this component's m_Ok_return field, so
            // the sender's method receives the string stored there when OK is clicked.
            _btn.parameters[0].obj = this.gameObject.GetComponent<ScriptPopupExit>();
            _btn.parameters[0].field = "m_Ok_return";
            EventDelegate.Add(m_BtnOk.GetComponent<UIButton>().onClick, _btn);

            if (_No_method != null)
            {
                EventDelegate _btn_no = new EventDelegate(_sender, _No_method);
                _btn_no.parameters[0].obj = this.gameObject.GetComponent<ScriptPopupExit>();
                _btn_no.parameters[0].field = "m_Cancel_return";
                EventDelegate.Add(m_BtnCancel.GetComponent<UIButton>().onClick, _btn_no);
                // Cancel, Close and a tap on the shadow all share one no-delegate, so each of them
                // reports m_Cancel_return.
                EventDelegate.Add(m_BtnClose.GetComponent<UIButton>().onClick, _btn_no);
                EventDelegate.Add(m_sprite_shadow.GetComponent<UIEventTrigger>().onClick, _btn_no);
            }
        }

        m_titleLabel.GetComponent<UILabel>().text = _title;
        m_textLabel.GetComponent<UILabel>().text = _text;
    }

    void ActiveFbNativeAd()
    {
        FbNativeAd.gameObject.SetActive(true);
        FbNativeAdObject.Attach(FbNativeAd, "종료팝업");
    }

    void OnEnable()
    {
        // Only the template rows stay registered, so a re-enabled popup does not keep stale
        // entries before Check_List rebuilds them; the earlier clones go.
        foreach (var _row in m_dicRow.Values) if (_row != m_item_rowObj) Destroy(_row);
        foreach (var _row in m_3_dicRow.Values) if (_row != m_3_item_rowObj) Destroy(_row);
        m_dicRow.Clear();
        m_3_dicRow.Clear();

        // The template goes back under its own name and hidden, so Check_List can clone it while
        // it stays out of the Item_ keys.
        m_dicRow.Add(m_item_rowObj.name, m_item_rowObj);
        m_item_rowObj.SetActive(false);

        m_3_dicRow.Add(m_3_item_rowObj.name, m_3_item_rowObj);
        m_3_item_rowObj.SetActive(false);

		// Check_List restarts on every enable, so the list is checked against the server each time
		// the popup is shown.
		StartCoroutine(Check_List());
    }

	void OnDestroy()
	{
		// Only the OTHERS layout called SetViewStateRef(false) in init_yes_no, so only that layout
		// calls it with true here.
		if (m_popup_type == POPUP_TYPE.OTHERS) 
		{
			G.Ads.BannerAd.SetViewStateRef(true);
		}
	}

    public void Event(MSG_TYPE _msg_type, MSG_paser _msg)
    {
    }

    public void CallBack(string _type)
    {
        Debug.Log("CallBack: " + _type);
        if (string.IsNullOrEmpty(_type))
        {
            return;
        }

        // Only the text before the first '|' selects the case.
        switch( _type.Split('|')[0] )
        {
            case "ok_추천게임_방문보상":
                {
                    Dictionary<string, string> _data = new Dictionary<string, string>();
                    _data.Add("gem", "0");

                    // OFF_Load fills _data before the callback runs. The stored gem count is
                    // parsed, raised by m_addGem and saved; for example, 35 stored becomes 55 with
                    // the default 20.
                    StartCoroutine(Net_ST.I.OFF_Load( _data, ()=>
                    {
                        _data["gem"] = (int.Parse(_data["gem"]) + m_addGem).ToString();
                        StartCoroutine(Net_ST.I.OFF_Save( _data ) );
                        // After this a repeated callback adds 0, and the label in Update shows 0.
                        m_addGem = 0;
                    }) );
                }
                break;
        }
    }

    public UI_STATE m_UI_SATATE;

    void Start()
    {
        m_UI_SATATE = UI_STATE.CREATED;
        m_item_rowObj.SetActive(false);
        m_3_item_rowObj.SetActive(false);
		// An empty saved value makes the reward available at once. Otherwise the stamp is parsed
		// in the same yyyyMMddHHmmss format that OnApplicationPause writes.
		string timeString = Net_ST.I.LOADTEXT("OTHER_GAME_NEXT_REWARD_TIME", string.Empty);
		if (string.IsNullOrEmpty(timeString))
		{
			m_reloadTime = DateTime.Now;
		}
		else
		{
			m_reloadTime = DateTime.ParseExact(timeString, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
		}

        // The native ad appears only in the EXIT layout, which init_yes_no hid until this point.
        if (m_popup_type == POPUP_TYPE.EXIT)
        {
            ActiveFbNativeAd();
        }
    }

    void Update()
    {
        switch (m_UI_SATATE)
        {
            case UI_STATE.CREATED:
                if (m_sprite_shadow.GetComponent<TweenAlpha>().isActiveAndEnabled == false)
                {
                    m_UI_SATATE = UI_STATE.READY_TOUCH;
                }
                break;
            case UI_STATE.READY_TOUCH:
                break;
        }

        if (m_tableRepaint)
        {
            m_tableRepaint = false;
            // Both tables are repositioned and both scroll views reset together, so rows shown or
            // hidden by finished loads close up in each list.
            m_item_table.GetComponent<UITable>().Reposition();
            m_item_panel.GetComponent<UIScrollView>().ResetPosition();

            m_3_item_table.GetComponent<UITable>().Reposition();
            m_3_item_panel.GetComponent<UIScrollView>().ResetPosition();
        }

        if (m_UI_SATATE == UI_STATE.READY_TOUCH)
        {
            if (STM.I.Is_PRESS_BACK(this))
            {
                // The back key imitates whichever dismiss button is visible: Close in OTHERS and
                // Cancel in EXIT, and both carry the same no-delegate.
                if (m_BtnClose.activeSelf)
                {
                    m_BtnClose.GetComponent<UIButton>().SendMessage("OnClick");
                }
                else
                {
                    m_BtnCancel.GetComponent<UIButton>().SendMessage("OnClick");
                }
            }
        }
		
        // 텍스트 갱신
		if (m_reloadTime > DateTime.Now)
        {
			// Hours include whole days, and only minutes and seconds are zero-padded, so 1 day 2 h
			// 5 m 9 s shows as 26:05:09.
			TimeSpan timeSpan = m_reloadTime - DateTime.Now;
			m_other_star.m_Color.a = 0.2f;
			m_other_time.text = string.Format ("{0}:{1}:{2}",
				timeSpan.Hours + (timeSpan.Days * 24),
				timeSpan.Minutes.ToString ("D2"),
				timeSpan.Seconds.ToString ("D2"));
		}
		else
		{
			// Once the time has passed, the star is fully opaque and the label shows the reward
			// amount instead of a countdown.
			m_other_star.m_Color.a = 1f;
			m_other_time.text = m_addGem.ToString();
		}
    }

    Coroutine m_co_Wheel;
    IEnumerator Scroll_List()
    {
        // A count of 1 means only the template row is registered, so there is nothing to cycle.
        if (m_dicRow.Count <= 1) yield break;

        while (true)
        {
            // Each row's UICenterOnChild is enabled for one frame and then disabled, followed by a
            // three-second unscaled wait. The loop never ends on its own; Press_URL stops it.
            foreach (var _go in m_dicRow.Values)
            {
                _go.GetComponent<UICenterOnChild>().enabled = true;
                yield return new WaitForEndOfFrame();
                _go.GetComponent<UICenterOnChild>().enabled = false;
                yield return new WaitForUnscaledSeconds(3.0f);
            }
        }
    }

    IEnumerator Check_List()
    {
        bool _is_new = false;
        // When offline, the cached OFFERWALL_LIST is parsed as it is.
        if (Net_ST.I.IsConnect() == false)
        {
            if (Debug.isDebugBuild)
            {
                STM.I.ShowToast("[오프라인] 기존의 리스트 불러오기");
            }
        }
        else
        {
            Net_ST.QueueObj _result = new Net_ST.QueueObj();
            ScriptNet _sander = new ScriptNet();

            // 리스트 버전 정보 요청
            {
                Net_ST.I.OfferWall_ver(_sander);
                yield return StartCoroutine(Net_ST.I.Receive_Coroutine(_sander, _result));

                // The first token of the version reply is skipped and the second is compared with
                // the saved OFFERWALL_VER. Any difference triggers a list download.
                _result.m_msg_receive.NextToken();
                string _ver_new = _result.m_msg_receive.NextToken();
                string _ver_old = Net_ST.I.LOADTEXT("OFFERWALL_VER");

                _is_new = (_ver_old != _ver_new);

                if (_is_new)
                {
                    // The store type is google on Android, apple on iOS and empty on other
                    // platforms.
                    string _storeType = string.Empty;
                    switch (Application.platform)
                    {
                        case RuntimePlatform.Android: _storeType = "google"; break;
                        case RuntimePlatform.IPhonePlayer: _storeType = "apple"; break;
                        default: _storeType = string.Empty; break;
                    }

                    // 리스트 정보 요청.
                    Net_ST.I.OfferWall_list(_sander, _storeType);
                    yield return StartCoroutine(Net_ST.I.Receive_Coroutine(_sander, _result));

                    // On a list error the default handler runs and the coroutine ends before
                    // anything is saved, so the tables stay as OnEnable left them.
                    if (_result.IsError == IS_ERROR.ERROR)
                    {
                        Debug.LogError("네트워크 에러 Check_List_0: " + _result.m_netType + "[" + _result.m_msg_sand + "]");
                        STM.I.Default_Event(this, transform, _result.m_netType, _result.m_msg_receive);
                        yield break;
                    }

                    _result.m_msg_receive.NextToken();
                    // The version and the list text after its first token are saved together, so
                    // the cache always matches the stored version.
                    Net_ST.I.SAVETEXT("OFFERWALL_VER", _ver_new);
                    Net_ST.I.SAVETEXT("OFFERWALL_LIST", _result.m_msg_receive.GetText());
                }
            }
        }

        // 저장된 리스트 파싱
        MSG_paser _msg = new MSG_paser(Net_ST.I.LOADTEXT("OFFERWALL_LIST"));
        // The list begins with an entry count. A missing or non-numeric count leaves _max at 0, so
        // no rows are built and both templates stay hidden.
        int _max = 0;
        try
        {
            _max = int.Parse(_msg.NextToken());
        }
        catch (System.Exception)
        {

        }

        // 리스트 리셋
        m_dicProduct.Clear();

        foreach (var _row in m_dicRow.Values)
        {
            if(_row != m_item_rowObj)
                Destroy(_row);
        }

        m_dicRow.Clear();
        m_dicRow.Add(m_item_rowObj.name, m_item_rowObj);
        // The template stays registered and is shown only when the list has entries.
        m_item_rowObj.SetActive(_max > 0 ? true : false);


        foreach (var _row in m_3_dicRow.Values)
        {
            if (_row != m_3_item_rowObj)
                Destroy(_row);
        }

        m_3_dicRow.Clear();
        m_3_dicRow.Add(m_3_item_rowObj.name, m_3_item_rowObj);
        m_3_item_rowObj.SetActive(_max > 0 ? true : false);

        // 리스트 등록
        for (int i = 0; i < _max; i++)
        {
            // Each entry has five tokens. Only the second (app ID) and the fourth (icon path) are
            // used; the others are read to keep the position.
            string _packageName = _msg.NextToken();
            string _appID = _msg.NextToken();
            
            string _transPath = _msg.NextToken();
            string _iconPath = _msg.NextToken();
            _msg.NextToken();

			// 원래 버전 로드
            {
                string _key = "Item_" + i;

                // The dictionary was just reset, so a clone is made for every entry. Each clone is
                // named Item_i, parented to the table and given the table's scale.
                if (m_dicRow.ContainsKey(_key) == false)
                {
                    GameObject _go = Instantiate(m_item_rowObj);
                    _go.name = _key;
                    _go.transform.parent = m_item_table.transform;
                    _go.transform.localScale = m_item_table.transform.localScale;
                    m_dicRow.Add("Item_" + i, _go);
                }

                if (m_dicProduct.ContainsKey(_key) == false)
                {
                    // Clicks on both tables look up the app ID through this same key.
                    m_dicProduct.Add(_key, _appID);
                }

                // 빈값으로 만들고..
                m_dicRow[_key].SetActive(false);

                // 이미지 보여주기용 로드
                yield return StartCoroutine(ImageLoad(m_dicRow[_key], _iconPath));
            }


			// 새 버전 로드
			{
				string _key = "Item_" + i;

				if (m_3_dicRow.ContainsKey(_key) == false)
				{
					GameObject _go = Instantiate(m_3_item_rowObj);
					_go.name = _key;
					_go.transform.parent = m_3_item_table.transform;
					_go.transform.localScale = m_3_item_table.transform.localScale;
					m_3_dicRow.Add(_key, _go);
				}

				// 빈값으로 만들고..
				m_3_dicRow[_key].SetActive(false);

				// 이미지 보여주기용 로드 _i ->3_i
				yield return StartCoroutine(ImageLoad(m_3_dicRow[_key], _iconPath.Insert(_iconPath.LastIndexOf('.'),"_i")));
			}
        }

        // 리스트 스크롤
        m_co_Wheel = StartCoroutine(Scroll_List());

        yield break;
    }

    IEnumerator ImageLoad(GameObject target, string url)
    {
        // A null url loads nothing, so the row stays hidden.
        if (url != null)
        {
            yield return STM.I.Load_Texture(url, result =>
                {
                    if (result.m_texture != null)
                    {
                        // The row needs a child named poster that carries a UITexture.
                        target.transform.Find("poster").gameObject.GetComponent<UITexture>().mainTexture = result.m_texture;
                        target.SetActive(true);
                    }
                    else
                    {
                        // A missing texture hides the row. Either way m_tableRepaint asks Update
                        // to relayout.
                        target.SetActive(false);
                    }
                    m_tableRepaint = true;
                });

            yield return new WaitForEndOfFrame();
        }
    }

    public void Click_URL(GameObject _row)
    {
        // 대상 URL 가져오기
        string _url = m_dicProduct[_row.name];

        // Empty IDs and IDs containing comingsoon, in any letter case, do nothing on click.
        if (string.IsNullOrEmpty(_url) || _url.ToLower().Contains("comingsoon"))
        {
            return;
        }

        if (_url.Length < 4 || _url.Substring(0, 4).ToLower() != "http")
        {
            switch (Application.platform)
            {
                case RuntimePlatform.IPhonePlayer:
                    _url = "https://itunes.apple.com/app/id" + _url;
                    break;
                case RuntimePlatform.Android:
                default:
                    _url = "market://details?id=" + _url + "&referrer=ow_" + G.BuildSettings.UrlEncodedProductName;
                    break;
            }
        }

        if (string.IsNullOrEmpty (_url)) {
			return;
		}

        // The log entry is tagged with the layout: 종료 for EXIT and 모어게임 otherwise.
        Net_ST.I.Call_LogAdd(this, "크로스마케팅-" + (m_popup_type == POPUP_TYPE.EXIT ? "종료":"모어게임"), 1);

        Application.OpenURL(_url);
    }

	public void Click_OUR_COMPANY(GameObject _button)
	{
		// Recording the click time arms the reward check in OnApplicationPause.
		m_clickTime = DateTime.Now;
		Application.OpenURL(G.BuildSettings.LinkUrl_OUR_COMPANY + "?referrer=ow_" + G.BuildSettings.UrlEncodedProductName);
	}

	public void Press_URL ()
	{
        // The first press stops auto-scroll. Later presses find m_co_Wheel null and do nothing
        // until Check_List starts it again.
        if (m_co_Wheel == null)
        {
            return;
        }

        StopCoroutine(m_co_Wheel);
        m_co_Wheel = null;
    }

    public enum UI_STATE
    {
        CREATED,     // 가동됨
        READY_TOUCH, // 터치가능
        CLOSE_ANI,   // 닫는중
        CLOSED,      // 닫음
    }

    public void Close()
    {
        // 이미 닫고있는중이면 패스
        if (m_UI_SATATE != UI_STATE.READY_TOUCH) return;

        m_UI_SATATE = UI_STATE.CLOSE_ANI;
        GetComponent<UIPlayTween>().Play(true);
        Debug.Log("게임종료 닫기 요청");
    }

    public void Closed()
    {
        //  셰도우 넓이가 거의 0.1f 보다 같거나 작으면
        if (m_sprite_shadow.GetComponent<UI2DSprite>().alpha < 0.1f)
        {
            // Destruction waits until the shadow's UI2DSprite alpha drops under 0.1.
            m_UI_SATATE = UI_STATE.CLOSED;
            Destroy(this.gameObject);
        }
    }

    void OnApplicationPause(bool isPaused)
    {
        // On resume the reward is offered only if the timer has run out and the company link was
        // clicked more than five seconds earlier. The next reward time is saved a day ahead before
        // the popup appears.
        if (isPaused == false)
        {
            if (m_reloadTime <= DateTime.Now)
            {
                if ((DateTime.Now - m_clickTime).TotalSeconds > 5)
                {
                    m_reloadTime = DateTime.Now.AddDays(1);
                    Net_ST.I.SAVETEXT("OTHER_GAME_NEXT_REWARD_TIME", m_reloadTime.ToString("yyyyMMddHHmmss"));
                    // The popup's delegate calls CallBack, which performs the actual load-add-save
                    // of m_addGem.
                    STM.I.PopupOk(this, transform, STM.I.Trans("안내"), ShopItemType.Star, m_addGem, new EventDelegate(() =>
                    {
                        CallBack("ok_추천게임_방문보상");
                    }));
                }
            }

            // Every resume pushes the click time a day ahead, so one click leads to at most one
            // check.
            m_clickTime = DateTime.Now.AddDays(1);
        }
    }
}
