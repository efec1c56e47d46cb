/*
 * Bridges Prime31's GoogleIAB events into the inherited payment events, keeping a local cache of
 * queried product details and a list of purchased SKUs. initialize subscribes once and starts
 * billing with the configured public key. cacheProducts queries every configured product ID. The
 * price, title and description getters answer from the cache, with fallbacks until it is filled.
 */
using System.Collections.Generic;
using System.Linq;
using Prime31;

namespace HyperionApi.Payment
{
	// On Android and iOS: Google Play billing through Prime31, prices formatted by CurrencyConverter.
	public class Prime31Payment : PaymentEvents, IPayment
	{
		private Dictionary<string, GoogleSkuInfo> _products = new Dictionary<string, GoogleSkuInfo>();
		private List<string> _purchased = new List<string>();
		private CurrencyConverter _converter = new CurrencyConverter();
		private bool _listening;

		public void initialize()
		{
			// Guards against subscribing twice, which would fire every event twice and add each
			// purchase to the list twice; init itself runs on every call.
			if (!_listening)
			{
				_listening = true;
				GoogleIAB.billingSupportedEvent += BillingSupported;
				GoogleIAB.billingNotSupportedEvent += BillingNotSupported;
				GoogleIAB.queryInventorySucceededEvent += (products) =>
				{
					foreach (GoogleSkuInfo product in products)
						_products[product.productId] = product;
					CacheProducts();
				};
				GoogleIAB.purchaseSucceededEvent += (sku) =>
				{
					_purchased.Add(sku);
					PurchaseSucceeded(sku);
				};
				GoogleIAB.purchaseFailedEvent += PurchaseFailed;
				GoogleIAB.consumePurchaseSucceededEvent += (sku) =>
				{
					// Removes one occurrence only, so a SKU added twice stays listed once.
					_purchased.Remove(sku);
					ConsumeSucceeded(sku);
				};
				GoogleIAB.consumePurchaseFailedEvent += ConsumeFailed;
			}
			GoogleIAB.init(HConfiguration.Instance.GooglePublicKey);
		}

		public bool cacheProducts()
		{
			GoogleIAB.queryInventory(HyperionSDK.Configuration.Payment.InnAppProductPlatformIDsList());
			return true;
		}

		public void purchaseProduct(string productName)
		{
			string sku = getID(productName);
			// A product with no configured ID fails through the events without reaching the store.
			if (sku == null)
			{
				PurchaseFailed("Product " + productName + " not configured");
				return;
			}
			GoogleIAB.purchaseProduct(sku);
		}

		public bool consumeProduct(string productName)
		{
			string sku = getID(productName);
			if (sku == null)
				return false;
			GoogleIAB.consumeProduct(sku);
			return true;
		}

		public bool isPurchased(string productName)
		{
			// An unconfigured name gives a null ID, which the list does not contain, so the answer
			// is false.
			return _purchased.Contains(getID(productName));
		}

		public string[] getPurchasedPackageNames()
		{
			// Maps store SKUs back to the game's product names.
			return _purchased.Select(sku => HyperionSDK.Configuration.Payment.universalName(sku)).ToArray();
		}

		public string getID(string productName)
		{
			return HyperionSDK.Configuration.Payment.InnAppProductPlatformID(productName);
		}

		private GoogleSkuInfo Product(string productName)
		{
			GoogleSkuInfo product;
			string sku = getID(productName);
			return sku != null && _products.TryGetValue(sku, out product) ? product : null;
		}

		public string getPrice(string productName)
		{
			GoogleSkuInfo product = Product(productName);
			return product == null ? "0" : _converter.GetPriceAndCurrency(product.price, product.priceCurrencyCode);
		}

		public string getCurrencyCode(string productName)
		{
			GoogleSkuInfo product = Product(productName);
			return product == null ? string.Empty : product.priceCurrencyCode;
		}

		public string getTitle(string productName)
		{
			GoogleSkuInfo product = Product(productName);
			return product == null ? productName : product.title;
		}

		public string getDescription(string productName)
		{
			GoogleSkuInfo product = Product(productName);
			return product == null ? string.Empty : product.description;
		}

		public void iosRestoreTransactions()
		{
			DebugApi.LogWarning("Payment: restoring transactions is for iOS's App Store");
		}
	}
}
