/*
 * Receives window messages for an NmeaParser: WndProc passes every message, whatever its number,
 * straight to the parent's OnMessage. WM_GPSTOOLS_EV works out to 0x0400 + 101 = 0x0465.
 */
using Microsoft.WindowsCE.Forms;

namespace GpsToolsNET
{
	/// <summary>
	/// Summary description for CBWin.
	/// </summary>
    class CBWin : MessageWindow
    {
        internal const int WM_USER             = 0x0400;
        internal const int WM_GPSTOOLS_EV      = WM_USER + 101;

        internal NmeaParser Parent;

        internal CBWin(NmeaParser parent)
        {
            Parent = parent;
        }

        protected override void WndProc(ref Message msg)
        {
            Parent.OnMessage(msg);
        }
    }
}
