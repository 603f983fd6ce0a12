/*
 * Keeps a single Google Mobile Ads BannerView on screen or off it, driven by a reference count, an
 * enable flag and an optional one-off "single" request. Most public calls funnel into CheckShow.
 * CheckShow fills default layout arguments from the last remembered layout and then calls Show or
 * Hide. Show starts ProcessPrepareShow, which records the layout, waits out any load in progress,
 * then starts ProcessShow; ProcessShow builds a fresh BannerView through Load and shows or
 * discards it once the SDK callbacks move State on. Init must run first, Start must run before
 * anything is shown, and native ad events toggle IsEnabled.
 */
using System;
using System.Collections;
using GoogleMobileAds.Api;
using UnityEngine;

public class CustomBannerAd
{
    /// <summary>
    /// Loading is the only state that blocks Load and makes both coroutines wait; the main-thread
    /// callbacks end it with Loaded or FailedToLoad, and this class sets Showing and Hide itself
    /// after Show or Destroy.
    /// </summary>
    public enum AdState
    {
        None,
        Initialized,
        Loading,
        FailedToLoad,
        Loaded,
        Showing,
        Hide
    }

    /// <summary>
    /// Set once by Start; until then CheckShow returns at once, so earlier SetEnable and ref-count
    /// calls only record state.
    /// </summary>
    private bool _isActive;

    public AdState State { get; private set; }
    public bool IsInitialized { get; private set; }
    public string Place { get; private set; }
    public BannerAdPositionType DefaultAdPosition { get; private set; }
    public bool IsEnabled { get; private set; }
    private BannerView _bannerAdObject;

    /// <summary>
    /// Net count of SetViewStateRef calls, starting at 0; the banner may show while it is zero or
    /// above. One false call, as Hide(float) makes, therefore hides it until a matching true call.
    /// </summary>
    private int _showRefCount;

    /// <summary>
    /// Layout of the last regular (non-single) show; CheckShow substitutes these for default
    /// arguments.
    /// </summary>
    private BannerAdPositionType _lastPositionType;
    private AdSize _lastAdSize;
    private int _lastHeight = DefaultHeight;

    /// <summary>
    /// Layout requested by ShowSingle, kept apart so a single show leaves the remembered regular
    /// layout untouched.
    /// </summary>
    private BannerAdPositionType _singlePositionType;
    private AdSize _singleAdSize;
    private int _singleHeight = DefaultHeight;

    /// <summary>
    /// Layout the current BannerView was built with; compared against each request so an identical
    /// banner is not rebuilt.
    /// </summary>
    private BannerAdPositionType _currentPositionType;
    private AdSize _currentAdSize;

    /// <summary>
    /// While true, Show and Hide ignore regular requests and OnAdLoaded skips its enable and
    /// ref-count check.
    /// </summary>
    private bool _isShowSingle;
    /// <summary>
    /// Show intent: clearing it while a load is running makes ProcessShow destroy the banner on
    /// arrival instead of showing it.
    /// </summary>
    private bool _isShowing;
    /// <summary>
    /// Lets only one ProcessPrepareShow wait on a pending load; later ones return early, and the
    /// waiter reads the layout fields they updated.
    /// </summary>
    private bool _isWaitLoading;

    /// <summary>
    /// Sentinel for "no explicit height"; Load then picks a height bucket from the screen size.
    /// </summary>
    private const int DefaultHeight = -1;
    private const AdSize DefaultAdSize = null;

    /// <summary>
    /// Returns without doing anything unless both build flags are on, so IsInitialized stays false
    /// and most public methods become no-ops.
    /// </summary>
    public void Init()
    {
        if (!G.BuildSettings.IsAdmobBannerEnabled)
        {
            return;
        }

        if (!G.BuildSettings.IsAdmobEnabled)
        {
            return;
        }

        // Guards against registering the OnShowAd listener twice.
        if (IsInitialized)
        {
            return;
        }

        IsInitialized = true;
        _isActive = false;
        State = AdState.Initialized;
        DefaultAdPosition = G.AdsSettings.BannerAdPositionType;

        G.EventSystem.RegisterListener<OnShowAd>(OnShowAd);
    }

    public void Start()
    {
        if (_isActive)
        {
            return;
        }

        _isActive = true;
        CheckShow();
    }

