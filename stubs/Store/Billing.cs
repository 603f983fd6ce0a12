// Stand-in for the platform store's billing SDK (Google Play Billing / App Store in-app purchase): nobody pays,
// so every purchase answers unpaid (fails), unless a test's own call has set s_isPaid (nothing else sets it).
using System;
using UnityEngine;

public static class Billing
{
    private static bool s_isPaid;

    public static void Purchase(string productId, Action<bool> done)
    {
        Debug.Log("Billing: " + productId + (s_isPaid ? " paid" : " not paid"));
        done(s_isPaid);
    }

    // A restore or an ownership query finds no products.
    public static string[] Owned() { return new string[0]; }
}
