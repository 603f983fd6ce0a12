// Stand-in for the native share plugin's Device: nothing is shared; what would be shared is logged.
using UnityEngine;

public static class Device
{
    public static void ShareText(string subject, string text)
    {
        Debug.Log("Share: " + subject + " / " + text);
    }

    public static void ShareCustom(string text)
    {
        Debug.Log("Share: " + text);
    }
}
