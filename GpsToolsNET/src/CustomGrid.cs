/*
 * Managed wrapper over a native grid (map projection) definition: origin, false offsets, scale
 * factor, two standard parallels, a datum given either by enum or by a CustomDatum, and an
 * algorithm selector. Like CustomDatum, it either creates its own native object or wraps a handle
 * handed to it. Each accessor checks for disposal, makes the native call, and then reads the
 * native error state and throws on failure. Enum properties cross the native boundary as plain
 * integers, and the CustomDatum property moves native handles in and out, mapping handle 0 to
 * null.
 */
using System;
using System.Runtime.InteropServices;

namespace GpsToolsNET
{
	/// <summary>
	/// Summary description for CustomGrid.
	/// </summary>
    public class CustomGrid : IDisposable 
    {
        /// <summary>
        /// Native handle, internal so other wrappers can reach it; it becomes 0 once Dispose has
        /// deleted the native grid.
        /// </summary>
        internal int        m_handle;
        private Error       m_error;

        #region DLLImports
        [DllImport("GpsLibCE")]
        private static extern int       CustomGrid_New();
        [DllImport("GpsLibCE")]
        private static extern void      CustomGrid_Delete(int handle);
        [DllImport("GpsLibCE")]
        private static extern int       CustomGrid_GetErrHandle(int handle);
        [DllImport("GpsLibCE")]
        private static extern void      CustomGrid_GetFalseEasting(int handle, ref double v);
        [DllImport("GpsLibCE")]
        private static extern void      CustomGrid_SetFalseEasting(int handle, ref double v);
        [DllImport("GpsLibCE")]
        private static extern void      CustomGrid_GetFalseNorthing(int handle, ref double v);
        [DllImport("GpsLibCE")]
        private static extern void      CustomGrid_SetFalseNorthing(int handle, ref double v);
        [DllImport("GpsLibCE")]
        private static extern void      CustomGrid_GetLongitudeOfOrigin(int handle, ref double v);
        [DllImport("GpsLibCE")]
        private static extern void      CustomGrid_SetLongitudeOfOrigin(int handle, ref double v);
        [DllImport("GpsLibCE")]
        private static extern void      CustomGrid_GetLatitudeOfOrigin(int handle, ref double v);
        [DllImport("GpsLibCE")]
        private static extern void      CustomGrid_SetLatitudeOfOrigin(int handle, ref double v);
        [DllImport("GpsLibCE")]
        private static extern void      CustomGrid_GetScaleFactor(int handle, ref double v);
        [DllImport("GpsLibCE")]
        private static extern void      CustomGrid_SetScaleFactor(int handle, ref double v);
        [DllImport("GpsLibCE")]
        private static extern void      CustomGrid_GetLatitudeSP1(int handle, ref double v);
        [DllImport("GpsLibCE")]
        private static extern void      CustomGrid_SetLatitudeSP1(int handle, ref double v);
        [DllImport("GpsLibCE")]
        private static extern void      CustomGrid_GetLatitudeSP2(int handle, ref double v);
        [DllImport("GpsLibCE")]
        private static extern void      CustomGrid_SetLatitudeSP2(int handle, ref double v);
        [DllImport("GpsLibCE")]
        private static extern short     CustomGrid_GetDatum(int handle);
        [DllImport("GpsLibCE")]
        private static extern void      CustomGrid_SetDatum(int handle, short v);
        [DllImport("GpsLibCE")]
        private static extern int       CustomGrid_GetCustomDatum(int handle);
        [DllImport("GpsLibCE")]
        private static extern void      CustomGrid_SetCustomDatum(int handle, int v);
        [DllImport("GpsLibCE")]
        private static extern int       CustomGrid_GetAlgorithm(int handle);
        [DllImport("GpsLibCE")]
        private static extern void      CustomGrid_SetAlgorithm(int handle, int v);
        #endregion DLLImports

        private bool m_disposed = false;

		
		/// <summary>
		/// Takes ownership of an existing native handle: disposing or finalizing this wrapper
		/// deletes it.
		/// </summary>
		internal CustomGrid(int handle)
		{
            m_handle = handle;
            m_error = new Error(CustomGrid_GetErrHandle(m_handle));
        }

        public CustomGrid()
        {
            // Loading GpsLibCE happens on this first native call. Any failure here is rethrown as
            // a generic Exception with installation instructions, and the original exception is
            // discarded.
            try
            {
                m_handle = CustomGrid_New();
            }
            catch (Exception)
            {
                // Keeps the finalizer from running Dispose(false), which would otherwise call
                // CustomGrid_Delete on a library that failed to load.
                GC.SuppressFinalize(this);
                throw new Exception("GpsLibCE.dll is missing! Visit privitix.com/gpstools for instructions on how to install it.");
            }
            m_error = new Error(CustomGrid_GetErrHandle(m_handle));
        }

        ~CustomGrid()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The native delete runs on both the Dispose and the finalizer paths, while clearing
        /// m_error happens only on Dispose. Setting m_disposed makes later calls skip the delete
        /// and makes every accessor throw ObjectDisposedException.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_error = null;
                }

