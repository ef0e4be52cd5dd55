/*
 * Managed wrapper over a native datum object: seven double parameters, a scale factor and a
 * read-only transformable flag, each read or written through the native library by handle. An
 * instance either creates its own native object (public constructor) or wraps a handle another
 * object gave out (internal constructor, used by CustomGrid). Every property accessor runs the
 * same three steps: refuse if disposed, make the native call, then check the native error state
 * and throw if it reports a failure. Disposal deletes the native handle once, whether it is
 * triggered by Dispose or by the finalizer.
 */
using System;
using System.Runtime.InteropServices;

namespace GpsToolsNET
{
	/// <summary>
	/// Summary description for CustomDatum.
	/// </summary>
    public class CustomDatum : IDisposable 
    {
        /// <summary>
        /// Internal rather than private so CustomGrid can pass this datum's handle to native code
        /// when it is assigned to a grid; it is 0 after disposal.
        /// </summary>
        internal int        m_handle;
        /// <summary>
        /// Wraps the native error object tied to this handle. Every accessor reads it right after
        /// its native call.
        /// </summary>
        private Error       m_error;

        #region DLLImports
        [DllImport("GpsLibCE")]
        private static extern int       CustomDatum_New();
        [DllImport("GpsLibCE")]
        private static extern void      CustomDatum_Delete(int handle);
        [DllImport("GpsLibCE")]
        private static extern int       CustomDatum_GetErrHandle(int handle);
        [DllImport("GpsLibCE")]
        private static extern void      CustomDatum_GetSemiMajorAxis(int handle, ref double v);
        [DllImport("GpsLibCE")]
        private static extern void      CustomDatum_SetSemiMajorAxis(int handle, ref double v);
        [DllImport("GpsLibCE")]
        private static extern void      CustomDatum_GetE2(int handle, ref double v);
        [DllImport("GpsLibCE")]
        private static extern void      CustomDatum_SetE2(int handle, ref double v);
        [DllImport("GpsLibCE")]
        private static extern void      CustomDatum_GetDeltaX(int handle, ref double v);
        [DllImport("GpsLibCE")]
        private static extern void      CustomDatum_SetDeltaX(int handle, ref double v);
        [DllImport("GpsLibCE")]
        private static extern void      CustomDatum_GetDeltaY(int handle, ref double v);
        [DllImport("GpsLibCE")]
        private static extern void      CustomDatum_SetDeltaY(int handle, ref double v);
        [DllImport("GpsLibCE")]
        private static extern void      CustomDatum_GetDeltaZ(int handle, ref double v);
        [DllImport("GpsLibCE")]
        private static extern void      CustomDatum_SetDeltaZ(int handle, ref double v);
        [DllImport("GpsLibCE")]
        private static extern void      CustomDatum_GetRotX(int handle, ref double v);
        [DllImport("GpsLibCE")]
        private static extern void      CustomDatum_SetRotX(int handle, ref double v);
        [DllImport("GpsLibCE")]
        private static extern void      CustomDatum_GetRotY(int handle, ref double v);
        [DllImport("GpsLibCE")]
        private static extern void      CustomDatum_SetRotY(int handle, ref double v);
        [DllImport("GpsLibCE")]
        private static extern void      CustomDatum_GetRotZ(int handle, ref double v);
        [DllImport("GpsLibCE")]
        private static extern void      CustomDatum_SetRotZ(int handle, ref double v);
        [DllImport("GpsLibCE")]
        private static extern void      CustomDatum_GetScaleFactor(int handle, ref double v);
        [DllImport("GpsLibCE")]
        private static extern void      CustomDatum_SetScaleFactor(int handle, ref double v);
        [DllImport("GpsLibCE")]
        private static extern int       CustomDatum_GetTransformable(int handle);
        #endregion DLLImports

        private bool m_disposed = false;

		
		/// <summary>
		/// Wraps a handle that already exists, such as one returned by CustomGrid.CustomDatum.
		/// Disposing this wrapper deletes that handle.
		/// </summary>
		internal CustomDatum(int handle)
		{
            m_handle = handle;
            m_error = new Error(CustomDatum_GetErrHandle(m_handle));
        }

        public CustomDatum()
        {
            // Any exception from the first native call, typically the one thrown when GpsLibCE
            // cannot be loaded, is replaced with a generic Exception whose text asks the user to
            // install the library.
            try
            {
                m_handle = CustomDatum_New();
            }
            catch (Exception)
            {
                // Without this, the finalizer would later run Dispose(false) and call
                // CustomDatum_Delete into the same library that just failed to load.
                GC.SuppressFinalize(this);
                throw new Exception("GpsLibCE.dll is missing! Visit privitix.com/gpstools for instructions on how to install it.");
            }
            m_error = new Error(CustomDatum_GetErrHandle(m_handle));
        }

