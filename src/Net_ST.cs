using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

/// <summary>
/// Client of the game server. Each call sends one line "TYPE\tfield\t..." over the NetSocket
/// connection; the server answers every line, in order, with "TYPE\tIS_ERROR\ttoken\t..." (fields
/// escaped as in MSG_paser). A reply is read by Receive_Coroutine for its sender, or else arrives as
/// an event at the sender (a MonoBehaviour_Event) or at the form given to Regist_AlertForm.
/// A request unanswered after TIMEOUT seconds, or made while offline, ends as SOCKET_TIMEOUT.
/// It also keeps the local text (LOADTEXT/SAVETEXT), the player values (OFF_Load/OFF_Save, stored
/// in PlayerPrefs and sent to the server while logged in) and the inventory built on them.
/// The server is at GAME_SERVER_HOST:GAME_SERVER_PORT (environment), by default 127.0.0.1:7777.
/// </summary>
public class Net_ST
{
    public class QueueObj
    {
        public MSG_TYPE m_netType = MSG_TYPE.NONE;
        public string m_msg_sand = string.Empty;
        public MSG_paser m_msg_receive = new MSG_paser(string.Empty);
        public IS_ERROR IsError { get; internal set; }

        internal object m_sender;
        internal bool m_isDone, m_isClaimed;
        internal DateTime m_sentAt;

        public QueueObj()
        {
        }

        public QueueObj(object _sender, MSG_TYPE _netType, string _msg)
        {
            m_sender = _sender;
            m_netType = _netType;
            m_msg_sand = _msg;
        }

        internal QueueObj Fail()
        {
            m_netType = MSG_TYPE.SOCKET_TIMEOUT;
            IsError = IS_ERROR.ERROR;
            m_isDone = true;
            return this;
        }
    }

    private static readonly Net_ST instance = new Net_ST();
    public static Net_ST I { get { return instance; } }

    private const double TIMEOUT = 5, RETRY = 5;
    internal const int HEART_SEC = 1800;

