namespace HyperionApi.HypAdvertisement
{
    // The video ads implementations, by their Name.
    public enum AdvertisementImplementation
    {
        UnityAds,
        StartApp,
        CustomAds
    }
}