    public void SetEnable(bool isEnable)
    {
        if (!IsInitialized)
        {
            return;
        }

        Debug.Log("SetEnable: " + isEnable);
        IsEnabled = isEnable;
        CheckShow();
    }

    /// <summary>
    /// The new default matters only where GetAdPosition receives Default; passing the type on also
    /// re-shows at once with that position, provided Start has run.
    /// </summary>
    public void ChangeAdPosition(BannerAdPositionType positionType)
    {
        DefaultAdPosition = positionType;
        CheckShow(positionType);
    }

    /// <summary>
    /// Calls must be paired. The counter is not clamped: two false calls followed by one true call
    /// leave it at -1, so the banner stays hidden.
    /// </summary>
    public void SetViewStateRef(bool viewState,
        BannerAdPositionType positionType = BannerAdPositionType.Default,
        int height = DefaultHeight,
        AdSize adSize = null)
    {
        if (!IsInitialized)
        {
            return;
        }

        if (viewState)
        {
            _showRefCount++;
        }
        else
        {
            _showRefCount--;
        }

        CheckShow(positionType, height, adSize);
    }

    private void CheckShow(
        BannerAdPositionType positionType = BannerAdPositionType.Default,
        int height = DefaultHeight,
        AdSize adSize = null)
    {
        if (!_isActive)
        {
            return;
        }

        // Example: IsEnabled true, count 0, position Default and _lastPositionType Bottom lead to
        // Show(Bottom, _lastHeight, _lastAdSize).
        if (IsEnabled && _showRefCount >= 0)
        {
            if (positionType == BannerAdPositionType.Default)
            {
                positionType = _lastPositionType;
            }

            if (height == DefaultHeight)
            {
                height = _lastHeight;
            }

            // A size equal to the null sentinel falls back to the last remembered size.
            if (AdSize.Compare(adSize, DefaultAdSize))
            {
                adSize = _lastAdSize;
            }

            Show(positionType, height, adSize);
        }
        else
        {
            Hide();
        }
    }

    private float _hideTargetTime;

    /// <summary>
    /// Hides for time seconds by taking one ref. A call made while a hide is still pending extends
    /// the deadline instead of starting a second coroutine, so the ref is taken and returned once.
    /// Example: Hide(3) at 10 s sets 13; Hide(2) at 11 s makes it 15.
    /// </summary>
    public void Hide(float time)
    {
        if (_hideTargetTime > Time.time)
        {
            _hideTargetTime += time;
            return;
        }

        _hideTargetTime = Time.time + time;
        G.Ads.StartCoroutine(ProcessHide());
    }

    /// <summary>
    /// Hosted on G.Ads because this class has no base type that can run coroutines itself.
    /// </summary>
    private IEnumerator ProcessHide()
    {
        SetViewStateRef(false);

        // Time.time is scaled game time, so with a time scale of 0 the banner stays hidden.
        while (_hideTargetTime >= Time.time)
        {
            yield return null;
        }

        SetViewStateRef(true);
    }

    /// <summary>
    /// Only two positions result: Default resolves through DefaultAdPosition, and anything other
    /// than Bottom becomes Top.
    /// </summary>
    private AdPosition GetAdPosition(BannerAdPositionType positionType)
    {
        if (positionType == BannerAdPositionType.Default)
        {
            if (DefaultAdPosition == BannerAdPositionType.Bottom)
            {
                return AdPosition.Bottom;
            }

            return AdPosition.Top;
        }

        if (positionType == BannerAdPositionType.Bottom)
        {
            return AdPosition.Bottom;
        }

        return AdPosition.Top;
    }

    /// <summary>
    /// Only native events count: a filled native ad disables the banner and an unfilled one
    /// re-enables it. The Banner-typed events this class raises itself are filtered out here.
    /// </summary>
    private void OnShowAd(OnShowAd e)
    {
        if (e.Type != AdsType.Native)
        {
            return;
        }

        SetEnable(!e.IsFilled);
    }

