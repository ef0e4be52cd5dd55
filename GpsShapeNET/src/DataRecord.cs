/*
 * Wraps a native GpsLibCE record behind an integer handle; the record is counted, read by index
 * for fields and column names, and extended with fields and columns. As in DataField, each member
 * checks for disposal, makes one native call, then throws through the shared Error object if the
 * library recorded an error. Fields read out come back as new DataField wrappers around native
 * handles, and fields added are passed by their raw m_handle.
 */
using System;
using System.Runtime.InteropServices;

namespace GpsShapeNET
{
    public class DataRecord
    {
        internal int m_handle;
        [DllImport("GpsLibCE")]
        internal static extern int DataRecord_New();
        [DllImport("GpsLibCE")]
        internal static extern void DataRecord_Delete(int handle);
        private Error m_error;
        [DllImport("GpsLibCE")]
        private static extern int DataRecord_GetErrHandle(int handle);
        [DllImport("GpsLibCE")]
        private static extern int DataRecord_GetCount(int handle);
        [DllImport("GpsLibCE")]
        private static extern int DataRecord_GetFieldByIndex(int handle, int index);
        [DllImport("GpsLibCE")]
        private static extern void DataRecord_AddField(int handle, int columnName);
        [DllImport("GpsLibCE")]
        private static extern void DataRecord_AddColumn(int handle, string column);
        [DllImport("GpsLibCE")]
        private static extern int DataRecord_GetColumnNameByIndex(int handle, int index, ref IntPtr v);
        [DllImport("GpsLibCE")]
        private static extern void DataRecord_SetHeader(int handle, int header);
        /// <summary>
        /// Set by Dispose so that DataRecord_Delete runs at most once and later calls throw
        /// ObjectDisposedException.
        /// </summary>
        private bool m_disposed = false;

        public DataRecord()
        {
            try
            {
                m_handle = DataRecord_New();
            }
            catch (Exception)
            {
                // Suppressing finalization keeps the finalizer from calling DataRecord_Delete when
                // the native record was never created.
                GC.SuppressFinalize(this);
                throw new Exception("GpsLibCE.dll is missing! Visit gpsvendor.example/gpstools for instructions on how to install it.");
            }

            m_error = new Error(DataRecord_GetErrHandle(m_handle));
        }

        /// <summary>
        /// Takes on an existing native record; Dispose and the finalizer will call
        /// DataRecord_Delete on it.
        /// </summary>
        public DataRecord(int handle)
        {
            m_handle = handle;
            m_error = new Error(DataRecord_GetErrHandle(m_handle));
        }

        ~DataRecord()
        {
            Dispose(false);
        }

        public int Count
        {
            get
            {
                m_check_disposed();
                int res = DataRecord_GetCount(m_handle);
                m_check_err();
                return res;
            }
        }

        public DataField GetFieldByIndex(int index)
        {
            m_check_disposed();
            int handle = DataRecord_GetFieldByIndex(m_handle, index);
            m_check_err();
            // A zero handle from the library becomes null. Any other handle becomes a new
            // DataField that deletes it when disposed or finalized, and each call makes a separate
            // wrapper.
            if (handle == 0)
            {
                return null;
            }

            return (new DataField(handle));
        }

        public string GetColumnNameByIndex(int index)
        {
            m_check_disposed();
            IntPtr bstr = new IntPtr(0);
            // The column name arrives as a BSTR pointer, converted by Tools.BstrToString.
            DataRecord_GetColumnNameByIndex(m_handle, index, ref bstr);
            string res = Tools.BstrToString(bstr);
            m_check_err();
            return res;
        }

        public void AddField(DataField field)
        {
            m_check_disposed();
            // A null field throws NullReferenceException here before any native call. A disposed
            // field passes handle 0, because its Dispose zeroes m_handle.
            DataRecord_AddField(m_handle, field.m_handle);
            m_check_err();
        }

        public void AddColumn(string columnName)
        {
            m_check_disposed();
            DataRecord_AddColumn(m_handle, columnName);
            m_check_err();
        }

        private void m_check_err()
        {
            m_error.m_check_err();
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

                DataRecord_Delete(m_handle);
                m_handle = 0;
            }

            m_disposed = true;
        }

        private void m_check_disposed()
        {
            if (m_disposed == true)
            {
                throw new ObjectDisposedException("DataRecord");
            }
        }
    }
}
