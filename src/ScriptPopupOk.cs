/*
 * Drives an NGUI confirm popup that shows a title and a message with either one OK button or a
 * yes/no pair, and wires caller-supplied callbacks onto those buttons. Right after creating the
 * popup, the caller picks one init_ok or init_yes_no overload. The overloads that take a method
 * name build an EventDelegate whose first parameter reads a return-string field from this
 * component, so the callback receives that string. Update moves the state from CREATED to
 * READY_TOUCH once the shadow's fade-in tween stops, and only after that can the back key press a
 * button. Close plays the closing tween, and Closed destroys the object once the shadow has faded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;


public class ScriptPopupOk : MonoBehaviour
{
	/// <summary>
	/// Only READY_TOUCH accepts back-key input and close requests; CLOSE_ANI makes further Close
	/// calls do nothing.
	/// </summary>
	public enum UI_STATE
	{
		CREATED,
		READY_TOUCH,
		CLOSE_ANI,
		CLOSED,
	};
	public UI_STATE m_UI_SATATE;
	
	public GameObject m_titleLabel;
	public GameObject m_textLabel;
    public GameObject m_smallTextLabel;
    public GameObject m_itemIcon;
    public GameObject m_sprite_shadow;

	public GameObject m_BtnOk;
	public string m_Ok_return;

	public GameObject m_BtnCancel;
	public string m_Cancel_return;

	public GameObject m_BtnClose;

	/// <summary>
	/// Single-button setup where the callback is named by a method on _sender. The OK button, the
	/// close button and a tap on the shadow all fire the same delegate, so every way of dismissing
	/// reports m_Ok_return. With a null sender or method the popup still shows its texts, but no
	/// callback is wired.
	/// </summary>
	public void init_ok(MonoBehaviour _sender,
		string _Ok_method, string _Ok_return,
		string _title, string _text)
	{
		if (_sender != null && _Ok_method != null)
		{
			m_Ok_return = _Ok_return;
			EventDelegate _ED_Ok = new EventDelegate(_sender, _Ok_method);
			// The callback's first parameter is bound to this component's m_Ok_return field, so
			// the value passed is read from that field when the click happens.
			_ED_Ok.parameters[0].obj = gameObject.GetComponent<ScriptPopupOk>();
			_ED_Ok.parameters[0].field = "m_Ok_return";
			EventDelegate.Add(m_BtnOk.GetComponent<UIButton>().onClick, _ED_Ok);
            EventDelegate.Add(m_BtnClose.GetComponent<UIButton>().onClick, _ED_Ok);
            EventDelegate.Add(m_sprite_shadow.GetComponent<UIEventTrigger>().onClick, _ED_Ok);
		}

        // Stretches the OK button across its anchors to 290 wide (-145 to 145) and 102 high (53 to
        // 155), taking over the area shared with the cancel button, which is then hidden.
        UISprite btn = m_BtnOk.GetComponent<UISprite>();
        btn.spriteName = "btn_1";
        btn.MakePixelPerfect();
        btn.leftAnchor.absolute = -145;
        btn.rightAnchor.absolute = 145;
        btn.bottomAnchor.absolute = 53;
        btn.topAnchor.absolute = 155;

        m_BtnCancel.SetActive(false);

        m_titleLabel.GetComponent<UILabel>().text = _title;
		m_textLabel.GetComponent<UILabel>().text = _text;
	}
	/// <summary>
	/// Same layout as the method-name overload, but takes a ready-made delegate, so its parameters
	/// stay exactly as the caller built them.
	/// </summary>
	public void init_ok(MonoBehaviour _sender,
		EventDelegate _ok_ED,
		string _title, string _text)
	{
		if (_ok_ED != null)
		{
			EventDelegate.Add(m_BtnOk.GetComponent<UIButton>().onClick, _ok_ED);
            EventDelegate.Add(m_BtnClose.GetComponent<UIButton>().onClick, _ok_ED);
            EventDelegate.Add(m_sprite_shadow.GetComponent<UIEventTrigger>().onClick, _ok_ED);
        }

        UISprite btn = m_BtnOk.GetComponent<UISprite>();
        btn.spriteName = "btn_1";
        btn.MakePixelPerfect();
        btn.leftAnchor.absolute = -145;
        btn.rightAnchor.absolute = 145;
        btn.bottomAnchor.absolute = 53;
        btn.topAnchor.absolute = 155;

        m_BtnCancel.SetActive(false);

        m_titleLabel.GetComponent<UILabel>().text = _title;
		m_textLabel.GetComponent<UILabel>().text = _text;
    }
    /// <summary>
    /// Runs the normal single-button setup, then fills the third, smaller text line.
    /// </summary>
    public void init_ok(MonoBehaviour _sender,
        string _Ok_method, string _Ok_return,
        string _title, string _text, string _text2)
    {
        init_ok(_sender, _Ok_method, _Ok_return, _title, _text);
        m_smallTextLabel.GetComponent<UILabel>().text = _text2;
    }
    public void init_ok(MonoBehaviour _sender,
        EventDelegate _ok_ED,
        string _title, ShopItemType item, int count)
    {
        // The message becomes the count, shown as "{count}H" for Heart_Free and "x{count}"
        // otherwise; count 3 gives "3H" or "x3".
        init_ok(_sender, _ok_ED, _title, item==ShopItemType.Heart_Free?string.Format("{0}H", count) : string.Format("x{0}", count));
        m_itemIcon.GetComponent<UISprite>().spriteName = ScriptPopupShopLite.ShopItemTypeToSpriteName(item);
        m_itemIcon.GetComponent<UISprite>().MakePixelPerfect();

        // The named child under the icon is shown only for Heart_Free and hidden for every other
        // item type.
        m_itemIcon.transform.FindChild("하트무한아이콘").gameObject.SetActive(item == ShopItemType.Heart_Free);
    }

    /// <summary>
    /// Two-button setup. The yes callback goes on the OK button and reads m_Ok_return. The no
    /// callback goes on the cancel button, the close button and shadow taps and reads
    /// m_Cancel_return, so dismissing counts as a refusal. With a null _No_method, those three get
    /// no callback from here. Unlike init_ok, the OK button's sprite and anchors are left unchanged
    /// and the cancel button stays active.
    /// </summary>
    public void init_yes_no(MonoBehaviour _sender,
		string _Yes_method, string _Yes_return,
		string _No_method, string _No_return,
		string _title, string _text)
	{
		if (_sender != null && _Yes_method != null)
		{
			m_Ok_return = _Yes_return;
			m_Cancel_return = _No_return;
			EventDelegate _ED_Ok = new EventDelegate(_sender, _Yes_method);
			_ED_Ok.parameters[0].obj = gameObject.GetComponent<ScriptPopupOk>();
			_ED_Ok.parameters[0].field = "m_Ok_return";
			EventDelegate.Add(m_BtnOk.GetComponent<UIButton>().onClick, _ED_Ok);
			if (_No_method != null) 
			{
				EventDelegate _ED_Cancel = new EventDelegate(_sender, _No_method);
				_ED_Cancel.parameters[0].obj = gameObject.GetComponent<ScriptPopupOk>();
				_ED_Cancel.parameters[0].field = "m_Cancel_return";
				EventDelegate.Add (m_BtnCancel.GetComponent<UIButton> ().onClick, _ED_Cancel);
                EventDelegate.Add(m_BtnClose.GetComponent<UIButton>().onClick, _ED_Cancel);
                EventDelegate.Add(m_sprite_shadow.GetComponent<UIEventTrigger>().onClick, _ED_Cancel);
            }
        }

        m_titleLabel.GetComponent<UILabel>().text = _title;
		m_textLabel.GetComponent<UILabel>().text = _text;
	}
    public void init_yes_no(MonoBehaviour _sender,
        string _Yes_method, string _Yes_return,
        string _No_method, string _No_return,
        string _title, string _text, string _text2)
    {
        init_yes_no(_sender, _Yes_method, _Yes_return, _No_method, _No_return, _title, _text);
        m_smallTextLabel.GetComponent<UILabel>().text = _text2;
    }

    public void SetNoButtonText(string str)
    {
        // The cancel button's caption is the UILabel on its first child.
        m_BtnCancel.transform.GetChild(0).GetComponent<UILabel>().text = str;
    }

    /// <summary>
    /// timerText is a format string that receives hours, minutes and seconds as {0}, {1} and {2}.
    /// </summary>
    public void PlayTimer(string timerText,DateTime targetTime)
    {
        if (m_smallTextLabel == null)
        {
            Debug.LogError("CustomPopupOk 전용 함수라 해당 팝업 외 동작 불가");
        }

        // The coroutine runs even when the check above fails; the log is the only warning.
        StartCoroutine(timerTextTween(timerText, targetTime));
    }
    #region timerTween
    /// <summary>
    /// Rewrites the label each frame with two-digit fields; for example, 1 h 5 m 9 s left gives
    /// "01", "05", "09". Once the current time passes targetTime, the span is forced to zero, shown
    /// once as 00/00/00, and the loop ends.
    /// </summary>
    private IEnumerator timerTextTween(string timerText,DateTime targetTime)
    {
        UILabel label = m_smallTextLabel.GetComponent<UILabel>();

        bool loopBreak = false;
        while (!loopBreak)
        {
            var lastTime = targetTime - DateTime.Now;
            if (DateTime.Now > targetTime)
            {
                lastTime = targetTime - targetTime;
                loopBreak = true;
            }
            label.text = string.Format(timerText, string.Format("{0:D2}", lastTime.Hours), string.Format("{0:D2}", lastTime.Minutes), string.Format("{0:D2}", lastTime.Seconds));
            yield return null;
        }
    }
    #endregion
    #region Unity_Event
    void Start()
	{
		m_UI_SATATE = UI_STATE.CREATED;
	}
	void Update()
	{
		switch(m_UI_SATATE)
		{
		case UI_STATE.CREATED:
			// In CiScene the shadow object is turned off, which also makes its TweenAlpha report
			// not active, so the popup becomes touchable in this same frame.
			if(SceneManager.GetActiveScene().name.Equals("CiScene"))
			{
				m_sprite_shadow.gameObject.SetActive(false);
			}
			// 팝업 Open > 준비 완료
			if(m_sprite_shadow.GetComponent<TweenAlpha>().isActiveAndEnabled == false)
			{
				m_UI_SATATE = UI_STATE.READY_TOUCH;
			}
			break;
		case UI_STATE.READY_TOUCH:
			break;
		}

		// Sends OnClick to the button so the same delegates run as for a tap: cancel while it is
		// shown, as in yes/no popups, and OK otherwise.
		if (m_UI_SATATE == UI_STATE.READY_TOUCH && STM.I.Is_PRESS_BACK(this))
		{
            if (m_BtnCancel != null && m_BtnCancel.activeSelf)
            {
                m_BtnCancel.GetComponent<UIButton>().SendMessage("OnClick");
            }
            else
            {
                m_BtnOk.GetComponent<UIButton>().SendMessage("OnClick");
            }
        }
    }
    #endregion

    #region Button_Event
    public void Button_OK()
	{
	}
    public void Button_CANCEL()
	{
    }
    public void Close()
    {
        // Ignores early or repeated requests, so the close tween starts at most once.
        if (m_UI_SATATE != UI_STATE.READY_TOUCH)
            return;

        m_UI_SATATE = UI_STATE.CLOSE_ANI;
        gameObject.GetComponent<UIPlayTween>().Play(true);
        Debug.Log("확인팝업 닫기 요청");
    }
    public void Closed()
    {
        // Only destroys the popup when the shadow alpha has dropped below 0.1; a call made while
        // the fade is still visible does nothing.
        if (m_sprite_shadow.GetComponent<UI2DSprite>().alpha < 0.1f)
        {
            m_UI_SATATE = UI_STATE.CLOSED;
            Destroy(gameObject);
        }
    }
    #endregion
}
