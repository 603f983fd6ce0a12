/// <summary>
/// G.EventSystem event: an ad was shown (IsFilled) or came back empty.
/// </summary>
public class OnShowAd
{
    public AdsType Type { get; set; }
    public string Place { get; set; }
    public bool IsFilled { get; set; }
}
