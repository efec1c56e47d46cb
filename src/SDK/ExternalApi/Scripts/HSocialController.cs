/*
 * Keeps one scene object that activates Google Play Games and starts signing the user in as soon
 * as the scene runs. The static Instance points to the most recently awakened or started
 * component. The outcome of sign-in is passed to two settable callbacks. These are called directly
 * inside the Authenticate callback, not deferred to a later frame. Set the callbacks before the
 * result arrives, or that outcome is not reported.
 */
using UnityEngine;
using Social = UnityEngine.Social;
using GooglePlayGames;

namespace HyperionApi {
    public class HSocialController : MonoBehaviour {

        private System.Action _authenticationSuccessCallback;
        private System.Action _authenticationFailedCallback;

        private static HSocialController _instance;

        public static HSocialController Instance {
            get { return _instance; }
        }

        /// <summary>
        /// The platform is activated before Login because authentication goes through
        /// Social.Active, which the activation call replaces with Play Games.
        /// </summary>
        private void Start() {
            _instance = this;
            Activate();
            Login();
        }

        /// <summary>
        /// Awake runs before any Start, so other components can already read Instance in their own
        /// Start.
        /// </summary>
        private void Awake() {
            _instance = this;
        }

        private void Activate() {
        DebugApi.LogInfo("Social: Activate Google PlayGames");
            PlayGamesPlatform.Activate();
        }


        public void Login() {
        DebugApi.LogTrace("Social: Login called");
            Social.Active.localUser.Authenticate((bool success) => {
                if(success) {
                    DebugApi.LogInfo("Social: Loged successfully");
                    if(AuthenticationSuccessCallback != null)
                        AuthenticationSuccessCallback();
                } else {
                    // Checks that internetReachability is greater than zero, meaning reachable by
                    // carrier or Wi-Fi, since NotReachable is zero. The order of the checks picks
                    // the likely reason: with a mobile device online, a configuration or user
                    // problem is blamed; otherwise a missing connection; otherwise a non-mobile
                    // platform.
                    if(Application.isMobilePlatform && Application.internetReachability > 0) {
                        DebugApi.LogError("Social: Login failed. Reasons: User authentications failed or application not configured in GooglePlay Developer Console.");
                    } else if(Application.internetReachability == NetworkReachability.NotReachable) {
                        DebugApi.LogError("Social: Login failed. Reason: No internet.");
                    } else {
                        DebugApi.LogError("Social: Login failed. Reason: Not mobile device.");
                    }
                    if(AuthenticationFailedCallback != null)
                        AuthenticationFailedCallback();
                }
            });
        }

        public System.Action AuthenticationSuccessCallback {
            get { return _authenticationSuccessCallback; }
            set { _authenticationSuccessCallback = value; }
        }

        public System.Action AuthenticationFailedCallback {
            get { return _authenticationFailedCallback; }
            set { _authenticationFailedCallback = value; }
        }

    }
}
