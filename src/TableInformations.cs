using UnityEngine;

public enum TABLE_ITEM_INFO
{
    /// <summary>
    /// X_MAX_LENGTH is one past the last column index: PARAM_5 is 13, so 14. Y_MAX_LENGTH is one
    /// past the last row: BOOKMARK is 14, so 15.
    /// </summary>
    X_MAX_LENGTH = 14,
    Y_MAX_LENGTH = 15,
}

public enum TABLE_ITEM_X
{
    ID = 0,               // static_item_guid(고정)
    TYPE = 1,           // !force::int32 enum TELRANOR::ItemType과 일치시켜야함
    ATLAS = 2,            // atlas resource name
    ICON = 3,           // sprite name in atals
    NAME_ID = 4,          // 언어 key value
    /// <summary>
    /// Column indexes skip 5 and 7: DESCRIPTION_ID is 6 and PARAM_0 is 8.
    /// </summary>
    DESCRIPTION_ID = 6,       // 언어 key value
    PARAM_0 = 8,              // !force::float64
    /// <summary>
    /// PARAM_1 through PARAM_5 follow PARAM_0 implicitly as 9 to 13, so changing PARAM_0 shifts all
    /// of them.
    /// </summary>
    PARAM_1,              // !force::float64
    PARAM_2,              // !force::float64
    PARAM_3,              // !force::float64
    PARAM_4,              // !force::float64
    PARAM_5,              // !force::float64
}

public enum TABLE_ITEM_Y
{
    GOLD=0,
    GEM=1,
    HEART=2,
    STORYPEN=3,
    STORYPEN_L=4,
    STORYPEN_R=5,
    HINTCANDY=6,
    HEART_S=7,
    HEART_F=8,
    CABINET_S=9,
    CABINET_M=10,
    CABINET_L=11,
    TICKET_C=12,
    TICKET_P=13,
    BOOKMARK=14,
}

public enum TABLE_LANG_INFO
{
    /// <summary>
    /// X_MAX_LENGTH is 15, one more than TH (14). Y_MAX_LENGTH is 279, one more than TABLE_LANG_Y.E
    /// (278).
    /// </summary>
    X_MAX_LENGTH=15,
    Y_MAX_LENGTH=279
}

public enum TABLE_LANG_X
{
    KO = 0,      // 한국어
    EN = 1,      // 영어
    JA = 2,      // 일본어
    ZH_CN = 3,      // 중국어(간체)
    ZH_TW = 4,      // 중국어(번체)
    PT = 5,      // 포르투갈어 
    ES = 6,      // 스페인어
    DE = 7,      // 독일어
    RU = 8,      // 러시아어
    AR = 9,      // 아랍어(표준)
    FR = 10,      // 프랑스어
    ID = 11,      // 인도네시아어
    IT = 12,      // 이탈리아어
    VI = 13,      // 베트남어
    TH = 14,      // 태국어
}
public enum TABLE_LANG_Y
{
    NAME=0,      // 언어별 이름
    /// <summary>
    /// Row 0 holds language names, so text rows run from S to E inclusive, which is 278 rows.
    /// </summary>
    S=1,      // 시작 인덱스
    E=278      // 종료
}
