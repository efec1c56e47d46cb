/*
 * Ad service named "UnityAds" whose setup and show methods do nothing, except ShowAds, which logs
 * an error saying the service is disabled. Enable and Disable toggle the component's enabled flag.
 */
using HyperionApi.HypAdvertisement;
using UnityEngine;
using HyperionApi;

namespace HyperionApi.HypAdvertisement.Implementations
{
    class UnityAdsImpl : VideoAdsAbstract
    {
        public override string Name { get { return "UnityAds"; } }
        public override void Configure()
        {
        }

        public override void Initialize()
        {
        }

        public override void Enable()
        {
            enabled = true;
        }
        public override void Disable()
        {
            enabled = false;
        }
        void _initialize()
        {
        }
        public override void ShowAds()
        {
            Debug.LogError("Hyperion: VideoAds: disabled UnityAds");
        }


        public override void ShowInt()
        {
        }

        public override void ShowVideo()
        {
        }
    }
}
