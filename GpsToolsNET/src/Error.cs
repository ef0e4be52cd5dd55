/*
 * Turns the error state of a native object into managed exceptions. Each wrapper builds one from
 * its object's error handle and calls m_check_err after every native call. A nonzero error number
 * raises an Exception whose message joins the number and the native description, for example "[5]
 * text".
 */
using System;
using System.Runtime.InteropServices;

namespace GpsToolsNET
{
	/// <summary>
	/// Summary description for Error.
	/// </summary>
    class Error
    {
        private int m_error_handle;

        // DLLImports
        [DllImport("GpsLibCE")]
        private static extern short  Error_ErrNum(int handle);
        [DllImport("GpsLibCE")]
        private static extern short  Error_ErrDesc(int handle, ref IntPtr msg);
        // msg is BSTR
        [DllImport("oleaut32.dll")]
        private static extern int SysFreeString(IntPtr bstr);

		// Methods /////////////////////////////

		internal Error(int handle)
		{
            m_error_handle = handle;
        }
		
		
        internal void m_check_err()
        {
            short errno = Error_ErrNum(m_error_handle);
            if (errno != 0)
            {
                IntPtr pMsg = new IntPtr(0);
                // The description comes back as a BSTR pointer written into pMsg, which
                // Tools.BstrToString turns into a managed string.
                Error_ErrDesc(m_error_handle, ref pMsg);
                // Convert BSTR to string
                string msg = Tools.BstrToString(pMsg);
                throw new Exception("[" + errno + "] " + msg);
            }
        }
	}
}
