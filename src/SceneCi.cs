/*
 * Drives the opening scene through an optional intro movie, an AdMob test-device gate, a server
 * connection, a version check with a store-update prompt, automatic join and login, and a terms
 * popup, then loads LobbyScene. Update runs a four-state machine held in m_UI_SATATE. The
 * coroutines it starts report back either by setting that state or by disconnecting through
 * Net_ST, which the CALL_VER state polls for. Popup buttons send choice strings into CallBack,
 * which changes STD.I.m_isView_MainPolicy and m_isEventSkip. Show_Policy reads that policy state
 * every frame once CHECK_POLICY is reached.
 */
using UnityEngine;
using System.Collections;
using VoxelBusters.NativePlugins;

public class SceneCi : MonoBehaviour, MonoBehaviour_Event
{
    /// <summary>
    /// States normally run in declared order, but OPEN_ANI and CALL_VER jump straight to
    /// CHECK_POLICY when the connection is down.
    /// </summary>
    public enum UI_STATE
    {
        CREATED = 0,
        OPEN_ANI,
        CALL_VER,
        CHECK_POLICY
    }

    /// <summary>
    /// When true, Event drops every network message; it is set on SERVER_NOTFOUND and when a
    /// version reply arrives, and cleared by the "ok_재시도" and "ok_업데이트" callbacks.
    /// </summary>
    private bool m_isEventSkip = false;

    public GameObject m_PopupPolicy;
    public GameObject m_PopupParent;
    public GameObject VideoBackground;
    public UI_STATE m_UI_SATATE = UI_STATE.CREATED;

    public UILabel m_VerText;
    public AF_SPRITE_ANI m_ani_ci;

    bool m_isPushed = false;

    /// <summary>
    /// Holds Update in CREATED; it is false only while the intro movie for the two Beltenex
    /// publisher types is pending.
    /// </summary>
    private bool _isShowedIntro = false;
    /// <summary>
    /// Three states: null means the test-device check has not run, false means the alert is
    /// awaiting an answer, and true lets Update continue.
    /// </summary>
    private bool? _isCheckAdmobDeviceId = null;

    void Start()
    {
        m_UI_SATATE = UI_STATE.CREATED;
        STD.I.m_isView_MainPolicy = VIEW_STATE.NONE;

        if(G.BuildSettings.PublisherType == PublisherType.Beltenex || G.BuildSettings.PublisherType == PublisherType.Beltenexmolpay)
        {
            VideoBackground.SetActive(true);
            _isShowedIntro = false;

            // The coroutine is started through G.App's StartCoroutine rather than this
            // component's.
            G.App.StartCoroutine(this.ProcessPlayVideo());
        }
        else
        {
            _isShowedIntro = true;
            VideoBackground.SetActive(false);
        }
    }

    private IEnumerator ProcessPlayVideo()
    {
        Handheld.PlayFullScreenMovie("Movie/Ci.mp4", Color.black, FullScreenMovieControlMode.Hidden);

        // Only after the play call returns and the frame ends are the background hidden and Update
        // released.
        yield return new WaitForEndOfFrame();

        _isShowedIntro = true;
        VideoBackground.SetActive(false);
    }

