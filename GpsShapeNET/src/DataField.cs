/*
 * Wraps a native GpsLibCE field object behind an integer handle and exposes its type and its
 * string, number, logical and date values as properties. Every accessor works the same way. It
 * throws ObjectDisposedException once the wrapper is disposed, makes one P/Invoke call with
 * m_handle, and then asks the shared Error object whether that call failed, which throws if it
 * did. The native object is either created by the parameterless constructor or adopted from a
 * handle. Either way it is deleted at most once, by Dispose or by the finalizer.
 */
using System;
using System.Runtime.InteropServices;

namespace GpsShapeNET
{
    public class DataField
    {
        /// <summary>
        /// Native field handle. DataRecord.AddField reads it directly, and Dispose sets it to 0
        /// after deleting the native object.
        /// </summary>
        internal int m_handle;
        [DllImport("GpsLibCE")]
        internal static extern int DataField_New();
        [DllImport("GpsLibCE")]
        internal static extern void DataField_Delete(int handle);
        /// <summary>
        /// Built from the handle DataField_GetErrHandle returns for m_handle, so it can only be
        /// created after m_handle is set. It is set to null by an explicit Dispose.
        /// </summary>
        private Error m_error;
        [DllImport("GpsLibCE")]
        private static extern int DataField_GetErrHandle(int handle);
        [DllImport("GpsLibCE")]
        private static extern void DataField_SetFieldType(int handle, FieldType type);
        [DllImport("GpsLibCE")]
        private static extern int DataField_GetFieldType(int handle);
        [DllImport("GpsLibCE")]
        private static extern int DataField_SetStrField(int handle, string str);
        [DllImport("GpsLibCE")]
        private static extern int DataField_GetStrField(int handle, ref IntPtr v);
        [DllImport("GpsLibCE")]
        private static extern void DataField_GetNumberField(int handle, ref double number);
        [DllImport("GpsLibCE")]
        private static extern void DataField_SetNumberField(int handle, double number);
        [DllImport("GpsLibCE")]
        private static extern int DataField_GetLogicalField(int handle);
        [DllImport("GpsLibCE")]
        private static extern void DataField_SetLogicalField(int handle, char logicChar);
        [DllImport("GpsLibCE")]
        private static extern void DataField_GetDateField(int handle, ref int year, ref int month, ref int day);
        [DllImport("GpsLibCE")]
        private static extern void DataField_SetDateField(int handle, int year, int month, int day);
        /// <summary>
        /// Set by Dispose so that DataField_Delete runs at most once and every later accessor
        /// throws.
        /// </summary>
        private bool m_disposed = false;

        public DataField()
        {
            try
            {
                m_handle = DataField_New();
            }
            catch (Exception)
            {
                // Any failure of the native constructor becomes a generic Exception. Suppressing
                // finalization keeps the finalizer from calling DataField_Delete for a handle that
                // was never created.
                GC.SuppressFinalize(this);
                throw new Exception("GpsLibCE.dll is missing! Visit gpsvendor.example/gpstools for instructions on how to install it.");
            }

            m_error = new Error(DataField_GetErrHandle(m_handle));
        }

        /// <summary>
        /// Adopts an existing native field, as DataRecord.GetFieldByIndex does. This wrapper then
        /// calls DataField_Delete on that handle when disposed or finalized.
        /// </summary>
        public DataField(int handle)
        {
            m_handle = handle;
            m_error = new Error(DataField_GetErrHandle(m_handle));
        }

        ~DataField()
        {
            Dispose(false);
        }

        public FieldType FieldType
        {
            get
            {
                m_check_disposed();
                // The integer is cast to FieldType without a range check, so a value the enum does
                // not define passes through unchanged.
                FieldType res = (FieldType)DataField_GetFieldType(m_handle);
                m_check_err();
                return res;
            }
        }

        public string StringField
        {
            set
            {
                m_check_disposed();
                // The int result of the native setter is not inspected; failures surface only
                // through m_check_err.
                DataField_SetStrField(m_handle, value);
                m_check_err();
            }

            get
            {
                m_check_disposed();
                // The native call stores a BSTR pointer here, and Tools.BstrToString turns it into
                // the managed string before the error check runs.
                IntPtr bstr = new IntPtr(0);
                DataField_GetStrField(m_handle, ref bstr);
                string res = Tools.BstrToString(bstr);
                m_check_err();
                return res;
            }
        }

        public double NumberField
        {
            set
            {
                m_check_disposed();
                DataField_SetNumberField(m_handle, value);
                m_check_err();
            }

            get
            {
                m_check_disposed();
                double number = 0.0;
                DataField_GetNumberField(m_handle, ref number);
                m_check_err();
                return number;
            }
        }

        public char LogicalField
        {
            set
            {
                m_check_disposed();
                DataField_SetLogicalField(m_handle, value);
                m_check_err();
            }

            get
            {
                m_check_disposed();
                // The native int is narrowed to char, which keeps only its low 16 bits.
                char res = (char)DataField_GetLogicalField(m_handle);
                m_check_err();
                return res;
            }
        }

        public DateTime DateField
        {
            set
            {
                m_check_disposed();
                // Only year, month and day reach the native field, so the time of day is lost: a
                // value of 14:30 on some day reads back as midnight of that day.
                DataField_SetDateField(m_handle, value.Year, value.Month, value.Day);
                m_check_err();
            }

            get
            {
                int year = 0;
                int month = 0;
                int day = 0;
                m_check_disposed();
                DataField_GetDateField(m_handle, ref year, ref month, ref day);
                m_check_err();
                // If the native parts do not form a valid date, such as month 0 or day 31 in a
                // 30-day month, the DateTime constructor throws. The exception is swallowed and
                // this value, equal to DateTime.MinValue, is returned.
                DateTime res = new DateTime(0L);
                try
                {
                    res = new DateTime(year, month, day, 0, 0, 0, 0);
                }
                catch (Exception)
                {
                }

                return res;
            }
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

        /// <summary>
        /// Both the explicit path and the finalizer delete the native field, but only the explicit
        /// path drops the Error reference. Because m_disposed is already true on a repeated call,
        /// that call skips DataField_Delete.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_error = null;
                }

                DataField_Delete(m_handle);
                m_handle = 0;
            }

            m_disposed = true;
        }

        private void m_check_disposed()
        {
            if (m_disposed == true)
            {
                throw new ObjectDisposedException("DataField");
            }
        }
    }
}
