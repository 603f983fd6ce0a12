using UnityEngine;
using System;

/// <summary>
/// Game-wide settings and state. The option toggles and the terms consent are kept in PlayerPrefs
/// ("1"/"0"); the popup view states and the values the server sent last for the run.
/// </summary>
public class STD
{
    private static readonly STD instance = new STD();
    public static STD I { get { return instance; } }

    public VIEW_STATE m_isView_MainPolicy;
    public VIEW_STATE m_isView_MainNotice;
    public VIEW_STATE m_isView_MainOthergame;
    public VIEW_STATE m_isView_MainAttendance;

    public int m_server_app_ver;
    public string m_myNick = string.Empty;
    public string m_myNewMail = string.Empty;
    public string m_skeleton_json = string.Empty;

    public bool OPTION_BGM { get { return GetFlag("OPTION_BGM", true); } set { SetFlag("OPTION_BGM", value); } }
    public bool OPTION_FX { get { return GetFlag("OPTION_FX", true); } set { SetFlag("OPTION_FX", value); } }
    public bool OPTION_NOTI { get { return GetFlag("OPTION_NOTI", true); } set { SetFlag("OPTION_NOTI", value); } }
    public bool MAINMENU_POLICY { get { return GetFlag("MAINMENU_POLICY", false); } set { SetFlag("MAINMENU_POLICY", value); } }

    private static bool GetFlag(string _key, bool _default)
    {
        string _value = PlayerPrefs.GetString(_key);
        return string.IsNullOrEmpty(_value) ? _default : _value == "1";
    }

    private static void SetFlag(string _key, bool _value)
    {
        PlayerPrefs.SetString(_key, _value ? "1" : "0");
    }

    /// <summary>
    /// Replaces the scheduled pushes: with notifications on and hearts below full, one push for
    /// the moment the hearts are full again.
    /// </summary>
    public void Local_Push()
    {
        STM.I.Local_PUSH_CancelAll();
        int _heart = Net_ST.I.INVEN_HEART;
        if (!OPTION_NOTI || _heart >= Net_ST.I.INVEN_HEART_MAX) return;
        int _sec = Net_ST.I.INVEN_HEART_SEC + (Net_ST.I.INVEN_HEART_MAX - _heart - 1) * Net_ST.HEART_SEC;
        STM.I.Local_PUSH("heart_full", "알림", "하트가 가득 찼어요! 다시 도전해 보세요.", _sec);
    }

    /// <summary>
    /// Counts the days of this week (from Monday) the lobby was visited, in WEEK_ATTEND as
    /// "monday:days:last day" (yyyyMMdd), and shows the count on the first visit of a day.
    /// </summary>
    public void WeekAttendCheck(SceneMain _sender, Transform _parent)
    {
        DateTime _today = DateTime.Now.Date;
        string _day = _today.ToString("yyyyMMdd");
        string _monday = _today.AddDays(-(((int)_today.DayOfWeek + 6) % 7)).ToString("yyyyMMdd");
        string[] _saved = Net_ST.I.LOADTEXT("WEEK_ATTEND", "::").Split(':');
        if (_saved[2] == _day) return;

        int _days = _saved[0] == _monday ? int.Parse(_saved[1]) + 1 : 1;
        Net_ST.I.SAVETEXT("WEEK_ATTEND", _monday + ":" + _days + ":" + _day);
        STM.I.PopupOk(_sender, _parent, "주간 출석", string.Format("이번 주 {0}일째 출석했어요!", _days));
    }
}
