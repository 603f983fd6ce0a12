// Stand-in for the platform store's billing SDK (Google Play Billing / App Store in-app purchase): nobody pays,
// so every purchase answers unpaid (fails).
using System;
using UnityEngine;

public static class Billing
{
    public static void Purchase(string productId, Action<bool> done)
    {
        Debug.Log("Billing: " + productId + " not paid");
        done(false);
    }

    // Nothing is ever paid for, so a restore or an ownership query finds no products.
    public static string[] Owned() { return new string[0]; }
}
