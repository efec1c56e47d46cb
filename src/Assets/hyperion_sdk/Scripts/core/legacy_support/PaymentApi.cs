/*
 * Exposes in-app purchases through one facade that forwards every call and event to a backend
 * chosen at construction: Prime31Payment on Android and iPhone, DummyPayment elsewhere. The event
 * properties hold no state of their own; reading, assigning or += on them goes straight to the
 * active backend, so active must be set before any of them is touched. The constructor ties
 * product caching to billing support and to each successful purchase. It then bridges the newer
 * events to older parameterless listener fields. The deprecated methods translate platform package
 * IDs to configured universal names, check reachability and report through Hyperion.Notify.
 */
using UnityEngine;
using System;
using HyperionApi.Configuration;
using HyperionApi.Payment;

namespace HyperionApi
{
	public class PaymentApi : IPayment
	{
		#region Models
		public enum PaymentImplementation
		{
			Dummy,
			Prime31
		
		}
		#endregion
		#region Variables
		/// <summary>
		/// The backend that every IPayment call and event property delegates to; it stays null
		/// until activate succeeds.
		/// </summary>
		public IPayment active;
		/// <summary>
		/// Older listener fields, invoked by the bridges in initializeDeprecatedListeners; each is
		/// read when its event fires, so assigning it at any time after construction works.
		/// </summary>
		public Action listenerPurchaseSucceded;
		
		public Action listenerBillingSupported;
		
		public Action listenerBillingNotSupported;
		
		/// <summary>
		/// Receives the platform IDs of purchased packages each time the backend reports cached
		/// products.
		/// </summary>
		public Action<string[]> QueryInventorySucceeded;
		
		public Action listenerQueryInventoryFailed;
		
		public Action listenerPurchaseFailed;

		public Action listenerConsumePurchaseSucceeded;

		public Action listenerConsumePurchaseFailed;

		//YES - DEPRECATED
		public Action listenerPurchaseCompleteAwaitingVerification 	
		{ 
			// Like every event property below, this has no backing field: += reads the backend's
			// delegate, combines it and writes the result back to the backend.
			get { return active.listenerPurchaseCompleteAwaitingVerification; } 
			set { active.listenerPurchaseCompleteAwaitingVerification = value; }
		}
		
		// POTONTIALI DEPRECATE
		public Action<string> OnBillingNotSupported 				
		{ 
			get { return active.OnBillingNotSupported; } 
			set { active.OnBillingNotSupported = value; }
		}
		
		//YES - DEPRECATED
		public Action OnBillingSupported 							
		{ 
			get { return active.OnBillingSupported; } 
			set { active.OnBillingSupported = value; }
		}
		
		//YES - DEPRECATED
		public Action OnCacheProducts 								
		{ 
			get { return active.OnCacheProducts; } 
			set { active.OnCacheProducts = value; }
		}
		
		//YES - DEPRECATED
		public Action<string> OnCacheProductsFailed 				
		{ 
			get { return active.OnCacheProductsFailed; } 
			set { active.OnCacheProductsFailed = value; }
		}
		
		public Action<string> OnConsumePurchaseFailed
		{
			get { return active.OnConsumePurchaseFailed; }
			set { active.OnConsumePurchaseFailed = value; }
		}
		
		public Action<string> OnConsumePurchaseSucceeded
		{ 
			get { return active.OnConsumePurchaseSucceeded; }
			set { active.OnConsumePurchaseSucceeded = value; }
		}
		
		//YES - DEPRECATED
		public Action<string> OnPurchaseFailedEvent 				
		{ 
			get { return active.OnPurchaseFailedEvent; } 
			set { active.OnPurchaseFailedEvent = value; }
		}

		public Action<string> OnPurchaseSucceededEvent
		{ 
			get { return active.OnPurchaseSucceededEvent; } 
			set { active.OnPurchaseSucceededEvent = value; }
		}

		public Action OnCacheProductsOnce
		{ 
			get { return active.OnCacheProductsOnce; } 
			set { active.OnCacheProductsOnce = value; }
		}
		public Action OnCacheProductsFailedOnce
		{ 
			get { return active.OnCacheProductsFailedOnce; } 
			set { active.OnCacheProductsFailedOnce = value; }
		}