                CustomGrid_Delete(m_handle);
                m_handle = 0;
            }

            m_disposed = true;
        }

        private void m_check_disposed()
        {
            if (m_disposed)
            {
                throw new ObjectDisposedException("CustomGrid");
            }
        }

		// Properties/////////////////////////////
        public double FalseEasting
        {
            get
            {
                m_check_disposed();
                // r is filled in by the native call through the reference. The 0.0 start value is
                // only returned if the native side does not write to it and reports no error.
                double r = 0.0;
                CustomGrid_GetFalseEasting(m_handle, ref r);
                m_check_err();
                return r;
            }
            set
            {
                m_check_disposed();
                // The setters pass value by reference because the native setters take a pointer to
                // a double, matching the getters.
                CustomGrid_SetFalseEasting(m_handle, ref value);
                m_check_err();
            }
        }

        public double FalseNorthing
        {
            get
            {
                m_check_disposed();
                double r = 0.0;
                CustomGrid_GetFalseNorthing(m_handle, ref r);
                m_check_err();
                return r;
            }
            set
            {
                m_check_disposed();
                CustomGrid_SetFalseNorthing(m_handle, ref value);
                m_check_err();
            }
        }

        public double LongitudeOfOrigin
        {
            get
            {
                m_check_disposed();
                double r = 0.0;
                CustomGrid_GetLongitudeOfOrigin(m_handle, ref r);
                m_check_err();
                return r;
            }
            set
            {
                m_check_disposed();
                CustomGrid_SetLongitudeOfOrigin(m_handle, ref value);
                m_check_err();
            }
        }

        public double LatitudeOfOrigin
        {
            get
            {
                m_check_disposed();
                double r = 0.0;
                CustomGrid_GetLatitudeOfOrigin(m_handle, ref r);
                m_check_err();
                return r;
            }
            set
            {
                m_check_disposed();
                CustomGrid_SetLatitudeOfOrigin(m_handle, ref value);
                m_check_err();
            }
        }

        public double ScaleFactor
        {
            get
            {
                m_check_disposed();
                double r = 0.0;
                CustomGrid_GetScaleFactor(m_handle, ref r);
                m_check_err();
                return r;
            }
            set
            {
                m_check_disposed();
                CustomGrid_SetScaleFactor(m_handle, ref value);
                m_check_err();
            }
        }

        public double LatitudeSP1
        {
            get
            {
                m_check_disposed();
                double r = 0.0;
                CustomGrid_GetLatitudeSP1(m_handle, ref r);
                m_check_err();
                return r;
            }
            set
            {
                m_check_disposed();
                CustomGrid_SetLatitudeSP1(m_handle, ref value);
                m_check_err();
            }
        }

        public double LatitudeSP2
        {
            get
            {
                m_check_disposed();
                double r = 0.0;
                CustomGrid_GetLatitudeSP2(m_handle, ref r);
                m_check_err();
                return r;
            }
            set
            {
                m_check_disposed();
                CustomGrid_SetLatitudeSP2(m_handle, ref value);
                m_check_err();
            }
        }

        public Datum Datum
        {
            get
            {
                m_check_disposed();
                // The datum travels as a short. Casting to Datum does not validate it, so a number
                // with no named member still comes back as a Datum value.
                short r = CustomGrid_GetDatum(m_handle);
                m_check_err();
                return (Datum)r;
            }
            set
            {
                m_check_disposed();
                // Narrowed to short for the native call, so the enum's numeric value has to fit in
                // 16 bits.
                CustomGrid_SetDatum(m_handle, (short)value);
                m_check_err();
            }
        }

        public CustomDatum CustomDatum
        {
            get
            {
                m_check_disposed();
                // A nonzero result is a native handle for the grid's custom datum, and 0 means the
                // grid has none.
                int r = CustomGrid_GetCustomDatum(m_handle);
                m_check_err();
                if (r == 0)
                    return null;
                // Each read gives a new native handle to the grid's datum. Disposing or finalizing
                // the wrapper deletes that handle only; the grid keeps its datum.
                return new CustomDatum(r);
            }
            set
            {
                m_check_disposed();
                // Assigning null sends handle 0 to the native grid. Otherwise the datum's own
                // handle is passed, so that datum must not be disposed first, or its handle is
                // already 0.
                CustomGrid_SetCustomDatum(m_handle, (value == null) ? 0 : value.m_handle);
                m_check_err();
            }
        }

        public Algorithm Algorithm
        {
            get
            {
                m_check_disposed();
                // Algorithm crosses as an int in both directions, with an unchecked cast like
                // Datum.
                int r = CustomGrid_GetAlgorithm(m_handle);
                m_check_err();
                return (Algorithm)r;
            }
            set
            {
                m_check_disposed();
                CustomGrid_SetAlgorithm(m_handle, (int)value);
                m_check_err();
            }
        }

		// Internal stuff
        private void m_check_err()
        {
            // Reached only after m_check_disposed has passed, so m_error is still set here.
            m_error.m_check_err();
        }
	}
}
