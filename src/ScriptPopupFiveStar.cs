/*
 * Shows a rating prompt with never, later and rate buttons. Each button saves FIVE_STAR_VIEW, as
 * end or 0, and then closes. The same CREATED to READY_TOUCH gate used by the other popups guards
 * the back key. Init_Callback stores an optional delegate that Close binds to m_Callback_return
 * and attaches to UIPlayTween.onFinished, so the caller hears back when the close animation ends.
 */
using UnityEngine;

public class ScriptPopupFiveStar : MonoBehaviour, MonoBehaviour_Event
{
    public GameObject m_sprite_shadow; 
    public string m_Callback_return;
    private EventDelegate m_Callback_Btn;

    public void Init_Callback(MonoBehaviour _sender, string _Ok_method, string _Ok_return)
    {
        // Without a sender and a method no delegate is stored, and Close skips the binding.
        if (_sender != null && _Ok_method != null)
        {
            m_Callback_return = _Ok_return;

            m_Callback_Btn = new EventDelegate(_sender, _Ok_method);
        }
    }


    void Start()
    {
		m_UI_SATATE = UI_STATE.CREATED;
    }

	void Update ()
    {
		switch (m_UI_SATATE)
		{
        case UI_STATE.CREATED:
            if(m_sprite_shadow.GetComponent<TweenAlpha>().isActiveAndEnabled == false)
            {
			    m_UI_SATATE = UI_STATE.READY_TOUCH;
            }
            break;
		case UI_STATE.READY_TOUCH:
			break;
		}

        if (m_UI_SATATE == UI_STATE.READY_TOUCH)
        {
            if (STM.I.Is_PRESS_BACK(this))
            {
                Close();
            }
        }
	}

    public void Event(MSG_TYPE _msg_type, MSG_paser _msg)
    {
    }

    //"never".
	public void Button_NEVER()
	{
        Net_ST.I.SAVETEXT("FIVE_STAR_VIEW", "end");
        Close();
	}

	//"later".
	public void Button_AFTER()
	{
        // Later differs from never only in the stored value: 0 instead of end.
        Net_ST.I.SAVETEXT("FIVE_STAR_VIEW", "0");
        Close();
	}

	//"ok".
	public void Button_RATING()
	{
        switch (Application.platform)
        {
            // Android and every other platform open the Google URL.
            case RuntimePlatform.IPhonePlayer: Application.OpenURL(G.BuildSettings.PatchUrl_APPLE); break;
            case RuntimePlatform.Android:
            default: Application.OpenURL(G.BuildSettings.PatchUrl_GOOGLE); break;
        }

        Net_ST.I.SAVETEXT("FIVE_STAR_VIEW", "end");
        Close();
	}



	public enum UI_STATE
	{
		CREATED,     // 가동됨
		READY_TOUCH, // 터치가능
		CLOSE_ANI,   // 닫는중
		CLOSED,      // 닫음
	}

	public UI_STATE m_UI_SATATE;

	public void Close()
	{
		// 이미 닫고있는중이면 패스
		if (m_UI_SATATE != UI_STATE.READY_TOUCH) return;

		m_UI_SATATE = UI_STATE.CLOSE_ANI;
		GetComponent<UIPlayTween>().Play(true);

        // Close returns early unless the state is READY_TOUCH, so the delegate is added to
        // onFinished at most once per popup.
        if (m_Callback_Btn != null)
        {
            m_Callback_Btn.parameters[0].obj = this.gameObject.GetComponent<ScriptPopupFiveStar>();
            m_Callback_Btn.parameters[0].field = "m_Callback_return";
            EventDelegate.Add(GetComponent<UIPlayTween>().onFinished, m_Callback_Btn);
        }

		Debug.Log("튜토리얼 닫기 요청");
	}

	public void Closed()
	{
		//  셰도우 넓이가 거의 0.1f 보다 같거나 작으면
        if (m_sprite_shadow.GetComponent<UISprite>().alpha < 0.1f)
        {
            // A call made while the shadow is still visible leaves the popup alive.
            m_UI_SATATE = UI_STATE.CLOSED;
            Destroy(this.gameObject);
        }
	}
}