    /// <summary>
    /// Width is the screen width in density units. Height is the explicit value, or a bucket from
    /// CalculateBannerHeight when the value is the sentinel.
    /// </summary>
    private void Load(
        BannerAdPositionType positionType = BannerAdPositionType.Default,
        int height = DefaultHeight)
    {
        AdSize adSize;
        if (height == DefaultHeight)
        {
            adSize = new AdSize(CalculateBannerWidth(), CalculateBannerHeight());
            Debug.Log("Load (" + adSize.Width + ", " + height + ")");
        }
        else
        {
            adSize = new AdSize(CalculateBannerWidth(), height);
            Debug.Log("Load (" + adSize.Width + ", " + height + ")");
        }

        Load(positionType, adSize);
    }

    /// <summary>
    /// Destroys any existing BannerView before creating its replacement. An empty ad unit id or a
    /// failed test-device check sets FailedToLoad, which also ends ProcessShow's wait loop.
    /// </summary>
    private void Load(
        BannerAdPositionType positionType = BannerAdPositionType.Default,
        AdSize adSize = null)
    {
        // ProcessShow resets Loading to Initialized before calling here, so its own request gets
        // past this guard.
        if (State == AdState.Loading)
        {
            Debug.Log("Skip loading, BannerAd is already loading");
            return;
        }

        State = AdState.Loading;

        var adUnitId = G.AdsSettings.AndroidAdmobBannerAdId;
        if (string.IsNullOrEmpty(adUnitId))
        {
            State = AdState.FailedToLoad;
            return;
        }

        if (!AdmobHelper.CheckAdmobTestDevice())
        {
            Debug.Log("AdmobTestDeviceId not registered: " + AdmobHelper.GetAdmobDeviceId());
            State = AdState.FailedToLoad;
            return;
        }

        _currentAdSize = adSize;
        _currentPositionType = positionType;

        if (_bannerAdObject != null)
        {
            _bannerAdObject.Destroy();
            _bannerAdObject = null;
        }

        _bannerAdObject = new BannerView(adUnitId, adSize, GetAdPosition(positionType));

        _bannerAdObject.OnAdLoaded += OnAdLoaded;
        _bannerAdObject.OnAdFailedToLoad += OnAdFailedToLoad;
        _bannerAdObject.OnAdOpening += OnAdOpening;
        _bannerAdObject.OnAdClosed += OnAdClosed;
        _bannerAdObject.OnAdLeavingApplication += OnAdLeavingApplication;

        AdRequest adRequest = AdmobHelper.CheckRequest(new AdRequest.Builder()).Build();
        _bannerAdObject.LoadAd(adRequest);

        if (BuildSettings.Build == BuildType.Test)
        {
            Debug.Log("ASNDLK2nklsad: Load");
        }
    }

    private int CalculateBannerWidth()
    {
        if (BuildSettings.Build == BuildType.Test)
        {
            Debug.Log(string.Format("ASNDLK2nklsad: width: {0}", Screen.width));
            Debug.Log(string.Format("ASNDLK2nklsad: dpi: {0}", Screen.dpi));
        }

        // Divides pixels by the dpi/160 ratio, rounded and at least 1. Example: 1080 px at 480 dpi
        // gives a ratio of 3 and a width of 360; at 200 dpi the ratio rounds to 1.
        return Screen.width / Mathf.Max(1, Mathf.RoundToInt(Screen.dpi / 160f));
    }

    private int CalculateBannerHeight()
    {
        if (BuildSettings.Build == BuildType.Test)
        {
            Debug.Log(string.Format("ASNDLK2nklsad: dpi: {0}", Screen.dpi));
        }

        // Same conversion for height. Example: 1920 px at 480 dpi gives 640, which falls in the 50
        // bucket; up to 400 gives 32, and above 800 gives 90.
        var screenHeight = Screen.height / Mathf.Max(1, Mathf.RoundToInt(Screen.dpi / 160f));

        if (screenHeight <= 400)
        {
            return 32;
        }

        if (screenHeight <= 800)
        {
            return 50;
        }

        return 90;
    }

    private void OnAdLoaded(object sender, EventArgs e)
    {
        // SDK callbacks may arrive off the main thread, so every state change is marshalled back
        // to it.
        G.App.ExecuteOnMainThread(() =>
        {
            Debug.Log("BannerAd OnAdLoaded");
            State = AdState.Loaded;

            // A ForceHide here sets Hide and clears _isShowing, which sends the waiting
            // ProcessShow down its cancel branch.
            if (!G.Ads.BannerAdEnabled)
            {
                ForceHide();
            }
            else if (!_isShowSingle)
            {
                if (IsEnabled == false || _showRefCount < 0)
                {
                    ForceHide();
                }
            }

            if (BuildSettings.Build == BuildType.Test)
            {
                Debug.Log("ASNDLK2nklsad: OnAdLoaded");
            }
        });
    }