    /// <summary>
    /// Each choice string passed to popups by this class lands here; the string is the only link
    /// between a button and its action.
    /// </summary>
    public void CallBack(string _type)
    {
        Debug.Log("CallBack: " + _type);

        switch (_type)
        {
        case "ok_재시도":
            m_isEventSkip = false;
            break;
        // Opens the platform's store page, then reruns CheckVer so the update popup returns if the
        // installed version is still older.
        case "ok_업데이트":
            m_isEventSkip = false;
            
            switch(Application.platform)
            {
            case RuntimePlatform.IPhonePlayer:                
                Application.OpenURL(G.BuildSettings.PatchUrl_APPLE);
                break;
            default:                
                Application.OpenURL(G.BuildSettings.PatchUrl_GOOGLE);
                break;
            }

            StartCoroutine(CheckVer());
            break;

        case "게임종료":
            Net_ST.I.Exit();
            Application.Quit();
            break;

        case "ok_약관보기":
            STD.I.m_isView_MainPolicy = VIEW_STATE.NONE;
            break;

        // Agreement sets the policy to OPENED, which Show_Policy turns into the scene move, and
        // sets MAINMENU_POLICY so the popup is skipped later.
        case "ok_약관동의":
            STD.I.m_isView_MainPolicy = VIEW_STATE.OPENED;
            STD.I.MAINMENU_POLICY = true;
            break;
        // Refusal shows a notice whose OK sends "ok_약관보기", resetting the policy to NONE so
        // Show_Policy opens the terms popup again.
        case "ok_약관거부":
            STM.I.PopupOk(this, m_PopupParent.transform
                , "게임진행 안내"
                , "약관 동의가 필요합니다.\r\n게임을 종료합니다."
                , "CallBack"
                , "ok_약관보기");
            break;
        }

    }

    public void Event(MSG_TYPE _msg_type, MSG_paser _msg)
    {
        if (m_isEventSkip) return;

        switch (_msg_type)
        {
        // Server-not-found is swallowed and blocks later events until a callback clears the flag;
        // every other message goes to the shared STM handler with the parent transform.
        case MSG_TYPE.SERVER_NOTFOUND: // : 네트워크 서버 연결 실패  
            m_isEventSkip = true;
            return;
        }

        STM.I.Default_Event(this, transform.parent, _msg_type, _msg);
    }

    void Update()
    {
        switch (m_UI_SATATE)
        {
            case UI_STATE.CREATED:
                if (!_isShowedIntro) return;

                //Check AdmobDeviceId
                if (_isCheckAdmobDeviceId == null)
                {
                    // For an unregistered device, the dialog opens and the flag becomes false, so
                    // Update returns each frame until either button sets it true; "임시로 추가" also
                    // sets IgnoreCheckAdmobTestDevice.
                    if (AdmobHelper.CheckAdmobTestDevice())
                    {
                        _isCheckAdmobDeviceId = true;
                    }
                    else
                    {
                        NPBinding.UI.ShowAlertDialogWithMultipleButtons("애드몹 Test", "애드몹 테스트 디바이스로 등록 되지않은 디바이스 입니다.\n(" + AdmobHelper.GetAdmobDeviceId() + ")", new string[] {
                            "ID 확인", "임시로 추가"
                        },(result) => {                        
                            if (result == "ID 확인")
                            {
                                Device.ShareCustom(AdmobHelper.GetAdmobDeviceId());
                            }
                            else if (result == "임시로 추가")
                            {
                                AdmobHelper.IgnoreCheckAdmobTestDevice = true;
                            }

                            _isCheckAdmobDeviceId = true;
                        });
                        _isCheckAdmobDeviceId = false;
                    }
                }
                if (_isCheckAdmobDeviceId == false)
                {
                    return;
                }

                switch (Application.platform)
                {
                    case RuntimePlatform.IPhonePlayer:                        
                        m_VerText.text = G.BuildSettings.ApkVersion_APPLE.ToString();
                        break;
                    default:                        
                        m_VerText.text = G.BuildSettings.ApkVersion_GOOGLE.ToString();
                        break;
                }

                // The steps below run once, because the state leaves CREATED before the next
                // frame.
                STM.I.RequestLocalNotificationPermissions();

                m_UI_SATATE = UI_STATE.OPEN_ANI;

                // The connection begun here is checked by OPEN_ANI on the next frame.
                Net_ST.I.Connect(true, this);

                m_ani_ci.m_isLoop = true;
                m_ani_ci.m_isAutoUpdate = true;
                m_ani_ci.m_isPause = false;
                break;

            // When offline, the version check and login are skipped and the flow goes straight to
            // the terms check.
            case UI_STATE.OPEN_ANI:
                // : 서버 연결상태 확인
                if (!Net_ST.I.IsConnect())
                {
                    if (Debug.isDebugBuild)
                        STM.I.ShowToast("[오프라인 감지] 버전체크 건너뜀", string.Empty);

                    m_UI_SATATE = UI_STATE.CHECK_POLICY;
                    break;
                }

                // Both requests run side by side; only CheckVer advances the state on success.
                m_UI_SATATE = UI_STATE.CALL_VER;
                StartCoroutine(CheckVer());
                StartCoroutine(Check_SK_json());
                break;

            // Waits here while CheckVer runs; a failed request calls SetDisConnect, and this poll
            // turns that into CHECK_POLICY.
            case UI_STATE.CALL_VER:
                if (!Net_ST.I.IsConnect())
                {
                    m_UI_SATATE = UI_STATE.CHECK_POLICY;
                    break;
                }
                break;

            case UI_STATE.CHECK_POLICY:
                Show_Policy();
                break;
        }
    }

