// Stand-in for the StartApp ad network: keeps its configuration (app id, return ads) in startapp.cfg in
// the persistent data folder, so it survives a restart. A rewarded video is shown and finishes when an
// app id is configured and the internet is reachable; otherwise it fails. Callbacks come next frame.
using System;
using System.IO;
using UnityEngine;

namespace StartApp {
    public static class StartAppWrapper {
        static string ConfigPath {
            get { return Path.Combine(Application.persistentDataPath, "startapp.cfg"); }
        }

        public static void Configure(string appId, bool returnAds) {
            string id = (appId ?? string.Empty).Replace("\r", "").Replace("\n", "");
            File.WriteAllLines(ConfigPath, new string[] { id, returnAds ? "true" : "false" });
        }

        public static string SavedAppId {
            get {
                string[] lines = ReadConfig();
                return lines.Length > 0 ? lines[0] : string.Empty;
            }
        }

        public static bool SavedReturnAds {
            get {
                string[] lines = ReadConfig();
                return lines.Length > 1 && lines[1] == "true";
            }
        }

        public static void ShowRewardedVideo(Action onFinished, Action onFailed) {
            string appId = SavedAppId;
            if (string.IsNullOrEmpty(appId)) {
                Debug.LogWarning("StartApp: no rewarded video: no app id configured");
                Answer(onFailed);
            } else if (Application.internetReachability == NetworkReachability.NotReachable) {
                Debug.LogWarning("StartApp: no rewarded video: no internet");
                Answer(onFailed);
            } else {
                Debug.Log("StartApp: rewarded video shown (app " + appId + ")");
                Answer(onFinished);
            }
        }

        static string[] ReadConfig() {
            string path = ConfigPath;
            return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        }

        static void Answer(Action callback) {
            if (callback != null) EngineHost.Post(callback);
        }
    }
}
