/// <summary>
/// Loads a native ad onto a target and reports it as an OnShowAd event; the target is hidden when no ad
/// fills it.
/// </summary>
public static class FbNativeAdObject
{
    public static void Attach(FbNativeAdTarget target, string place)
    {
        G.Ads.StartCoroutine(G.Ads.FbNativeAd.Load(target, (isLoaded, info) =>
        {
            if (target != null && !isLoaded) target.gameObject.SetActive(false);
            G.EventSystem.Trigger(new OnShowAd { Type = AdsType.Native, Place = place, IsFilled = isLoaded });
        }, false, place));
    }
}
