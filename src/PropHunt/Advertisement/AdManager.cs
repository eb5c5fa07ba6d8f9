/*
 * Decides for each app event whether to show an interstitial, a rewarded video or nothing, and
 * runs the caller's follow-up action once the ad is done. The public event methods pass a fixed
 * event name to _OnEvent. _OnEvent looks up that event's weights in Globals.advertsConfig, rolls
 * once for an outcome and once more for a banner. When an ad is shown, the action waits for that
 * ad's close or fail event from the AppodealManager singleton, or for a three-second timer,
 * whichever comes first, and then runs through the Dispatcher.
 */
using System;
using System.Linq;
using System.Threading;
using PropHunt;
using UnityEngine;
using UnityToolbag;

namespace PropHunt.Advertisement
{
    public class AdManager
    {
        private const string k_firstLaunchKey = "ph.settings.firstLaunch";

        private static void _OnEvent(string eventName, Action afterAction)
        {
            var config = Globals.advertsConfig;
            // Until the connection checker has fetched the config (the first start's launch
            // event comes before it), no ad is shown and the action runs at once.
            if (config == null)
            {
                if (afterAction != null)
                {
                    afterAction();
                }
                return;
            }
            // First() throws InvalidOperationException when the config has no entry for eventName.
            var record = config.eventConfigs.Where(x => x.eventName == eventName).First();
            // The weights are relative. With 20, 30 and 50 the total is 100: an r of 15 shows an
            // interstitial, 40 a rewarded video and 70 nothing. If all three are 0, r is 0 and the
            // off branch runs.
            float total = record.interstitial + record.rewarded + record.off;

            float r = UnityEngine.Random.value * total;
            if (r < record.interstitial)
            {
                Singleton<AppodealManager>.Instance.showInterstitial();

                if (afterAction != null)
                {
                    _AddInterstitialCallback(afterAction);
                }
            }
            else if (r < record.interstitial + record.rewarded)
            {
                Singleton<AppodealManager>.Instance.showRewardedVideo();

                if (afterAction != null)
                {
                    _AddRewarderCallback(afterAction);
                }
            }
            else
            {
                if (afterAction != null)
                {
                    afterAction();
                }
            }

            // This is a separate roll that reads banner as a percentage: 25 shows the banner about
            // one time in four, whatever the first roll chose.
            float r2 = UnityEngine.Random.value * 100f;
            if (r2 < record.banner)
            {
                Singleton<AppodealManager>.Instance.showBanner();
            }
        }

        private static void _AddInterstitialCallback(Action afterAction) 
        {
            Action cb = null;
            // The first of the close, the fail and the timer takes the call; a later one skips it.
            int called = 0;
            cb = () => 
            {
                if (Interlocked.Exchange(ref called, 1) == 1) return;
                // The timer fires on a thread-pool thread, so unsubscribing and the action are
                // queued through Dispatcher.
                Dispatcher.InvokeAsync(() => 
                {
                    Singleton<AppodealManager>.Instance.interstitialClosed -= cb;
                    Singleton<AppodealManager>.Instance.interstitialFailed -= cb;
                    afterAction();
                    cb = null;
                });
            };
            Singleton<AppodealManager>.Instance.interstitialClosed += cb;
            Singleton<AppodealManager>.Instance.interstitialFailed += cb;

            var t = new System.Threading.Timer(o => 
            {
                // cb becomes null once the dispatched work has run; the called flag covers the
                // time before that.
                if (cb != null)
                {
                    cb();
                }
            });
            // One-shot timer: 3000 ms delay, and an infinite period stops it repeating.
            t.Change(3000, Timeout.Infinite);
        }

        /// <summary>
        /// Works like _AddInterstitialCallback, but listens to the rewarded close and fail events.
        /// </summary>
        private static void _AddRewarderCallback(Action afterAction) 
        {
            Action cb = null;
            int called = 0;
            cb = () => 
            {
                if (Interlocked.Exchange(ref called, 1) == 1) return;
                Dispatcher.InvokeAsync(() => 
                {
                    Singleton<AppodealManager>.Instance.rewardedClosed -= cb;
                    Singleton<AppodealManager>.Instance.rewardedFailed -= cb;
                    afterAction();
                    cb = null;
                });
            };
            Singleton<AppodealManager>.Instance.rewardedClosed += cb;
            Singleton<AppodealManager>.Instance.rewardedFailed += cb;

            var t = new System.Threading.Timer(o => 
            {
                if (cb != null)
                {
                    cb();
                }
            });
            t.Change(3000, Timeout.Infinite);
        }

        public static void SettingsEnter(Action callback = null) 
        {
            _OnEvent("settings", callback);
        }

        public static void ShopEnter(Action callback = null) 
        {
            _OnEvent("shop", callback);
        }

        public static void GameLaunch(Action callback = null) 
        {
            _OnEvent("launch", callback);
        }

        public static void RoundEnd(Action callback = null) 
        {
            _OnEvent("game_end", callback);
        }

        public static void GameLeave(Action callback = null) 
        {
            _OnEvent("leave", callback);
        }

        public static void AppLaunch(Action callback = null) 
        {
            string eventName = "app_launch";
            // A missing key counts as a first launch. The flag is cleared before the event, so the
            // first launch reports app_launch_first and later launches report app_launch.
            bool firstLaunch = PlayerPrefs.GetInt(k_firstLaunchKey, 1) == 1;
            if (firstLaunch)
            {
                eventName += "_first";
                PlayerPrefs.SetInt(k_firstLaunchKey, 0);
            }

            _OnEvent(eventName, callback);
        }

        /// <summary>
        /// Shows a rewarded video outside the event weights. The callback gets the value passed
        /// with rewardedFinished, runs once and unsubscribes itself, and unlike the event path it
        /// has no timer.
        /// </summary>
        public static void ShowRewardedVideo(Action<double> finishCallback = null) 
        {
            Singleton<AppodealManager>.Instance.showRewardedVideo();

            if (finishCallback != null)
            {
                Action<double> callback = null;
                callback = (double r) => 
                {
                    Dispatcher.InvokeAsync(() => 
                    {
                        Singleton<AppodealManager>.Instance.rewardedFinished -= callback;
                        finishCallback(r);
                        callback = null;
                    });
                };

                Singleton<AppodealManager>.Instance.rewardedFinished += callback;
            }
        }
    }
}
