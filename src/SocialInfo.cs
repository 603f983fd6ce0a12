/// <summary>
/// The signed-in player, filled by G.Platform.ProcessGetSocialInfo; empty when not signed in.
/// </summary>
public class SocialInfo
{
    public string Id { get; internal set; }
    public string Name { get; internal set; }
}
