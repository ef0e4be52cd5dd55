/*
 * Wraps a native GpsLibCE shape, with parts and nodes carrying X, Y, Z and M values, behind an
 * integer handle. Each public member except Handle follows the same steps. It throws
 * ObjectDisposedException once disposed, forwards to one P/Invoke function with m_handle, then
 * lets the shared Error object throw if the library recorded a failure. Position arguments from
 * GpsToolsNET are passed as their handles, with null mapped to 0. Shapes and positions returned by
 * the library come back as new wrappers, or as null for a zero handle. Many calls take no index
 * and act on whatever state the native shape holds.
 */
using GpsToolsNET;
using System;
using System.Runtime.InteropServices;

namespace GpsShapeNET
{
    public class Shape
    {
        /// <summary>
        /// Native shape handle. IsIntersecting reads it from the other Shape, and Dispose sets it
        /// to 0 after Shape_Delete.
        /// </summary>
        internal int m_handle;
        [DllImport("GpsLibCE")]
        internal static extern int Shape_New();
        [DllImport("GpsLibCE")]
        internal static extern void Shape_Delete(int handle);
        /// <summary>
        /// Created from Shape_GetErrHandle(m_handle), so it is valid only after m_handle is set. An
        /// explicit Dispose sets it to null.
        /// </summary>
        private Error m_error;
        [DllImport("GpsLibCE")]
        private static extern int Shape_GetErrHandle(int handle);
        [DllImport("GpsLibCE")]
        private static extern void Shape_InvertPart(int handle);
        [DllImport("GpsLibCE")]
        private static extern void Shape_UnlockObject(int handle);
        [DllImport("GpsLibCE")]
        private static extern void Shape_LockObject(int handle);
        /// <summary>
        /// The bool result uses default P/Invoke marshalling as a 4-byte Win32 BOOL, as do the
        /// other bool results and parameters declared here.
        /// </summary>
        [DllImport("GpsLibCE")]
        private static extern bool Shape_IsIntersecting(int handle, int shape);
        /// <summary>
        /// X and Y are passed by reference because the native signature takes pointers. The
        /// wrappers pass their own parameter copies, so a caller's variables never change through
        /// these refs.
        /// </summary>
        [DllImport("GpsLibCE")]
        private static extern bool Shape_IsInside(int handle, ref double x, ref double y);
        [DllImport("GpsLibCE")]
        private static extern bool Shape_IsInside2(int handle, int pos);
        [DllImport("GpsLibCE")]
        private static extern void Shape_FindClosestNode(int handle, ref double x, ref double y, ref double ret);
        [DllImport("GpsLibCE")]
        private static extern void Shape_FindClosestNode2(int handle, int pos, ref double ret);
        [DllImport("GpsLibCE")]
        private static extern void Shape_FindClosestVector(int handle, ref double x, ref double y, ref double ret);
        [DllImport("GpsLibCE")]
        private static extern void Shape_FindClosestVector2(int handle, int pos, ref double ret);
        [DllImport("GpsLibCE")]
        private static extern void Shape_DeletePart(int handle);
        [DllImport("GpsLibCE")]
        private static extern void Shape_NewPart(int handle, int index);
        [DllImport("GpsLibCE")]
        private static extern void Shape_DeleteNode(int handle);
        [DllImport("GpsLibCE")]
        private static extern void Shape_SetNode(int handle, ref double x, ref double y, ref double z, ref double m);
        [DllImport("GpsLibCE")]
        private static extern void Shape_SetNode2(int handle, int pos);
        [DllImport("GpsLibCE")]
        private static extern void Shape_NewNode(int handle, int index);
        [DllImport("GpsLibCE")]
        private static extern void Shape_PartArea(int handle, ref double ret);
        [DllImport("GpsLibCE")]
        private static extern void Shape_Area(int handle, ref double ret);
        [DllImport("GpsLibCE")]
        private static extern void Shape_Distance(int handle, int start_node, int stop_node, ref double ret);
        [DllImport("GpsLibCE")]
        private static extern void Shape_ConvertDatumGrid(int handle, int pos);
        [DllImport("GpsLibCE")]
        private static extern void Shape_ClearPart(int handle);
        [DllImport("GpsLibCE")]
        private static extern void Shape_ClearShape(int handle);
        [DllImport("GpsLibCE")]
        private static extern int Shape_Copy(int handle);
        [DllImport("GpsLibCE")]
        private static extern int Shape_Copy2(int handle, int start_node, int stop_node);
        [DllImport("GpsLibCE")]
        private static extern void Shape_GetBoundingBox(int handle, out double Xmin, out double Xmax, out double Ymin, out double Ymax, out double Zmin, out double Zmax, out double Mmin, out double Mmax);
        [DllImport("GpsLibCE")]
        private static extern bool Shape_GetPixelShape(int handle);
        [DllImport("GpsLibCE")]
        private static extern void Shape_SetPixelShape(int handle, bool v);
        [DllImport("GpsLibCE")]
        private static extern void Shape_SetDatumGridTemplate(int handle, int pos);
        [DllImport("GpsLibCE")]
        private static extern int Shape_GetDatumGridTemplate(int handle);
        [DllImport("GpsLibCE")]
        private static extern int Shape_GetPartCount(int handle);
        [DllImport("GpsLibCE")]
        private static extern int Shape_GetNodeCount(int handle);
        [DllImport("GpsLibCE")]
        private static extern int Shape_GetTotalNodeCount(int handle);
        [DllImport("GpsLibCE")]
        private static extern int Shape_GetModifiedCount(int handle);
        [DllImport("GpsLibCE")]
        private static extern int Shape_GetPartIndex(int handle);
        [DllImport("GpsLibCE")]
        private static extern void Shape_SetPartIndex(int handle, int v);
        [DllImport("GpsLibCE")]
        private static extern int Shape_GetNodeIndex(int handle);
        [DllImport("GpsLibCE")]
        private static extern void Shape_SetNodeIndex(int handle, int v);
        [DllImport("GpsLibCE")]
        private static extern int Shape_GetShapeID(int handle);
        [DllImport("GpsLibCE")]
        private static extern void Shape_SetShapeID(int handle, int v);
        [DllImport("GpsLibCE")]
        private static extern int Shape_GetNodeID(int handle);
        [DllImport("GpsLibCE")]
        private static extern void Shape_GetX(int handle, ref double v);
        [DllImport("GpsLibCE")]
        private static extern void Shape_SetX(int handle, ref double v);
        [DllImport("GpsLibCE")]
        private static extern void Shape_GetY(int handle, ref double v);
        [DllImport("GpsLibCE")]
        private static extern void Shape_SetY(int handle, ref double v);
        [DllImport("GpsLibCE")]
        private static extern void Shape_GetZ(int handle, ref double v);
        [DllImport("GpsLibCE")]
        private static extern void Shape_SetZ(int handle, ref double v);
        [DllImport("GpsLibCE")]
        private static extern void Shape_GetM(int handle, ref double v);
        [DllImport("GpsLibCE")]
        private static extern void Shape_SetM(int handle, ref double v);
        [DllImport("GpsLibCE")]
        private static extern void Shape_SetPosition(int handle, int pos);
        [DllImport("GpsLibCE")]
        private static extern int Shape_GetPosition(int handle);
        [DllImport("GpsLibCE")]
        private static extern bool Shape_IsCleanPolygon(int handle);
        [DllImport("GpsLibCE")]
        private static extern void Shape_GetNode(int handle, out double X, out double Y, out double Z, out double M);
        [DllImport("GpsLibCE")]
        private static extern bool Shape_GetFixedSize(int handle);
        [DllImport("GpsLibCE")]
        private static extern void Shape_SetFixedSize(int handle, bool v);
        [DllImport("GpsLibCE")]
        private static extern void Shape_FixedPartCount(int handle, int PartCount);
        [DllImport("GpsLibCE")]
        private static extern void Shape_FixedNodeCount(int handle, int PartIndex, int NodeCount);
        /// <summary>
        /// Guards deletion so that Shape_Delete runs at most once, and makes each member except the
        /// private helpers throw after Dispose.
        /// </summary>
        private bool m_disposed = false;

