using HyperionApi;
using UnityEngine;

namespace HyperionSDK.Configuration{
    /// <summary>
    /// inAppProducts is read as a flat list of triples: product name, Android ID, App Store ID.
    /// Index arithmetic below relies on that order.
    /// </summary>
    public static class Payment{
        /// <summary>
        /// Gets a universal product name for module display world. Used to get an universal product name from 'per store' product barcode.
        /// </summary>
        /// <returns>The the universal name.</returns>
        /// <param name="productPackage">Product package, product id.</param>
        public static string universalName(string productPackage){
            if (HConfiguration.Instance == null){
                return null;
            }
            if(Application.platform == RuntimePlatform.IPhonePlayer){
                return getConfigInnAppProductsNameFromAppStoreID(productPackage);
            }
            return getConfigInnAppProductsNameFromAndroidID(productPackage);
        }

        /// <summary>
        /// Converts an inn app product name from app configuration to the product ID of the current platform's store.
        /// </summary>
        /// <returns>The store product ID, or null if the product is not configured</returns>
        public static string InnAppProductPlatformID(string productName){
            // The search matches any slot, not only name slots. A product name equal to some store
            // ID gives a wrong offset.
            int configStoreProductIndex = getConfigInnAppProductsItemIndex(productName);
            if (configStoreProductIndex == -1){
                DebugApi.LogWarning("Product: " + productName + " not configured");
                return null;
            }

            if (Application.platform == RuntimePlatform.IPhonePlayer){
                DebugApi.LogTrace("Find unique id from product name: " + productName + " -> " + HConfiguration.Instance.inAppProducts[configStoreProductIndex + 2]);
                return HConfiguration.Instance.inAppProducts[configStoreProductIndex + 2];
            }
            DebugApi.LogTrace("Find unique id from product name: " + productName + " -> " + HConfiguration.Instance.inAppProducts[configStoreProductIndex + 1]);
            return HConfiguration.Instance.inAppProducts[configStoreProductIndex + 1];
        }

        /// <summary>
        /// Gets the inn app product platform identifier list, used by android vending ItemsType to get all additional info per item for all platforms
        /// </summary>
        /// <returns>The inn app product platform identifier list.</returns>
        public static string[] InnAppProductPlatformIDsList(){
            if (HConfiguration.Instance == null){
                return null;
            }
            if (HConfiguration.Instance.inAppProducts == null ||
                HConfiguration.Instance.inAppProducts.Length == 0){
                DebugApi.LogError("Payment:getInnAppProductsListIDs: InnAppProducts not configured");
                return new string[0];
            }

            // The length must be a multiple of 3. With 9 entries, off-iPhone reads indices 1, 4
            // and 7 into 3 slots.
            string[] list = new string[HConfiguration.Instance.inAppProducts.Length / 3];

            int i = 0;
            if (Application.platform == RuntimePlatform.IPhonePlayer){
                i = 2;
            }else{
                i = 1;
            }
            int list_i = 0;
            while (i < HConfiguration.Instance.inAppProducts.Length){
                list[list_i++] = HConfiguration.Instance.inAppProducts[i];
                i += 3;
            }
            return list;
        }

        /// <summary>
        /// Gets a product id from ID ModuleSpecificPaymentItem('s).
        /// </summary>
        /// <returns>The config innter application items name from ID product.</returns>
        /// <param name="productPackageID">Product package ID.</param>
        public static string getConfigInnAppProductsNameFromAndroidID(string productPackageID){
            int idItemIndex = getConfigInnAppProductsItemIndex(productPackageID);

            // Assumes the hit is an Android ID slot. For the first triple, ID at index 1 gives the
            // name at index 0.
            if (idItemIndex != -1){
                idItemIndex--; // go to name index
                return HConfiguration.Instance.inAppProducts[idItemIndex];
            }
            return null;
        }

        public static string getConfigInnAppProductsNameFromAppStoreID(string productPackageID){
            int idItemIndex = getConfigInnAppProductsItemIndex(productPackageID);

            if (idItemIndex != -1){
                // Assumes the hit is an App Store ID slot, two past its name.
                idItemIndex -= 2; // go to name index
                return HConfiguration.Instance.inAppProducts[idItemIndex];
            }
            return null;
        }

        /// <summary>
        /// Gets the item index from a list of ID configured items, such as google android vending.test.ID
        /// </summary>
        /// <returns>The config inn app items index.</returns>
        /// <param name="item">Product name or store product ID.</param>
        public static int getConfigInnAppProductsItemIndex(string item){
            if (HConfiguration.Instance == null){
                return -1;
            }
            if (HConfiguration.Instance.inAppProducts == null ||
                HConfiguration.Instance.inAppProducts.Length == 0){
                DebugApi.LogError("Payment:getInnAppProductsListIDs: InnAppProducts not configured");
                return -1;
            }

            for (int i = 0; i < HConfiguration.Instance.inAppProducts.Length; i++){
                if (HConfiguration.Instance.inAppProducts[i] == item){
                    return i;
                }
            }
            return -1;
        }
        

    }// class Payment
}// namespace
