/*
 * Shows an app-rating prompt on Android. When the device has no network it shows a no-internet
 * notice and stops; on any other platform it only logs a warning.
 */
using static Hyperion;
using UnityEngine;
using Application = UnityEngine.Application;

namespace HyperionApi {
    public class FeedbackApi {

        public FeedbackApi() {

        }

        public void Rate() {
            if (Application.internetReachability == NetworkReachability.NotReachable) {
                Notify.NoInternet(); return;
            }

            if(Application.platform != RuntimePlatform.Android) {
                DebugApi.LogWarning("FeedbackApi: Rate for Android called but not on real Android so it may not work correct");
            } else {
                // The review state is reset just before asking, so the prompt is requested
                // immediately on every call to Rate.
                Prime31.EtceteraAndroid.resetAskForReview();
                Prime31.EtceteraAndroid.askForReviewNow("Please rate my app!", "It will really make me happy if you do...", false);
            }
        }
    }

}
