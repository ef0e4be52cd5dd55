/*
 * Turns a native BSTR pointer into a managed string and then frees the native memory through
 * oleaut32.
 */
using System;
using System.Runtime.InteropServices;

namespace GpsShapeNET
{
    internal class Tools
    {
        [System.Runtime.InteropServices.DllImport("oleaut32.dll")]
        private static extern int SysFreeString(IntPtr bstr);

        internal Tools()
        {
        }
        //==================================================
        internal static string BstrToString(IntPtr bz)
        {
            // A zero pointer returns null, not an empty string.
            if (bz != IntPtr.Zero)
            {
                // The text is copied before the free, because reading it afterwards would touch
                // released memory.
                string rtnvalue = Marshal.PtrToStringUni(bz);
                if (bz != IntPtr.Zero)
                {
                    // The caller gives up ownership here, so the same pointer must not be passed
                    // in again.
                    SysFreeString(bz);
                }
                return (rtnvalue);
            }
            else
            {
                return null;
            }
        }
    }
    //==================================================    

}
