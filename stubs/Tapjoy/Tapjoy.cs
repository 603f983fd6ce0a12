// Stand-in for the Tapjoy SDK's offer wall: no offer server; a placement opens and closes at once with no
// currency earned.
using System;
using UnityEngine;

public static class Tapjoy
{
    public static void ShowPlacement(string placement, Action<int> closedWithBalance)
    {
        Debug.Log("Tapjoy: " + placement + " shown, no offers");
        closedWithBalance(0);
    }
}
