using System;
using AppodealAds.Unity.Api;
using AppodealAds.Unity.Common;
using UnityEngine;

/// <summary>
/// Shows ads through the Appodeal SDK and turns its callbacks into events (a failed show answers
/// through FailedToLoad).
/// </summary>
public class AppodealManager : Singleton<AppodealManager>, IInterstitialAdListener, IRewardedVideoAdListener
{
    public string m_appKey = string.Empty;

    public event Action interstitialClosed;
    public event Action interstitialFailed;
    public event Action rewardedClosed;
    public event Action rewardedFailed;
    public event Action<double> rewardedFinished;

    // Singleton.Awake is not virtual: this one hides it and calls it first. Instance is created on
    // first use and shown at once, so the SDK starts here rather than in Start.
    new void Awake()
    {
        base.Awake();
        if (Instance != this) return;

        Appodeal.setInterstitialCallbacks(this);
        Appodeal.setRewardedVideoCallbacks(this);
        Appodeal.initialize(m_appKey, Appodeal.INTERSTITIAL | Appodeal.BANNER_BOTTOM | Appodeal.REWARDED_VIDEO);
    }

    #region Show

    public void showInterstitial()
    {
        Appodeal.show(Appodeal.INTERSTITIAL);
    }

    public void showRewardedVideo()
    {
        Appodeal.show(Appodeal.REWARDED_VIDEO);
    }

    public void showBanner()
    {
        Appodeal.show(Appodeal.BANNER_BOTTOM);
    }

    #endregion

    #region Interstitial callbacks

    public void onInterstitialLoaded(bool isPrecache) { }
    public void onInterstitialFailedToLoad()
    {
        if (interstitialFailed != null) interstitialFailed();
    }
    public void onInterstitialShown() { }
    public void onInterstitialClosed()
    {
        if (interstitialClosed != null) interstitialClosed();
    }
    public void onInterstitialClicked() { }
    public void onInterstitialExpired() { }

    #endregion

    #region Rewarded video callbacks

    public void onRewardedVideoLoaded(bool precache) { }
    public void onRewardedVideoFailedToLoad()
    {
        if (rewardedFailed != null) rewardedFailed();
    }
    public void onRewardedVideoShown() { }
    public void onRewardedVideoFinished(double amount, string name)
    {
        if (rewardedFinished != null) rewardedFinished(amount);
    }
    public void onRewardedVideoClosed(bool finished)
    {
        if (rewardedClosed != null) rewardedClosed();
    }
    public void onRewardedVideoExpired() { }
    public void onRewardedVideoClicked() { }

    #endregion
}
