/*
 * Socket connection states and message type codes; MSG_TYPE holds client conditions at zero or
 * below, request kinds from 1 to 78 in feature groups, and server status codes from 100 up.
 */
using UnityEngine;

/// <summary>
/// MSG_TYPE lists these same four states in this order, each one higher: DISCONNECT 0 here is
/// SOCKET_DISCONNECT 1 there, MSGWAITING 3 is 4.
/// </summary>
public enum SOCKET_STATE { DISCONNECT, CONNECTING, MSGREADY, MSGWAITING }
public enum MSG_TYPE{
    DETECT_HACKING  = -2,
    CONNECT_BREAK   = -1,
    NONE            = 0,
    /// <summary>
    /// Implicit numbering starts after NONE: SOCKET_DISCONNECT is 1, SOCKET_TIMEOUT 5, PUBLIC_VALUE
    /// 8, JOIN 9 and LOG_PATTERN 29.
    /// </summary>
    SOCKET_DISCONNECT   ,
    SOCKET_CONNECTING   ,
    SOCKET_MSGREADY     ,
    SOCKET_MSGWAITING   ,
    SOCKET_TIMEOUT      ,
    NOTICE_1            ,
    NOTICE_2            ,
    PUBLIC_VALUE        ,

    JOIN                ,
    LOGIN               ,
    SOCIAL_LINK         ,
    LOGIN_SOCIAL        ,
    LOGIN_LOSTPASS      ,
    LOGOUT              ,
    FRIEND_CHECK        ,

    VALUE_GET_NICK      ,
    VALUE_GET           ,
    VALUE_GET_SOCIAL    ,
    VALUE_SET           ,
    VALUE_SET_HUSH      ,
    VALUE_ADD           ,
    VALUE_APPEND        ,
    ARRAY_VALUE_GET     ,
    ARRAY_VALUE_SET     ,
    RESET_TIME          ,
    LOG_ADD             ,
    LOG_Mid             ,
    LOG_MAX             ,
    LOG_PATTERN         ,

    /// <summary>
    /// Each group start is pinned to the value implicit counting already reaches, here 30 after
    /// LOG_PATTERN at 29, so inserting a member before an anchor makes two names share one value
    /// with no compiler error.
    /// </summary>
    PAKAGE_DB           = 30,
    PAKAGE_BUY          ,

    INVEN_DB            = 32,
    INVEN_NOW           ,
    INVEN_MONEY         ,
    INVEN_BUY           ,
    INVEN_ADD           ,
    INVEN_USE           ,
    INVEN_SELL          ,
    INVEN_DEL           ,

    MAIL_SAND           = 40,
    MAIL_LIST           ,
    MAIL_GET            ,
    MAIL_GET_PART       ,
    MAIL_READ           ,
    MAIL_DEL            ,
    MAIL_ADMIN          ,

    PUSH                = 47,

    FIND_ID             = 48,
    PARENT              = 49,
    PAY_LOG             ,
    PAY_LOG_FIND        ,
    PAY_AD_LOG          ,
    EXIST               ,
    COUPON              ,
    COUPON_GET          ,
    RANK_INFO           ,
    RANK_MY             ,

    GACHA_MSG           = 58,
    GACHA               ,

    FRIEND_FIND         = 60,
    FRIEND_MY_LIST      ,
    FRIEND_SAND         ,
    FRIEND_REQ_LIST     ,
    FRIEND_MAX_ADD      ,
    FRIEND_ACCEPT       ,
    FRIEND_DENIED       ,
    FRIEND_DELETE       ,
    FRIEND_MSG          ,

    PVP_ROOMS           = 69,
    PVP_IN              ,
    PVP_OUT             ,
    PVP_END             ,
    PVP_MSG             ,

    OFFERWALL_VER       = 74,
    OFFERWALL_LIST      ,
    OFFERWALL_INSTALL   ,

    RAND_NICK           = 77,
    KILL_ME             = 78,

    /// <summary>
    /// Server codes leave gaps, 103 to 999, 1006 to 1009 and 1021 to 1099, so casting such an int
    /// gives an unnamed MSG_TYPE value.
    /// </summary>
    SERVER_CONNECT = 100,
    SERVER_NOTFOUND = 101,
    SERVER_ALERT = 102,
    SERVER_MSG_BAD_CHUNK = 1000,
    SERVER_MSG_TYPE_NOT_FOUND = 1001,
    SERVER_MSG_EMPTY_PACKET = 1002,
    SERVER_MSG_SERVER_BUSY = 1003,
    SERVER_MSG_DUPLICATE_LOGIN = 1004,
    SERVER_MSG_BLOCK_USER = 1005,
    SERVER_MSG_FAIL = 1010,
    SERVER_MSG_LOGIN_FIRST = 1011,
    SERVER_MSG_REQ_INVALID_VAL = 1012,
    SERVER_MSG_NOT_FOUND_ID = 1013,
    SERVER_MSG_LOG_OUT_FIRST = 1014,
    SERVER_MSG_ALREADY_USE_VAL = 1015,
    SERVER_MSG_NO_PUSH_ID = 1016,
    SERVER_MSG_NO_OS_TYPE = 1017,
    SERVER_MSG_PASSWORD_WRONG = 1018,
    SERVER_MSG_NO_TASK_PERMISSION = 1019,
    SERVER_MSG_SOCIAL_TOKENS_EXPIRE = 1020,
    SERVER_MSG_DB_MAINTENANCE = 1100

}
