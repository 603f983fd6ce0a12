/// <summary>
/// Filled by G.Platform.ProcessAuth.
/// </summary>
public class AuthResult
{
    public bool IsSuccess { get; internal set; }
    public bool IsGameCenterFail { get; internal set; }
}
