// Stand-in for the Infinario analytics SDK: records each tracked event with its data (Tracked, for
// tests) and prints it as one line, "Infinario: <type> {key: value, ...}".
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Infinario {
    public class Infinario {
        static Infinario instance;

        public readonly List<KeyValuePair<string, Dictionary<string, object>>> Tracked = new List<KeyValuePair<string, Dictionary<string, object>>>();
        string appVersion;
        bool paused;

        public static Infinario GetInstance() {
            if (instance == null) instance = new Infinario();
            return instance;
        }

        /// <summary>
        /// projectToken is ignored in this stub, which only records events in Tracked and logs
        /// them; the real Infinario SDK uses the token to send events to its tracking service.
        /// </summary>
        public void Initialize(string projectToken, string appVersion) {
            this.appVersion = appVersion;
        }

        public void TrackSessionStart() {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data["app_version"] = appVersion;
            Track("session_start", data);
        }

        // Paused ends the session, resumed starts the next one.
        public void SessionStatus(bool paused) {
            if (paused == this.paused) return;
            this.paused = paused;
            if (paused) Track("session_end");
            else TrackSessionStart();
        }

        public void Track(string type) {
            Track(type, null);
        }

        public void Track(string type, Dictionary<string, object> data) {
            Dictionary<string, object> copy = data == null ? new Dictionary<string, object>() : new Dictionary<string, object>(data);
            Tracked.Add(new KeyValuePair<string, Dictionary<string, object>>(type, copy));
            List<string> pairs = new List<string>();
            foreach (KeyValuePair<string, object> pair in copy) {
                pairs.Add(pair.Key + ": " + (pair.Value == null ? "null" : Convert.ToString(pair.Value, CultureInfo.InvariantCulture)));
            }
            Debug.Log("Infinario: " + type + " {" + string.Join(", ", pairs) + "}");
        }

        public void Track(string type, Dictionary<string, object> data, double time) {
            Dictionary<string, object> timed = data == null ? new Dictionary<string, object>() : new Dictionary<string, object>(data);
            timed["time"] = time;
            Track(type, timed);
        }
    }
}
