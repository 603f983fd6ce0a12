/*
 * Runs the options popup: BGM, effects and notification toggles stored on STD.I, version and
 * login-ID labels, sub-popups for language, flag, tutorial and intro, a prefilled support mail,
 * and linking the account to Facebook. Start draws the toggles from the stored state without
 * animation, and each toggle button flips its setting and redraws it with animation. The social
 * link runs as a chain of coroutines: authenticate, fetch the Facebook id, then call the server.
 * Outcomes are reported through CallBack, which is also the method name handed to the yes/no
 * popup, so a confirmed relink comes back here. The CREATED, READY_TOUCH and CLOSE_ANI states gate
 * input the same way as in the other popups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

using WWW = UnityEngine.WWW;



public class ScriptPopupOption : MonoBehaviour, MonoBehaviour_Event
{
	public enum UI_STATE
	{
		CREATED,
		READY_TOUCH,
		/// <summary>
		/// Entered by ShowIntro; while the synopsis plays it blocks the back key, Close and a
		/// second intro.
		/// </summary>
		SHOW_INTRO,
		CLOSE_ANI,
		CLOSED,
	};
	public UI_STATE m_UI_SATATE;
	
	public UILabel m_Label_title;
	public UILabel m_Label_version;
	public UILabel m_Label_username;
	public GameObject m_sprite_shadow;
	public GameObject m_group_BGM;
	public GameObject m_group_SFX;
    public GameObject m_group_NOTI;
	public GameObject m_PopupTutorial;

	public GameObject m_PopupLanguage;
    public GameObject m_PopupFlag;

	#region get_stuff

	private string GetSupportMail() {
		return G.BuildSettings.LinkUrl_SUPPORT_MAIL;
	}

	#endregion get_stuff

	#region Unity_Event
	void Start()
	{
		m_UI_SATATE = UI_STATE.CREATED;

		ResetState();

		switch (Application.platform)
		{
		// Shows the Apple build version on iPhone and the Google one on every other platform, each
		// followed by the server app version.
		case RuntimePlatform.IPhonePlayer:
			m_Label_version.text = "Ver." + G.BuildSettings.ApkVersion_APPLE.ToString() + " (sv." + STD.I.m_server_app_ver + ")";
			m_Label_username.text = "ID : " + Net_ST.I.m_LoginId;
			break;
		default:
			m_Label_version.text = "Ver." + G.BuildSettings.ApkVersion_GOOGLE.ToString() + " (sv." + STD.I.m_server_app_ver + ")";
			m_Label_username.text = "ID : " + Net_ST.I.m_LoginId;
			break;
		}
	}
	void Update()
	{
		switch(m_UI_SATATE)
		{
		case UI_STATE.CREATED:
		{
			// 팝업 Open > 준비 완료
			if(m_sprite_shadow.GetComponent<TweenAlpha>().isActiveAndEnabled == false)
			{
				m_UI_SATATE = UI_STATE.READY_TOUCH;
			}
		}
			break;
		case UI_STATE.READY_TOUCH:
			break;
		}

		if (m_UI_SATATE == UI_STATE.READY_TOUCH && STM.I.Is_PRESS_BACK(this))
		{
			Close();
		}
	}
	#endregion
	
	#region callBack
	public void Event(MSG_TYPE _msg_type, MSG_paser _msg)
	{
	}
	public void CallBack(string _type)
	{
		UnityEngine.Debug.Log("CallBack: " + _type);

		// Dispatches on the text before the first '|'. The relink message carries the social type
		// and id as its second and third fields, so "ok_소셜로_재그인|facebook|123" gives type
		// "facebook" and id "123".
		switch (_type.Split('|')[0])
		{
		case "ok_소셜_연동실패":
			STM.I.PopupOk(this, transform, "연결 실패", "소셜 연동에 실패했습니다.");
			break;
		case "ok_소셜_연동실패_GameCenter":
			STM.I.PopupOk(this, transform, "연결 실패", "Game Center 로그인을 해주세요.");
			break;
		case "ok_소셜로_재그인":
			// Resets the account and logs out, stores the social type and id only when both are
			// non-empty, then reloads CiScene so the next login picks them up.
			Net_ST.I.ACCOUNT_Init ();
			Net_ST.I.Call_Logout (this);

			string _s_type = _type.Split('|')[1];
                                        string _s_id = _type.Split('|')[2];

			if (!string.IsNullOrEmpty (_s_type) && !string.IsNullOrEmpty (_s_id)) {
				Net_ST.I.SAVETEXT ("SOCIAL_TYPE", _s_type);
				Net_ST.I.SAVETEXT ("SOCIAL_ID", _s_id);
			}
			UnityEngine.SceneManagement.SceneManager.LoadScene ("CiScene");
			break;
		}
	}

	#endregion callBack

	#region Button_Event
	public void Button_BGM()
	{
		// Each toggle flips the stored option first and then redraws from the new value, so the
		// display follows STD.I.
		STD.I.OPTION_BGM = !STD.I.OPTION_BGM;
		
		ChangeButtonToState(m_group_BGM, STD.I.OPTION_BGM,true);
	}
	public void Button_FX()
	{
		STD.I.OPTION_FX = !STD.I.OPTION_FX;
		
		ChangeButtonToState(m_group_SFX, STD.I.OPTION_FX,true);
	}
    public void Button_NOTI()
    {
        STD.I.OPTION_NOTI = !STD.I.OPTION_NOTI;

        ChangeButtonToState(m_group_NOTI, STD.I.OPTION_NOTI,true);
    }
    public void Button_Language()
    {
        Make_Popup(m_PopupLanguage);
    }
    public void Button_Flag()
    {
        Make_Popup(m_PopupFlag);
    }
	public void Button_Support()
    {
        string _subject = string.Empty;
        string _body = string.Empty;
        string _user_uid = Net_ST.I.LOADTEXT("LOGIN_UID", string.Empty);

        // Without a saved LOGIN_UID, the mail identifies the user as "SOCIAL_TYPE - SOCIAL_ID".
        if(string.IsNullOrEmpty(_user_uid))
    	{
        	_user_uid = Net_ST.I.LOADTEXT("SOCIAL_TYPE", string.Empty) + " - " + Net_ST.I.LOADTEXT("SOCIAL_ID", string.Empty);
        }

		// The subject and body are localized for Korean system language and English otherwise;
		// Android adds a payment-receipt line.
		if (Application.systemLanguage == SystemLanguage.Korean) {
			_subject = EscapeURL ("버그 리포트 / 기타 문의사항");
        	_body = EscapeURL ("________\n\n유저 ID : " + _user_uid + "\n\n유저 정보: 유저 닉네임 / 이용 국가\n\nDevice Model : " + SystemInfo.deviceModel + "\n\nDevice OS : " + SystemInfo.operatingSystem + "\n\n" + (Application.platform == RuntimePlatform.Android ? "결제 문제: 구글 결제 영수증 번호를 적어주세요.\n\n" : string.Empty) + "요청 사항: \n\n________");
		} else {
			_subject = EscapeURL ("Bug report / Other inquiry");
        	_body = EscapeURL ("________\n\n※ Contents in only English writing\n\nUser ID : " + _user_uid + "\n\nUser info: Nickname  / country \n\nDevice Model : " + SystemInfo.deviceModel + "\n\nDevice OS : " + SystemInfo.operatingSystem + "\n\n" + (Application.platform == RuntimePlatform.Android ? "Payment issue: Attach a google wallet receipt number.\n\n" : string.Empty) + "Requests : \n\n________");
		}
        
        Application.OpenURL("mailto:" + GetSupportMail() + "?subject=" + _subject + "&body=" + _body);
    }
	public void Button_Tutorial()
	{
		Make_Popup(m_PopupTutorial);
	}
	#endregion Button_Event

	public void Button_Social()
	{
		StartCoroutine(Check_Social());
	}
	/// <summary>
	/// Tries a Facebook login only in the Windows editor, on Android or on iPhone, and only when
	/// not already authenticated. The second check runs after that attempt, so a failed login skips
	/// the link entirely; the failure is reported by ProcessStartAuth. An empty Facebook id also
	/// fails through CallBack before any server call.
	/// </summary>
	private IEnumerator Check_Social()
	{
		string _s_type = "facebook";
		string _s_id = string.Empty;

		if (G.Platform.IsAuth(ServiceType.Facebook) == false)
		{
			RuntimePlatform _platform = Application.platform;
			if (_platform == RuntimePlatform.WindowsEditor || _platform == RuntimePlatform.Android || _platform == RuntimePlatform.IPhonePlayer)
			{
				// 1. 로그인 상태가 아니라면 로그인
				yield return StartCoroutine(ProcessStartAuth(ServiceType.Facebook, (result) =>
					{
						UnityEngine.Debug.Log("페북 로그인:" + result.IsSuccess);
					}));
			}
    	}

		// 2. 로그인 상태라면
        	if (G.Platform.IsAuth(ServiceType.Facebook))
		{
			SocialInfo _info = new SocialInfo();
			yield return StartCoroutine(G.Platform.ProcessGetSocialInfo(ServiceType.Facebook, _info));

			_s_id = _info.Id;
			if(UnityEngine.Debug.isDebugBuild)
			{
				STM.I.ShowToast("페북아이디 : " + _s_id, string.Empty);
			}

			if(string.IsNullOrEmpty(_s_id))
			{
				CallBack("ok_소셜_연동실패");
				yield break;
			}
			Net_ST.QueueObj _result = new Net_ST.QueueObj();
			ScriptNet _sander = new ScriptNet();

			Net_ST.I.Call_SocialLink(_sander, _s_type, _s_id);
			yield return StartCoroutine(Net_ST.I.Receive_Coroutine(_sander, _result));

			if (_result.IsError != IS_ERROR.OK)
			{
				if(_result.m_netType == MSG_TYPE.SERVER_MSG_ALREADY_USE_VAL)
				{	// 이미 사용중인 소셜 계정입니다.
					// The yes answer returns to CallBack with "ok_소셜로_재그인|type|id", which reloads
					// the linked account.
					STM.I.PopupYesNo(this, transform,
					                 "사용중인 소셜아이디",
					                 "연결된 계정을 불러올까요?\n주의:현재 진행중인 게임은 소실됩니다.",
					                 "CallBack", "ok_소셜로_재그인" + "|" + _s_type + "|" + _s_id
					                 );
				}
				else
				{
					UnityEngine.Debug.LogError("네트워크 에러 Check_Social: "
						+ _result.m_netType + "["
						+ _result.m_msg_sand + "]");
					STM.I.Default_Event(this, transform, _result.m_netType, _result.m_msg_receive);
				}
			}
			else
			{
				// The first token of the reply decides the outcome: "ok" saves the social type and
				// id, and anything else reports a failed link.
				string _text = _result.m_msg_receive.NextToken();

				if (_text == "ok")
				{
					if (!string.IsNullOrEmpty (_s_type) && !string.IsNullOrEmpty (_s_id)) {
						Net_ST.I.SAVETEXT ("SOCIAL_TYPE", _s_type);
						Net_ST.I.SAVETEXT ("SOCIAL_ID", _s_id);
					}
					STM.I.PopupOk (this, transform, "연결 성공", "소셜 계정이 등록되었습니다.");
				}
				else
				{
					CallBack("ok_소셜_연동실패");
				}
			}
		}
	}

	/// <summary>
	/// Waits for platform auth, hands the result to the optional callback, then reports a failure
	/// through CallBack, with a separate message when the Game Center flag is set.
	/// </summary>
	private IEnumerator ProcessStartAuth(ServiceType serviceType, System.Action<AuthResult> completeAction = null)
	{
		AuthResult authResult = new AuthResult();
		yield return StartCoroutine(G.Platform.ProcessAuth(serviceType, authResult));

		if (completeAction != null)
		{
			completeAction(authResult);
		}

		if (authResult.IsSuccess == false)
		{
			if (authResult.IsGameCenterFail == true)
			{
				CallBack("ok_소셜_연동실패_GameCenter");
			}
			else
			{
				CallBack("ok_소셜_연동실패");
			}
		}
	}
	#region custom
	
	#region string_form_url

	private string EscapeURL(string url)
	{
		return WWW.EscapeURL(url).Replace("+", "%20");
	}
	#endregion string_form_url
	
	/// <summary>
	/// Parents the new instance under this popup with the same scale and one unit nearer in z. Its
	/// panel depth is set 10 above this one so it draws on top; the prefab needs a UIPanel.
	/// </summary>
	private GameObject Make_Popup(GameObject _Prefab)
	{
		GameObject _popup = Instantiate(_Prefab);
		
		_popup.SetActive(true);
		_popup.transform.parent = transform;
		_popup.transform.localScale = transform.localScale;
		_popup.transform.localPosition = transform.localPosition + new Vector3(0, 0, -1);
		_popup.GetComponent<UIPanel>().depth = GetComponent<UIPanel>().depth + 10;
		return _popup;
	}
	
	/// <summary>
	/// Draws all three toggles without animation so the popup opens already showing the stored
	/// values.
	/// </summary>
	private void ResetState()
	{
		ChangeButtonToState(m_group_BGM, STD.I.OPTION_BGM,false);
		ChangeButtonToState(m_group_SFX, STD.I.OPTION_FX,false);
        ChangeButtonToState(m_group_NOTI, STD.I.OPTION_NOTI,false);
    }
    public void Close()
    {
        // Only a READY_TOUCH popup starts the close tween; while SHOW_INTRO or CLOSE_ANI, the
        // request is ignored.
        if (m_UI_SATATE != UI_STATE.READY_TOUCH)
            return;
        m_UI_SATATE = UI_STATE.CLOSE_ANI;
        gameObject.GetComponent<UIPlayTween>().Play(true);
        Debug.Log("옵션 닫기 요청");
    }
    public void Closed()
    {
        // Destroys the popup only after the shadow alpha drops below 0.1.
        if (m_sprite_shadow.GetComponent<UI2DSprite>().alpha < 0.1f)
        {
            m_UI_SATATE = UI_STATE.CLOSED;
            Destroy(gameObject);
        }
    }
	/// <summary>
	/// Sets the sprite, the ON/OFF caption, and the positions of the two named children, each of
	/// which needs a TweenPosition. Its from value is the ON position and its to value is the OFF
	/// position. With animation, the tween plays reverse for on and forward for off. Without
	/// animation, the child is placed straight at from or to.
	/// </summary>
	protected void ChangeButtonToState(GameObject btn,bool toState,bool withAni)
	{
		btn.GetComponent<UIButton>().normalSprite = (toState) ? "slot_on" : "slot_off";
	
		Transform text = btn.transform.FindChild("OnOff텍스트");
		text.GetComponent<UILabel>().text = toState ? "ON" : "OFF";
		
		TweenPosition tween = text.GetComponent<TweenPosition>();
		if(withAni)
		{
			if(toState)
				tween.PlayReverse();
			else
				tween.PlayForward();
			tween.ResetToBeginning();
		}
		else
		{
			if(toState)
				text.localPosition = tween.from;
			else
				text.localPosition = tween.to;
		}

		Transform inside_btn = btn.transform.FindChild("둥근내부버튼");
		inside_btn.GetComponent<UISprite>().spriteName = (toState) ? "btn_on" : "btn_off";
		tween = inside_btn.GetComponent<TweenPosition>();
		if(withAni)
		{
			if(toState)
				tween.PlayReverse();
			else
				tween.PlayForward();
			tween.ResetToBeginning();
		}
		else
		{
			if(toState)
				inside_btn.localPosition = tween.from;
			else
				inside_btn.localPosition = tween.to;
		}
	}

	#region customing(임시)

    /// <summary>
    /// Works only from READY_TOUCH. It flags the scene as replaying the intro, fades out lobby BGM,
    /// and opens the synopsis popup from Resources; the popup's callback clears the flag and
    /// restores READY_TOUCH.
    /// </summary>
    public void ShowIntro()
    {
        if (m_UI_SATATE != UI_STATE.READY_TOUCH)
        {
            return;
        }
		
		m_UI_SATATE = UI_STATE.SHOW_INTRO;

		SceneMain.I.m_isReplayingIntro = true;
		StartCoroutine(SoundManager.SmoothStopBGM(
			new List<string>{"bgm_lobby"}
		));

		GameObject _popup = Make_Popup(Resources.Load<GameObject>("Prefabs/Lobby/PopupSynopsis"));
		_popup.GetComponent<ScriptPopupSynopsis>().callback = () => {
			m_UI_SATATE = UI_STATE.READY_TOUCH;
			SceneMain.I.m_isReplayingIntro = false;
		};
    }

	#endregion

	#endregion custom
}
