/*
 * Wraps a fix handle that other code in the assembly passes to the internal constructor, and reads
 * its position, fix type and UTC time from GpsLibCE. Each property first checks that the object is
 * not disposed, then calls a native getter with the handle. Position and FixType then read back
 * the native error state through the Error object created in the constructor. Dispose deletes the
 * native fix once and marks the object disposed, so any later property read throws
 * ObjectDisposedException.
 */
using System;
using System.Runtime.InteropServices;

namespace GpsToolsNET
{
	/// <summary>
	/// Summary description for GpsFix.
	/// </summary>
    public class GpsFix : IDisposable 
    {
        /// <summary>
        /// Handle supplied by the library; this wrapper deletes it on disposal.
        /// </summary>
        private int     m_handle;
        private Error   m_error;

        #region DLLImports
        [DllImport("GpsLibCE")]
        internal static extern void GpsFix_Delete(int handle);
        [DllImport("GpsLibCE")]
        private static extern int   GpsFix_GetErrHandle(int handle);
        [DllImport("GpsLibCE")]
        private static extern int   GpsFix_GetPosition(int handle);
        [DllImport("GpsLibCE")]
        private static extern int   GpsFix_GetFixType(int handle);
        [DllImport("GpsLibCE")]
        private static extern short GpsFix_GetHour(int handle);
        [DllImport("GpsLibCE")]
        private static extern short GpsFix_GetMinute(int handle);
        [DllImport("GpsLibCE")]
        private static extern short GpsFix_GetSecond(int handle);
        [DllImport("GpsLibCE")]
        private static extern short GpsFix_GetMilliSecond(int handle);
        [DllImport("GpsLibCE")]
        private static extern short GpsFix_GetYear(int handle);
        [DllImport("GpsLibCE")]
        private static extern short GpsFix_GetMonth(int handle);
        [DllImport("GpsLibCE")]
        private static extern short GpsFix_GetDay(int handle);
        #endregion DLLImports

        private bool m_disposed = false;

		// Methods /////////////////////////////

		internal GpsFix(int handle)
		{
            m_handle = handle;
            // The error handle is fetched once here and kept; m_check_err reads it after each
            // native call.
            m_error = new Error(GpsFix_GetErrHandle(m_handle));
        }

        ~GpsFix()
        {
            Dispose();
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// m_disposed makes the native delete happen at most once, however many times this runs.
        /// Only an explicit Dispose clears m_error.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_error = null;
                }

                GpsFix_Delete(m_handle);
                // The handle is zeroed after the delete so the object no longer holds the deleted
                // value.
                m_handle = 0;
            }

            // Set outside the if, so it is also set on a repeated call; every property checks it
            // first.
            m_disposed = true;
        }

        private void m_check_disposed()
        {
            if (m_disposed)
            {
                throw new ObjectDisposedException("GpsFix");
            }
        }

		// Properties/////////////////////////////
        public Position Position
        {
            get
            {
                m_check_disposed();
                // 0 means the fix carries no position, and null is returned.
                int r = GpsFix_GetPosition(m_handle);
                m_check_err();
                if (r != 0)
                {
                    // Each read wraps the returned handle in a new Position object.
                    return new Position(r);
                }
                return null;
            }
        }

        /// <summary>
        /// Returned as the raw native int, not mapped to an enum.
        /// </summary>
        public int FixType
        {
            get
            {
                m_check_disposed();
                int r = GpsFix_GetFixType(m_handle);
                m_check_err();
                return r;
            }
        }

        public DateTime UTC
        {
            get
            {
                m_check_disposed();
                // A native year of 0 means month and day are not used. The time of day is returned
                // on 0001-01-01, so 12:30:05.250 becomes 0001-01-01 12:30:05.250.
                short y = GpsFix_GetYear(m_handle);
                // y is a short and is widened to int for DateTime, which accepts years 1 to 9999
                // only.
                if (y != 0)
                {
                    // DateTime throws ArgumentOutOfRangeException if any native field is outside
                    // its range, such as month 0 or hour 24.
                    return new DateTime(
                        y,
                        GpsFix_GetMonth(m_handle),
                        GpsFix_GetDay(m_handle),
                        GpsFix_GetHour(m_handle),
                        GpsFix_GetMinute(m_handle),
                        GpsFix_GetSecond(m_handle),
                        GpsFix_GetMilliSecond(m_handle));
                }
                // Each native time getter is called again here rather than shared with the branch
                // above.
                return new DateTime(
                    1,
                    1,
                    1,
                    GpsFix_GetHour(m_handle),
                    GpsFix_GetMinute(m_handle),
                    GpsFix_GetSecond(m_handle),
                    GpsFix_GetMilliSecond(m_handle));
            }
        }

		// Internal stuff
        private void m_check_err()
        {
            m_error.m_check_err();
        }
	}
}
