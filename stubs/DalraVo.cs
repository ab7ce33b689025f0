// Stand-in for the DalraVo publisher SDK (DalraVo.TransportLayer): ads, analytics, leaderboards, rating, notifications and session counting; each prints what it is asked.
// Stand-in for the DalraVo helpers (DalraVo): app-tracking analytics, leaderboard ids with the sign-in callback, and the social-page links.
using System;
using System.Linq;
using UnityEngine;

namespace DalraVo.TransportLayer
{
    public enum AdResult
    {
        REWARD,
        SKIPPED,
        CLOSED
    }

    public enum AdPosition
    {
        BottomCenter
    }

    public enum BannerType
    {
        Size320x50
    }

    public enum AnalyticPlatform
    {
        THE_ALL,
        Firebase
    }

    public class TransportLayer
    {
        public static TransportLayer Instance { get; } = new TransportLayer();

        public void InitializeNotificationManager()
        {
            Console.WriteLine("[notifications] InitializeNotificationManager");
        }

        public static class AdManager
        {
            public static event Action<string, string, AdResult> OnRewardedVideoShowEvent;
            public static event Action<string, AdResult> OnInterstitialShowEvent;

            private static string openUnitId;
            private static string openPlacement;

            // The SDK starts when the game first touches the ad manager (GameManager.Awake, every launch).
            static AdManager()
            {
                SessionCounter.CountLaunch();
            }

            // Hook for the start: a rewarded ad is shown and waits for the player's answer.
            public static bool IsRewardedAdOpen { get; private set; }

            public static bool HasRewardedVideo(string unitId)
            {
                return true;
            }

            public static bool IsInterstitialReady(string unitId)
            {
                return true;
            }

            public static void RequestRewardedVideo(string unitId)
            {
                Console.WriteLine("[ads] RequestRewardedVideo " + unitId);
            }

            public static void RequestInterstitialAd(string unitId)
            {
                Console.WriteLine("[ads] RequestInterstitialAd " + unitId);
            }

            public static void CreateBanner(string unitId, AdPosition position, BannerType type)
            {
                Console.WriteLine("[ads] Banner shown: " + unitId + " " + position + " " + type);
            }

            internal static void ShowRewardedVideo(string unitId, string placement)
            {
                openUnitId = unitId;
                openPlacement = placement;
                IsRewardedAdOpen = true;
                Console.WriteLine("[ads] Rewarded ad open: " + placement);
            }

            // Hook for the start: the player watched the open ad to the end (REWARD) or closed it early (SKIPPED).
            public static void AnswerRewardedAd(bool watchedToEnd)
            {
                if (!IsRewardedAdOpen)
                {
                    return;
                }
                IsRewardedAdOpen = false;
                AdResult result = watchedToEnd ? AdResult.REWARD : AdResult.SKIPPED;
                Console.WriteLine("[ads] Rewarded ad closed: " + openPlacement + " " + result);
                OnRewardedVideoShowEvent?.Invoke(openUnitId, openPlacement, result);
            }

            internal static void ShowInterstitial(string unitId)
            {
                Console.WriteLine("[ads] Interstitial ad shown and closed: " + unitId);
                OnInterstitialShowEvent?.Invoke(unitId, AdResult.CLOSED);
            }
        }

        public static class MoPubAdManagerConfig
        {
            public class AdUnit
            {
                public string id;
            }

            public static AdUnit[] RewardedAdUnits = { new AdUnit { id = "rewarded-unit" } };
            public static AdUnit[] InterstitialAdUnits = { new AdUnit { id = "interstitial-unit" } };
            public static AdUnit[] BannerAdUnits = { new AdUnit { id = "banner-unit" } };
        }

        public static class SocialPlatformManager
        {
            public static event Action<bool> AuthenticateCallback;

            public static void ReportScore(long score, string leaderboardId)
            {
                Console.WriteLine("[social] ReportScore " + score + " " + leaderboardId);
            }

