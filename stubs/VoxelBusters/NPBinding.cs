// Stand-in for VoxelBusters Native Plugins' UI (NPBinding.UI): an alert is logged and answers at once with
// its first button (or the button AlertAnswerIndex names); a toast is logged.
using System;
using UnityEngine;

namespace VoxelBusters.NativePlugins
{
    public enum eToastMessageLength { SHORT, LONG }

    public static class NPBinding
    {
        public static UI UI { get; } = new UI();
    }

    public class UI
    {
        // Index of the button that alerts answer with; a start program may change it.
        public static int AlertAnswerIndex = 0;

        public void ShowAlertDialogWithMultipleButtons(string title, string message, string[] buttons, Action<string> onCompletion)
        {
            string pressed = buttons[AlertAnswerIndex];
            Debug.Log("Alert: " + title + " / " + message + " -> " + pressed);
            onCompletion(pressed);
        }

        public void ShowToast(string message, eToastMessageLength length)
        {
            Debug.Log("Toast (" + length + "): " + message);
        }
    }
}
