/*
 * Wraps Google Play Games sign-in, leaderboard display and score reporting for a single scene
 * object. Start activates the Play Games platform, so the other calls should come after it. A
 * login runs asynchronously through Social.localUser.Authenticate. Its result only sets a flag,
 * and Update turns that flag into the public success or failure callback on the next frame.
 * LeaderboardShow hooks onto that success callback so the leaderboard opens once sign-in
 * completes.
 */
using UnityEngine;

using Social = UnityEngine.Social;
using UserProfile = UnityEngine.SocialPlatforms.IUserProfile;

using GooglePlayGames;
using SocialUser = UnityEngine.SocialPlatforms.ISocialUserInfo;
using UnityEngine.SocialPlatforms;

namespace HyperionApi {
    public class GooglePlayApi : MonoBehaviour {
        public System.Action OnLoginSucessfully;
        public System.Action OnLoginFailed;

        /// <summary>
        /// True while an Authenticate request is pending; it blocks a second request until the
        /// first one answers.
        /// </summary>
        private bool _loging;
        /// <summary>
        /// Set by the authentication callback and cleared by Update when it fires
        /// OnLoginSucessfully, so each login result raises the event once.
        /// </summary>
        private bool _callOnLoginSucessfully;
        private bool _callOnLoginFailed;

        private void Start() {
            PlayGamesPlatform.Activate();
        }

        public void LoginDialog() {
            _loginGUI();
        }

        public void LeaderboardShow() {
            if(Social.localUser.authenticated) {
                Social.ShowLeaderboardUI();
            } else {
                System.Action show = null;
                // The handler unsubscribes itself before showing the board, so it runs on one
                // successful login only. It is declared as null first so that the lambda can refer
                // to itself.
                show = () => { OnLoginSucessfully -= show; Social.ShowLeaderboardUI(); };
                OnLoginSucessfully += show;
                LoginDialog();
            }
        }

        public void SetScore(int score) {
            string table = HConfiguration.Instance.GoogleLeaderboardTableID;

            // An empty ID in the configuration means no board is set up. The method warns and
            // returns without reporting the score.
            if (table.Length == 0) {
                Debug.LogWarning("Hyperion:Google: Missing board ID. Configure it in Service Settings > Google tab");
                return;
            }

            Social.ReportScore(score, table, null);
        }

        /// <summary>
        /// Turns the flags set by the authentication callback into event calls, always clearing a
        /// flag before invoking its event.
        /// </summary>
        private void Update() {
            if(_callOnLoginSucessfully) {
                _callOnLoginSucessfully = false;
                if(OnLoginSucessfully != null)
                    OnLoginSucessfully();
            }
            if(_callOnLoginFailed) {
                _callOnLoginFailed = false;
                if(OnLoginFailed != null)
                    OnLoginFailed();
            }
        }

        private void _loginGUI() {
            if(Social.localUser.authenticated) {
                Debug.Log("Hyperion: GooglePlayGame: call LoginDialog but already loged in");
                return;
            }
            if(_loging) {
                Debug.Log("Hyperion: GooglePlayGame: loging... ");
                return;
            }
            _loging = true;
            // On success the player's name is stored with Hyperion.Network before the success flag
            // is raised, so success handlers run after it is saved.
            Social.localUser.Authenticate((bool success) => {
                _loging = false;
                if(success) {
                    Hyperion.Network.SetData("name", Social.localUser.userName);
                    _callOnLoginSucessfully = true;
                } else {
                    if(Application.isMobilePlatform) 
                        Debug.LogError("Hyperion: GooglePlayGame: Login failed.");
                    else
                        Debug.LogWarning("Hyperion: GooglePlayGame: Login failed. Need mobile platform.");
                    _callOnLoginFailed = true;
                }
            });
        }
    }

}
