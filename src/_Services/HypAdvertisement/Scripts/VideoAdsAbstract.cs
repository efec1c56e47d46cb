/*
 * Base component for ad services: each subclass names itself and implements setup, enabling and
 * the show methods, while Start calls Initialize once when Unity starts the component.
 */
using UnityEngine;
using System;

namespace HyperionApi.HypAdvertisement
{
    public abstract class VideoAdsAbstract : MonoBehaviour
    {
        public virtual string Name { get { return "Not Defined"; }}

        /// <summary>
        /// Outcome callbacks for callers to assign; they start null.
        /// </summary>
        public  Action FinishedCallback;
        public  Action SkippedCallback;
        public  Action FailedCallback;

        [ExecuteInEditMode]
        public abstract void Configure();
        [ExecuteInEditMode]
        public abstract void Enable();
        [ExecuteInEditMode]
        public abstract void Disable();
        [ExecuteInEditMode]
        public abstract void Initialize();
        void Start()
        {
            Initialize();
        }
        public abstract void ShowAds();
        public abstract void ShowInt();
        public abstract void ShowVideo();
    }
}
