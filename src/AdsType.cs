/// <summary>
/// Names the ad format reported in OnShowAd events, such as Native.
/// </summary>
public enum AdsType
{
    Banner,
    Native,
    AdChoices,
}
