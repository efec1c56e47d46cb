/*
 * The contract a payment backend fulfils: event slots that listeners assign, and calls keyed by
 * the game's product names, which the shown implementations map to store IDs through getID.
 */
using System;

namespace HyperionApi
{
	// What PaymentApi forwards to the platform's payment implementation.
	public interface IPayment
	{
		/// <summary>
		/// The plain events carry a product ID or a message; the Once variants take no argument.
		/// </summary>
		Action listenerPurchaseCompleteAwaitingVerification { get; set; }
		Action<string> OnBillingNotSupported { get; set; }
		Action OnBillingSupported { get; set; }
		Action OnCacheProducts { get; set; }
		Action<string> OnCacheProductsFailed { get; set; }
		Action<string> OnConsumePurchaseFailed { get; set; }
		Action<string> OnConsumePurchaseSucceeded { get; set; }
		Action<string> OnPurchaseFailedEvent { get; set; }
		Action<string> OnPurchaseSucceededEvent { get; set; }
		/// <summary>
		/// PaymentEvents clears each Once slot after firing it, so assigning one listens for a
		/// single occurrence.
		/// </summary>
		Action OnCacheProductsOnce { get; set; }
		Action OnCacheProductsFailedOnce { get; set; }
		Action OnBillingSupportedOnce { get; set; }
		Action OnBillingNotSupportedOnce { get; set; }
		Action OnPurchaseSucceededEventOnce { get; set; }
		Action OnPurchaseFailedEventOnce { get; set; }
		Action OnConsumePurchaseSucceededOnce { get; set; }
		Action OnConsumePurchaseFailedOnce { get; set; }

		/// <summary>
		/// Both shown implementations return true here whether or not products are cached yet;
		/// completion arrives through OnCacheProducts.
		/// </summary>
		bool cacheProducts();
		bool consumeProduct(string productName);
		string getCurrencyCode(string productName);
		string getDescription(string productName);
		string getID(string productName);
		string getPrice(string productName);
		string getTitle(string productName);
		void initialize();
		bool isPurchased(string productName);
		void purchaseProduct(string productName);
		string[] getPurchasedPackageNames();
		void iosRestoreTransactions();
	}
}
