/*
 * Holds the listener slots for every payment event and gives implementations one protected method
 * per event to fire them. Each method calls the persistent listener with its argument, then takes
 * the matching Once listener, empties its slot and calls it without arguments. A Once listener
 * therefore runs at most once per assignment.
 */
using System;

namespace HyperionApi.Payment
{
	// The events of a payment implementation: each fires its listeners, then its once-listeners, which it forgets.
	public abstract class PaymentEvents
	{
		public Action listenerPurchaseCompleteAwaitingVerification { get; set; }
		public Action<string> OnBillingNotSupported { get; set; }
		public Action OnBillingSupported { get; set; }
		public Action OnCacheProducts { get; set; }
		public Action<string> OnCacheProductsFailed { get; set; }
		public Action<string> OnConsumePurchaseFailed { get; set; }
		public Action<string> OnConsumePurchaseSucceeded { get; set; }
		public Action<string> OnPurchaseFailedEvent { get; set; }
		public Action<string> OnPurchaseSucceededEvent { get; set; }
		public Action OnCacheProductsOnce { get; set; }
		public Action OnCacheProductsFailedOnce { get; set; }
		public Action OnBillingSupportedOnce { get; set; }
		public Action OnBillingNotSupportedOnce { get; set; }
		public Action OnPurchaseSucceededEventOnce { get; set; }
		public Action OnPurchaseFailedEventOnce { get; set; }
		public Action OnConsumePurchaseSucceededOnce { get; set; }
		public Action OnConsumePurchaseFailedOnce { get; set; }

		protected void BillingSupported()
		{
			if (OnBillingSupported != null) OnBillingSupported();
			// The slot is emptied before the call, so a Once listener that assigns itself again,
			// or assigns a new one, stays registered for the next event instead of being wiped.
			Action once = OnBillingSupportedOnce;
			OnBillingSupportedOnce = null;
			if (once != null) once();
		}

		protected void BillingNotSupported(string message)
		{
			// The message reaches only the persistent listener; the Once listener gets no
			// argument.
			if (OnBillingNotSupported != null) OnBillingNotSupported(message);
			Action once = OnBillingNotSupportedOnce;
			OnBillingNotSupportedOnce = null;
			if (once != null) once();
		}

		protected void CacheProducts()
		{
			// Assigning a slot replaces any earlier listener; combining delegates with += keeps
			// several.
			if (OnCacheProducts != null) OnCacheProducts();
			Action once = OnCacheProductsOnce;
			OnCacheProductsOnce = null;
			if (once != null) once();
		}

		protected void CacheProductsFailed(string message)
		{
			if (OnCacheProductsFailed != null) OnCacheProductsFailed(message);
			Action once = OnCacheProductsFailedOnce;
			OnCacheProductsFailedOnce = null;
			if (once != null) once();
		}

		/// <summary>
		/// Example: PurchaseSucceeded("x") calls OnPurchaseSucceededEvent("x"), then the current
		/// OnPurchaseSucceededEventOnce, leaving that slot null for later purchases.
		/// </summary>
		protected void PurchaseSucceeded(string productID)
		{
			if (OnPurchaseSucceededEvent != null) OnPurchaseSucceededEvent(productID);
			Action once = OnPurchaseSucceededEventOnce;
			OnPurchaseSucceededEventOnce = null;
			if (once != null) once();
		}

		protected void PurchaseFailed(string message)
		{
			// A persistent listener that throws stops the Once listener from running and leaves
			// its slot set.
			if (OnPurchaseFailedEvent != null) OnPurchaseFailedEvent(message);
			Action once = OnPurchaseFailedEventOnce;
			OnPurchaseFailedEventOnce = null;
			if (once != null) once();
		}

		protected void ConsumeSucceeded(string productID)
		{
			if (OnConsumePurchaseSucceeded != null) OnConsumePurchaseSucceeded(productID);
			Action once = OnConsumePurchaseSucceededOnce;
			OnConsumePurchaseSucceededOnce = null;
			if (once != null) once();
		}

		protected void ConsumeFailed(string message)
		{
			if (OnConsumePurchaseFailed != null) OnConsumePurchaseFailed(message);
			Action once = OnConsumePurchaseFailedOnce;
			OnConsumePurchaseFailedOnce = null;
			if (once != null) once();
		}
	}
}
