// Stand-in for in-app billing (GarnodorTools.IAB): every purchase answers unpaid unless a test sets testPurchaseSucceeds.
using System;
using UnityEngine;

namespace GarnodorTools
{
    public static class IAB
    {
        // Only tests set this; the game and the example never do.
        public static bool testPurchaseSucceeds = false;

        public static void purchaseProduct(string productId, string productType, Action<bool, string> callback)
        {
            bool success = testPurchaseSucceeds;
            Debug.Log("IAB: purchase " + productId + " (" + productType + "): " + (success ? "paid" : "not paid"));
            callback(success, success ? string.Empty : "Billing is not available.");
        }

        public static string getPrice(string productId)
        {
            return "";
        }
    }
}