        ~CustomDatum()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Used by both Dispose and the finalizer. The native delete runs in both cases, the Error
        /// reference is cleared only on an explicit Dispose, and the m_disposed check keeps the
        /// handle from being deleted twice.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_error = null;
                }

                CustomDatum_Delete(m_handle);
                m_handle = 0;
            }

            m_disposed = true;
        }

        private void m_check_disposed()
        {
            if (m_disposed)
            {
                throw new ObjectDisposedException("CustomDatum");
            }
        }

		// Properties/////////////////////////////
        public double SemiMajorAxis
        {
            get
            {
                m_check_disposed();
                // The native getter writes its result into r through the reference, so r starts at
                // 0.0 and is returned only after the error check passes.
                double r = 0.0;
                CustomDatum_GetSemiMajorAxis(m_handle, ref r);
                m_check_err();
                return r;
            }
            set
            {
                m_check_disposed();
                // The native setter takes the new value by reference like the getter does, so the
                // property's value parameter is passed with ref.
                CustomDatum_SetSemiMajorAxis(m_handle, ref value);
                m_check_err();
            }
        }

        public double E2
        {
            get
            {
                m_check_disposed();
                double r = 0.0;
                CustomDatum_GetE2(m_handle, ref r);
                m_check_err();
                return r;
            }
            set
            {
                m_check_disposed();
                CustomDatum_SetE2(m_handle, ref value);
                m_check_err();
            }
        }

        public double DeltaX
        {
            get
            {
                m_check_disposed();
                double r = 0.0;
                CustomDatum_GetDeltaX(m_handle, ref r);
                m_check_err();
                return r;
            }
            set
            {
                m_check_disposed();
                CustomDatum_SetDeltaX(m_handle, ref value);
                m_check_err();
            }
        }

        public double DeltaY
        {
            get
            {
                m_check_disposed();
                double r = 0.0;
                CustomDatum_GetDeltaY(m_handle, ref r);
                m_check_err();
                return r;
            }
            set
            {
                m_check_disposed();
                CustomDatum_SetDeltaY(m_handle, ref value);
                m_check_err();
            }
        }

        public double DeltaZ
        {
            get
            {
                m_check_disposed();
                double r = 0.0;
                CustomDatum_GetDeltaZ(m_handle, ref r);
                m_check_err();
                return r;
            }
            set
            {
                m_check_disposed();
                CustomDatum_SetDeltaZ(m_handle, ref value);
                m_check_err();
            }
        }

        public double RotX
        {
            get
            {
                m_check_disposed();
                double r = 0.0;
                CustomDatum_GetRotX(m_handle, ref r);
                m_check_err();
                return r;
            }
            set
            {
                m_check_disposed();
                CustomDatum_SetRotX(m_handle, ref value);
                m_check_err();
            }
        }

        public double RotY
        {
            get
            {
                m_check_disposed();
                double r = 0.0;
                CustomDatum_GetRotY(m_handle, ref r);
                m_check_err();
                return r;
            }
            set
            {
                m_check_disposed();
                CustomDatum_SetRotY(m_handle, ref value);
                m_check_err();
            }
        }

        public double RotZ
        {
            get
            {
                m_check_disposed();
                double r = 0.0;
                CustomDatum_GetRotZ(m_handle, ref r);
                m_check_err();
                return r;
            }
            set
            {
                m_check_disposed();
                CustomDatum_SetRotZ(m_handle, ref value);
                m_check_err();
            }
        }

        public double ScaleFactor
        {
            get
            {
                m_check_disposed();
                double r = 0.0;
                CustomDatum_GetScaleFactor(m_handle, ref r);
                m_check_err();
                return r;
            }
            set
            {
                m_check_disposed();
                CustomDatum_SetScaleFactor(m_handle, ref value);
                m_check_err();
            }
        }

        public bool Transformable
        {
            get
            {
                m_check_disposed();
                // The native call returns an int flag: 0 becomes false and any other value becomes
                // true, so 1 and -1 both read as true.
                int r = CustomDatum_GetTransformable(m_handle);
                m_check_err();
                return (r != 0);
            }
        }

		// Internal stuff
        private void m_check_err()
        {
            m_error.m_check_err();
        }
	}
}