        public Shape()
        {
            try
            {
                m_handle = Shape_New();
            }
            catch (Exception)
            {
                // A failed Shape_New is reported as a generic Exception. Finalization is
                // suppressed so the finalizer does not call Shape_Delete for a shape that was
                // never created.
                GC.SuppressFinalize(this);
                throw new Exception("GpsLibCE.dll is missing! Visit gpsvendor.example/gpstools for instructions on how to install it.");
            }

            m_error = new Error(Shape_GetErrHandle(m_handle));
        }

        /// <summary>
        /// Adopts a native shape handle, as Copy does. This wrapper then calls Shape_Delete on it
        /// when disposed or finalized.
        /// </summary>
        public Shape(int handle)
        {
            m_handle = handle;
            m_error = new Error(Shape_GetErrHandle(m_handle));
        }

        ~Shape()
        {
            Dispose(false);
        }

        /// <summary>
        /// No index is passed, so what is inverted depends on state kept inside the native shape.
        /// </summary>
        public void InvertPart()
        {
            m_check_disposed();
            Shape_InvertPart(m_handle);
            m_check_err();
        }

        /// <summary>
        /// Forwarded as is. This wrapper does not track whether LockObject and UnlockObject calls
        /// are paired.
        /// </summary>
        public void LockObject()
        {
            m_check_disposed();
            Shape_LockObject(m_handle);
            m_check_err();
        }

