// Stand-in for the Appodeal ad SDK: show logs the ad and the listeners get its answer on a later frame.
using AppodealAds.Unity.Common;
using UnityEngine;
using UnityToolbag;

namespace AppodealAds.Unity.Common
{
    public interface IInterstitialAdListener
    {
        void onInterstitialLoaded(bool isPrecache);
        void onInterstitialFailedToLoad();
        void onInterstitialShown();
        void onInterstitialClosed();
        void onInterstitialClicked();
        void onInterstitialExpired();
    }

    public interface IRewardedVideoAdListener
    {
        void onRewardedVideoLoaded(bool precache);
        void onRewardedVideoFailedToLoad();
        void onRewardedVideoShown();
        void onRewardedVideoFinished(double amount, string name);
        void onRewardedVideoClosed(bool finished);
        void onRewardedVideoExpired();
        void onRewardedVideoClicked();
    }
}

namespace AppodealAds.Unity.Api
{
    public static class Appodeal
    {
        public const int INTERSTITIAL = 3;
        public const int BANNER_BOTTOM = 8;
        public const int REWARDED_VIDEO = 128;

        // The reward set up for the app's rewarded video placement.
        private const double k_rewardAmount = 10;
        private const string k_rewardName = "coins";

        private static int _initialized;
        private static IInterstitialAdListener _interstitialListener;
        private static IRewardedVideoAdListener _rewardedListener;

        // Host-facing (tests): the next show finds no ad and answers with FailedToLoad.
        public static bool FailNext;

        /// <summary>
        /// The real SDK starts caching the given ad types here and reports each one through its
        /// Loaded callback; this stub only records the types and never calls onInterstitialLoaded
        /// or onRewardedVideoLoaded.
        /// </summary>
        public static void initialize(string appKey, int adTypes)
        {
            _initialized |= adTypes;
            Debug.Log($"Appodeal: initialized {Name(adTypes)} for app key {appKey}");
        }

        public static void setInterstitialCallbacks(IInterstitialAdListener listener) => _interstitialListener = listener;

        public static void setRewardedVideoCallbacks(IRewardedVideoAdListener listener) => _rewardedListener = listener;

        public static bool show(int adTypes)
        {
            bool loaded = (_initialized & adTypes) == adTypes && !FailNext;
            FailNext = false;
            Debug.Log($"Appodeal: show {Name(adTypes)}" + (loaded ? string.Empty : " failed: no ad loaded"));
            // Shown from the main thread, which keeps the loop that delivers the answer.
            PluginLoop.Ensure();
            Dispatcher.InvokeAsync(() =>
            {
                // A BANNER_BOTTOM show matches no branch, so it is only logged and returned; the
                // real SDK draws the banner.
                if (adTypes == INTERSTITIAL && loaded)
                {
                    _interstitialListener?.onInterstitialShown();
                    _interstitialListener?.onInterstitialClosed();
                }
                else if (adTypes == INTERSTITIAL)
                {
                    _interstitialListener?.onInterstitialFailedToLoad();
                }
                else if (adTypes == REWARDED_VIDEO && loaded)
                {
                    _rewardedListener?.onRewardedVideoShown();
                    _rewardedListener?.onRewardedVideoFinished(k_rewardAmount, k_rewardName);
                    _rewardedListener?.onRewardedVideoClosed(true);
                }
                else if (adTypes == REWARDED_VIDEO)
                {
                    _rewardedListener?.onRewardedVideoFailedToLoad();
                }
            });
            return loaded;
        }

        private static string Name(int adTypes) => adTypes switch
        {
            INTERSTITIAL => "interstitial",
            BANNER_BOTTOM => "banner (bottom)",
            REWARDED_VIDEO => "rewarded video",
            _ => "ad types " + adTypes
        };
    }
}