    /// <summary>
    /// Stores the second reply token in STD.I.m_skeleton_json; the first should echo the key, but a
    /// mismatch only logs and the value is still stored.
    /// </summary>
    IEnumerator Check_SK_json()
    {
        var _result = new Net_ST.QueueObj(this, MSG_TYPE.NONE, string.Empty);
        var _sander = new ScriptNet();

        Net_ST.I.Call_PublicValue(_sander, "skeleton_json");

        Debug.Log("[IOS 버젼 콜]");

        yield return StartCoroutine(Net_ST.I.Receive_Coroutine(_sander, _result));

        // : 수신 실패일 경우
        if (_result.m_netType == MSG_TYPE.SOCKET_TIMEOUT || _result.IsError != IS_ERROR.OK)
        {
            Net_ST.I.SetDisConnect();
            STM.I.ShowToast("Server not found", string.Empty);
            yield break;
        }

        MSG_paser _msg = _result.m_msg_receive;
        string _key = _msg.NextToken();

        if (_key != "skeleton_json")
        {
            Debug.LogError("네트워크 에러 Check_SK_json : 원하지않는값 전달");
        }

        STD.I.m_skeleton_json = _msg.NextToken();
    }
    /// <summary>
    /// Requests "ver_ios" or "ver_and" by platform, compares the reply with the build's version,
    /// then runs the update prompt or the login steps.
    /// </summary>
    IEnumerator CheckVer()
    {
        int _now_Ver = 0;
        var _result = new Net_ST.QueueObj(this, MSG_TYPE.NONE, string.Empty);
        var _sander = new ScriptNet();

        switch (Application.platform)
        {
            case (RuntimePlatform.IPhonePlayer):
                Net_ST.I.Call_PublicValue(_sander, "ver_ios");
                Debug.Log("[IOS 버젼 콜]");
                _now_Ver = G.BuildSettings.ApkVersion_APPLE;
                break;

            default:
                Net_ST.I.Call_PublicValue(_sander, "ver_and");
                Debug.Log("[안드로이드 버젼 콜]");
                _now_Ver = G.BuildSettings.ApkVersion_GOOGLE;
                break;
        }

        yield return StartCoroutine(Net_ST.I.Receive_Coroutine(_sander, _result));

        if (_result.m_netType == MSG_TYPE.SOCKET_TIMEOUT || _result.IsError != IS_ERROR.OK)
        {
            Net_ST.I.SetDisConnect();
            STM.I.ShowToast("Server not found", string.Empty);
            yield break;
        }

        MSG_paser _msg = _result.m_msg_receive;
        string _key = _msg.NextToken();
        if (!_key.Contains("ver_"))
        {
            Debug.LogError("네트워크 에러 not ver_ios or ver_and : 원하지않는값 전달");
        }

        // Set before the comparison, so network events stay ignored from here on, including while
        // the update popup is open.
        m_isEventSkip = true;
        Debug.Log("[ver_and]:" + _msg.GetText());
        // For example, with local 10 and server 12 the update popup opens and the state stays
        // CALL_VER; with server 10 login proceeds. A non-numeric token makes int.Parse throw,
        // ending the coroutine.
        int _server_ver = STD.I.m_server_app_ver = int.Parse(_msg.NextToken());

        if (_now_Ver < _server_ver)
        {
            STM.I.PopupYesNo(this, m_PopupParent.transform
                , "클라이언트 업데이트"
                , "신규 업데이트가 있습니다.\n스토어로 이동합니다."
                , "CallBack"
                , "ok_업데이트"
                , "CallBack"
                , "게임종료")
                .GetComponent<ScriptPopupOk>().SetNoButtonText(STM.I.Trans("게임종료"));

            yield break;
        }

        string _s_type = Net_ST.I.LOADTEXT("SOCIAL_TYPE", string.Empty);
        string _id = Net_ST.I.LOADTEXT("LOGIN_UID", string.Empty);

        // : 소셜 연동 로그인 정보가 있을 경우 로그인 처리위해
        if (!string.IsNullOrEmpty(_s_type))
        {
            Net_ST.I.SAVETEXT("IS_FIRST_PLAY", "false");
            m_UI_SATATE = UI_STATE.CHECK_POLICY;
            yield break;
        }

        // : 최초 로그인 정보가 없을 경우 가입처리
        if (string.IsNullOrEmpty(_id))
        {
            yield return StartCoroutine(Net_ST.I.QUICK_JOIN(null));
        }

        yield return StartCoroutine(Net_ST.I.QUICK_LOGIN(null));
        m_UI_SATATE = UI_STATE.CHECK_POLICY;
    }