        public void UnlockObject()
        {
            m_check_disposed();
            Shape_UnlockObject(m_handle);
            m_check_err();
        }

        public bool IsIntersecting(Shape objShape)
        {
            m_check_disposed();
            // A null shape is sent as handle 0 and left to the library. A disposed shape also
            // sends 0, because its Dispose zeroes m_handle.
            bool res = Shape_IsIntersecting(m_handle, objShape == null ? 0 : objShape.m_handle);
            m_check_err();
            return res;
        }

        public bool IsInside(double X, double Y)
        {
            m_check_disposed();
            bool res = Shape_IsInside(m_handle, ref X, ref Y);
            m_check_err();
            return res;
        }

        public bool IsInside(Position objPosition)
        {
            m_check_disposed();
            // ReferenceEquals tests for null without invoking any == operator Position may define.
            // A null position reaches the library as handle 0.
            var handle = ReferenceEquals(objPosition, null) ? 0 : objPosition.Handle;
            bool res = Shape_IsInside2(m_handle, handle);
            m_check_err();
            return res;
        }

        public double FindClosestNode(double X, double Y)
        {
            m_check_disposed();
            // ret starts at 0.0 and is returned as the native call leaves it. The same holds for
            // the other methods that return a double here.
            double ret = 0.0;
            Shape_FindClosestNode(m_handle, ref X, ref Y, ref ret);
            m_check_err();
            return ret;
        }

        public double FindClosestNode(Position objPosition)
        {
            m_check_disposed();
            double ret = 0.0;
            var handle = ReferenceEquals(objPosition, null) ? 0 : objPosition.Handle;
            Shape_FindClosestNode2(m_handle, handle, ref ret);
            m_check_err();
            return ret;
        }

        public double FindClosestVector(double X, double Y)
        {
            m_check_disposed();
            double ret = 0.0;
            Shape_FindClosestVector(m_handle, ref X, ref Y, ref ret);
            m_check_err();
            return ret;
        }

        public double FindClosestVector(Position objPosition)
        {
            m_check_disposed();
            double ret = 0.0;
            var handle = ReferenceEquals(objPosition, null) ? 0 : objPosition.Handle;
            Shape_FindClosestVector2(m_handle, handle, ref ret);
            m_check_err();
            return ret;
        }

        /// <summary>
        /// No index is passed, so the part removed is chosen by state inside the native shape, not
        /// by this wrapper.
        /// </summary>
        public void DeletePart()
        {
            m_check_disposed();
            Shape_DeletePart(m_handle);
            m_check_err();
        }

