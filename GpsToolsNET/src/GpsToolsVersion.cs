/*
 * Reads the GpsLibCE version numbers once, in the constructor, and then serves them from fields.
 * The constructor creates a native version object and turns any failure into the install-message
 * exception. It then has the library write the four numbers straight into the fields by ref, and
 * only after that fetches the error handle. Dispose deletes the native object, and the four int
 * properties then throw ObjectDisposedException. The static property creates one shared instance
 * on first read and hands out that same instance afterwards.
 */
using System;
using System.Runtime.InteropServices;

namespace GpsToolsNET
{
	/// <summary>
	/// Summary description for GpsToolsVersion.
	/// </summary>
    public class GpsToolsVersion
    {
        internal int m_handle;
        private Error m_error;

        private bool m_disposed = false;
        /// <summary>
        /// Filled once in the constructor. The properties return these cached values and never call
        /// the native library again.
        /// </summary>
        private int m_major = 0;
        private int m_minor = 0;
        private int m_revision = 0;
        private int m_build = 0;

        #region DLLImports
        [DllImport("GpsLibCE")]
        private static extern int   Version_New();
        [DllImport("GpsLibCE")]
        private static extern void  Version_Delete(int handle);
        [DllImport("GpsLibCE")]
        private static extern int   Version_GetErrHandle(int handle);
        [DllImport("GpsLibCE")]
        private static extern void  Version_GetVersion(int handle, ref int major, ref int minor, ref int revision, ref int build);
        #endregion DLLImports

        // Singleton
        private static GpsToolsVersion m_pGpsToolsVersion = null;

		// Methods /////////////////////////////
        public GpsToolsVersion()
        {
            try
            {
                m_handle = Version_New();
            }
            catch (Exception)
            {
                // The finalizer is suppressed so Dispose(false) never calls Version_Delete for an
                // object whose handle was never created.
                GC.SuppressFinalize(this);
                throw new Exception("GpsLibCE.dll is missing! Visit privitix.com/gpstools for instructions on how to install it.");
            }
            // The fields start at 0, so any number the native call does not write reads as 0.
            m_major = m_minor = m_revision = m_build = 0;
            // The four fields are passed by ref, so the native call writes straight into them.
            Version_GetVersion(m_handle, ref m_major, ref m_minor, ref m_revision, ref m_build);
            m_error = new Error(Version_GetErrHandle(m_handle));
        }

        ~GpsToolsVersion()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Protected but not virtual, unlike the other wrappers; a derived class cannot extend it.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_error = null;
                }

                // Deletes the native version object. The cached numbers stay in the fields.
                Version_Delete(m_handle);
                m_handle = 0;
            }

            m_disposed = true;
        }

        private void m_check_disposed()
        {
            if (m_disposed)
            {
                throw new ObjectDisposedException("GpsToolsVersion");
            }
        }

        public int MajorVersion
        {
            get
            {
                m_check_disposed();
                return m_major;
            }
        }

        public int MinorVersion
        {
            get
            {
                m_check_disposed();
                return m_minor;
            }
        }

        public int Revision
        {
            get
            {
                m_check_disposed();
                return m_revision;
            }
        }

        public int Build
        {
            get
            {
                m_check_disposed();
                return m_build;
            }
        }

        public Version GetVersion()
        {
            // The System.Version constructor order is major, minor, build, revision, so Build
            // becomes Version.Build. Major 2, minor 1, revision 3 and build 40 give 2.1.40.3.
            return new Version(m_major, m_minor, m_build, m_revision);
        }

        // Singleton
        public static GpsToolsVersion GetGpsToolsVersion
        {
            get
            {
                // Created on the first read and shared after that; this property never disposes
                // it.
                if (m_pGpsToolsVersion == null)
                {
                    // The first read pays for the native calls. Every later read returns this same
                    // object.
                    m_pGpsToolsVersion = new GpsToolsVersion();
                }

                return m_pGpsToolsVersion;
            }
        }

		// Internal stuff
        private void m_check_err()
        {
            m_error.m_check_err();
        }
    }
}
