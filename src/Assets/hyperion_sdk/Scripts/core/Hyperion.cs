using UnityEngine;
using HyperionApi;

// The SDK's object in the scene: it makes the services and hands them to the game.
public class Hyperion : MonoBehaviour
{
	public static NetworkApi Network;
	public static PaymentApi Payment;
	public static NotifyApi Notify;
	public static ShareApi Share;
	public static AdsApi Ads;
	public static EFacebookApi Facebook;
	public static GooglePlayApi Google;

	void Awake()
	{
		Notify = GetComponentInChildren<NotifyApi>();
		Share = GetComponentInChildren<ShareApi>();
		Facebook = GetComponentInChildren<EFacebookApi>();
		Google = GetComponentInChildren<GooglePlayApi>();
		Network = new NetworkApi();
		Payment = new PaymentApi();
		Ads = new AdsApi();
	}

	void Update()
	{
		Network.Update();
	}
}
