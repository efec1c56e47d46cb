/*
 * Plugs the StartApp wrapper into the SDK's video-ads base. Configure passes HConfiguration's app
 * ID and return-ads flag to the wrapper, and Initialize only configures. Every show request (ads,
 * interstitial, video) plays a rewarded video, whose finish or failure goes to the base class
 * callbacks when they are set. Enable and Disable only toggle the component.
 */
using StartApp;

namespace HyperionApi.HypAdvertisement.Implementations
{
    class StartAppAdsImpl : VideoAdsAbstract
    {
        private static StartAppAdsImpl _instance;

        public static StartAppAdsImpl Instance
        {
            get
            {
                // Found in the scene once and cached; while no StartAppAdsImpl exists it stays
                // null and the scene is searched again on each get.
                if (_instance == null)
                    _instance = FindObjectOfType<StartAppAdsImpl>();
                return _instance;
            }
        }

        public override string Name { get { return "StartApp"; } }

        public override void Configure()
        {
            StartAppWrapper.Configure(HConfiguration.Instance.AdvertisementStartAppID, HConfiguration.Instance.AdvertisementStartAppReturnAds);
        }

        public override void Initialize()
        {
            Configure();
        }

        public override void Enable()
        {
            enabled = true;
        }

        public override void Disable()
        {
            enabled = false;
        }

        public override void ShowAds()
        {
            ShowVideo();
        }

        public override void ShowInt()
        {
            ShowVideo();
        }

        public override void ShowVideo()
        {
            StartAppWrapper.ShowRewardedVideo(
                () => { if (FinishedCallback != null) FinishedCallback(); },
                () => { if (FailedCallback != null) FailedCallback(); });
        }

        public object[] getSavedConfig()
        {
            return new object[] { StartAppWrapper.SavedAppId, StartAppWrapper.SavedReturnAds };
        }
    }
}