		//YES - DEPRECATED
		public Action OnBillingSupportedOnce 						
		{ 
			get { return active.OnBillingSupportedOnce; } 
			set { active.OnBillingSupportedOnce = value; }
		}
		
		//YES - DEPRECATED
		public Action OnBillingNotSupportedOnce
		{ 
			get { return active.OnBillingNotSupportedOnce; } 
			set { active.OnBillingNotSupportedOnce = value; }
		}
		
		public Action OnPurchaseSucceededEventOnce
		{ 
			get { return active.OnPurchaseSucceededEventOnce; } 
			set { active.OnPurchaseSucceededEventOnce = value; }
		}

		//YES - DEPRECATED
		public Action OnPurchaseFailedEventOnce
		{ 
			get { return active.OnPurchaseFailedEventOnce; } 
			set { active.OnPurchaseFailedEventOnce = value; }
		}
		
		public Action OnConsumePurchaseSucceededOnce
		{ 
			get { return active.OnConsumePurchaseSucceededOnce; } 
			set { active.OnConsumePurchaseSucceededOnce = value; }
		}
		
		public Action OnConsumePurchaseFailedOnce
		{ 
			get { return active.OnConsumePurchaseFailedOnce; } 
			set { active.OnConsumePurchaseFailedOnce = value; }
		}
		#endregion
		#region Events
		#endregion
		#region Lifecycle
		public PaymentApi()
		{
			// The platform check picks the backend, and initialize runs on it before any listener
			// is attached.
			if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
			{
				activate(PaymentImplementation.Prime31);
			}
			else
			{
				activate(PaymentImplementation.Dummy);
			}
			
			active.initialize();

			//Iphone store vec kesira eksterno, ne moramo to raditi po zahtevu
			if (Application.platform != RuntimePlatform.IPhonePlayer)
			{
				// Off iPhone, products are cached only once the backend reports billing support;
				// on iPhone caching starts right away.
				OnBillingSupportedOnce +=
				() =>
				{
					cacheProducts();
				};
			}
			else
			{
				cacheProducts();
			}

			// Triggers cacheProducts again after every successful purchase, whatever the product
			// ID.
			OnPurchaseSucceededEvent += ( string productID ) =>
			{
				cacheProducts();
			};

			// Must run after active is set, since each += inside goes through the backend's
			// delegates.
			initializeDeprecatedListeners();
		}

		public void activate(PaymentImplementation implementation)
		{
			// An unknown value only logs fatally and leaves active unchanged.
			if (implementation.Equals(PaymentImplementation.Prime31))
			{
				DebugApi.LogTrace("Payment: use Prime31");
				this.active = new Prime31Payment();
			}
			else if(implementation.Equals(PaymentImplementation.Dummy))
			{
				DebugApi.LogTrace("Payment: use Dummy");
				this.active = new DummyPayment();
			}
			else
			{
				DebugApi.LogFatal("PaymentApi: Cannot activate. Unknown implementation");
			}
		}
		#endregion
		#region IPayment
		/// <summary>
		/// The IPayment members below forward straight to active without checks, so they throw
		/// NullReferenceException if no backend is active.
		/// </summary>
		public bool cacheProducts()
		{
			return this.active.cacheProducts();
		}

		public bool consumeProduct(string productName)
		{
			return this.active.consumeProduct(productName);
		}

		public string getCurrencyCode(string productName)
		{
			return this.active.getCurrencyCode(productName);
		}

		public string getDescription(string productName)
		{
			return this.active.getDescription(productName);
		}

		public string getID(string productName)
		{
			return this.active.getID(productName);
		}

		public string getPrice(string productName)
		{
			return this.active.getPrice(productName);
		}

		public string getTitle(string productName)
		{
			return this.active.getTitle(productName);
		}

		public void initialize()
		{
			this.active.initialize();
		}


		
		public bool isPurchased(string productName)
		{
			return this.active.isPurchased(productName);
		}
		
		public void purchaseProduct(string productName)
		{
			this.active.purchaseProduct(productName);
		}
		public string[] getPurchasedPackageNames()
		{
			return this.active.getPurchasedPackageNames();
		}
		public void iosRestoreTransactions()
		{
			this.active.iosRestoreTransactions();
		}
		#endregion

		#region deprecated

