/*
 * Sends mouse-wheel messages to the window under the cursor rather than to the focused control,
 * working as a WinForms message filter that sees messages before they are dispatched. For the
 * history grid reached through P, it moves the vertical scroll bar itself by one SmallChange per
 * message. Other windows receive the message again through SendMessage. Either way the original
 * wheel message is consumed, and every other message passes through unchanged.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace TalreRix.GuiTool.Utils
{
    class MouseWheelDispatcher : IMessageFilter
    {
        #region interop stuff

        [StructLayout(LayoutKind.Sequential)]
        struct POINT { public int x; public int y; }

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = false)]
        static extern IntPtr WindowFromPoint(POINT point);

        private const uint WM_MOUSEWHEEL = 0x0000020A;
        private const int WM_HSCROLL = 0x0114;
        private const int WM_VSCROLL = 0x0115;

        #endregion

        readonly MainForm P;

        public MouseWheelDispatcher(MainForm p)
        {
            P = p;
        }

        short LoWord32(int param)
        {
            return (short)(param & 0xFFFF);
        }

        short HiWord32(int param)
        {
            return (short)((param & 0xFFFF0000u) >> 16);
        }

        short HiWord64(long param)
        {
            return (short)(((ulong)param & 0xFFFF0000ul) >> 16);
        }


        #region IMessageFilter Members

        public bool PreFilterMessage(ref Message m)
        {
            if (m.Msg == WM_MOUSEWHEEL)
            {
                POINT point = new POINT();
                // The screen coordinates sit in the low and high words of LParam and are signed,
                // because monitors left of or above the primary one give negative values; for
                // example, 0xFFF60064 gives x = 100 and y = −10.
                point.x = unchecked((short)((long)m.LParam & 0xFFFF));
                point.y = unchecked((short)(((long)m.LParam & 0xFFFF0000) >> 0x10));

                try
                {
                    // Retargets the message to whichever window lies under the pointer.
                    m.HWnd = WindowFromPoint(point);
                }
                catch (EntryPointNotFoundException)
                {
                    // No user32 (Mono on Linux): the wheel stays with the focused control.
                    return false;
                }

                if (m.HWnd == P.MA.PM.HistoryControl.historyGrid.Handle)
                {
                    short d;
                    // WParam is 32 or 64 bits wide depending on the process. The wheel delta is
                    // the signed high word of its low 32 bits, so 0xFF880000 reads as −120.
                    if (IntPtr.Size == 4)
                    {
                        d = HiWord32((int)m.WParam);
                    }
                    else
                    {
                        d = HiWord64((long)m.WParam);
                    }

                    int value;
                    int change = P.MA.PM.HistoryControl.historyGrid.VScrollBar.SmallChange;
                    // A negative delta means the wheel turned toward the user, so the grid scrolls
                    // down. The new value is clamped to the scroll bar's Minimum and Maximum.
                    if (d < 0)
                    {
                        value = Math.Min(
                            P.MA.PM.HistoryControl.historyGrid.VScrollBar.Value + change,
                            P.MA.PM.HistoryControl.historyGrid.VScrollBar.Maximum);
                    }
                    else
                    {
                        value = Math.Max(
                            P.MA.PM.HistoryControl.historyGrid.VScrollBar.Value - change,
                            P.MA.PM.HistoryControl.historyGrid.VScrollBar.Minimum);
                    }

                    P.MA.PM.HistoryControl.historyGrid.VScrollBar.Value = value;

                    return true;
                }
                else
                {
                    // Returning true after SendMessage stops the focused control from also
                    // receiving the same wheel message.
                    WinAPI.SendMessage(m.HWnd, m.Msg, m.WParam, m.LParam);
                    return true;
                }
                
            }
            return false;
        }

        #endregion
    }
}
