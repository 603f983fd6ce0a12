/// <summary>
/// G.EventSystem event: the player clicked an ad.
/// </summary>
public class OnClickAd
{
    public AdsType Type { get; set; }
    public string Place { get; set; }
}