    private readonly string m_host = Environment.GetEnvironmentVariable("GAME_SERVER_HOST") ?? "127.0.0.1";
    private readonly int m_port = int.TryParse(Environment.GetEnvironmentVariable("GAME_SERVER_PORT"), out int _p) ? _p : 7777;
    private readonly List<QueueObj> m_queue = new List<QueueObj>();
    private NetSocket m_net;
    private MonoBehaviour_Event m_alertForm;
    private bool m_isRetry;
    private DateTime m_retryAt;
    private QueueObj m_sync;
    // Wall clock at start minus game time then: plus Time.unscaledTime it gives "now" in seconds.
    private readonly double m_clock0 = (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds - Time.unscaledTime;

    public string m_LANG { get; private set; }
    public string m_LoginId { get; private set; }
    /// <summary>The login line sent last; it is sent again after a reconnect. Empty when logged out.</summary>
    public string m_Q_LoginMsg { get; private set; }

    private Net_ST()
    {
        m_LANG = Lang(Application.systemLanguage);
        m_LoginId = m_Q_LoginMsg = string.Empty;
    }

    private static string Lang(SystemLanguage _lang)
    {
        switch (_lang)
        {
            case SystemLanguage.Korean: return "ko";
            case SystemLanguage.Japanese: return "ja";
            case SystemLanguage.Chinese: case SystemLanguage.ChineseSimplified: return "zh_cn";
            case SystemLanguage.ChineseTraditional: return "zh_tw";
            case SystemLanguage.Portuguese: return "pt";
            case SystemLanguage.Spanish: return "es";
            case SystemLanguage.German: return "de";
            case SystemLanguage.Russian: return "ru";
            case SystemLanguage.Arabic: return "ar";
            case SystemLanguage.French: return "fr";
            case SystemLanguage.Indonesian: return "id";
            case SystemLanguage.Italian: return "it";
            case SystemLanguage.Vietnamese: return "vi";
            case SystemLanguage.Thai: return "th";
            default: return "en";
        }
    }

    #region Connection
    private NetSocket Net
    {
        get
        {
            if (m_net == null)
            {
                var _go = GameObject.Find("GUI_Mgr");
                if (_go == null) _go = new GameObject("GUI_Mgr");
                UnityEngine.Object.DontDestroyOnLoad(_go);
                m_net = _go.GetComponent<NetSocket>();
                if (m_net == null) m_net = _go.AddComponent<NetSocket>();
            }
            return m_net;
        }
    }

    /// <summary>Connects at once; on failure the sender gets SERVER_NOTFOUND. With _isRetry a lost
    /// or failed connection is tried again every RETRY seconds.</summary>
    public void Connect(bool _isRetry, MonoBehaviour_Event _sender)
    {
        m_isRetry = _isRetry;
        if (IsConnect()) return;
        if (!Open())
        {
            m_queue.Add(new QueueObj(_sender, MSG_TYPE.SERVER_NOTFOUND, string.Empty) { IsError = IS_ERROR.ERROR, m_isDone = true });
        }
    }

    private bool Open()
    {
        m_retryAt = DateTime.UtcNow.AddSeconds(RETRY);
        if (!Net.Open(m_host, m_port)) return false;
        if (m_Q_LoginMsg != string.Empty)
        {
            Post(null, m_Q_LoginMsg).m_isClaimed = true;
        }
        return true;
    }

    public SOCKET_STATE Get_State()
    {
        if (m_net == null || !m_net.IsOpen) return SOCKET_STATE.DISCONNECT;
        return m_queue.Exists(q => !q.m_isDone) ? SOCKET_STATE.MSGWAITING : SOCKET_STATE.MSGREADY;
    }

    public bool IsConnect() { return Get_State() >= SOCKET_STATE.MSGREADY; }

    public void SetDisConnect()
    {
        m_isRetry = false;
        if (m_net != null) m_net.Close();
        Poll();
    }

    public void Exit() { SetDisConnect(); }
    public void Regist_AlertForm(MonoBehaviour_Event _form) { m_alertForm = _form; }

    /// <summary>Drops the replies still due to the sender, so they arrive neither as events nor late.</summary>
    public void Clear_Coroutine(object _sender)
    {
        foreach (var q in m_queue)
        {
            if (q.m_sender == _sender) q.m_isClaimed = true;
        }
    }
    #endregion

    #region Requests and replies
    private QueueObj Post(object _sender, string _line)
    {
        var q = new QueueObj(_sender, MSG_TYPE.NONE, _line) { m_sentAt = DateTime.UtcNow };
        if (!IsConnect()) return q.Fail();
        m_queue.Add(q);
        m_net.Send(_line);
        return q;
    }

    private QueueObj Send(object _sender, MSG_TYPE _type, params string[] _fields)
    {
        return Post(_sender, Join(new[] { _type.ToString() }.Concat(_fields)));
    }

    /// <summary>A request whose reply Net_ST reads itself.</summary>
    private QueueObj Ask(MSG_TYPE _type, params string[] _fields)
    {
        var q = Send(null, _type, _fields);
        q.m_isClaimed = true;
        return q;
    }

    /// <summary>Takes the replies that came in and fails the requests left without one.</summary>
    internal void Poll()
    {
        string _line;
        while (m_net != null && m_net.TryRead(out _line))
        {
            var q = m_queue.Find(x => !x.m_isDone);
            if (q == null) continue;
            string[] _f = _line.Split(new[] { '\t' }, 3);
            q.m_netType = (MSG_TYPE)Enum.Parse(typeof(MSG_TYPE), _f[0]);
            q.IsError = (IS_ERROR)Enum.Parse(typeof(IS_ERROR), _f[1]);
            q.m_msg_receive = new MSG_paser(_f.Length > 2 ? _f[2] : string.Empty);
            q.m_isDone = true;
            OnReply(q);
        }

        bool _isLate = m_queue.Exists(x => !x.m_isDone && (DateTime.UtcNow - x.m_sentAt).TotalSeconds > TIMEOUT);
        if (_isLate)
        {
            // Replies come in request order, so after a missing one the connection is given up.
            m_net.Close();
            m_retryAt = DateTime.UtcNow.AddSeconds(RETRY);
        }
        if (m_net == null || !m_net.IsOpen)
        {
            foreach (var q in m_queue)
            {
                if (!q.m_isDone) q.Fail();
            }
            if (m_isRetry && DateTime.UtcNow >= m_retryAt) Open();
        }
    }

    /// <summary>Called once a frame by NetSocket: delivers the replies nobody waits for as events.</summary>
    internal void Pump()
    {
        Poll();
        foreach (var q in m_queue.FindAll(x => x.m_isDone))
        {
            m_queue.Remove(q);
            if (q.m_isClaimed || q.m_netType == MSG_TYPE.SOCKET_TIMEOUT) continue;
            var _to = Alive(q.m_sender as MonoBehaviour_Event) ?? Alive(m_alertForm);
            if (_to != null) _to.Event(q.m_netType, q.m_msg_receive);
        }
    }

    private static MonoBehaviour_Event Alive(MonoBehaviour_Event _form)
    {
        return _form as UnityEngine.Object != null ? _form : null;
    }

    /// <summary>Waits for the reply to the sender's oldest unread request and copies it into _result.</summary>
    public IEnumerator Receive_Coroutine(object _sender, QueueObj _result)
    {
        var q = m_queue.Find(x => x.m_sender == _sender && !x.m_isClaimed) ?? new QueueObj().Fail();
        q.m_isClaimed = true;
        while (!q.m_isDone) { yield return null; Poll(); }
        _result.m_netType = q.m_netType;
        _result.IsError = q.IsError;
        _result.m_msg_sand = q.m_msg_sand;
        _result.m_msg_receive = q.m_msg_receive;
    }

    /// <summary>What Net_ST itself takes from a reply: the login, and player values the server sends.</summary>
    private void OnReply(QueueObj q)
    {
        if (q.IsError != IS_ERROR.OK)
        {
            if (q.m_msg_sand == m_Q_LoginMsg) m_Q_LoginMsg = string.Empty;
            return;
        }
        var _msg = new MSG_paser(q.m_msg_receive.GetText());
        var _sent = new MSG_paser(q.m_msg_sand);
        _sent.Skip(1);
        var _vals = Vals();
        switch (q.m_netType)
        {
            case MSG_TYPE.LOGIN:
            case MSG_TYPE.LOGIN_SOCIAL:
                m_LoginId = _msg.NextToken();
                m_Q_LoginMsg = q.m_msg_sand;
                // Values saved here go up to the account; values only the account has come down.
                Ask(MSG_TYPE.ARRAY_VALUE_SET, Pairs(_vals));
                m_sync = Ask(MSG_TYPE.ARRAY_VALUE_GET);
                return;
            case MSG_TYPE.LOGOUT:
                m_LoginId = m_Q_LoginMsg = string.Empty;
                return;
            case MSG_TYPE.ARRAY_VALUE_GET:
                for (string _key = _msg.NextToken(); _key != string.Empty; _key = _msg.NextToken())
                {
                    string _value = _msg.NextToken();
                    if (!_vals.ContainsKey(_key)) SetVal(_vals, _key, _value);
                }
                break;
            case MSG_TYPE.VALUE_GET:
            case MSG_TYPE.VALUE_SET:
            case MSG_TYPE.VALUE_ADD:
                SetVal(_vals, _sent.NextToken(), _msg.NextToken());
                break;
            case MSG_TYPE.INVEN_MONEY:
                SetVal(_vals, "gem", _msg.NextToken());
                break;
            default:
                return;
        }
        Store(_vals);
    }

    private static string Join(IEnumerable<string> _fields)
    {
        return string.Join("\t", _fields.Select(f => (f ?? string.Empty).Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r")));
    }

    private static string[] Pairs(Dictionary<string, string> _data)
    {
        return _data.SelectMany(kv => new[] { kv.Key, kv.Value }).ToArray();
    }
    #endregion

    #region Calls
    public IEnumerator QUICK_JOIN(Action<Net_Result> _callback)
    {
        var q = Ask(MSG_TYPE.JOIN, Application.platform.ToString());
        while (!q.m_isDone) { yield return null; Poll(); }
        if (q.IsError == IS_ERROR.OK) SAVETEXT("LOGIN_UID", q.m_msg_receive.NextToken());
        if (_callback != null) _callback(new Net_Result(q.IsError == IS_ERROR.OK));
    }

    public IEnumerator QUICK_LOGIN(Action<Net_Result> _callback)
    {
        var q = Ask(MSG_TYPE.LOGIN, LOADTEXT("LOGIN_UID"));
        while (!q.m_isDone) { yield return null; Poll(); }
        if (_callback != null) _callback(new Net_Result(q.IsError == IS_ERROR.OK));
    }

    public void Call_SocialLogin(object _sender, string _type, string _id, string _token, string _apkType) { Send(_sender, MSG_TYPE.LOGIN_SOCIAL, _type, _id, _token, _apkType); }
    public void Call_SocialLink(object _sender, string _type, string _id, bool _isForce = false) { Send(_sender, MSG_TYPE.SOCIAL_LINK, _type, _id); }
    public void Call_Logout(object _sender) { Send(_sender, MSG_TYPE.LOGOUT); }
    public void Call_KillMe(object _sender) { Send(_sender, MSG_TYPE.KILL_ME); }
    public void Call_PublicValue(object _sender, string _key) { Send(_sender, MSG_TYPE.PUBLIC_VALUE, _key); }
    public void Call_PrivateValGet(object _sender, string _key) { Send(_sender, MSG_TYPE.VALUE_GET, _key); }
    public void Call_PrivateValSet(object _sender, string _key, string _value) { Send(_sender, MSG_TYPE.VALUE_SET, _key, _value); }
    public void Call_PrivateValAdd(object _sender, string _key, int _add) { Send(_sender, MSG_TYPE.VALUE_ADD, _key, _add.ToString()); }
    public void Call_InvenMoney(object _sender) { Send(_sender, MSG_TYPE.INVEN_MONEY); }
    public void Call_LogAdd(object _sender, string _text, int _count) { Send(_sender, MSG_TYPE.LOG_ADD, _text, _count.ToString()); }
    public void Call_MailAdmin(object _sender, string _title, string _text, string _kind) { Send(_sender, MSG_TYPE.MAIL_ADMIN, _title, _text, _kind); }
    public void Call_UseCoupon(object _sender, string _code) { Send(_sender, MSG_TYPE.COUPON, _code); }
    public void OfferWall_ver(object _sender) { Send(_sender, MSG_TYPE.OFFERWALL_VER); }
    public void OfferWall_list(object _sender, string _storeType) { Send(_sender, MSG_TYPE.OFFERWALL_LIST, _storeType); }

    /// <summary>Forgets the account on this device: guest id, login and player values.</summary>
    public void ACCOUNT_Init()
    {
        SAVETEXT("LOGIN_UID", string.Empty);
        m_LoginId = m_Q_LoginMsg = string.Empty;
        Store(new Dictionary<string, string>());
    }

    /// <summary>Coupon code as typed to coupon code as sent: no blanks or dashes, upper case.</summary>
    public string CPC(string _typed)
    {
        return new string((_typed ?? string.Empty).Where(c => !char.IsWhiteSpace(c) && c != '-').ToArray()).ToUpperInvariant();
    }
    #endregion

    #region Local text and player values
    public string LOADTEXT(string _key, string _default = "")
    {
        string _value = PlayerPrefs.GetString(_key);
        if (string.IsNullOrEmpty(_value)) Vals().TryGetValue(_key, out _value);
        return string.IsNullOrEmpty(_value) ? _default : _value;
    }

    public void SAVETEXT(string _key, string _value) { PlayerPrefs.SetString(_key, _value); }

    private static Dictionary<string, string> Vals()
    {
        var _vals = new Dictionary<string, string>();
        var _msg = new MSG_paser(PlayerPrefs.GetString("OFF_VALUES"));
        for (string _key = _msg.NextToken(); _key != string.Empty; _key = _msg.NextToken())
        {
            _vals[_key] = _msg.NextToken();
        }
        return _vals;
    }

    private static void Store(Dictionary<string, string> _vals)
    {
        PlayerPrefs.SetString("OFF_VALUES", Join(Pairs(_vals)));
    }

    private void SetVal(Dictionary<string, string> _vals, string _key, string _value)
    {
        // The refill clock starts when the hearts drop below full.
        if (_key == "heart" && Heart(_vals) >= INVEN_HEART_MAX && int.Parse(_value.Split(':')[0]) < INVEN_HEART_MAX) HeartTime = Now;
        _vals[_key] = _value;
    }

    /// <summary>Fills the values of the given keys that are saved (a null dictionary only waits for
    /// the values fetched after a login). _isWait is OFF_Save's; this takes it for the same calls.</summary>
    public IEnumerator OFF_Load(Dictionary<string, string> _data, Action _callback, bool _isWait = true)
    {
        while (m_sync != null && !m_sync.m_isDone) { yield return null; Poll(); }
        if (_data != null)
        {
            var _vals = Vals();
            int _heart = Heart(_vals);
            foreach (string _key in _data.Keys.ToList())
            {
                if (_key == "heart") _data[_key] = _heart.ToString();
                else if (_vals.ContainsKey(_key)) _data[_key] = _vals[_key];
            }
        }
        if (_callback != null) _callback();
    }

    /// <summary>Saves the values here, then, when logged in, on the server too; with _isWait the
    /// callback waits for the server's answer.</summary>
    public IEnumerator OFF_Save(Dictionary<string, string> _data, Action _callback = null, bool _isWait = true)
    {
        var _vals = Vals();
        foreach (var kv in _data) SetVal(_vals, kv.Key, kv.Value);
        Store(_vals);
        if (m_Q_LoginMsg != string.Empty)
        {
            var q = Ask(MSG_TYPE.ARRAY_VALUE_SET, Pairs(_data));
            while (_isWait && !q.m_isDone) { yield return null; Poll(); }
        }
        if (_callback != null) _callback();
    }
    #endregion

    #region Inventory
    private int Num(string _key)
    {
        string _value;
        return Vals().TryGetValue(_key, out _value) && _value != string.Empty ? int.Parse(_value) : 0;
    }

    private void SetNum(string _key, int _value)
    {
        var _vals = Vals();
        _vals[_key] = _value.ToString();
        Store(_vals);
    }

    public int INVEN_GEM { get { return Num("gem"); } set { SetNum("gem", value); } }
    public int INVEN_MIX { get { return Num("item_shuffle"); } set { SetNum("item_shuffle", value); } }
    public int INVEN_HAMMER { get { return Num("item_hammer"); } set { SetNum("item_hammer", value); } }
    public int INVEN_HEART_MAX { get { return 5; } }

    private double Now { get { return m_clock0 + Time.unscaledTime; } }

    /// <summary>When the heart refill last counted (seconds, as Now).</summary>
    private double HeartTime
    {
        get { double _t; double.TryParse(LOADTEXT("HEART_TIME"), NumberStyles.Float, CultureInfo.InvariantCulture, out _t); return _t; }
        set { SAVETEXT("HEART_TIME", value.ToString("R", CultureInfo.InvariantCulture)); }
    }

    /// <summary>Hearts in the values, after adding one for every HEART_SEC seconds spent below
    /// INVEN_HEART_MAX (a refill is saved at once). A player with no saved hearts has INVEN_HEART_MAX.</summary>
    private int Heart(Dictionary<string, string> _vals)
    {
        string _value;
        int _heart = _vals.TryGetValue("heart", out _value) ? int.Parse(_value.Split(':')[0]) : INVEN_HEART_MAX;
        if (_heart >= INVEN_HEART_MAX) return _heart;
        if (HeartTime > Now) HeartTime = Now;   // the clock went back
        int _add = (int)((Now - HeartTime) / HEART_SEC);
        if (_add <= 0) return _heart;
        HeartTime += _add * HEART_SEC;
        _heart = Math.Min(INVEN_HEART_MAX, _heart + _add);
        _vals["heart"] = _heart.ToString();
        Store(_vals);
        return _heart;
    }

    public int INVEN_HEART
    {
        get { return Heart(Vals()); }
        set { var _vals = Vals(); SetVal(_vals, "heart", value.ToString()); Store(_vals); }
    }

    /// <summary>Seconds to the next heart; 0 when full.</summary>
    public int INVEN_HEART_SEC
    {
        get { return INVEN_HEART >= INVEN_HEART_MAX ? 0 : (int)Math.Ceiling(HEART_SEC - (Now - HeartTime)); }
    }
    #endregion
}
