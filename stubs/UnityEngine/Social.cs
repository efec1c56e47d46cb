// Stand-in for Unity's social API (UnityEngine.Social and UnityEngine.SocialPlatforms): the calls go to
// the active platform. Until a plug-in activates its own (GooglePlayGames.PlayGamesPlatform.Activate),
// the active one is a plain platform whose sign-in always fails: there is no social service here.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms {
    public interface ISocialUserInfo { }

    public interface IUserProfile {
        string userName { get; }
    }

    public interface ILocalUser : IUserProfile {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface ISocialPlatform {
        ILocalUser localUser { get; }
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ReportScore(long score, string board, Action<bool> callback);
        void ShowAchievementsUI();
        void ShowLeaderboardUI();
    }
}

namespace UnityEngine {
    public static class Social {
        static ISocialPlatform active;

        public static ISocialPlatform Active {
            get {
                if (active == null) active = new NoSocialPlatform();
                return active;
            }
            set { active = value; }
        }

        public static ILocalUser localUser {
            get { return Active.localUser; }
        }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) {
            Active.ReportProgress(achievementID, progress, callback);
        }

        public static void ReportScore(long score, string board, Action<bool> callback) {
            Active.ReportScore(score, board, callback);
        }

        public static void ShowAchievementsUI() {
            Active.ShowAchievementsUI();
        }

        public static void ShowLeaderboardUI() {
            Active.ShowLeaderboardUI();
        }
    }

    // The platform of a machine without a social service: nobody signs in, nothing is reported.
    internal class NoSocialPlatform : ISocialPlatform, ILocalUser {
        public ILocalUser localUser { get { return this; } }
        public bool authenticated { get { return false; } }
        public string userName { get { return string.Empty; } }

        public void Authenticate(Action<bool> callback) {
            Answer(callback);
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback) {
            Answer(callback);
        }

        public void ReportScore(long score, string board, Action<bool> callback) {
            Answer(callback);
        }

        public void ShowAchievementsUI() {
            Debug.Log("Social: no social service, no achievements to show");
        }

        public void ShowLeaderboardUI() {
            Debug.Log("Social: no social service, no leaderboard to show");
        }

        static void Answer(Action<bool> callback) {
            if (callback != null) EngineHost.Post(() => callback(false));
        }
    }
}
