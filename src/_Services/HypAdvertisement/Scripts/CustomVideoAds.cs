/*
 * Ad service named "CustomAds" whose Initialize and Configure only write a log line and whose show
 * methods other than ShowAds do nothing. Enable and Disable toggle the component's enabled flag,
 * and Initialize runs from the base class Start.
 */
using UnityEngine;

namespace HyperionApi.HypAdvertisement.Implementations
{
    class CustomVideoAds : VideoAdsAbstract
    {
        /// <summary>
        /// These are public fields, so Unity serializes them and shows them in the inspector.
        /// </summary>
        public string sampleStringParametar;
        public int sampleIntParametar;

        [ExecuteInEditMode]
        public override void Initialize()
        {
            Debug.Log("CustomVideoAds: Initialize()");
        }

        public override void ShowAds()
        {
            Debug.Log("CustomVideoAds: ShowAds()");
        }

        public override void Configure()
        {
            Debug.Log("CustomVideoAds: ShowAds()");
        }

        public override string Name { get { return "CustomAds"; } }
        public override void Enable()
        {
            enabled = true;
        }

        public override void Disable()
        {
            enabled = false;
        }

        public override void ShowInt()
        {
        }

        public override void ShowVideo()
        {
        }
    }
}
