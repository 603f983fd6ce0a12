/// <summary>
/// Default means the banner's default position (G.AdsSettings.BannerAdPositionType).
/// </summary>
public enum BannerAdPositionType
{
    Default,
    Top,
    Bottom,
}
