// Stand-in for in-app billing (GarnodorTools.IAB): no store here, so every purchase answers unpaid (only a test may set
// testPurchaseSucceeds) and no price is known.
using System;
using UnityEngine;

namespace GarnodorTools
{
    public static class IAB
    {
        // Set by a test's own call only: no start, setting or command sets it.
        public static bool testPurchaseSucceeds;

        public static void purchaseProduct(string productId, string productType, Action<bool, string> callback)
        {
            Debug.Log("IAB: purchase " + productId + " (" + productType + "): " + (testPurchaseSucceeds ? "paid (test)" : "not paid"));
            callback(testPurchaseSucceeds, testPurchaseSucceeds ? "" : "Billing is not available.");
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
