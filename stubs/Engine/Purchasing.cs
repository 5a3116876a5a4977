// Stand-in for the app store's billing (UnityEngine.Purchasing): every purchase fails as unpaid.
// Only a test's own call to PayFor lets one purchase of that product through.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public static class Store
    {
        static readonly HashSet<string> paid = new HashSet<string>();

        public static void PayFor(string productId) => paid.Add(productId);

        public static void Purchase(string productId, Action<string> onPurchased, Action<string, string> onFailed)
        {
            if (paid.Remove(productId)) onPurchased(productId);
            else onFailed(productId, "unpaid");
        }
    }
}
