/*
 * Turns WPresage's handler callbacks into a coroutine result. ProcessPlay stores a completion
 * callback, asks WPresage to serve an ad, and waits until a close (true), an unavailable ad or an
 * error (false) fires the callback and clears it. Init initializes with the configured key and
 * starts the first load; a new load is requested after a close or when nothing can be shown.
 */
using System;
using System.Collections;
using UnityEngine;

public class CustomOguryAd : WPresage.IADHandler
{
    public bool IsInitialized { get; protected set; }

    /// <summary>
    /// Cleared after firing, so each ProcessPlay reports once; clearing it also ends ProcessPlay's
    /// wait loop.
    /// </summary>
    private Action<bool> _completeAction;

    private Action<bool> _loadedAction;

    public void Init()
    {
        if (IsInitialized)
        {
            return;
        }

        IsInitialized = true;

        WPresage.Initialize(G.AdsSettings.OguryApiKey);
        WPresage.Load(this);
    }

    public bool IsReady()
    {
        return WPresage.CanShow();
    }

    public void OnAdAvailable()
    {
        Debug.Log("2n13kj1n2l3: " + "ad available");
    }

    public void OnAdNotAvailable()
    {
        Debug.Log("2n13kj1n2l3: " + "no ad available");

        if (_completeAction != null)
        {
            _completeAction(false);
            _completeAction = null;
        }
    }

    public void OnAdLoaded()
    {
        Debug.Log("2n13kj1n2l3: " + "an ad in loaded, ready to be shown");
    }

    public void OnAdDisplayed()
    {
        Debug.Log("2n13kj1n2l3: " + "ad displayed");
    }

    public void OnAdClosed()
    {
        Debug.Log("2n13kj1n2l3: " + "ad closed");

        if (_completeAction != null)
        {
            _completeAction(true);
            _completeAction = null;
        }

        WPresage.Load(this);
    }

    public void OnAdError(int code)
    {
        Debug.Log("2n13kj1n2l3: " + "error with code: " + code);

        if (_completeAction != null)
        {
            _completeAction(false);
            _completeAction = null;
        }
    }

    public IEnumerator ProcessPlay(string place, Action<bool> completeAction)
    {
        // Replaces any earlier pending callback without invoking it.
        _completeAction = completeAction;

        if (WPresage.CanShow() == false)
        {
            Debug.Log("2n13kj1n2l3: " + "WPresage.CanShow() == false");

            if (_completeAction != null)
            {
                _completeAction(false);
                _completeAction = null;
            }

            // Requests a fresh ad so that a later call may succeed.
            WPresage.Load(this);
            yield break;
        }

        WPresage.AdToServe(this);

        while (_completeAction != null)
        {
            yield return null;
        }
    }
}
