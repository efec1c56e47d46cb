// Stand-in for the Prime31 Android plug-ins (Etcetera: share, dialogs, review; Google in-app billing):
// the Etcetera calls print what the device would show or share, one line each. Billing answers next
// frame through its events, like the store; it answers unpaid unless a test's own call set a purchase.
// The store's catalogue is read from a file (setting PRIME31_CATALOGUE_FILE, default the one shipped
// beside this file, Prime31/catalogue.tsv in the output folder).
using System;
using System.Collections.Generic;
using System.IO;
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
        static readonly List<GoogleSkuInfo> catalogue = Catalogue();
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

        /// <summary>
        /// Each SetPurchase pays for one purchase of that sku, since Remove takes one entry.
        /// </summary>
        public static void purchaseProduct(string sku) {
            if (paid.Remove(sku)) {
                // A sku already owned and not consumed is sold again here; Google Play refuses
                // such a purchase as already owned.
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

        // One product a line: id, title, description, price and currency code, tab-separated; # begins a comment.
        static List<GoogleSkuInfo> Catalogue() {
            string path = Environment.GetEnvironmentVariable("PRIME31_CATALOGUE_FILE");
            if (string.IsNullOrEmpty(path)) path = Path.Combine(AppContext.BaseDirectory, "Prime31", "catalogue.tsv");
            var products = new List<GoogleSkuInfo>();
            foreach (string line in File.ReadAllLines(path)) {
                if (line.Trim().Length == 0 || line.StartsWith("#")) continue;
                string[] f = line.Split('\t');
                products.Add(new GoogleSkuInfo { productId = f[0], title = f[1], description = f[2], price = f[3], priceCurrencyCode = f[4] });
            }
            return products;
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