		private void initializeDeprecatedListeners()
		{
			// Each bridge returns early while its legacy field is null, so nothing is logged for
			// unused listeners. Otherwise it logs a deprecation warning and calls the
			// parameterless field, dropping the string argument.
			Action<string> OnPurchaseSucceededEventListenerPurchaseSuceededDeprecated = 
			( string id ) =>
			{
				if (listenerPurchaseSucceded == null) return;
				DebugApi.LogWarning("Payment: Deprecated event: listenerPurchaseSucceded");
				listenerPurchaseSucceded();
			};
			//EventHandler
			Action<string> OnBillingNotSupportedListenerBillingNotSupportedDeprecated = 
			( string msg ) =>
			{
				if (listenerBillingNotSupported == null) return;
				DebugApi.LogWarning("Payment: Deprecated event: listenerBillingNotSupported");
				listenerBillingNotSupported();
			};
			
			Action OnCacheProductsQueryInventorySucceededDeprecated = 
			() =>
			{
				if (QueryInventorySucceeded == null) return;
				DebugApi.LogWarning("Payment: Deprecated event: QueryInventorySucceeded");


				// Purchased universal names are mapped back to platform IDs for the legacy
				// callback.
				var packageNames = getPurchasedPackageNames();
				if(packageNames == null)
				{
					// products list is null? Come on...
					DebugApi.LogFatal("PaymentApi:GetPurchased:cb-cachedFinish: names not cached.");
				}
				else
				{
					// The array keeps the input length while names without a configured ID are
					// skipped, so skipped entries leave null slots at the end. For example, three
					// names with one unmapped yield two IDs followed by one null.
					string[] ret = new string[packageNames.Length];
					int ret_i=0;
					foreach(string packageName in packageNames)
					{
						var currPackageId = HyperionSDK.Configuration.Payment.InnAppProductPlatformID(packageName);
						if(string.IsNullOrEmpty(currPackageId))
						{
							DebugApi.LogFatal("PaymentApi:GetPurchased:cb-cachedFinish: Cannot find package for name. Check configuration.");
						}
						else
						{
							ret[ret_i++]=currPackageId;
						}
					}
					QueryInventorySucceeded(ret);
				}
			};
			
			Action<string> OnCacheProductsFailedListenerQueryInventoryFailedDeprecated =
			( string msg ) =>
			{
				if (listenerQueryInventoryFailed == null) return;
				DebugApi.LogWarning("Payment: Deprecated event: listenerQueryInventoryFailed");
				listenerQueryInventoryFailed();
			};
			
			Action<string> OnPurchaseFailedEventListenerPurchaseFailedDeprecated = 
			( string msg ) =>
			{
				if (listenerPurchaseFailed == null) return;
				DebugApi.LogWarning("Payment: Deprecated event: listenerPurchaseFailed");
				listenerPurchaseFailed();
			};
			
			Action<string> OnConsumePurchaseSucceededlistenerConsumePurchaseSucceededDeprecated = 
			( string msg ) =>
			{
				if (listenerConsumePurchaseSucceeded == null) return;
				DebugApi.LogWarning("Payment: Deprecated event: listenerConsumePurchaseSucceeded");
				listenerConsumePurchaseSucceeded();
			};
			
			Action<string> OnConsumePurchaseFailedlistenerConsumePurchaseFailedDeprecated = 
			( string msg ) =>
			{
				if (listenerConsumePurchaseFailed == null) return;
				DebugApi.LogWarning("Payment: Deprecated event: listenerConsumePurchaseFailed");
				listenerConsumePurchaseFailed();
			};
			

			// Attaches the bridges; OnBillingSupported uses an inline bridge that logs no warning.
			OnPurchaseSucceededEvent += OnPurchaseSucceededEventListenerPurchaseSuceededDeprecated;
			OnBillingSupported += () => { if (listenerBillingSupported != null) listenerBillingSupported(); };
			OnBillingNotSupported += OnBillingNotSupportedListenerBillingNotSupportedDeprecated;
			OnCacheProducts += OnCacheProductsQueryInventorySucceededDeprecated;
			OnCacheProductsFailed += OnCacheProductsFailedListenerQueryInventoryFailedDeprecated;
			OnPurchaseFailedEvent += OnPurchaseFailedEventListenerPurchaseFailedDeprecated;
			OnConsumePurchaseSucceeded += OnConsumePurchaseSucceededlistenerConsumePurchaseSucceededDeprecated;
			OnConsumePurchaseFailed += OnConsumePurchaseFailedlistenerConsumePurchaseFailedDeprecated;

		}

