/*
 * Holds the SDK's Inspector-edited settings: app IDs, keys, ad provider choice, leaderboard and
 * product IDs. Other code reads them through the static Instance accessor. Instance finds the
 * component in the scene on first use and caches it. If none exists it returns null, and it logs
 * an error only when no Hyperion object is present either.
 */
using UnityEngine;
using HyperionApi.HypAdvertisement.Implementations;

namespace HyperionApi {
    public class HConfiguration : MonoBehaviour {

        public string projectName;

        public DebugApi.LogLevel loggingLevel;

        [Header("Network Parse")]
        public string NetworkParseSDKAppID;
        public string NetworkParseSDKDotnetKey;

        public HypAdvertisement.AdvertisementImplementation advertisementImplementation;
        public bool checkNoAds;

        [Header("Advertisement UnityAds")]
        public string AdvertisementUnityAdsAppID;
        public bool AdvertisementUnityAdsTestMode;

        [Header("Advertisement StartApp")]
        public bool AdvertisementStartAppReturnAds;
        public string AdvertisementStartAppID;

        [Header("Payment Google")]
        public string GooglePublicKey;

        [Header("Social Google")]
        public string GoogleLeaderboardTableID;

        [Header("In app billing")]
        public string productIDNoAdsGoogle;
        public string[] inAppProducts;

        private static HConfiguration _instance;


        [HideInInspector]
        public string LeaderboardHighScoreID { get { return GoogleLeaderboardTableID; } }

        public static HConfiguration Instance {
            get {
                // Searches the scene only while the cache is empty, so a missing configuration is
                // searched for again on every access.
                if(_instance == null) {
                    _instance = FindObjectOfType<HConfiguration>();
                    if(_instance == null) {
                        var hyp = FindObjectOfType<Hyperion>();
                        if(hyp == null)
                            Debug.LogError("Hyperion: Missing HConfiguration");
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Outside the Editor this only logs an error, with or without an instance, and saves
        /// nothing.
        /// </summary>
        public static void SavePrefab() {
            if (Instance == null) {
                Debug.LogError("Hyperion:SavePrefab: no instance");
                return;
            }
            Debug.LogError("Hyperion:Configuration: Cannot save prefab out of Editor");
        }

        public void startAppLoadSaved() {
            // Copies the StartApp ad settings saved by StartAppAdsImpl into this component.
            // Element 0 is cast to the app ID string and element 1 to the return-ads flag.
            AdvertisementStartAppID = (string)StartAppAdsImpl.Instance.getSavedConfig()[0];
            AdvertisementStartAppReturnAds = (bool)StartAppAdsImpl.Instance.getSavedConfig()[1];
        }
    }
}
