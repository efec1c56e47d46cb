/*
 * Answers the payment interface where billing is absent. Purchases and consumes report failure
 * through the inherited events, and product lookups fall back to the configured names.
 */
namespace HyperionApi.Payment
{
	// Off the stores: billing is not there, so products have only their configured names and no store price,
	// and no purchase ever completes.
	public class DummyPayment : PaymentEvents, IPayment
	{
		const string NotSupported = "Billing not supported on this platform";

		public void initialize()
		{
			DebugApi.LogWarning("Payment: " + NotSupported);
		}

		public bool cacheProducts()
		{
			// Fires the cache events at once, so code waiting on product caching proceeds even
			// though no store was queried.
			CacheProducts();
			return true;
		}

		public void purchaseProduct(string productName)
		{
			DebugApi.LogWarning("Payment: " + productName + " cannot be purchased: " + NotSupported);
			// Listeners receive only the fixed message; the product name appears in the log alone.
			PurchaseFailed(NotSupported);
		}

		public bool consumeProduct(string productName)
		{
			ConsumeFailed(NotSupported);
			return false;
		}

		public bool isPurchased(string productName)
		{
			return false;
		}

		public string[] getPurchasedPackageNames()
		{
			return new string[0];
		}

		public string getID(string productName)
		{
			return HyperionSDK.Configuration.Payment.InnAppProductPlatformID(productName);
		}

		public string getPrice(string productName)
		{
			// This "0" matches what Prime31Payment returns for a product that is not cached.
			return "0";
		}

		public string getCurrencyCode(string productName)
		{
			return string.Empty;
		}

		public string getTitle(string productName)
		{
			return productName;
		}

		public string getDescription(string productName)
		{
			return string.Empty;
		}

		public void iosRestoreTransactions()
		{
			DebugApi.LogWarning("Payment: " + NotSupported);
		}
	}
}
