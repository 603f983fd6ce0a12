/*
 * Runs the opening scene's startup sequence through a small state machine that Update polls each
 * frame. In OPEN_ANI, a missing network or a disconnected socket skips straight to CHECK_POLICY,
 * while a ready socket starts CheckVer. CheckVer asks the server for the platform's version value
 * and compares it with the built-in version. A newer server version raises a store popup whose ok
 * comes back through CallBack; otherwise the player is logged in and the state moves to
 * CHECK_POLICY. The m_isEventSkip flag, shared by Event, CallBack and CheckVer, mutes default
 * network event handling while it is set.
 */
using UnityEngine;
using LitJson;
using System.Collections;
using System.Collections.Generic;

public class SceneObserver : MonoBehaviour
	, MonoBehaviour_Event
{
	/// <summary>
	/// While true, Event drops every incoming message; it is raised by SERVER_NOTFOUND and by
	/// CheckVer, and cleared by the retry and update callbacks and after login.
	/// </summary>
	private bool m_isEventSkip = false;
	public enum UI_STATE : int
	{
		CREATED = 0,
		OPEN_ANI = 1,
		CALL_VER = 2,
		CHECK_POLICY = 3
	}

	public GameObject m_PopupPolicy;
	public GameObject m_PopupParent;

	/// <summary>
	/// Update reads this every frame; it acts only in OPEN_ANI and CALL_VER, and CREATED does
	/// nothing.
	/// </summary>
	public UI_STATE m_UI_SATATE;

	public UILabel m_VerText;
	public AF_SPRITE_ANI m_ani_ci;

	private bool m_isPushed = false;

	public GameObject m_MailDetail;

	public GameObject m_item_panel;
	public GameObject m_item_table;
	public GameObject m_row_item;
	private bool m_tableRepaint = false;
	private Dictionary<string, GameObject> m_dicRow = new Dictionary<string, GameObject>();


	public struct item_obj
	{
		public string mail_id;   //메일의 고유 id
		public System.DateTime date;
		public bool is_new;
		public string sender_id;
		public string sender_nick;
		public string title;
		public string text;          //메일의 내용
		public string attach;
	}

	private Dictionary<string, item_obj> m_dicProduct = new Dictionary<string, item_obj>();

	private string m_click_mail_id = string.Empty;

	void Start()
	{
		m_UI_SATATE = UI_STATE.CREATED;
		
		// The downloaded setting list is only logged; nothing here parses it.
		StartCoroutine(Call_SettingList("http://game-settings.example:20343/app_op/filelist.txt"));
	}

	/// <summary>
	/// Receives the last argument given to STM.I.PopupOk, so each case key matches a popup opened
	/// in this class; unknown keys are ignored.
	/// </summary>
	public void CallBack(string _type)
	{
		Debug.Log("CallBack: " + _type);
		switch (_type)
		{
			case "ok_재시도": m_isEventSkip = false; break;
			case "ok_업데이트":
				{
					m_isEventSkip = false;
					// Any platform other than iPhone, including the editor, opens the Google store
					// address.
					switch (Application.platform)
					{
						case RuntimePlatform.IPhonePlayer:
							Application.OpenURL(G.BuildSettings.PatchUrl_APPLE);
							break;
						case RuntimePlatform.Android:
						default:
							Application.OpenURL(G.BuildSettings.PatchUrl_GOOGLE);
							break;
					}

					// The version check runs again, so a client still older than the server's
					// version gets the update popup again.
					StartCoroutine(CheckVer());
					break;
				}
			case "ok_약관보기":
				STD.I.m_isView_MainPolicy = VIEW_STATE.NONE;
				break;
			case "ok_약관동의":
				STD.I.m_isView_MainPolicy = VIEW_STATE.OPENED;
				STD.I.MAINMENU_POLICY = true;
				break;
			case "ok_약관거부":
				// The popup's ok comes back as "ok_약관보기", which resets the main policy view state
				// to NONE.
				STM.I.PopupOk(this, m_PopupParent.transform, "게임진행 안내", "약관 동의가 필요합니다.\r\n게임을 종료합니다.", "CallBack", "ok_약관보기");
				break;
			default:
				break;
		}
	}

	public void Event(MSG_TYPE _msg_type, MSG_paser _msg)
	{
		if (m_isEventSkip == true)
			return;

		switch (_msg_type)
		{
			// Only raises the skip flag, so every later message is ignored until a callback clears
			// it.
			case MSG_TYPE.SERVER_NOTFOUND:
				m_isEventSkip = true;
				break;
			default:
				STM.I.Default_Event(this, transform.parent, _msg_type, _msg);
				break;
		}
	}

	void Update()
	{
		switch (m_UI_SATATE)
		{
			case UI_STATE.CREATED:
				{

					break;
				}
			case UI_STATE.OPEN_ANI:
				{                
                // With no network at all, the version check is skipped and the sequence goes on to
                // the policy step.
                if (Application.internetReachability == NetworkReachability.NotReachable) // 오프라인 감지
                {
                    if (Debug.isDebugBuild)
                    {
                        STM.I.ShowToast("[오프라인 감지] 버전체크 건너뜀", string.Empty);
                    }
                    m_UI_SATATE = UI_STATE.CHECK_POLICY;
                }
                else
                {
                    // Socket states other than DISCONNECT and MSGREADY leave the state in
                    // OPEN_ANI, so the same check repeats next frame.
                    switch (Net_ST.I.Get_State())
                    {
                        case SOCKET_STATE.DISCONNECT:  
                            if (Debug.isDebugBuild)
                            {
                                STM.I.ShowToast("[오프라인 감지] 버전체크 건너뜀", string.Empty);
                            }
                            m_UI_SATATE = UI_STATE.CHECK_POLICY;
                            break;
                        case SOCKET_STATE.MSGREADY:
                            // The state changes before the coroutine starts, so the next frame
                            // cannot start a second version check.
                            m_UI_SATATE = UI_STATE.CALL_VER;
                            StartCoroutine(CheckVer());
                            break;
                    }
                }
				break;
				}
			case UI_STATE.CALL_VER:
				{
					// If the connection drops while the reply is awaited, the sequence moves on;
					// the running CheckVer coroutine is not stopped.
					if (Net_ST.I.IsConnect() == false)
					{
						m_UI_SATATE = UI_STATE.CHECK_POLICY;
					}
					break;
				}
		}
	}

	IEnumerator Call_SettingList(string _list_url)
	{
		if (_list_url == null)
		{
			yield return new WaitForEndOfFrame();
		}

		using (WWW www = new WWW(_list_url))
		{
			// Yielding the WWW object resumes the coroutine once the request completes.
			while (www.isDone == false)
				yield return www;
			if (www.error != null)
			{
				yield break;
			}

			
			Debug.LogWarning("추적 Setting List : " + www.text);
		}

		yield return new WaitForEndOfFrame();
	}

	IEnumerator CheckVer()
	{
		int _now_Ver = 0;

		switch (Application.platform)
		{
			case RuntimePlatform.IPhonePlayer:
				Net_ST.I.Call_PublicValue(this, "ver_ios");
				Debug.Log("[IOS 버젼 콜]");
				_now_Ver = G.BuildSettings.ApkVersion_APPLE;
				break;
			case RuntimePlatform.Android:
			default:
				Net_ST.I.Call_PublicValue(this, "ver_and");
				Debug.Log("[안드로이드 버젼 콜]");
				_now_Ver = G.BuildSettings.ApkVersion_GOOGLE;
				break;
		}

		// Receive_Coroutine fills this empty queue object with the server reply before the wait
		// ends.
		var _result = new Net_ST.QueueObj(this, MSG_TYPE.NONE, string.Empty);
		yield return StartCoroutine(Net_ST.I.Receive_Coroutine(this, _result));
        
		var _msg = _result.m_msg_receive;
		// The first token should name the version key; a mismatch is only logged, and parsing
		// continues.
		if (_msg.NextToken().Contains("ver_") == false)
		{
			Debug.LogError("네트워크 에러 not ver_ios or ver_and : 원하지않는값 전달");
		}

		// Raised so that network events arriving during the popup or the login calls are ignored.
		m_isEventSkip = true;

		Debug.Log("[ver_and]:" + _msg.GetText());
		// The second token must be an integer, because int.Parse throws otherwise and ends the
		// coroutine. Example: a built-in version of 12 and a server version of 13 show the popup,
		// while 12 and 12 take the login path.
		int _server_ver = STD.I.m_server_app_ver = int.Parse(_msg.NextToken());
		if (_now_Ver < _server_ver)
		{
			STM.I.PopupOk(this, m_PopupParent.transform, "클라이언트 업데이트", "새 클라이언트가 업로드 되었습니다.\n스토어로 이동합니다", "CallBack", "ok_업데이트");
		}
		else
        {
            string _s_type = Net_ST.I.LOADTEXT("SOCIAL_TYPE", "");
            string _id = Net_ST.I.LOADTEXT("LOGIN_UID", "");

            // A saved social type skips both quick join and quick login, and marks that this is
            // not the first play.
            if (string.IsNullOrEmpty(_s_type) == false)
            {
                Net_ST.I.SAVETEXT("IS_FIRST_PLAY", "false");
                m_isEventSkip = false;
                m_UI_SATATE = UI_STATE.CHECK_POLICY;
                yield break;
            }
            else if (string.IsNullOrEmpty(_id))
            {
                // Without a saved user id, an account is created first; quick login then runs in
                // both cases.
                yield return StartCoroutine(Net_ST.I.QUICK_JOIN(null));
            }

            yield return StartCoroutine(Net_ST.I.QUICK_LOGIN(null));
            m_isEventSkip = false;
            m_UI_SATATE = UI_STATE.CHECK_POLICY;
        }
	}

	
    GameObject Make_Popup(GameObject _Prefab, bool _isMust = false)
	{
		// Unless _isMust is set, a popup is created only when the parent has no children, and null
		// is returned otherwise.
		if (_isMust == false
			&& m_PopupParent.transform.childCount != 0
			)
		{
			return null;
		}

		GameObject go = GameObject.Instantiate(_Prefab);
		go.SetActive(true);
		go.transform.parent = m_PopupParent.transform;
		// The new popup copies the parent's local scale after parenting.
		go.transform.localScale = m_PopupParent.transform.localScale;

		return go;
	}

	void OnDestroy()
	{

	}
}
