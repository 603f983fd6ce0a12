/*
 * Runs a coupon-entry popup. Start marks it CREATED, and Update moves it to READY_TOUCH once the
 * shadow's TweenAlpha is no longer active and enabled; only then does the back key close it.
 * Click_UseCoupon passes the typed text through Net_ST.I.CPC and sends it with Call_UseCoupon.
 * Event reads the first token of a COUPON message and picks which OK popup to show. Close starts
 * the UIPlayTween, and Closed destroys the object once the shadow sprite's alpha drops under 0.1.
 */
using Newtonsoft.Json;

using UnityEngine;

using LitJson;

public class ScriptPopupCoupon : MonoBehaviour, MonoBehaviour_Event
    {
  
        public GameObject m_sprite_shadow;        
        public GameObject m_textbox_coupon_id;

        void Start()
        {
			m_UI_SATATE = UI_STATE.CREATED;
        }

        public void CallBack(string _type)
        {
            Debug.Log("CallBack: " + _type);

            switch (_type)
            {
            
                default:
                    break;
            }
        }

	void Update ()
    {
		switch (m_UI_SATATE)
		{
        case UI_STATE.CREATED:
            // Touch input waits for the shadow fade to stop, so the back key cannot close the
            // popup while it is still opening.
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
        switch( _msg_type )
        {
            case MSG_TYPE.COUPON:
                {                    
                    Debug.Log("[쿠폰]:" + _msg.GetText());

                    // The first token is the result code, and the cases below compare it exactly.
                    string _result = _msg.NextToken();

                    // A code not listed here shows nothing, because the switch has no default
                    // case.
                    switch (_result)
                    {
                        case "fake":
                            STM.I.PopupOk(this, transform, "쿠폰등록 실패", "쿠폰 번호가 올바르지 않습니다.");
                            break;

                        case "dateover":
                            STM.I.PopupOk(this, transform, "쿠폰등록 실패", "쿠폰의 유효기간이 만료되었습니다.");
                            break;

                        case "used":
                            STM.I.PopupOk(this, transform, "쿠폰등록 실패", "이미 사용된 쿠폰입니다");
                            break;

                        case "already_pre":
                            // For already_pre the next token is read at this point and placed
                            // inside the brackets of the message text.
                            STM.I.PopupOk(this, transform, "쿠폰등록 실패", "다른 [" + _msg.NextToken() + "] 사전예약쿠폰을 이미 사용하셨습니다.");
                            break;

                        case "already_etc":
                            STM.I.PopupOk(this, transform, "쿠폰등록 실패", "같은 종류의 쿠폰을 이미 사용하셨습니다.");
                            break;

                        case "success":
                            STM.I.PopupOk(this, transform, "쿠폰등록 성공", "쿠폰이 정상 등록 되었습니다.\n메일함을 확인하세요");
                            break;
                    }
                }
                break;
			default:
                {                    
                    STM.I.Default_Event(this, transform, _msg_type, _msg);
                    // Any other message goes to Default_Event, and the state is then forced to
                    // READY_TOUCH, so the back key works even if the opening fade had not
                    // finished.
                    m_UI_SATATE = UI_STATE.READY_TOUCH;
                }
				break;
		}
    }

	public void Click_UseCoupon()
	{
        // The raw UIInput text goes through CPC first, and the popup itself is passed as the
        // sender of the request.
        string _id = Net_ST.I.CPC(m_textbox_coupon_id.GetComponent<UIInput>().value);

        Net_ST.I.Call_UseCoupon(this, _id);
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

		// CLOSE_ANI is set before the tween plays, so a repeated Close, for example a back press
		// on a later frame, returns early and does not restart the animation.
		m_UI_SATATE = UI_STATE.CLOSE_ANI;
		GetComponent<UIPlayTween>().Play(true);
		Debug.Log("쿠폰 닫기 요청");
	}

	public void Closed()
	{
		//  셰도우 넓이가 거의 0.1f 보다 같거나 작으면
        if (m_sprite_shadow.GetComponent<UISprite>().alpha < 0.1f)
        {
            // A call made while the shadow is still visible leaves the popup alive and its state
            // unchanged.
            m_UI_SATATE = UI_STATE.CLOSED;
            Destroy(this.gameObject);
        }
	}
}
