/*
 * Always reports the analytics service as unavailable, and answers every event by logging an error
 * instead of recording it.
 */
using HyperionApi.Analytics.Implementations;
using UnityEngine;

namespace HyperionApi.Analytics.Implementations
{
    class HGameAnalyticsImpl : IAnalyticsService
    {
        public bool IsAvailable
        {
            get { return false; }
        }
        public void Event(string id,EventStatus status)
        {
            Debug.LogError("Hyperion:Analytics: Not enabled GameAnalytics but using as active service.");
        }
    }
}
