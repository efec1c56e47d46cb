// Stand-in for the Prime31 Android plug-ins (Etcetera: share, dialogs, review; Google in-app billing):
// the Etcetera calls print what the device would show or share, one line each. Billing answers next
// frame through its events, like the store; it answers unpaid unless a test's own call set a purchase.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31 {
    public static class EtceteraAndroid {
        public static void resetAskForReview() {
            Debug.Log("EtceteraAndroid: reset the ask-for-review counters");
        }

        public static void askForReviewNow(string title, string message, bool useAmazonAppStore) {
            Debug.Log("EtceteraAndroid: review dialog \"" + title + "\": \"" + message + "\" (" + (useAmazonAppStore ? "Amazon Appstore" : "Google Play") + ")");
        }

        public static void showAlert(string title, string message, string positiveButton) {
            Debug.Log("EtceteraAndroid: alert \"" + title + "\": \"" + message + "\" [" + positiveButton + "]");
        }

        public static void shareImageWithNativeShareIntent(string pathToImage, string chooserText) {
            Debug.Log("EtceteraAndroid: share \"" + chooserText + "\" with image " + pathToImage);
        }

        public static void shareWithNativeShareIntent(string text, string subject, string chooserText, string fullPathToImage) {
            string line = "EtceteraAndroid: share \"" + text + "\"";
            if (!string.IsNullOrEmpty(subject)) line += " subject \"" + subject + "\"";
            if (!string.IsNullOrEmpty(chooserText)) line += " chooser \"" + chooserText + "\"";
            if (!string.IsNullOrEmpty(fullPathToImage)) line += " with image " + fullPathToImage;
            Debug.Log(line);
        }
    }

    public class GoogleSkuInfo {
        public string productId;
        public string title;
        public string description;
        public string price;
        public string priceCurrencyCode;
    }

    public static class GoogleIAB {
        static readonly List<GoogleSkuInfo> catalogue = new List<GoogleSkuInfo>();
        static readonly List<string> paid = new List<string>();
        static readonly List<string> owned = new List<string>();

        public static event Action billingSupportedEvent;
        public static event Action<string> billingNotSupportedEvent;
        public static event Action<List<GoogleSkuInfo>> queryInventorySucceededEvent;
        public static event Action<string> purchaseSucceededEvent;
        public static event Action<string> purchaseFailedEvent;
        public static event Action<string> consumePurchaseSucceededEvent;
        public static event Action<string> consumePurchaseFailedEvent;

        public static void init(string publicKey) {
            if (string.IsNullOrEmpty(publicKey)) {
                EngineHost.Post(() => Raise(billingNotSupportedEvent, "Billing is not supported: no public key"));
            } else {
                EngineHost.Post(() => { Action handler = billingSupportedEvent; if (handler != null) handler(); });
            }
        }

        public static void queryInventory(string[] skus) {
            List<GoogleSkuInfo> found = new List<GoogleSkuInfo>();
            foreach (string sku in skus) {
                foreach (GoogleSkuInfo product in catalogue) {
                    if (product.productId == sku && !found.Contains(product)) found.Add(product);
                }
            }
            EngineHost.Post(() => {
                Action<List<GoogleSkuInfo>> handler = queryInventorySucceededEvent;
                if (handler != null) handler(found);
            });
        }

        public static void purchaseProduct(string sku) {
            if (paid.Remove(sku)) {
                if (!owned.Contains(sku)) owned.Add(sku);
                EngineHost.Post(() => Raise(purchaseSucceededEvent, sku));
            } else {
                EngineHost.Post(() => Raise(purchaseFailedEvent, "Purchase of " + sku + " was not paid"));
            }
        }

        public static void consumeProduct(string sku) {
            if (owned.Remove(sku)) {
                EngineHost.Post(() => Raise(consumePurchaseSucceededEvent, sku));
            } else {
                EngineHost.Post(() => Raise(consumePurchaseFailedEvent, "Cannot consume " + sku + ": it is not owned"));
            }
        }

        // For tests: the store's catalogue and the purchases that get paid.
        public static void AddStoreProduct(GoogleSkuInfo product) {
            catalogue.Add(product);
        }

        public static void SetPurchase(string sku) {
            paid.Add(sku);
        }

        public static void ResetStore() {
            catalogue.Clear();
            paid.Clear();
            owned.Clear();
        }

        static void Raise(Action<string> handler, string value) {
            if (handler != null) handler(value);
        }
    }
}
