// Stand-in for in-app billing (GarnodorTools.IAB): no store here, so every purchase answers unpaid and no price is known.
using System;
using UnityEngine;

namespace GarnodorTools
{
    public static class IAB
    {
        public static void purchaseProduct(string productId, string productType, Action<bool, string> callback)
        {
            Debug.Log("IAB: purchase " + productId + " (" + productType + "): not paid");
            callback(false, "Billing is not available.");
        }

        // The store's price query: no store here, so it answers at once with no prices.
        public static void queryPrices(Action callback)
        {
            Debug.Log("IAB: price query answered, no prices");
            callback();
        }

        public static string getPrice(string productId)
        {
            return "";
        }
    }
}
