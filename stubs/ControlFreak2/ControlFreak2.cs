// Stand-in for Control Freak 2 (touch controls): touch buttons are the host's (HeadlessHost.Touch), the
// cursor is the engine's Cursor. Plain stand-in.
using UnityEngine;

namespace ControlFreak2
{
    public static class CF2Input
    {
        /// <summary>True on the frame the host touched the named button.</summary>
        public static bool GetButtonDown(string buttonName) => HeadlessHost.TouchDown(buttonName);
    }

    public static class CFCursor
    {
        public static CursorLockMode lockState { get => Cursor.lockState; set => Cursor.lockState = value; }
    }

    public static class CFDebug
    {
        public static void Log(object message) => Debug.Log(message);
    }
}