		public void PurchaseProduct(string packageId)
		{
			DebugApi.LogWarning("Payment: Deprecated method: PurchaseProduct");
			
			// The legacy argument is a platform package ID, which is turned into the configured
			// universal name the backend expects. A null mapping logs fatally and nothing is
			// purchased.
			var innAppProductUniversalId = HyperionSDK.Configuration.Payment.universalName(packageId);
			if (innAppProductUniversalId != null)
			{
				active.purchaseProduct(innAppProductUniversalId);
			}
			else
			{
				DebugApi.LogFatal("Payment: Define product in Hyperion editor in tab Billing.");
			}
		}
		public void ConsumeProduct(string sku)
		{
			DebugApi.LogWarning("Payment: Deprecated method: ConsumeProduct");

			// With no network it notifies Hyperion.Notify and returns before any configuration
			// lookup.
			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				Hyperion.Notify.NoInternet();
				return;
			}
			
			var innAppProductUniversalId = HyperionSDK.Configuration.Payment.universalName(sku);
			if (innAppProductUniversalId != null)
			{
				active.consumeProduct(innAppProductUniversalId);
			}
			else
			{
				DebugApi.LogFatal("Payment: Define product in Hyperion editor in tab Billing.");
			}
		}
		public void ConsumeProducts (string[] skus)
		{
			DebugApi.LogWarning("Payment: Deprecated method: ConsumeProducts");
			
			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				Hyperion.Notify.NoInternet();
				return;
			}
			
			throw new NotImplementedException("Hyperion:Payment: Consume multiple items not implmented");
		}
		public void GetInventory (string[] skus)
		{
			DebugApi.LogWarning("Payment: Deprecated method: GetInventory");

			throw new Exception("Ova funkcija je radila samo sa test podacima recite mi ako ste je koristili da je namestim ali ce biti deprecated.");
		}
		public void GetPurchased (Action<string[]> itemsCB)
		{
			DebugApi.LogWarning("Payment: Deprecated method: GetPurchased");

			throw new Exception("Ova funkcija je radila samo sa test podacima recite mi ako ste je koristili da je namestim ali ce biti deprecated.");
		}
		public void IsPurchased (string productID, Action<bool> callback)
		{
			DebugApi.LogWarning("Payment: Deprecated method: IsPurchased");
			
			// Returns without invoking callback when offline, so callers get no answer in that
			// case.
			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				Hyperion.Notify.NoInternet();
				return;
			}


			var packageUniversalId = HyperionSDK.Configuration.Payment.universalName(productID);
			// An unmapped ID answers false immediately.
			if(string.IsNullOrEmpty(packageUniversalId))
			{
				DebugApi.LogFatal("Payment:IsPurchased: Cannot find universal name for package id: " + productID + ". Check configuration");
				callback(false);
				return;
			}

			// A positive answer from the backend's current data is returned synchronously. A
			// negative one is not final, and the check is repeated after products are next cached.
			if(isPurchased(packageUniversalId))
			{
				callback(true);
				return;
			}

			//Callback which will wait until products are cached if cached products is not possible, wait for them to be chached
			Action OnCacheProductsIsPurchased = 
			() =>
			{
				// Maps each purchased universal name to its platform ID and answers true on the
				// first match with productID, else false after the loop. Unmapped names are logged
				// and skipped.
				var packageNames = getPurchasedPackageNames();
				if(packageNames == null)
				{
					DebugApi.LogFatal("PaymentApi:GetPurchased:cb-cachedFinish: names not cached.");
				}
				else
				{
					string[] ret = new string[packageNames.Length];
					foreach(string packageName in packageNames)
					{

						var currPackageId = HyperionSDK.Configuration.Payment.InnAppProductPlatformID(packageName);
						if(string.IsNullOrEmpty(currPackageId))
						{
							DebugApi.LogFatal("PaymentApi:GetPurchased:cb-cachedFinish: Cannot find package for name. Check configuration.");
						}
						else if(currPackageId.Equals(productID))
						{
							callback(true);
							return;
						}
					}
					callback(false);
				}
			};

			// Registered on the once-variant event, so the answer waits for the next product
			// cache.
			OnCacheProductsOnce += OnCacheProductsIsPurchased;
		}
		#endregion
	}
}
