/// <summary>
/// Game-wide enums for view state, PvP outcome, sound option, pet skill scoring and shop item
/// kinds.
/// </summary>
public enum VIEW_STATE { NONE=0, SHOWING, OPENED };
public enum PVP_RESULT { win=0, lost, draw, cancel };
public enum SoundPlayOption { None=0, Effect, BGM };

public enum PetSkillType
{
    SCORE_NONE = 0,
    SCORE_ALL = 1,
    SCORE_RED = 2,
    SCORE_BLUE = 3,
    SCORE_PUPPLE = 4,
    SCORE_GREEN = 5,
    SCORE_YELLOW = 6,
    SCORE_BROWN = 7,
    PER_STAR = 8,
    PER_MISSION = 9,
    PER_CLEAR = 10,
}

public enum ShopItemType
{
    /// <summary>
    /// None takes -1, so 0 stays a real item, Free_AD.
    /// </summary>
    None = -1,
    Free_AD = 0,
    Money = 1,
    Star = 2,
    Heart = 3,
    Shuffle = 4,
    Hammer = 5,
    Heart_Free = 6,
}
