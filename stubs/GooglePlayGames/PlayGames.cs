// Stand-in for the Google Play Games plug-in (GooglePlayGames), the platform behind Unity's Social API:
// a sign-in service that signs in a local player only where Google Play runs (Android, online), keeps
// the best reported score per leaderboard and the achievements' progress, and prints them when its
// screens are shown. Answers are posted to the next frame, never given inside the call.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames {
    public class PlayGamesPlatform : ISocialPlatform {
        static PlayGamesPlatform instance;

        readonly PlayGamesLocalUser user = new PlayGamesLocalUser();
        readonly Dictionary<string, long> bestScores = new Dictionary<string, long>();
        readonly Dictionary<string, double> achievements = new Dictionary<string, double>();

        public static PlayGamesPlatform Instance {
            get {
                if (instance == null) instance = new PlayGamesPlatform();
                return instance;
            }
        }

        public static void Activate() {
            Social.Active = Instance;
        }

        // For tests: signs out and forgets the kept scores and achievements.
        public static void Reset() {
            Instance.user.SignOut();
            Instance.bestScores.Clear();
            Instance.achievements.Clear();
        }

        public ILocalUser localUser {
            get { return user; }
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback) {
            bool accepted = user.authenticated;
            if (accepted) {
                double known;
                if (!achievements.TryGetValue(achievementID, out known) || progress > known) {
                    achievements[achievementID] = progress;
                }
            }
            Answer(callback, accepted);
        }

        public void ReportScore(long score, string board, Action<bool> callback) {
            bool accepted = user.authenticated;
            if (accepted) {
                long best;
                if (!bestScores.TryGetValue(board, out best) || score > best) {
                    bestScores[board] = score;
                }
            }
            Answer(callback, accepted);
        }

        public void ShowAchievementsUI() {
            if (!user.authenticated) {
                Debug.Log("Google Play: sign in to see the achievements");
                return;
            }
            Debug.Log("Google Play: achievements of " + user.userName + ": " + achievements.Count);
            foreach (KeyValuePair<string, double> achievement in achievements) {
                string state = achievement.Value >= 100 ? "unlocked" : "in progress";
                Debug.Log("  " + achievement.Key + ": " + achievement.Value.ToString(CultureInfo.InvariantCulture) + "% (" + state + ")");
            }
        }

        public void ShowLeaderboardUI() {
            if (!user.authenticated) {
                Debug.Log("Google Play: sign in to see the leaderboards");
                return;
            }
            Debug.Log("Google Play: leaderboards: " + bestScores.Count);
            foreach (KeyValuePair<string, long> board in bestScores) {
                Debug.Log("  " + board.Key + ": 1. " + user.userName + " " + board.Value);
            }
        }

        static void Answer(Action<bool> callback, bool success) {
            if (callback != null) EngineHost.Post(() => callback(success));
        }
    }

    // The player signed in on this device, once Google Play has answered.
    internal class PlayGamesLocalUser : ILocalUser {
        bool signedIn;

        public bool authenticated {
            get { return signedIn; }
        }

        public string userName {
            get { return signedIn ? "Player" : string.Empty; }
        }

        public void Authenticate(Action<bool> callback) {
            EngineHost.Post(() => {
                if (!signedIn) {
                    signedIn = Application.platform == RuntimePlatform.Android
                        && Application.internetReachability != NetworkReachability.NotReachable;
                }
                if (callback != null) callback(signedIn);
            });
        }

        internal void SignOut() {
            signedIn = false;
        }
    }
}
