/*
 * Shows a terms and privacy consent popup whose OK button is present only while both toggles are
 * checked, and hides the default banner ad while the popup exists. Init_Callback stores a method
 * on the sender plus two return strings. Applying or pressing back copies one of them into
 * m_Callback_return. Close then attaches the callback to the closing tween's onFinished, so the
 * sender reads that field after the animation ends.
 */
using UnityEngine;

public class ScriptPopupPolicy : MonoBehaviour, MonoBehaviour_Event
{
    public enum UI_STATE
    {
        CREATED,
        OPEN_ANI,
        READY_TOUCH,
        CLOSE_ANI,
        CLOSED,
    };
    public UI_STATE m_UI_SATATE;
    public GameObject m_sprite_shadow;
    public GameObject m_toggle_apply1;
    public GameObject m_toggle_apply2;
    public GameObject m_buttonOk;

    #region member
    private string m_Callback_return_ok;
    private string m_Callback_return_cancel;
    /// <summary>
    /// Stays null unless Init_Callback got a non-null sender and method; in that case closing runs
    /// no callback.
    /// </summary>
    private EventDelegate m_Callback_Btn;

    public string m_Callback_return = string.Empty;
    #endregion member

    public void Init_Callback(MonoBehaviour _sender,
        string _Ok_method, string _Ok_return,
        string _Cancel_return)
    {
        if (_sender != null && _Ok_method != null)
        {
            m_Callback_return_ok = _Ok_return;
            m_Callback_return_cancel = _Cancel_return;
            m_Callback_Btn =new EventDelegate(_sender, _Ok_method);
        }
    }

    private void OnDestroy()
    {
        // Shows the banner again, which Start hid, whenever the popup is destroyed.
        G.Ads.BannerAd.SetViewStateRef(true, BannerAdPositionType.Default);
    }

    void Start()
    {
        G.Ads.BannerAd.SetViewStateRef(false, BannerAdPositionType.Default);

        m_UI_SATATE = UI_STATE.CREATED;
        m_Callback_return = string.Empty;
    }
    void Update()
    {
        // Re-evaluated every frame, so unchecking either toggle hides OK again at once.
        m_buttonOk.SetActive(m_toggle_apply1.GetComponent<UIToggle>().value && m_toggle_apply2.GetComponent<UIToggle>().value);
        switch (m_UI_SATATE)
        {
            case UI_STATE.CREATED:
                // There is no open animation to wait for, so the popup accepts input from its
                // first Update.
                m_UI_SATATE = UI_STATE.READY_TOUCH;
                break;
            case UI_STATE.READY_TOUCH:
                break;
        }

        if (m_UI_SATATE == UI_STATE.READY_TOUCH && STM.I.Is_PRESS_BACK(this))
        {
            Close_Back();
        }
    }

    #region Unity_Event
    public void Event(MSG_TYPE _msg_type, MSG_paser _msg)
    {
    }
    #endregion
    #region Button_Event
    #region Unity_ResponseUIButton
    public void Click_Apply()
    {
        if (m_UI_SATATE != UI_STATE.READY_TOUCH)
            return;

        m_Callback_return = m_Callback_return_ok;

        Close();
    }
    public void Close_Back()
    {
        if (m_UI_SATATE != UI_STATE.READY_TOUCH)
            return;

        m_Callback_return = m_Callback_return_cancel;

        Close();
    }
    #endregion
    public void CALL_TERMS_OF_USE()
    {
        // Opens the Korean link only when Net_ST.I.m_LANG is exactly "ko", and the English one
        // otherwise.
        Application.OpenURL((Net_ST.I.m_LANG == "ko") ? G.BuildSettings.LinkUrl_KO_TERMS_OF_USE : G.BuildSettings.LinkUrl_EN_TERMS_OF_USE);
    }
    public void CALL_PRIVACY()
    {
        Application.OpenURL((Net_ST.I.m_LANG == "ko") ? G.BuildSettings.LinkUrl_KO_PRIVACY : G.BuildSettings.LinkUrl_EN_PRIVACY);
    }
    #endregion
    private void Close()
    {
        if (m_UI_SATATE != UI_STATE.READY_TOUCH)
            return;
        m_UI_SATATE = UI_STATE.CLOSE_ANI;
        gameObject.GetComponent<UIPlayTween>().Play(true);
        if (m_Callback_Btn != null)
        {
            // The parameter is bound to the field rather than a value, so the callback receives
            // whichever return string Click_Apply or Close_Back stored.
            m_Callback_Btn.parameters[0].obj = gameObject.GetComponent<ScriptPopupPolicy>();
            m_Callback_Btn.parameters[0].field = "m_Callback_return";
            EventDelegate.Add(gameObject.GetComponent<UIPlayTween>().onFinished, m_Callback_Btn);
        }
        Debug.Log("약관동의 닫기 요청");
    }
    public void Closed()
    {
        // Unlike the other popups, this destroys the object without waiting for the shadow to
        // fade.
        m_UI_SATATE = UI_STATE.CLOSED;
        Destroy(gameObject);
    }
}
