/*
 * Holds the game's shared services as static nested classes around one persistent host object.
 * Init runs its body once per process and sets up the store before the ads, because Ads.Init asks
 * Store.Manager whether the remove-ads product is owned. Coroutines started by Ads and
 * ResourceManager run on App's host, which is made on first use and kept across scene loads, and
 * callbacks queued with ExecuteOnMainThread run in that host's Update. A successful purchase or
 * restore flows from Store into Ads.OnPurchased, which turns banners off for the remove-ads
 * product. EventSystem keeps all listeners in one list and picks them by delegate type when an
 * event is triggered.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// The game's framework: app host, build and ad settings, ads, sign-in, store, events and resources.
/// Init is called on every lobby entry and sets things up once.
/// </summary>
public static class G
{
    private static bool _isInitialized;

    public static readonly TapjoyManager TapjoyManager = new TapjoyManager();

    public static void Init()
    {
        // The flag is set before the two Init calls, so an exception inside them still leaves it
        // set and later calls return here.
        if (_isInitialized) return;
        _isInitialized = true;
        // This must come before Ads.Init, which starts a purchase check on Store.Manager.
        Store.Init();
        Ads.Init();
    }

    /// <summary>
    /// Coroutines and main-thread calls run on one hidden host object that survives scene loads.
    /// </summary>
    public static class App
    {
        private sealed class Host : MonoBehaviour
        {
            void Update()
            {
                // The loop drains the whole queue in one frame, including actions queued by an
                // action while it runs; an exception stops the drain and leaves the rest for the
                // next Update.
                Action _action;
                while (_queue.TryDequeue(out _action)) _action();
            }
        }

        private static readonly ConcurrentQueue<Action> _queue = new ConcurrentQueue<Action>();
        private static Host _host;

        private static Host H
        {
            get
            {
                // Unity's overloaded null check is also true for a destroyed host, so a new host
                // object is made in that case.
                if (_host == null)
                {
                    var _go = new GameObject("G.App");
                    UnityEngine.Object.DontDestroyOnLoad(_go);
                    _host = _go.AddComponent<Host>();
                }
                return _host;
            }
        }

        public static Coroutine StartCoroutine(IEnumerator routine) { return H.StartCoroutine(routine); }

        /// <summary>SDK callbacks may come from any thread; the action runs in the host's next Update.</summary>
        public static void ExecuteOnMainThread(Action action) { _queue.Enqueue(action); }
    }

    public sealed class BuildSettings : global::BuildSettings { }

    public static class AdsSettings
    {
        public const string AndroidAdmobBannerAdId = "ca-app-pub-0000000000000000/0000000000";
        public const string AndroidFacebookNativeAdPlacementId = "000000000000000_000000000000000";
        public const string OguryApiKey = "000000";
        public const global::BannerAdPositionType BannerAdPositionType = global::BannerAdPositionType.Bottom;
        public const int FacebookNativeAdCacheCount = 1;
        public const float FacebookNativeAdMaximumRefreshInterval = 600f;
    }

    /// <summary>
    /// Banner (Admob), native (Audience Network), interstitial (Ogury) and rewarded (Unity Ads) ads.
    /// Owning the remove-ads product turns banners and native ads off.
    /// </summary>
    public static class Ads
    {
        private const string RemoveAdsProduct = "InAppProductNonConsumableTest";
        private const string RewardPlacementId = "rewardedVideo";

        private static readonly CustomOguryAd _oguryAd = new CustomOguryAd();
        private static readonly CustomUnityAds _unityAds = new CustomUnityAds();

        public static readonly CustomBannerAd BannerAd = new CustomBannerAd();
        public static readonly CustomFbNativeAd FbNativeAd = new CustomFbNativeAd();
        /// <summary>
        /// Starts true; only OnPurchased with the remove-ads key sets it, and nothing here sets it
        /// back.
        /// </summary>
        public static bool BannerAdEnabled { get; private set; } = true;

        internal static void Init()
        {
            BannerAd.Init();
            FbNativeAd.Init();
            _oguryAd.Init();
            _unityAds.Init();
            // Banners are switched on before the ownership check, so an owned remove-ads product
            // switches them off again only once the check reports back.
            BannerAd.SetEnable(true);
            StartCoroutine(Store.Manager.ProcessCheckPurchased(RemoveAdsProduct, owned => { if (owned) OnPurchased(RemoveAdsProduct); }));
        }

        internal static void OnPurchased(string productKey)
        {
            // Any other key, such as gem_1200, leaves banners and native ads as they are.
            if (productKey != RemoveAdsProduct) return;
            BannerAdEnabled = false;
            BannerAd.SetEnable(false);
        }

        public static Coroutine StartCoroutine(IEnumerator routine) { return App.StartCoroutine(routine); }

        public static class RewardAd
        {
            public static IEnumerator ProcessShow(Action<RewardAdResult> resultAction, string place = "")
            {
                _unityAds.Init();
                // Null means no answer yet; the coroutine yields one frame at a time until the
                // show callback stores a result.
                ShowResult? _result = null;
                Debug.Log("RewardAd: " + place);
                Advertisement.Show(RewardPlacementId, new ShowOptions { resultCallback = r => _result = r });
                while (_result == null) yield return null;
                // Only ShowResult.Finished counts as rewarded; Skipped and Failed both pass false.
                resultAction(new RewardAdResult(_result == ShowResult.Finished));
            }
        }

        public static class InterstitialAd
        {
            public static IEnumerator ProcessShow(string place, Action<bool> completeAction)
            {
                _oguryAd.Init();
                // The returned enumerator does nothing until the caller runs it as a coroutine.
                return _oguryAd.ProcessPlay(place, completeAction);
            }
        }
    }

    /// <summary>Sign-in per service; Game is the device's game service (Game Center on iOS, else Google).</summary>
    public static class Platform
    {
        private static readonly Dictionary<ServiceType, PlatformAuth> _services = new Dictionary<ServiceType, PlatformAuth>
        {
            { ServiceType.Facebook, new PlatformAuth(ServiceType.Facebook) },
            { ServiceType.Google, new PlatformAuth(ServiceType.Google) },
            { ServiceType.GameCenter, new PlatformAuth(ServiceType.GameCenter) },
        };

        public static ServiceType GameType
        {
            // Every platform other than the iPhone player, including the editor, maps to Google.
            get { return Application.platform == RuntimePlatform.IPhonePlayer ? ServiceType.GameCenter : ServiceType.Google; }
        }

        /// <summary>
        /// Only the three listed service types are keys, so any other ServiceType makes the
        /// dictionary indexer throw KeyNotFoundException.
        /// </summary>
        public static PlatformAuth Game { get { return _services[GameType]; } }

        public static bool IsAuth(ServiceType type) { return _services[type].IsAuth(); }

        public static IEnumerator ProcessAuth(ServiceType type, AuthResult authResult) { return _services[type].ProcessAuth(authResult); }

        public static IEnumerator ProcessGetSocialInfo(ServiceType type, SocialInfo info) { return _services[type].ProcessGetSocialInfo(info); }
    }

    /// <summary>In-app purchases; goods are granted by the caller only when the result reports success.</summary>
    public static class Store
    {
        internal static readonly IStoreManager Manager = new StoreManager();
        private static readonly MolPayStore _molPayStore = new MolPayStore();

        internal static void Init() { Manager.Init(); }

        /// <summary>The parent is the caller's UI; the store shows its own purchase screen.</summary>
        public static void BuyItem(string productKey, Transform parent, Action<PaymentResult> resultAction = null)
        {
            Manager.BuyItem(productKey, result =>
            {
                // The remove-ads flag is updated before the caller's callback runs, so the
                // callback already sees banners disabled.
                if (result.IsSuccess) Ads.OnPurchased(productKey);
                if (resultAction != null) resultAction(result);
            });
        }

        public static void Restore(Action<StoreRestoreResult> resultAction = null, Action<RestoreProductParam> restoreAction = null)
        {
            Manager.Restore(resultAction, param =>
            {
                // Called once per restored product; each successful one is passed to Ads as if it
                // had just been bought.
                if (param.IsSuccess) Ads.OnPurchased(param.InAppProductKey);
                if (restoreAction != null) restoreAction(param);
            });
        }

        public static string GetLocalizedPrice(string productKey) { return Manager.GetLocalizedPrice(productKey); }

        public static MolPayStore GetMolPayStore() { return _molPayStore; }
    }

    public static class GameSettings
    {
        /// <summary>The store's products; the shop table's Money prices pick them by PriceKrw.</summary>
        public static readonly List<InAppProduct> InAppProducts = new List<InAppProduct>
        {
            new InAppProduct("gem_1200", 1200), new InAppProduct("gem_3300", 3300),
            new InAppProduct("gem_5500", 5500), new InAppProduct("gem_11000", 11000),
        };
    }

    /// <summary>Typed events: Trigger calls every listener registered for the event's type.</summary>
    public static class EventSystem
    {
        private static readonly List<Delegate> _listeners = new List<Delegate>();

        public static void RegisterListener<T>(Action<T> listener) { _listeners.Add(listener); }

        public static void Trigger<T>(T e)
        {
            // Iterating a snapshot lets listeners register or unregister during dispatch without
            // breaking the loop. Since Action<T> is contravariant, a listener taking a base type
            // such as object also receives the event.
            foreach (Delegate _listener in _listeners.ToArray())
                if (_listener is Action<T> _action) _action(e);
        }

        /// <summary>
        /// Only delegates bound to methods of this object match; a lambda that captures the object
        /// has a different Target and stays registered, and passing null removes every static
        /// listener.
        /// </summary>
        public static void UnregisterListenerAll(object target) { _listeners.RemoveAll(l => l.Target == target); }
    }

    public static class ResourceManager
    {
        /// <summary>Leaves request.Texture2D null when the url is empty or the download fails.</summary>
        public static IEnumerator ProcessLoadTextureFromUrl(Texture2DRequest request)
        {
            if (string.IsNullOrEmpty(request.Url)) yield break;
            using (WWW _www = new WWW(request.Url))
            {
                while (!_www.isDone) yield return null;
                // The texture is read before the using block disposes the download; on an error
                // the field keeps its previous value.
                if (string.IsNullOrEmpty(_www.error)) request.Texture2D = _www.texture;
            }
        }
    }
}
