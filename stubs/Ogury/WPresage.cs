// Stand-in for Ogury's Presage SDK (WPresage and its IADHandler): no ad server; a load succeeds at once and a
// served ad is shown and watched to the end (OnAdDisplayed, then OnAdClosed).
using UnityEngine;

public static class WPresage
{
    public interface IADHandler
    {
        void OnAdAvailable();
        void OnAdLoaded();
        void OnAdDisplayed();
        void OnAdClosed();
    }

    private static bool _loaded;

    public static void Initialize(string apiKey)
    {
        Debug.Log("WPresage initialized: " + apiKey);
    }

    public static void Load(IADHandler handler)
    {
        _loaded = true;
        handler.OnAdAvailable();
        handler.OnAdLoaded();
    }

    public static bool CanShow()
    {
        return _loaded;
    }

    public static void AdToServe(IADHandler handler)
    {
        _loaded = false;
        handler.OnAdDisplayed();
        handler.OnAdClosed();
    }
}