    private void OnAdFailedToLoad(object sender, AdFailedToLoadEventArgs e)
    {
        G.App.ExecuteOnMainThread(() =>
        {
            Debug.Log("BannerAd OnAdFailedToLoad: " + e.Message);
            // Ends the wait loops in ProcessShow and ProcessPrepareShow.
            State = AdState.FailedToLoad;
        });
    }

    private void OnAdOpening(object sender, EventArgs e)
    {
        G.App.ExecuteOnMainThread(() =>
        {
            // This Banner-typed event is ignored by this class's own OnShowAd listener.
            G.EventSystem.Trigger(new OnShowAd {Type = AdsType.Banner, Place = Place, IsFilled = true});
            Debug.Log("BannerAd OnAdOpening");
        });
    }

    private void OnAdClosed(object sender, EventArgs e)
    {
        G.App.ExecuteOnMainThread(() =>
        {
            Debug.Log("BannerAd OnAdClosed");
            // Leaving Showing means a later request with the same layout loads again instead of
            // returning early.
            State = AdState.Initialized;
        });
    }

    private void OnAdLeavingApplication(object sender, EventArgs e)
    {
        G.App.ExecuteOnMainThread(() =>
        {
            G.EventSystem.Trigger(new OnClickAd {Type = AdsType.Banner, Place = Place});
            Debug.Log("BannerAd OnAdLeavingApplication");
        });
    }

    private void Show(
        BannerAdPositionType positionType = BannerAdPositionType.Default,
        int height = DefaultHeight,
        AdSize adSize = null)
    {
        // The banner is hidden whenever the native cache holds at least one ad.
        if (G.Ads.FbNativeAd.LoadedAdCount > 0)
        {
            Hide();
            return;
        }

        if (!G.Ads.BannerAdEnabled)
        {
            Hide();
            return;
        }

        // Regular requests are dropped while a single show is active.
        if (_isShowSingle)
        {
            return;
        }

        G.Ads.StartCoroutine(ProcessPrepareShow(positionType, height, adSize));
    }

    /// <summary>
    /// Shows whatever IsEnabled and the ref count say, because ProcessPrepareShow lets single
    /// requests pass when disabled; the banner stays until HideSingle.
    /// </summary>
    public void ShowSingle(BannerAdPositionType positionType = BannerAdPositionType.Default,
        int height = DefaultHeight,
        AdSize adSize = null)
    {
        if (!IsInitialized)
        {
            return;
        }

        if (!G.Ads.BannerAdEnabled)
        {
            return;
        }

        _isShowSingle = true;
        G.Ads.StartCoroutine(ProcessPrepareShow(positionType, height, adSize));
    }

    public void HideSingle()
    {
        // Cleared before the init check so the flag cannot stay set; CheckShow then restores the
        // regular layout or hides.
        _isShowSingle = false;

        if (!IsInitialized)
        {
            return;
        }

        CheckShow();
    }

