// Stand-in for the platform store's billing SDK (Google Play Billing / App Store in-app purchase): nobody pays,
// so every purchase answers unpaid (fails). Only a test's own call to AnswerPaid(true) makes it answer paid.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Billing
{
    private static bool _paid;
    private static readonly List<string> _owned = new List<string>();

    // For tests only.
    public static void AnswerPaid(bool paid) { _paid = paid; }

    public static void Purchase(string productId, Action<bool> done)
    {
        Debug.Log("Billing: " + productId + (_paid ? " paid" : " not paid"));
        if (_paid) _owned.Add(productId);
        done(_paid);
    }

    // The products paid for so far, as a restore or an ownership query reports them.
    public static string[] Owned() { return _owned.ToArray(); }
}
