/// <summary>
/// Service kinds: None at 0 and three named services valued 1 to 3.
/// </summary>
public enum ServiceType
{
    None = 0,
    Facebook = 1,
    Google = 2,
    GameCenter = 3,
}
