// Stand-in for VoxelBusters Native Plugins' UI (NPBinding.UI): an alert is logged and answers at once with
// its first button; a toast is logged.
using System;
using UnityEngine;

namespace VoxelBusters.NativePlugins
{
    public enum eToastMessageLength { SHORT }

    public static class NPBinding
    {
        public static UI UI { get; } = new UI();
    }

    public class UI
    {
        public void ShowAlertDialogWithMultipleButtons(string title, string message, string[] buttons, Action<string> onCompletion)
        {
            string pressed = buttons[0];
            Debug.Log("Alert: " + title + " / " + message + " -> " + pressed);
            onCompletion(pressed);
        }

        public void ShowToast(string message, eToastMessageLength length)
        {
            Debug.Log("Toast (" + length + "): " + message);
        }
    }
}
