using System;
using System.Runtime.InteropServices;

namespace TalreRix.GuiTool.Utils
{
    /// <summary>
    /// Windows API calls the tool makes directly.
    /// </summary>
    static class WinAPI
    {
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
    }
}
