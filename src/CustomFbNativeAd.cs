/*
 * Caches up to a configured number of Audience Network native ads, each with its downloaded icon,
 * cover and AdChoices textures, and hands one to the caller through a callback. While the cache is
 * below its size, Load fetches a new ad through LoadInternal. Otherwise it rotates the oldest
 * cached ad to the back, replacing it when it is older than the refresh interval. LoadInternal
 * waits up to 10 seconds for the SDK callback and keeps only ads whose three textures all arrived.
 * Dispose and DisposeAll free the SDK objects and textures; Init must run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AudienceNetwork;
using UnityEngine;

public class CustomFbNativeAd
{
    /// <summary>
    /// Owns the NativeAd and its three textures, which Dispose frees. LoadTime is
    /// realtimeSinceStartup at load start and is used to judge refresh age.
    /// </summary>
    public class Info
    {
        public NativeAd NativeAd;
        public string Title;
        public string Subtitle;
        public string SocialContext;
        public string ButtonLabel;
        public float LoadTime;
        public Texture2D IconTexture;
        public Texture2D CoverTexture;
        public Texture2D AdChoicesTexture;
        public string AdChoicesLink;
        public Action AdChoicesAction;
    }

    /// <summary>
    /// Set only when skipLoading is false, but every exit path of Load clears it.
    /// </summary>
    public bool IsLoading;

    /// <summary>
    /// CustomBannerAd.Show hides the banner while this is above zero.
    /// </summary>
    public int LoadedAdCount
    {
        get { return _loadedAdList.Count; }
    }

    public bool IsInitialized { get; private set; }

    private readonly List<Info> _loadedAdList = new List<Info>();

    public void Init()
    {
        if (IsInitialized)
        {
            return;
        }

        IsInitialized = true;

        // Registers two fixed test device ids, in test builds only.
        if (BuildSettings.Build == BuildType.Test)
        {
            AdSettings.AddTestDevice("E9ED93C7E178E7C90F3FCA4EC31805C4");
            AdSettings.AddTestDevice("0d06b9cf8a75ee822d134968d1974eb7");
        }
    }

    /// <summary>
    /// Calls back with (false, null) when not initialized, when banners are off, or in the editor
    /// after a half-second unscaled wait.
    /// </summary>
    public IEnumerator Load(FbNativeAdTarget adTarget, Action<bool, Info> loadedAction, bool skipLoading,
        string place = "")
    {
        if (!IsInitialized)
        {
            if (loadedAction != null)
            {
                loadedAction(false, null);
            }

            IsLoading = false;
            yield break;
        }

        if (!G.Ads.BannerAdEnabled)
        {
            if (loadedAction != null)
            {
                loadedAction(false, null);
            }

            IsLoading = false;
            yield break;
        }

        if (!skipLoading)
        {
            IsLoading = true;
        }

        if (Application.isEditor)
        {
            yield return new WaitForUnscaledSeconds(0.5f);

            if (loadedAction != null)
            {
                loadedAction(false, null);
            }

            IsLoading = false;
            yield break;
        }

        // With a cache size of zero or less the callback is never invoked.
        if (G.AdsSettings.FacebookNativeAdCacheCount <= 0)
        {
            IsLoading = false;
            yield break;
        }

        // Example: cache size 2 with one ad cached, so a new ad is loaded and appended.
        if (_loadedAdList.Count < G.AdsSettings.FacebookNativeAdCacheCount)
        {
            yield return G.Ads.StartCoroutine(LoadInternal(adTarget, loadedAction, place));
            IsLoading = false;
        }
        else
        {
            // The oldest ad is removed and re-added at the end, so repeated calls cycle through
            // the cache. Example: interval 60, loaded at 100 s, now 170 s: since 160 < 170 the ad
            // is disposed and replaced.
            var adInfo = _loadedAdList[0];
            _loadedAdList.RemoveAt(0);

            if (adInfo.LoadTime + G.AdsSettings.FacebookNativeAdMaximumRefreshInterval < Time.realtimeSinceStartup)
            {
                Dispose(adInfo);

                yield return G.Ads.StartCoroutine(LoadInternal(adTarget, loadedAction, place));
                IsLoading = false;
            }
            else
            {
                // Re-registers the reused ad for impressions against the new target.
                adInfo.NativeAd.RegisterGameObjectForImpression(adTarget, UICamera.mainCamera);
                if (loadedAction != null)
                {
                    loadedAction(true, adInfo);
                }
                _loadedAdList.Add(adInfo);
                IsLoading = false;
            }
        }
    }

    private IEnumerator LoadInternal(FbNativeAdTarget adTarget, Action<bool, Info> loadedAction, string place = "")
    {
        // Tri-state set by the SDK callbacks; null means the load is still pending.
        bool? isLoaded;

        string facebookNativeAdPlacementId = G.AdsSettings.AndroidFacebookNativeAdPlacementId;
        isLoaded = null;
        NativeAd fbNativeAd = new NativeAd(facebookNativeAdPlacementId);

        fbNativeAd.RegisterGameObjectForImpression(adTarget, UICamera.mainCamera);

        fbNativeAd.NativeAdDidLoad = () =>
        {
            if (BuildSettings.Build == BuildType.Test)
            {
                Debug.Log("Native ad loaded.");
            }

            isLoaded = true;
        };
        fbNativeAd.NativeAdDidFailWithError = (string error) =>
        {
            Debug.Log("Native ad failed to load with error: " + error);
            isLoaded = false;
        };
        fbNativeAd.NativeAdWillLogImpression = () =>
        {
            if (BuildSettings.Build == BuildType.Test)
            {
                Debug.Log("Native ad logged impression.");
            }
        };
        fbNativeAd.NativeAdDidClick = () =>
        {
            if (BuildSettings.Build == BuildType.Test)
            {
                Debug.Log("Native ad clicked.");
            }

            G.EventSystem.Trigger(new OnClickAd {Type = AdsType.Native, Place = place});
        };

        fbNativeAd.LoadAd();

        float loadTime = Time.realtimeSinceStartup;

        if (BuildSettings.Build == BuildType.Test)
        {
            Debug.Log("Native ad start load");
        }

        // The timeout follows scaled Time.time, while LoadTime uses real time.
        float timeout = Time.time + 10;

        while (isLoaded.HasValue == false)
        {
            if (timeout <= Time.time)
            {
                // On timeout the callback gets false and the ad is disposed, never cached.
                if (loadedAction != null)
                {
                    loadedAction(false, null);
                }

                fbNativeAd.Dispose();
                yield break;
            }

            yield return null;
        }

        if (BuildSettings.Build == BuildType.Test)
        {
            Debug.Log(string.Format("Native ad loaded: {0}", isLoaded.Value));
        }

        // The three downloads run one after another, whether the load succeeded or failed.
        Texture2DRequest iconTextureRequest = new Texture2DRequest(fbNativeAd.IconImageURL);
        yield return G.Ads.StartCoroutine(G.ResourceManager.ProcessLoadTextureFromUrl(iconTextureRequest));

        Texture2DRequest coverTextureRequest = new Texture2DRequest(fbNativeAd.CoverImageURL);
        yield return G.Ads.StartCoroutine(G.ResourceManager.ProcessLoadTextureFromUrl(coverTextureRequest));

        Texture2DRequest adChoicesTextureRequest = new Texture2DRequest(fbNativeAd.AdChoicesImageURL);
        yield return G.Ads.StartCoroutine(G.ResourceManager.ProcessLoadTextureFromUrl(adChoicesTextureRequest));

        Info info = new Info
        {
            NativeAd = fbNativeAd,
            Title = fbNativeAd.Title,
            Subtitle = fbNativeAd.Subtitle,
            SocialContext = fbNativeAd.SocialContext,
            ButtonLabel = fbNativeAd.CallToAction,
            IconTexture = iconTextureRequest.Texture2D,
            CoverTexture = coverTextureRequest.Texture2D,
            AdChoicesTexture = adChoicesTextureRequest.Texture2D,
            AdChoicesLink = fbNativeAd.AdChoicesLinkURL,
            LoadTime = loadTime,
        };

        // Closes over info, so the link is read at click time.
        info.AdChoicesAction = () =>
        {
            G.EventSystem.Trigger(new OnClickAd {Type = AdsType.AdChoices, Place = place});
            Debug.Log(string.Format("AdChoicesLink Clicked: {0}", info.AdChoicesLink));
            Application.OpenURL(info.AdChoicesLink);
        };

        // One missing texture discards the whole ad and reports failure.
        if (iconTextureRequest.Texture2D == null || coverTextureRequest.Texture2D == null
                                                 || adChoicesTextureRequest.Texture2D == null)
        {
            if (loadedAction != null)
            {
                loadedAction(false, null);
            }

            Dispose(info);
            yield break;
        }

        // Cached before the callback runs, so LoadedAdCount already includes it there.
        _loadedAdList.Add(info);

        if (loadedAction != null)
        {
            loadedAction(isLoaded.Value, info);
        }
    }


    /// <summary>
    /// Entries with a null NativeAd are skipped entirely, textures included, before the list is
    /// emptied.
    /// </summary>
    public void DisposeAll()
    {
        if (!IsInitialized)
        {
            return;
        }

        foreach (Info info in _loadedAdList)
        {
            if (info != null && info.NativeAd != null)
            {
                Dispose(info);
            }
        }

        _loadedAdList.Clear();
    }

    /// <summary>
    /// Nulls each field after freeing it, so a repeated Dispose on the same Info does nothing more.
    /// It does not remove the entry from the cache; Load removes an entry before disposing it.
    /// </summary>
    public void Dispose(Info info)
    {
        if (!IsInitialized)
        {
            return;
        }

        if (info == null)
        {
            return;
        }

        if (info.NativeAd != null)
        {
            info.NativeAd.Dispose();
            info.NativeAd = null;
        }

        if (info.IconTexture != null)
        {
            UnityEngine.Object.DestroyImmediate(info.IconTexture);
            info.IconTexture = null;
        }

        if (info.CoverTexture != null)
        {
            UnityEngine.Object.DestroyImmediate(info.CoverTexture);
            info.CoverTexture = null;
        }

        if (info.AdChoicesTexture != null)
        {
            UnityEngine.Object.DestroyImmediate(info.AdChoicesTexture);
            info.AdChoicesTexture = null;
        }
    }
}