    void Goto_Next_Scene()
    {
        // Show_Policy may call this every frame; m_isPushed keeps Local_Push to one call and
        // alreadyMove keeps a single scene-move coroutine.
        if (!m_isPushed)
        {
            m_isPushed = true;
            STD.I.Local_Push();
        }

        if (alreadyMove == null)
        {
            alreadyMove = StartCoroutine(EyecatchSceneMove());
        }
    }

    private Coroutine alreadyMove;
    private IEnumerator EyecatchSceneMove()
    {
        // The eyecatch popup is kept on screen with SetEndDestroy(false) for two seconds before
        // the lobby loads.
        STM.I.PopupEyecatch(m_PopupParent.transform, true).GetComponent<ScriptPopupEyeCatch>().SetEndDestroy(false);
        yield return new WaitForSeconds(2.0f);
        UnityEngine.SceneManagement.SceneManager.LoadScene("LobbyScene");
    }
    public void Show_Policy()
    {
        switch (STD.I.m_isView_MainPolicy)
        {
            case VIEW_STATE.NONE:
                // Terms already accepted, or Android with a non-Korean system language, skips the
                // popup.
                if (STD.I.MAINMENU_POLICY || (Application.platform == RuntimePlatform.Android && Application.systemLanguage != SystemLanguage.Korean))
                {
                    Goto_Next_Scene();                    
                    break;
                }

                var _popup = Make_Popup(m_PopupPolicy);
                // Null while the popup parent has any child, so each frame returns here without
                // stacking another popup.
                if (_popup == null)
                {
                    return;
                }
                
                _popup.GetComponent<ScriptPopupPolicy>().Init_Callback(this, "CallBack", "ok_약관동의", "ok_약관거부");
                // SHOWING has no case here, so nothing happens until a callback changes the state.
                STD.I.m_isView_MainPolicy = VIEW_STATE.SHOWING;
                break;

            case VIEW_STATE.OPENED:
                Goto_Next_Scene();
                break;
        }
    }

    GameObject Make_Popup(GameObject _Prefab, bool _isMust = false)
    {
        // Passing _isMust as true bypasses the one-popup rule.
        if (_isMust == false && m_PopupParent.transform.childCount != 0)
        {
            return null;
        }

        var go = GameObject.Instantiate(_Prefab);
        go.SetActive(true);
        go.transform.parent = m_PopupParent.transform;
        // The child's local scale is set equal to the parent's own local scale.
        go.transform.localScale = m_PopupParent.transform.localScale;
        return go;
    }

    void OnDestroy()
    {
        // Resources are cleared when this component is destroyed, such as on the lobby load.
        AF_STM.I.Resource_Clear();
    }
}
