/*
 * STM is a lazily created singleton, reached through STM.I, that gathers the game's shared
 * helpers. It builds popups from prefabs under Resources, attaches them to a parent and stacks
 * them by UIPanel depth. It turns server error codes into Korean error popups and reads CSV tables
 * from StreamingAssets into a per-file cache. Trans uses that cache with the "lang" table and the
 * column chosen by Lang_X to translate text. The state it shares is the table cache, the socket
 * found at startup, the back-key flags and the cached language column.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using VoxelBusters.NativePlugins;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Facebook.Unity;
using UnityEngine.SceneManagement;
using System.Globalization;

/*
 * STM
 * Static Tool Main
 * Tool 을 모아둔 클래스
 */
public class STM
{
    /// <summary>
    /// Lets the Load_Texture coroutine hand its result to a callback; m_texture stays null when
    /// both the disk cache and the download fail.
    /// </summary>
    public class Texture2DResult
    {
        public Texture2D m_texture;
    }
    /// <summary>
    /// Looked up once in the constructor; it stays null if no "GUI_Mgr" object with a NetSocket
    /// exists at that moment, because the exception is swallowed.
    /// </summary>
    private NetSocket NET_SOCKET = null;

    /// <summary>
    /// Parsed tables keyed by file name without extension, indexed as [row][column].
    /// </summary>
    private Dictionary<string, string[][]> Dic_DataTable = new Dictionary<string, string[][]>();
    /// <summary>
    /// Runs once, when the static instance field is first initialised. It stops the screen from
    /// sleeping for the whole session. If GameObject.Find returns null, GetComponent throws, and
    /// the empty catch leaves NET_SOCKET null.
    /// </summary>
    private STM()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        try
        {
            NET_SOCKET = GameObject.Find("GUI_Mgr").GetComponent<NetSocket>();
        }
        catch
        {
        }
    }
    /// <summary>
    /// An explicit static constructor makes C# create the instance on first use of the type rather
    /// than at an earlier point the runtime might choose.
    /// </summary>
    static STM()
    {
    }
    private static STM instance = new STM();
    public static STM I
    {
        get
        {
            return instance;
        }
    }

    private bool m_pre_press_back;
    private System.Object m_last_press_popup;
    /// <summary>
    /// Spreads one back press over two calls. On the frame Escape is released it records the caller
    /// and returns false. The next call from that same object (compared by reference) returns true
    /// once and clears the flags. If several popups call in the Escape frame, the last caller wins
    /// and only it later gets true.
    /// </summary>
    public bool Is_PRESS_BACK(System.Object _obj)
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            m_pre_press_back = true;
            m_last_press_popup = _obj;
            return false;
        }
        else if (m_pre_press_back && m_last_press_popup == _obj)
        {
            m_last_press_popup = null;
            m_pre_press_back = false;
            return true;
        }
        return false;
    }

    /// <summary>
    /// -1 means the language column has not been resolved yet.
    /// </summary>
    private int m_lang_x = -1;
    public int Lang_X
    {
        get
        {
            if (m_lang_x != -1) return m_lang_x;

            // Column 0 is the fallback when the enum has no EN entry.
            m_lang_x = 0;
            // Both loops compare names case-insensitively. The first picks EN as the default, and
            // the second overrides it with Net_ST.I.m_LANG when that matches an enum name. The
            // result is cached, so a later language change takes effect only through the setter,
            // for example by setting -1.
            foreach (TABLE_LANG_X _lang_type in Enum.GetValues(typeof(TABLE_LANG_X)))
            {
                if (_lang_type.ToString().ToUpper() == "EN")
                {
                    m_lang_x = (int) _lang_type;
                }
            }
            foreach (TABLE_LANG_X _lang_type in Enum.GetValues(typeof(TABLE_LANG_X)))
            {
                if (_lang_type.ToString().ToUpper() == Net_ST.I.m_LANG.ToUpper())
                {
                    m_lang_x = (int) _lang_type;
                }
            }
            return m_lang_x;
        }
        set
        {
            m_lang_x = value;
        }
    }
   

    /// <summary>
    /// After the popup is parented, childCount already includes it. A parent at depth 0 with two
    /// existing children therefore gives 0 + 10 + 3*10 = 40, so each new popup draws above its
    /// siblings.
    /// </summary>
    public GameObject PopupEyecatch(Transform _parent, bool _IsFadeOut, string _moveScene = null)
    {
        GameObject _pop = MonoBehaviour.Instantiate(Resources.Load<GameObject>("Prefabs/Ui_Popup/PopupEyeCatch"));
        _pop.SetActive(true);
        _pop.transform.parent = _parent;
        _pop.transform.localScale = _parent.localScale;
        _pop.GetComponent<ScriptPopupEyeCatch>().Init(_IsFadeOut, _moveScene);
        _pop.GetComponent<UIPanel>().depth = _parent.GetComponent<UIPanel>().depth + 10 + _parent.childCount * 10;
        return _pop;
    }

    /// <summary>
    /// Sets no depth and calls no init, so the caller must arrange draw order and behaviour.
    /// </summary>
    public GameObject PopupLoading(Transform _parent)
    {
        GameObject _pop = MonoBehaviour.Instantiate(Resources.Load<GameObject>("Prefabs/Ui_Popup/PopupLoading"));
        _pop.SetActive(true);
        _pop.transform.parent = _parent;
        _pop.transform.localScale = _parent.localScale;
        return _pop;
    }

    /// <summary>
    /// Unlike the other popups, it is parented to the sender, and its depth is always the sender's
    /// depth + 10 whatever the child count. The sender must carry a UIPanel.
    /// </summary>
    public GameObject FlyItem(MonoBehaviour _sender, Vector3 _pos_start, Vector3 _pos_end,string _item_id, EventDelegate _end_ED)
    {
        GameObject _pop = MonoBehaviour.Instantiate(Resources.Load<GameObject>("Prefabs/Ui_Popup/FlyItem"));
        _pop.SetActive(true);
        _pop.transform.parent = _sender.transform;
        _pop.transform.localScale = _sender.transform.localScale;
        _pop.transform.localPosition = _sender.transform.localPosition + new Vector3(0, 0, -1f);
        _pop.GetComponent<UIPanel>().depth = _sender.GetComponent<UIPanel>().depth + 10;
        _pop.GetComponent<ScriptFlyItem>().init_fly(_sender, _pos_start, _pos_end, _item_id, _end_ED);
        return _pop;
    }

    /// <summary>
    /// The OK and cancel callbacks are given as method names on _sender plus a string passed back.
    /// Init runs before SetActive, so the script is configured before the object is enabled.
    /// </summary>
    public GameObject PopupExit(MonoBehaviour _sender, Transform _parent, string _title, string _text, string _Ok_method, string _Ok_return, string _Cancel_method = null, string _Cancel_return = null ,ScriptPopupExit.POPUP_TYPE _view_type = ScriptPopupExit.POPUP_TYPE.EXIT)
    {
        GameObject _pop = MonoBehaviour.Instantiate(Resources.Load<GameObject>("Prefabs/Ui_Popup/PopupExit"));
        _pop.GetComponent<ScriptPopupExit>().init_yes_no(_sender, _Ok_method, _Ok_return, _Cancel_method, _Cancel_return, _title, _text,_view_type);
        _pop.SetActive(true);
        _pop.transform.parent = _parent;
        _pop.transform.localScale = _parent.localScale;
        _pop.transform.localPosition = _parent.localPosition + new Vector3(0, 0, -1f);
        _pop.GetComponent<UIPanel>().depth = _parent.GetComponent<UIPanel>().depth + 10 + _parent.childCount * 10;
        return _pop;
    }

    /// <summary>
    /// Uses the plain OK prefab with an optional callback given by method name and return string;
    /// the same parenting and depth rules apply as in PopupEyecatch.
    /// </summary>
    public GameObject PopupOk(MonoBehaviour _sender, Transform _parent, string _title, string _text, string _Ok_method = null, string _Ok_return = null)
    {
        GameObject _pop = MonoBehaviour.Instantiate(Resources.Load<GameObject>("Prefabs/Ui_Popup/PopupOk"));
        _pop.GetComponent<ScriptPopupOk>().init_ok(_sender, _Ok_method, _Ok_return, _title, _text);
        _pop.SetActive(true);
        _pop.transform.parent = _parent;
        _pop.transform.localScale = _parent.localScale;
        _pop.transform.localPosition = _parent.localPosition + new Vector3(0, 0, -1f);
        _pop.GetComponent<UIPanel>().depth = _parent.GetComponent<UIPanel>().depth + 10 + _parent.childCount * 10;
        return _pop;
    }
    
    /// <summary>
    /// Same prefab as the method-name overload, but the OK action is an EventDelegate;
    /// Default_Event uses this form to chain MoveCi.
    /// </summary>
    public GameObject PopupOk(MonoBehaviour _sender, Transform _parent, string _title, string _text, EventDelegate _ok_ED)
    {
        GameObject _pop = MonoBehaviour.Instantiate(Resources.Load<GameObject>("Prefabs/Ui_Popup/PopupOk"));
        _pop.GetComponent<ScriptPopupOk>().init_ok(_sender, _ok_ED, _title, _text);
        _pop.SetActive(true);
        _pop.transform.parent = _parent;
        _pop.transform.localScale = _parent.localScale;
        _pop.transform.localPosition = _parent.localPosition + new Vector3(0, 0, -1f);
        _pop.GetComponent<UIPanel>().depth = _parent.GetComponent<UIPanel>().depth + 10 + _parent.childCount * 10;
        return _pop;
    }

    /// <summary>
    /// Uses the custom lobby prefab, which shows a second text line.
    /// </summary>
    public GameObject PopupOk(MonoBehaviour _sender, Transform _parent, string _title, string _text,string _text2, string _Ok_method = null, string _Ok_return = null)
    {
        GameObject _pop = MonoBehaviour.Instantiate(Resources.Load<GameObject>("Prefabs/Lobby/PopupOk_Custom"));
        _pop.GetComponent<ScriptPopupOk>().init_ok(_sender, _Ok_method, _Ok_return, _title, _text,_text2);
        _pop.SetActive(true);
        _pop.transform.parent = _parent;
        _pop.transform.localScale = _parent.localScale;
        _pop.transform.localPosition = _parent.localPosition + new Vector3(0, 0, -1f);
        _pop.GetComponent<UIPanel>().depth = _parent.GetComponent<UIPanel>().depth + 10 + _parent.childCount * 10;
        return _pop;
    }

    /// <summary>
    /// Uses the reward prefab, which shows an item type and count in place of a message.
    /// </summary>
    public GameObject PopupOk(MonoBehaviour _sender, Transform _parent, string _title, ShopItemType type, int count, EventDelegate _ok_ED = null)
    {
        GameObject _pop = MonoBehaviour.Instantiate(Resources.Load<GameObject>("Prefabs/Lobby/PopupOk_Reward"));
        _pop.GetComponent<ScriptPopupOk>().init_ok(_sender, _ok_ED, _title, type, count);
        _pop.SetActive(true);
        _pop.transform.parent = _parent;
        _pop.transform.localScale = _parent.localScale;
        _pop.transform.localPosition = _parent.localPosition + new Vector3(0, 0, -1f);
        _pop.GetComponent<UIPanel>().depth = _parent.GetComponent<UIPanel>().depth + 10 + _parent.childCount * 10;
        return _pop;
    }

    /// <summary>
    /// Reuses the PopupOk prefab; only init_yes_no distinguishes it from a single-button popup.
    /// </summary>
    public GameObject PopupYesNo(MonoBehaviour _sender, Transform _parent, string _title, string _text, string _Ok_method, string _Ok_return, string _Cancel_method = null, string _Cancel_return = null)
    {
        GameObject _pop = MonoBehaviour.Instantiate(Resources.Load<GameObject>("Prefabs/Ui_Popup/PopupOk"));
        _pop.GetComponent<ScriptPopupOk>().init_yes_no(_sender, _Ok_method, _Ok_return, _Cancel_method, _Cancel_return, _title, _text);
        _pop.SetActive(true);
        _pop.transform.parent = _parent;
        _pop.transform.localScale = _parent.localScale;
        _pop.transform.localPosition = _parent.localPosition + new Vector3(0, 0, -1f);
        _pop.GetComponent<UIPanel>().depth = _parent.GetComponent<UIPanel>().depth + 10 + _parent.childCount * 10;
        return _pop;
    }

    public GameObject PopupYesNo(MonoBehaviour _sender, Transform _parent, string _title, string _text, string _text2, string _Ok_method, string _Ok_return, string _Cancel_method = null, string _Cancel_return = null)
    {
        GameObject _pop = MonoBehaviour.Instantiate(Resources.Load<GameObject>("Prefabs/Lobby/PopupOk_Custom"));
        _pop.GetComponent<ScriptPopupOk>().init_yes_no(_sender, _Ok_method, _Ok_return, _Cancel_method, _Cancel_return, _title, _text,_text2);
        _pop.SetActive(true);
        _pop.transform.parent = _parent;
        _pop.transform.localScale = _parent.localScale;
        _pop.transform.localPosition = _parent.localPosition + new Vector3(0, 0, -1f);
        _pop.GetComponent<UIPanel>().depth = _parent.GetComponent<UIPanel>().depth + 10 + _parent.childCount * 10;
        return _pop;
    }

    /// <summary>
    /// The defaults are an empty body, an empty _order and multi-line input; these values go
    /// straight to ScriptPopupText.init_ok.
    /// </summary>
    public GameObject PopupText(MonoBehaviour _sender, Transform _parent, string _Ok_method, string _Ok_return, string _title, string _text = "", string _order = "",bool _isMultiLine = true)
    {
        GameObject _pop = MonoBehaviour.Instantiate(Resources.Load<GameObject>("Prefabs/Ui_Popup/PopupText"));
        _pop.GetComponent<ScriptPopupText>().init_ok(_sender, _Ok_method, _Ok_return, _title,_text,_order,_isMultiLine);
        _pop.SetActive(true);
        _pop.transform.parent = _parent;
        _pop.transform.localScale = _parent.localScale;
        _pop.transform.localPosition = _parent.localPosition + new Vector3(0, 0, -1f);
        _pop.GetComponent<UIPanel>().depth = _parent.GetComponent<UIPanel>().depth + 10 + _parent.childCount * 10;
        return _pop;
    }

    /// <summary>
    /// Returns the component rather than the GameObject so the caller can configure the options
    /// panel directly.
    /// </summary>
    public ScriptPopupOption PopupOption(MonoBehaviour _sender, Transform _parent)
    {
        GameObject _pop = MonoBehaviour.Instantiate(Resources.Load<GameObject>("Prefabs/Ui_Popup/PopupOption"));
        _pop.SetActive(true);
        _pop.transform.parent = _parent;
        _pop.transform.localScale = _parent.localScale;
        _pop.transform.localPosition = _parent.localPosition + new Vector3(0, 0, -1f);
        _pop.GetComponent<UIPanel>().depth = _parent.GetComponent<UIPanel>().depth + 10 + _parent.childCount * 10;
        return _pop.GetComponent<ScriptPopupOption>();
    }

    /// <summary>
    /// Shows nothing when sender or parent is null, or when the message type is not one of the
    /// listed server codes (the default case returns). For bad chunk, duplicate login and
    /// log-out-first, the OK button also loads CiScene through MoveCi.
    /// </summary>
    public void Default_Event(MonoBehaviour _sender, Transform _parent, MSG_TYPE _msg_type, MSG_paser _msg)
    {
        if (_sender == null)
        {
            return;
        }
        if(_parent == null)
        {
            return;
        }
        string message = string.Empty;
        bool isMoveCI = false;
        switch (_msg_type)
        {
            case MSG_TYPE.SERVER_MSG_BAD_CHUNK: message = "청크값이 틀렸음"; isMoveCI = true; break;
            case MSG_TYPE.SERVER_MSG_TYPE_NOT_FOUND: message = "없는 형식을 요청"; break;
            case MSG_TYPE.SERVER_MSG_EMPTY_PACKET: message = "빈 메세지를 보냈음"; break;
            case MSG_TYPE.SERVER_MSG_SERVER_BUSY: message = "서버 혼잡, 20초 뒤에 재시도 바람"; break;
            case MSG_TYPE.SERVER_MSG_DUPLICATE_LOGIN: message = "다른 기기에서 접속, 연결을 종료"; isMoveCI = true; break;
            // Reads two tokens in order: an end time in the exact "yyyy-MM-dd-HH-mm" form, then a
            // reason. ParseExact throws on any other format, and nothing here catches it.
            case MSG_TYPE.SERVER_MSG_BLOCK_USER: DateTime _b_date = DateTime.ParseExact(_msg.NextToken(), "yyyy-MM-dd-HH-mm", System.Globalization.CultureInfo.InvariantCulture); message = "시스템에 의해 " + _b_date.ToString("[yyyy년 MM월 dd일 HH시]") + " 까지\n 게임 접속을 제한 합니다.\n사유 : " + _msg.NextToken(); break;
            case MSG_TYPE.SERVER_MSG_FAIL: message = "실패"; break;
            case MSG_TYPE.SERVER_MSG_LOGIN_FIRST: message = "로그인 먼저 해야함"; break;
            case MSG_TYPE.SERVER_MSG_REQ_INVALID_VAL: message = "잘못된 값을 요청하였음"; break;
            case MSG_TYPE.SERVER_MSG_NOT_FOUND_ID: message = "아이디를 찾을 수 없습니다."; break;
            case MSG_TYPE.SERVER_MSG_LOG_OUT_FIRST: message = "로그아웃을 먼저 해야함"; isMoveCI = true; break;
            case MSG_TYPE.SERVER_MSG_ALREADY_USE_VAL: message = "이미 등록된 값 [유니크 Value]"; break;
            case MSG_TYPE.SERVER_MSG_NO_PUSH_ID: message = "Push 값 미등록"; break;
            case MSG_TYPE.SERVER_MSG_NO_OS_TYPE: message = "OS 타입(1:and,2:ios) 값 미등록"; break;
            case MSG_TYPE.SERVER_MSG_PASSWORD_WRONG: message = "패스워드 틀렸음"; break;
            case MSG_TYPE.SERVER_MSG_NO_TASK_PERMISSION: message = "작업 권한이 없음"; break;
            case MSG_TYPE.SERVER_MSG_SOCIAL_TOKENS_EXPIRE: message = "Social 엑세스토큰 이 유효하지않음"; break;
            // Reads one token and appends it to the maintenance text.
            case MSG_TYPE.SERVER_MSG_DB_MAINTENANCE: message = "서버 점검중\n" + _msg.NextToken(); break;
            default: return;
        }

        if(isMoveCI)
        {
            PopupOk(_sender, _parent, "오류", message, new EventDelegate(MoveCi));
        }
        else
        {
           PopupOk(_sender, _parent, "오류", message);
        }
    }
    public void MoveCi()
    {
        SceneManager.LoadScene("CiScene");
    }

    public string PATH_SA(string _filePath)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            return Application.streamingAssetsPath + "/" + _filePath;
        }
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            return "file://" + Application.streamingAssetsPath + "/" + _filePath;
        }
        return "file://" + Application.streamingAssetsPath + "/" + _filePath;
    }

    public void RequestLocalNotificationPermissions()
    {
        NotificationManager.RequestPermissions();
    }

    public void Local_PUSH(string _id, string _title, string _msg,int _sec)
    {
        NotificationManager.ScheduleLocalNotification(_id,_title,_msg,_sec);
    }

    public void Local_PUSH_CancelAll()
    {
        NotificationManager.CancelAllLocalNotifications();
    }

    // x, y 는 최초열,행은 0을 포함
    public int Table_Num(string _u8csv_fileName, int _x, int _y)
    {
        return int.Parse(Table_Load(_u8csv_fileName)[_y][_x]);
    }

    // x, y 는 최초열,행은 0을 포함
    public string Table_Text(string _u8csv_fileName, int _x, int _y)
    {
        return Table_Load(_u8csv_fileName)[_y][_x];
    }

    // targetX로 지정된 곳에서 findVal이 몇 열에 있는가, 찾지 못했다면 -1을 반환
    public int Table_FindRow(string _u8csv_fileName, int _targetX, string _findVal)
    {
        string[][] _load = Table_Load(_u8csv_fileName);
        // Normalises line breaks to CRLF so they match multi-line cells. Both "a\nb" and "a\r\nb"
        // become "a\r\nb": the \r is stripped first, then each \n is expanded.
        _findVal = _findVal.Replace("\r", string.Empty).Replace("\n", "\r\n");
        // Scans every row, including row 0, and returns the first match. A row shorter than
        // _targetX + 1 throws IndexOutOfRangeException.
        for (int i = 0; i < _load.Length; i++)
        {
            if (_findVal.Equals(_load[i][_targetX])) return i;
        }
        return -1;
    }
    
    /// <summary>
    /// Maps each value in the key column to its row index. Dictionary.Add throws on a duplicate, so
    /// the column must be unique across all rows, header included.
    /// </summary>
    public Dictionary<string,int> Table_Make_RowKey(string _u8csv_fileName, int _keyColumn)
    {
        Dictionary<string, int> dic = new Dictionary<string, int>();

        string[][] _load = Table_Load(_u8csv_fileName);

        for (int i = 0; i < _load.Length; i++)
        {
            dic.Add(_load[i][_keyColumn],i);
        }

        return dic;
    }

    /// <summary>
    /// Returns the cached table when one exists; a null entry is removed and reloaded. Otherwise it
    /// reads "table/&lt;name&gt;.u8csv" from StreamingAssets, parses it with CsvParser and caches
    /// it. Any exception is logged and null is returned, with nothing cached, so the next call
    /// tries again.
    /// </summary>
    private string[][] Table_Load(string _u8csv_fileName)
    {
        try
        {
            if (Dic_DataTable.ContainsKey(_u8csv_fileName))
            {
                if (Dic_DataTable[_u8csv_fileName] == null)
                {
                    Dic_DataTable.Remove(_u8csv_fileName);
                }
                else
                {
                    return Dic_DataTable[_u8csv_fileName];
                }
            }

            WWW www = new WWW(I.PATH_SA("table/" + _u8csv_fileName + ".u8csv"));
            // Busy-waits until the read completes, blocking the calling thread for the whole load.
            while (!www.isDone) { }

            CsvParser _parser = new CsvParser();
            using (TextReader _reader = new StringReader(www.text))
            {
                string[][] _tb = _parser.Parse(_reader);
                Dic_DataTable.Add(_u8csv_fileName, _tb);
                return Dic_DataTable[_u8csv_fileName];
            }
        }
        catch (Exception _err)
        {
            Debug.LogError("TableLoad 에러 : " + _err);
        }
        return null;
    }
    /// <summary>
    /// Expects a full URL, such as one from PATH_SA, and blocks until the download finishes.
    /// </summary>
    public string GetResource_String(string _filePath)
    {
        WWW _load = new WWW(_filePath);
        while (!_load.isDone) { }
        return _load.text;
    }

    /// <summary>
    /// Blocks like GetResource_String, then builds the clip from the downloaded data.
    /// </summary>
    public AudioClip GetResource_Sound(string _filePath)
    {
        WWW _load = new WWW(_filePath);
        while (!_load.isDone) { }
        return _load.GetAudioClip();
    }

    public void SaveString(string _key, string _val)
    {
        PlayerPrefs.SetString(_key, _val);
    }
    public string LoadString(string _key)
    {
        return PlayerPrefs.GetString(_key);
    }
    public NetSocket GetSOCKET()
    {
        return NET_SOCKET;
    }

    /// <summary>
    /// Replaces every tag with replaceStr, then collapses runs of blank lines. Eight CRLFs become
    /// two after the four-run pass and one after the two-run pass. Five become two, then one.
    /// &amp;nbsp; is decoded last.
    /// </summary>
    public string ReplaceHtmlTag(string orgText, string replaceStr)
    {
        string regexString = "<[^>]+>";
        var regex = new Regex(regexString);
        var result = regex.Replace(orgText, replaceStr);
        result = result.Replace("\r\n\r\n\r\n\r\n", "\r\n");
        result = result.Replace("\r\n\r\n\r\n", "\r\n");
        result = result.Replace("\r\n\r\n", "\r\n");
        result = result.Replace("&nbsp;", " ");
        return result;
    }
    /// <summary>
    /// Always logs. A toast is shown only on Android and iOS, and the title appears only in the
    /// log.
    /// </summary>
    public void ShowToast(string messgae, string title = "")
    {
        Debug.Log("SHOW TOAST : " + messgae + " - " + title);
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                // Android
                NPBinding.UI.ShowToast(messgae, eToastMessageLength.SHORT);
                break;
            case RuntimePlatform.IPhonePlayer:
                // IOS
                NPBinding.UI.ShowToast(messgae, eToastMessageLength.SHORT);
                break;
        }
    }

    // 현지화 작업 Trans, Invert_ArabicText
    public string Trans(string _origin_text)
    {
        // Looks up the text in column 0 of "lang". On a hit it replaces the text with the cell in
        // column Lang_X of the same row, then reverses its Arabic runs. A miss returns the input
        // unchanged. An exception is logged, and whatever value _origin_text holds at that point
        // is returned.
        try
        {
            int text_num = I.Table_FindRow("lang", 0, _origin_text);
            if (text_num >= 0)
            {
                _origin_text = I.Table_Text("lang", I.Lang_X, text_num);
                _origin_text = Invert_ArabicText(_origin_text);
            }
            
        }
        catch (Exception _e)
        {
            Debug.LogError("Localization 에러:" + _e.Message);
        }
        return _origin_text;
    }
 
    /// <summary>
    /// Encoding.Unicode is little-endian UTF-16, so each odd byte index i holds the high byte of
    /// char i/2. A high byte of 6 puts the char in U+0600 to U+06FF. Each contiguous run of such
    /// chars is reversed in place.
    /// </summary>
    static string Invert_ArabicText(string s)
    {
        Byte[] unicodeBytes = Encoding.Unicode.GetBytes(s);

        // arabic unicode all start by 6
        for (int i = 1; i < unicodeBytes.Length; i = i + 2)
        {

            if (unicodeBytes[i] == 6)
            {
                char[] arr = s.ToCharArray();
                int end = i;
                // Moves end forward two bytes at a time while the next char's high byte is still
                // 6, so end lands on the last char of the run.
                for (; end + 2 < unicodeBytes.Length; end = end + 2)
                {
                    if (unicodeBytes[end + 2] != 6)
                    {
                        break;
                    }
                }

                // Swaps chars from both ends of the run. For chars [x, A1, A2, A3, y], i=3 and
                // end=7 give ((7-3)/2+1)/2 = 1 swap, of arr[1] and arr[3], which yields x, A3, A2,
                // A1, y.
                for (int j = 0; j < ((end - i) / 2 + 1) / 2; j++)
                {
                    char temp = arr[i / 2 + j];
                    arr[i / 2 + j] = arr[end / 2 - j];
                    arr[end / 2 - j] = temp;
                }
                s = new string(arr);
                // Jumps past the run; the loop's +2 then moves to the next char's high byte.
                i = end;
            }
        }
        return s;
    }
        
    /// <summary>
    /// A coroutine that first checks a disk cache under persistentDataPath/Banner, named by the
    /// URL's hash code. On a miss it downloads the image, saves it as PNG and then calls back. The
    /// callback also fires with a null texture when the download reports an error.
    /// </summary>
    public IEnumerator Load_Texture(string _textureUrl, Action<Texture2DResult> completeAction = null)
    {
        string _findPath = Path.Combine(PathHelper.persistentDataPath, "Banner/" + _textureUrl.GetHashCode());
        STM.Texture2DResult _textureResult = new STM.Texture2DResult();
        try
        {
            if (File.Exists(_findPath))
            {
                byte[] _b = File.ReadAllBytes(_findPath);
                // The 1x1 size is a placeholder, because LoadImage resizes the texture to the
                // decoded image.
                _textureResult.m_texture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
                _textureResult.m_texture.LoadImage(_b);

                if (completeAction != null)
                {
                    completeAction(_textureResult);
                }
                // A cache hit ends the coroutine here so the download path never runs.
                yield break;
            }
        }
        catch
        {
        }

        // Any exception while reading the cache is swallowed above, so control reaches this
        // download path.
        if (_textureResult.m_texture == null)
        {
            using (WWW www = new WWW(_textureUrl))
            {
                while (!www.isDone)
                {
                    yield return www;
                }
                // Any non-null error string counts as failure; the callback receives a result
                // whose texture is null.
                if (string.Equals(www.error, null) == false)
                {
                    if (completeAction != null)
                    {
                        completeAction(_textureResult);
                    }
                    yield break;
                }

                _textureResult.m_texture = www.texture;
            }

            // Creates the Banner directory if needed before writing, so the first cached file does
            // not fail for lack of a folder.
            FileInfo file = new FileInfo(_findPath);
            file.Directory.Create();
            File.WriteAllBytes(_findPath, _textureResult.m_texture.EncodeToPNG());

            if (completeAction != null)
            {
                completeAction(_textureResult);
            }
        }
    }

    // 360도 sin,cos
    public float VecToDeg(Vector3 _vec)
    {
        // Atan2 gives -180 to 180 degrees and ignores z. For example, (0, 1) gives 90 and (-1, -1)
        // gives -135.
        float _rad = Mathf.Atan2(_vec.y, _vec.x);
        return _rad * Mathf.Rad2Deg;
    }

    /// <summary>
    /// Gives a unit vector in the XY plane, the inverse of VecToDeg. For example, 90 gives about
    /// (0, 1, 0), within float rounding.
    /// </summary>
    public Vector3 DegToVec(float _deg)
    {
        float _rad = _deg * Mathf.Deg2Rad;
        return new Vector3((float)Math.Cos(_rad), (float)Math.Sin(_rad), 0);
    }
}
