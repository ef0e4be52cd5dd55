/*
 * Holds a native license object and passes a license key or a gate license (email plus key) to it,
 * throwing when the native error state reports a failure. Setting LicenseKey stores the instance
 * in a static field, so it stays reachable and its finalizer does not delete the native license
 * while the program runs. Cleanup goes through Dispose(bool) or a finalizer that deletes the
 * native object directly when the handle is nonzero.
 */
using System;
using System.Runtime.InteropServices;

namespace GpsToolsNET
{
	/// <summary>
	/// Summary description for License.
	/// </summary>
	
	public class License : IDisposable
	{
        private int m_handle;

        // Singleton
        private static License m_license;

        private Error m_error;

        private bool m_disposed = false;


        #region DLLImports
        [DllImport("GpsLibCE")]
        private static extern int       License_New();
        [DllImport("GpsLibCE")]
        private static extern void      License_Delete(int handle);
        [DllImport("GpsLibCE")]
        private static extern int       License_GetErrHandle(int handle);
        [DllImport("GpsLibCE", CharSet=CharSet.Unicode)]
        private static extern  void     License_SetLicenseKey(int handle, string key);
        [DllImport("GpsLibCE", CharSet = CharSet.Unicode)]
        private static extern void License_SetGateLicense(int handle, string email, string key);
        #endregion DLLImports


        public License()
        {
            try
            {
                m_handle = License_New();
            }
            catch (Exception)
            {
                throw new Exception("GpsLibCE.dll is missing! Visit privitix.com/gpstools for instructions on how to install it.");
            }
            m_error = new Error(License_GetErrHandle(m_handle));
        }

        ~License()
        {
            // If License_New failed in the constructor, the handle is still 0, so no native call
            // is made into a library that could not be loaded. After Dispose, finalization is
            // suppressed, so this does not delete the handle a second time.
            if (m_handle != 0)
            {
                License_Delete(m_handle);
            }
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_error = null;
                }

                License_Delete(m_handle);
                m_handle = 0;
            }

            m_disposed = true;
        }

        private void m_check_disposed()
        {
            if (m_disposed)
            {
                throw new ObjectDisposedException("License");
            }
        }

        // Properties ///////////////
        public string LicenseKey
        {
            set
            {
                m_check_disposed();
                License_SetLicenseKey(m_handle, value);
                // The instance is stored before the error check, so it is kept even when the
                // native side rejects the key and an exception follows.
                m_license = this;
                m_check_err();
            }
        }

        public void GateLicense(string Email, string Key)
        {
            m_check_disposed();
            // Unlike LicenseKey, this does not store the instance in the static field, so it can
            // still be collected and finalized.
            License_SetGateLicense(m_handle, Email, Key);
            m_check_err();
        }

        // private things
        private void m_check_err()
        {
            m_error.m_check_err();
        }

	}
}
