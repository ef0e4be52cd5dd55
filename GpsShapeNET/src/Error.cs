/*
 * Turns the error state of a GpsLibCE object into a managed exception. Each wrapper builds one
 * from its error handle and calls m_check_err after every native call.
 */
using System;
using System.Runtime.InteropServices;

namespace GpsShapeNET
{
    internal class Error
    {
        private int m_error_handle;
        [DllImport("GpsLibCE")]
        private static extern short Error_ErrNum(int handle);
        [DllImport("GpsLibCE")]
        private static extern short Error_ErrDesc(int handle, ref IntPtr msg);
        [DllImport("oleaut32.dll")]
        private static extern int SysFreeString(IntPtr bstr);

        internal Error(int handle)
        {
            m_error_handle = handle;
        }

        internal void m_check_err()
        {
            short errNum = Error_ErrNum(m_error_handle);
            if (errNum != 0)
            {
                IntPtr bstr = new IntPtr(0);
                Error_ErrDesc(m_error_handle, ref bstr);
                var errDesc = Tools.BstrToString(bstr);

                // For example, error number 7 with description "bad index" gives the message "[7]
                // bad index".
                throw (new Exception("[" + errNum.ToString() + "] " + errDesc));
            }
        }
    }
}