            // Not signed in: showing the boards asks for a sign-in, which is answered with false.
            public static void ShowLeaderboards()
            {
                Console.WriteLine("[social] ShowLeaderboards: not signed in");
                AuthenticateCallback?.Invoke(false);
            }
        }

        public static class RatingSystem
        {
            public static void Rate(bool showNativePopup)
            {
                Console.WriteLine("[rating] Rate (native popup: " + showNativePopup + ")");
            }
        }
    }

    public static class AdUtility
    {
        public static void ShowRewardedAd(string unitId, string placement)
        {
            TransportLayer.AdManager.ShowRewardedVideo(unitId, placement);
        }

        public static void ShowInterstitialAd(string unitId)
        {
            TransportLayer.AdManager.ShowInterstitial(unitId);
        }
    }

    // The game's launches, kept in PlayerPrefs: one is counted per process, when the SDK starts or at the first read.
    public static class SessionCounter
    {
        private const string PrefKey = "SessionCount";
        private static bool counted;

        public static int SessionCount
        {
            get
            {
                CountLaunch();
                return PlayerPrefs.GetInt(PrefKey, 0);
            }
        }

        internal static void CountLaunch()
        {
            if (counted)
            {
                return;
            }
            counted = true;
            PlayerPrefs.SetInt(PrefKey, PlayerPrefs.GetInt(PrefKey, 0) + 1);
            PlayerPrefs.Save();
        }
    }

    public static class AnalyticUtility
    {
        public static void SendEvent(string name, params AnalyticPlatform[] platforms)
        {
            Print("SendEvent", name, Platforms(platforms));
        }

        public static void SendEvent(string name, int value, params AnalyticPlatform[] platforms)
        {
            Print("SendEvent", name, value, Platforms(platforms));
        }

        public static void LogUI_ButtonEvent(string screen, string button, string detail = null)
        {
            Print("LogUI_ButtonEvent", screen, button, detail);
        }

        public static void LogGD_PlayerEvent(string category, string action = null)
        {
            Print("LogGD_PlayerEvent", category, action);
        }

        public static void LogGD_PlayerEvent(string category, string action, int value)
        {
            Print("LogGD_PlayerEvent", category, action, value);
        }

        private static string Platforms(AnalyticPlatform[] platforms)
        {
            return platforms.Length == 0 ? null : "[" + string.Join(",", platforms) + "]";
        }

        internal static void Print(string method, params object[] values)
        {
            Console.WriteLine("[analytics] " + method + " " + string.Join(" ", values.Where(v => v != null)));
        }
    }
}

namespace DalraVo
{
    public static class AppTrackingAnalyticUtility
    {
        [Serializable]
        public class AdGoalParameters { }

        public static void LevelEvent(int level)
        {
            TransportLayer.AnalyticUtility.Print("AppTracking LevelEvent", level);
        }
    }

    public static class SocialPlatformUtility
    {
        public const string ScoreLeaderboardID = "leaderboard_score";
        public const string MaxLevelLeaderboardID = "leaderboard_max_level";
        public const string VersusWinsLeaderboardID = "leaderboard_versus_wins";
        public const string SoloPercentageLeaderboardID = "leaderboard_solo_percentage";
        public const string ClassicWinsLeaderboardID = "leaderboard_classic_wins";

        public static void SocialPlatformManager_AuthenticateCallback(bool signedIn)
        {
            Console.WriteLine("[social] Signed in: " + signedIn);
        }
    }

    public class Utils
    {
        public static Utils Instance { get; } = new Utils();

        public void OpenFacebookPage()
        {
            Application.OpenURL("https://facebook.com/");
        }

        public void OpenTwitterPage()
        {
            Application.OpenURL("https://twitter.com/");
        }

        public void OpenYoutubePage()
        {
            Application.OpenURL("https://youtube.com/");
        }

        public void OpenInstagramPage()
        {
            Application.OpenURL("https://instagram.com/");
        }
    }
}
