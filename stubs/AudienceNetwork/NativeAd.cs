// Stand-in for Facebook Audience Network's AdSettings and NativeAd: no ad server; a load succeeds at once
// with fixed texts and no images, and an impression is logged once the loaded ad is registered to a target.
using UnityEngine;

namespace AudienceNetwork
{
    public static class AdSettings
    {
        public static void AddTestDevice(string deviceId)
        {
            Debug.Log("AudienceNetwork test device: " + deviceId);
        }
    }

    public class NativeAd
    {
        public FBNativeAdBridgeCallback NativeAdDidLoad;
        public FBNativeAdBridgeCallback NativeAdWillLogImpression;
        public FBNativeAdBridgeCallback NativeAdDidClick;
        public FBNativeAdBridgeErrorCallback NativeAdDidFailWithError;

        public string Title { get { return "Sample ad"; } }
        public string Subtitle { get { return "Stand-in native ad"; } }
        public string CallToAction { get { return "Install"; } }
        public string SocialContext { get { return ""; } }
        // No image is served: the URLs are empty.
        public string IconImageURL { get { return ""; } }
        public string CoverImageURL { get { return ""; } }
        public string AdChoicesImageURL { get { return ""; } }
        public string AdChoicesLinkURL { get { return ""; } }

        private readonly string _placementId;
        private bool _loaded;
        private FbNativeAdTarget _target;

        public NativeAd(string placementId)
        {
            _placementId = placementId;
        }

        public void LoadAd()
        {
            _loaded = true;
            if (NativeAdDidLoad != null) NativeAdDidLoad();
            LogImpression();
        }

        public void RegisterGameObjectForImpression(FbNativeAdTarget target, Camera camera)
        {
            _target = target;
            LogImpression();
        }

        public void Dispose()
        {
            _loaded = false;
            _target = null;
        }

        private void LogImpression()
        {
            if (!_loaded || _target == null) return;
            Debug.Log("NativeAd " + _placementId + ": impression on " + _target.name);
            if (NativeAdWillLogImpression != null) NativeAdWillLogImpression();
        }
    }
}
