/*
 * Finds the rewarded-video implementation whose Name matches the configured choice and shows its
 * video, passing the outcome on through this object's two callbacks.
 */
using System;
using HyperionApi.HypAdvertisement;

namespace HyperionApi
{
	// Rewarded videos through the implementation HConfiguration.advertisementImplementation picks.
	public class AdsApi
	{
		public Action FinishedCallback;
		public Action FailedCallback;

		public void TriggerRewardedAds()
		{
			VideoAdsAbstract ads = null;
			foreach (VideoAdsAbstract implementation in HConfiguration.Instance.GetComponentsInChildren<VideoAdsAbstract>())
			{
				// There is no break, so if several children share the name, the last match wins.
				if (implementation.Name == HConfiguration.Instance.advertisementImplementation.ToString())
					ads = implementation;
			}
			if (ads == null)
			{
				DebugApi.LogError("Ads: " + HConfiguration.Instance.advertisementImplementation + " not in the scene");
				if (FailedCallback != null)
					FailedCallback();
				return;
			}
			// The lambdas read the callbacks only when the video ends, so callbacks assigned after
			// this call still fire.
			ads.FinishedCallback = () => { if (FinishedCallback != null) FinishedCallback(); };
			ads.FailedCallback = () => { if (FailedCallback != null) FailedCallback(); };
			ads.ShowVideo();
		}
	}
}