        /// <summary>
        /// Index goes to the library unchecked. Its valid range is decided natively, and any error
        /// recorded for it is thrown by m_check_err.
        /// </summary>
        public void NewPart(int Index)
        {
            m_check_disposed();
            Shape_NewPart(m_handle, Index);
            m_check_err();
        }

        /// <summary>
        /// Like DeletePart, which node is removed is chosen inside the native shape.
        /// </summary>
        public void DeleteNode()
        {
            m_check_disposed();
            Shape_DeleteNode(m_handle);
            m_check_err();
        }

        /// <summary>
        /// Writes all four values in one native call. The X, Y, Z and M properties below each
        /// change one value with a separate call.
        /// </summary>
        public void SetNode(double X, double Y, double Z, double M)
        {
            m_check_disposed();
            Shape_SetNode(m_handle, ref X, ref Y, ref Z, ref M);
            m_check_err();
        }

        public void SetNode(Position objPosition)
        {
            m_check_disposed();
            var handle = ReferenceEquals(objPosition, null) ? 0 : objPosition.Handle;
            Shape_SetNode2(m_handle, handle);
            m_check_err();
        }

        public void NewNode(int Index)
        {
            m_check_disposed();
            Shape_NewNode(m_handle, Index);
            m_check_err();
        }

        public double PartArea()
        {
            m_check_disposed();
            double ret = 0.0;
            Shape_PartArea(m_handle, ref ret);
            m_check_err();
            return ret;
        }

        public double Area()
        {
            m_check_disposed();
            double ret = 0.0;
            Shape_Area(m_handle, ref ret);
            m_check_err();
            return ret;
        }

        /// <summary>
        /// Both node indices are passed through unchecked; the library decides their range and
        /// meaning.
        /// </summary>
        public double Distance(int StartNodeIndex, int StopNodeIndex)
        {
            m_check_disposed();
            double ret = 0.0;
            Shape_Distance(m_handle, StartNodeIndex, StopNodeIndex, ref ret);
            m_check_err();
            return ret;
        }

        /// <summary>
        /// Sends the position's handle, or 0 for null, and returns nothing, so any effect stays in
        /// the native shape or its error state.
        /// </summary>
        public void ConvertDatumGrid(Position objPosition)
        {
            m_check_disposed();
            var handle = ReferenceEquals(objPosition, null) ? 0 : objPosition.Handle;
            Shape_ConvertDatumGrid(m_handle, handle);
            m_check_err();
        }

        public void ClearPart()
        {
            m_check_disposed();
            Shape_ClearPart(m_handle);
            m_check_err();
        }

        public void ClearShape()
        {
            m_check_disposed();
            Shape_ClearShape(m_handle);
            m_check_err();
        }

        /// <summary>
        /// A zero handle from Shape_Copy yields null. Otherwise the result is a new wrapper that
        /// calls Shape_Delete on the returned handle when disposed or finalized, separately from
        /// this Shape's own disposal.
        /// </summary>
        public Shape Copy()
        {
            m_check_disposed();
            int handle = Shape_Copy(m_handle);
            m_check_err();
            if (handle == 0)
            {
                return null;
            }

            return (new Shape(handle));
        }

        /// <summary>
        /// Same null and wrapping handling as Copy(), with the two node indices passed to
        /// Shape_Copy2 unchecked.
        /// </summary>
        public Shape Copy(int StartNodeIndex, int StopNodeIndex)
        {
            m_check_disposed();
            int handle = Shape_Copy2(m_handle, StartNodeIndex, StopNodeIndex);
            m_check_err();
            if (handle == 0)
            {
                return null;
            }

            return (new Shape(handle));
        }

