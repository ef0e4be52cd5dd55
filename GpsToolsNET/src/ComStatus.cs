/*
 * Read-only managed view of a native status object whose handle comes from other code through the
 * internal constructor. Each property getter first refuses a disposed object, then calls the
 * native getter, then asks its Error object whether that call failed, and throws before returning
 * the value. Dispose and the finalizer both release the native object through Dispose(bool).
 */
using System;
using System.Runtime.InteropServices;

namespace GpsToolsNET
{
	/// <summary>
	/// Summary description for ComStatus.
	/// </summary>
    public class ComStatus : IDisposable 
    {
        private int     m_handle;
        private Error   m_error;

        #region DLLImports
        [DllImport("GpsLibCE")]
        internal static extern void ComStatus_Delete(int handle);
        [DllImport("GpsLibCE")]
        private static extern int   ComStatus_GetErrHandle(int handle);
        [DllImport("GpsLibCE")]
        private static extern bool  ComStatus_GetValidNmea(int handle);
        [DllImport("GpsLibCE")]
        private static extern short ComStatus_GetComPort(int handle);
        [DllImport("GpsLibCE")]
        private static extern int   ComStatus_GetBaudRate(int handle);
        [DllImport("GpsLibCE")]
        private static extern bool  ComStatus_GetValidFix(int handle);
        #endregion DLLImports

        private bool m_disposed = false;


        internal ComStatus(int handle)
        {
            m_handle = handle;
            m_error = new Error(ComStatus_GetErrHandle(m_handle));
        }

        ~ComStatus()
        {
            Dispose(false);
        }
        
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Called by Dispose with disposing true and by the finalizer with false. Only the managed
        /// Error reference is dropped conditionally; the native delete runs either way. m_disposed
        /// turns a second call into a no-op, so the handle is deleted once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_error = null;
                }

                ComStatus_Delete(m_handle);
                m_handle = 0;
            }

            m_disposed = true;
        }

        private void m_check_disposed()
        {
            if (m_disposed)
            {
                throw new ObjectDisposedException("ComStatus");
            }
        }

		// Properties/////////////////////////////
		public bool     ValidNmea
		{
			get
			{
                m_check_disposed();
                // The error check has to follow the native call, since it reads the error state
                // that call left behind. After Dispose m_error is null, but m_check_disposed
                // throws before that null is reached.
                bool r = ComStatus_GetValidNmea(m_handle);
				m_check_err();
				return r;
			}
		}

		public short    ComPort
		{
			get
			{
                m_check_disposed();
                short r = ComStatus_GetComPort(m_handle);
				m_check_err();
				return r;
			}
		}

		public int      BaudRate
		{
			get
			{
                m_check_disposed();
                int r = ComStatus_GetBaudRate(m_handle);
				m_check_err();
				return r;
			}
		}

		public bool     ValidFix
		{
			get
			{
                m_check_disposed();
                bool r = ComStatus_GetValidFix(m_handle);
				m_check_err();
				return r;
			}
		}

		// Internal stuff

		private void m_check_err()
		{
			m_error.m_check_err();
		}
	}
}