    /// <summary>
    /// Starts a new show only when the request differs from the current layout or nothing is
    /// intended yet.
    /// </summary>
    private IEnumerator ProcessPrepareShow(
        BannerAdPositionType positionType = BannerAdPositionType.Default,
        int height = DefaultHeight,
        AdSize adSize = null)
    {
        Debug.Log("CustomBannerAd ProcessPrepareShow");

        if (_isShowSingle)
        {
            _singlePositionType = positionType;
            _singleHeight = height;
            _singleAdSize = adSize;
        }
        else
        {
            _lastPositionType = positionType;
            _lastHeight = height;
            _lastAdSize = adSize;
        }

        var isSameAd = AdSize.Compare(adSize, _currentAdSize)
                       && positionType == _currentPositionType;

        if (isSameAd && _isShowing)
        {
            yield break;
        }

        // In regular mode while disabled: a running load is only marked cancelled so ProcessShow
        // discards it; otherwise the banner is destroyed.
        if (IsEnabled == false && _isShowSingle == false)
        {
            if (State == AdState.Loading)
            {
                _isShowing = false;
            }
            else
            {
                Hide();
            }

            yield break;
        }

        _isShowing = true;

        if (State == AdState.Loading)
        {
            if (_isWaitLoading)
            {
                yield break;
            }

            _isWaitLoading = true;

            // Waits for FailedToLoad, Showing or Hide; a successful load ends this wait once
            // ProcessShow sets Showing.
            while (true)
            {
                if (State == AdState.FailedToLoad)
                {
                    break;
                }

                if (State == AdState.Showing)
                {
                    break;
                }

                if (State == AdState.Hide)
                {
                    break;
                }

                yield return null;
            }
        }

        // Reads the stored fields rather than the parameters, so a layout recorded by calls made
        // during the wait takes effect.
        if (_isShowSingle)
        {
            G.Ads.StartCoroutine(ProcessShow(_singlePositionType, _singleHeight, _singleAdSize));
        }
        else
        {
            G.Ads.StartCoroutine(ProcessShow(_lastPositionType, _lastHeight, _lastAdSize));
        }
    }

    private IEnumerator ProcessShow(
        BannerAdPositionType positionType = BannerAdPositionType.Default,
        int height = DefaultHeight,
        AdSize adSize = null)
    {
        Debug.Log("CustomBannerAd ProcessShow");
        _isWaitLoading = false;

        var isSameAd = AdSize.Compare(adSize, _currentAdSize)
                       && positionType == _currentPositionType;

        // Example: the same size and position are already visible, so nothing is rebuilt.
        if (isSameAd && _isShowing && State == AdState.Showing)
        {
            Debug.Log("CustomBannerAd Already showing");
            yield break;
        }

        // Example: Showing at Top with Bottom requested sets Initialized, and Load then destroys
        // the old view and builds a new one.
        if (State == AdState.Showing || State == AdState.Loading)
        {
            State = AdState.Initialized;
        }

        // An explicit AdSize takes precedence over height.
        if (adSize != null)
        {
            Load(positionType, adSize);
        }
        else
        {
            Load(positionType, height);
        }

        while (State == AdState.Loading)
        {
            yield return null;
        }

        if (State == AdState.FailedToLoad)
        {
            // Not showing, so the next show with the same layout loads again.
            _isShowing = false;
            yield break;
        }

        // Intent was cleared during the load by Hide or OnAdLoaded, so the finished banner is
        // destroyed unseen.
        if (_isShowing == false)
        {
            Debug.Log("CustomBannerAd CancelShow");

            if (_bannerAdObject != null)
            {
                _bannerAdObject.Destroy();
                _bannerAdObject = null;
            }

            State = AdState.Hide;
        }
        else
        {
            Debug.Log("CustomBannerAd Show");
            _bannerAdObject.Show();
            State = AdState.Showing;
        }
    }

    /// <summary>
    /// Does nothing when no show is intended or in single mode. During a load it only clears the
    /// intent, leaving ProcessShow to destroy the result.
    /// </summary>
    private void Hide()
    {
        if (_isShowing == false)
        {
            return;
        }

        if (_isShowSingle)
        {
            return;
        }

        if (State == AdState.Loading)
        {
            _isShowing = false;
            return;
        }

        if (BuildSettings.Build == BuildType.Test)
        {
            Debug.Log("ASNDLK2nklsad: Hide()");
        }

        if (_bannerAdObject == null)
        {
            return;
        }

        _bannerAdObject.Destroy();
        _bannerAdObject = null;
        State = AdState.Hide;
        _isShowing = false;
    }

    /// <summary>
    /// Unlike Hide, ignores single mode and the intent flag, but acts only when a view exists.
    /// </summary>
    public void ForceHide()
    {
        if (_bannerAdObject != null)
        {
            _bannerAdObject.Destroy();
            _bannerAdObject = null;
            State = AdState.Hide;
            _isShowing = false;
        }
    }

    /// <summary>
    /// Pause and Resume must pair: a second Pause stores the already-false value, and Resume then
    /// keeps the banner disabled.
    /// </summary>
    private bool _prevEnableState;

    public void Pause()
    {
        _prevEnableState = IsEnabled;
        SetEnable(false);
    }

    public void Resume()
    {
        SetEnable(_prevEnableState);
    }
}