        /// <summary>
        /// All eight values come from one native call. If m_check_err then throws, the caller gets
        /// the exception instead of the values.
        /// </summary>
        public void GetBoundingBox(out double Xmin, out double Xmax, out double Ymin, out double Ymax, out double Zmin, out double Zmax, out double Mmin, out double Mmax)
        {
            m_check_disposed();
            Shape_GetBoundingBox(m_handle, out Xmin, out Xmax, out Ymin, out Ymax, out Zmin, out Zmax, out Mmin, out Mmax);
            m_check_err();
        }

        /// <summary>
        /// Reads the four values of the current node in one call, where the X, Y, Z and M getters
        /// make four.
        /// </summary>
        public void GetNode(out double X, out double Y, out double Z, out double M)
        {
            m_check_disposed();
            Shape_GetNode(m_handle, out X, out Y, out Z, out M);
            m_check_err();
        }

        public bool FixedSize
        {
            set
            {
                m_check_disposed();
                Shape_SetFixedSize(m_handle, value);
                m_check_err();
            }

            get
            {
                m_check_disposed();
                bool res = Shape_GetFixedSize(m_handle);
                m_check_err();
                return res;
            }
        }

        /// <summary>
        /// The count is passed to the library unchecked; whether it is accepted depends on the
        /// native shape's state, and any error recorded is thrown by m_check_err.
        /// </summary>
        public void FixedPartCount(int PartCount)
        {
            m_check_disposed();
            Shape_FixedPartCount(m_handle, PartCount);
            m_check_err();
        }

        public void FixedNodeCount(int PartIndex, int NodeCount)
        {
            m_check_disposed();
            Shape_FixedNodeCount(m_handle, PartIndex, NodeCount);
            m_check_err();
        }

        public bool PixelShape
        {
            set
            {
                m_check_disposed();
                Shape_SetPixelShape(m_handle, value);
                m_check_err();
            }

            get
            {
                m_check_disposed();
                bool res = Shape_GetPixelShape(m_handle);
                m_check_err();
                return res;
            }
        }

        /// <summary>
        /// Setting sends the position's handle, or 0 for null. Getting wraps the returned handle in
        /// a new Position, so each read gives a separate wrapper object, and a zero handle gives
        /// null.
        /// </summary>
        public Position DatumGridTemplate
        {
            set
            {
                m_check_disposed();
                var handle = ReferenceEquals(value, null) ? 0 : value.Handle;
                Shape_SetDatumGridTemplate(m_handle, handle);
                m_check_err();
            }

            get
            {
                m_check_disposed();
                int handle = Shape_GetDatumGridTemplate(m_handle);
                m_check_err();
                if (handle == 0)
                {
                    return null;
                }

                return (new Position(handle));
            }
        }

        /// <summary>
        /// Like the other counts, this is read fresh from the library on each access; nothing is
        /// cached in the wrapper.
        /// </summary>
        public int PartCount
        {
            get
            {
                m_check_disposed();
                int res = Shape_GetPartCount(m_handle);
                m_check_err();
                return res;
            }
        }

        public int NodeCount
        {
            get
            {
                m_check_disposed();
                int res = Shape_GetNodeCount(m_handle);
                m_check_err();
                return res;
            }
        }

        public int TotalNodeCount
        {
            get
            {
                m_check_disposed();
                int res = Shape_GetTotalNodeCount(m_handle);
                m_check_err();
                return res;
            }
        }

        public int ModifiedCount
        {
            get
            {
                m_check_disposed();
                int res = Shape_GetModifiedCount(m_handle);
                m_check_err();
                return res;
            }
        }

        /// <summary>
        /// The index is sent unchecked. An out-of-range value surfaces only if the library records
        /// an error, which m_check_err then throws.
        /// </summary>
        public int PartIndex
        {
            set
            {
                m_check_disposed();
                Shape_SetPartIndex(m_handle, value);
                m_check_err();
            }

            get
            {
                m_check_disposed();
                int res = Shape_GetPartIndex(m_handle);
                m_check_err();
                return res;
            }
        }

        public int NodeIndex
        {
            set
            {
                m_check_disposed();
                Shape_SetNodeIndex(m_handle, value);
                m_check_err();
            }

            get
            {
                m_check_disposed();
                int res = Shape_GetNodeIndex(m_handle);
                m_check_err();
                return res;
            }
        }

