// Stand-in for the Google Mobile Ads SDK's banner API (BannerView, AdRequest, AdSize, AdPosition, event args):
// no banner is drawn; every load succeeds at once and raises OnAdLoaded.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public enum AdPosition { Top, Bottom }

    public class AdSize
    {
        public int Width { get; private set; }
        public int Height { get; private set; }

        public AdSize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        // Two null sizes are equal (callers use null for "no size given").
        public static bool Compare(AdSize a, AdSize b)
        {
            if (a == null || b == null) return a == b;
            return a.Width == b.Width && a.Height == b.Height;
        }
    }

    public class AdRequest
    {
        public class Builder
        {
            // Test devices only matter to the real ad server.
            public Builder AddTestDevice(string deviceId) { return this; }

            public AdRequest Build() { return new AdRequest(); }
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class CustomNativeEventArgs : EventArgs
    {
    }

    public class BannerView
    {
        private readonly string _adUnitId;
        private readonly AdSize _size;
        private readonly AdPosition _position;

        public event EventHandler OnAdLoaded;
#pragma warning disable 67 // a stand-in load never fails, and nobody taps the banner
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler OnAdOpening;
        public event EventHandler OnAdClosed;
        public event EventHandler OnAdLeavingApplication;
#pragma warning restore 67

        public BannerView(string adUnitId, AdSize adSize, AdPosition position)
        {
            _adUnitId = adUnitId;
            _size = adSize;
            _position = position;
        }

        public void LoadAd(AdRequest request)
        {
            if (OnAdLoaded != null) OnAdLoaded(this, EventArgs.Empty);
        }

        public void Show()
        {
            Debug.Log(string.Format("BannerView {0}: {1}x{2} banner shown at {3}", _adUnitId, _size.Width, _size.Height, _position));
        }

        public void Destroy()
        {
        }
    }
}