        /// <summary>
        /// Stored in and read back from the native shape, with no validation in this wrapper.
        /// </summary>
        public int ShapeID
        {
            set
            {
                m_check_disposed();
                Shape_SetShapeID(m_handle, value);
                m_check_err();
            }

            get
            {
                m_check_disposed();
                int res = Shape_GetShapeID(m_handle);
                m_check_err();
                return res;
            }
        }

        /// <summary>
        /// Read-only here: the library value is exposed without a setter.
        /// </summary>
        public int NodeID
        {
            get
            {
                m_check_disposed();
                int res = Shape_GetNodeID(m_handle);
                m_check_err();
                return res;
            }
        }

        /// <summary>
        /// The setter passes its own copy of value by reference, so nothing the caller holds can
        /// change. The getter returns ret as the native call leaves it. Y, Z and M work the same
        /// way.
        /// </summary>
        public double X
        {
            set
            {
                m_check_disposed();
                Shape_SetX(m_handle, ref value);
                m_check_err();
            }

            get
            {
                m_check_disposed();
                double ret = 0.0;
                Shape_GetX(m_handle, ref ret);
                m_check_err();
                return ret;
            }
        }

        public double Y
        {
            set
            {
                m_check_disposed();
                Shape_SetY(m_handle, ref value);
                m_check_err();
            }

            get
            {
                m_check_disposed();
                double ret = 0.0;
                Shape_GetY(m_handle, ref ret);
                m_check_err();
                return ret;
            }
        }

        public double Z
        {
            set
            {
                m_check_disposed();
                Shape_SetZ(m_handle, ref value);
                m_check_err();
            }

            get
            {
                m_check_disposed();
                double ret = 0.0;
                Shape_GetZ(m_handle, ref ret);
                m_check_err();
                return ret;
            }
        }

        public double M
        {
            set
            {
                m_check_disposed();
                Shape_SetM(m_handle, ref value);
                m_check_err();
            }

            get
            {
                m_check_disposed();
                double ret = 0.0;
                Shape_GetM(m_handle, ref ret);
                m_check_err();
                return ret;
            }
        }

        /// <summary>
        /// Handled like DatumGridTemplate: null is sent as 0, and each read wraps the returned
        /// handle in a new Position, or returns null for 0.
        /// </summary>
        public Position Position
        {
            set
            {
                m_check_disposed();
                var handle = ReferenceEquals(value, null) ? 0 : value.Handle;
                Shape_SetPosition(m_handle, handle);
                m_check_err();
            }

            get
            {
                m_check_disposed();
                int handle = Shape_GetPosition(m_handle);
                m_check_err();
                if (handle == 0)
                {
                    return null;
                }

                return (new Position(handle));
            }
        }

        /// <summary>
        /// Evaluated by the library on each read.
        /// </summary>
        public bool IsCleanPolygon
        {
            get
            {
                m_check_disposed();
                bool res = Shape_IsCleanPolygon(m_handle);
                m_check_err();
                return res;
            }
        }

        /// <summary>
        /// Exposes the raw handle so other code can pass this shape to the library. The value is
        /// invalid after Dispose or finalization, since Shape_Delete runs then. Unlike the other
        /// members, it makes no native call and no error check.
        /// </summary>
        public int Handle
        {
            get
            {
                m_check_disposed();
                return m_handle;
            }
        }

        /// <summary>
        /// m_error is null after an explicit Dispose, so every caller runs m_check_disposed first
        /// to avoid reaching this with a null reference.
        /// </summary>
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
        /// Both explicit Dispose and the finalizer delete the native shape, and only the explicit
        /// path drops m_error. m_disposed is set last, so repeated calls skip Shape_Delete.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_error = null;
                }

                Shape_Delete(m_handle);
                m_handle = 0;
            }

            m_disposed = true;
        }

        private void m_check_disposed()
        {
            if (m_disposed == true)
            {
                throw new ObjectDisposedException("Shape");
            }
        }
    }
}
