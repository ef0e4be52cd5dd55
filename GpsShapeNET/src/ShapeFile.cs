using System;
using System.Runtime.InteropServices;
using GpsToolsNET;

namespace GpsShapeNET
{
        /**
    * <p>The ShapeFile object is used to read ArcView shape files
    * of different types.
    *
    * <p>Shapefiles read from disk are not loaded into memory, instead the 
    * data is read upon request. Requests are read in an ascending order.
    *
    * <p>This means that any subsequent searching of the file will only
    * return objects of higher file position that the file position pointer at the time
    * of the query. It is therefore recommended that all searches start at a
    * low seek point in comparison to the area that is to be searched. If no shapes match
    * the criteria sent to Read(), it will read to the end of file. Next request
    * will result in error -21.
    */
    public class ShapeFile
    {
        /// <summary>
        /// Native object handle. It is zero after disposal and is internal so other classes in the
        /// assembly can pass it to native calls.
        /// </summary>
        internal int m_handle;

        [DllImport("GpsLibCE")]
        internal static extern int ShapeFile_New();

        [DllImport("GpsLibCE")]
        internal static extern void ShapeFile_Delete(int handle);

        [DllImport("GpsLibCE")]
        private static extern int ShapeFile_GetErrHandle(int handle);

        [DllImport("GpsLibCE")]
        private static extern void ShapeFile_Seek(int handle, int offset);

        [DllImport("GpsLibCE")]
        private static extern void ShapeFile_Write(int handle, int shape);

        [DllImport("GpsLibCE")]
        private static extern int ShapeFile_Read(int handle);

        [DllImport("GpsLibCE")]
        private static extern void ShapeFile_Close(int handle);

        /// <summary>
        /// CharSet.Unicode marshals file_name as a UTF-16 string.
        /// </summary>
        [DllImport("GpsLibCE", CharSet = CharSet.Unicode)]
        private static extern void ShapeFile_Open(int handle, string file_name, int file_mode);

        [DllImport("GpsLibCE")]
        private static extern void ShapeFile_GetBoundingBox(int handle, out double Xmin, out double Xmax, out double Ymin,
                                                              out double Ymax, out double Zmin, out double Zmax,
                                                              out double Mmin, out double Mmax);
        [DllImport("GpsLibCE")]
        private static extern void ShapeFile_SelectByBoundingBoxAndResolution(int handle, ref double Xmin, ref double Xmax, ref double Ymin,
                                                                               ref double Ymax, ref double dResolution);

        [DllImport("GpsLibCE")]
        private static extern void ShapeFile_SelectByIsInside(int handle, int objPos);

        [DllImport("GpsLibCE")]
        private static extern void ShapeFile_SelectAll(int handle);

        /// <summary>
        /// The name comes back as a native pointer through ref. It starts at zero and is converted
        /// by Tools.BstrToString.
        /// </summary>
        [DllImport("GpsLibCE")]
        private static extern void ShapeFile_GetFileName(int handle, ref IntPtr filename);

        [DllImport("GpsLibCE")]
        private static extern int ShapeFile_GetShapeFileType(int handle);

        [DllImport("GpsLibCE")]
        private static extern void ShapeFile_SetShapeFileType(int handle, int file_type);

        /// <summary>
        /// The bool return uses the default P/Invoke marshalling as a 4-byte Win32 BOOL.
        /// </summary>
        [DllImport("GpsLibCE")]
        private static extern bool ShapeFile_GetReadOnly(int handle);

        [DllImport("GpsLibCE")]
        private static extern void ShapeFile_SetReadOnly(int handle, bool v);

        [DllImport("GpsLibCE")]
        private static extern void ShapeFile_SetDatumGridTemplate(int handle, int pos);

        [DllImport("GpsLibCE")]
        private static extern int ShapeFile_GetDatumGridTemplate(int handle);

        [DllImport("GpsLibCE")]
        private static extern void ShapeFile_WriteCache(int handle);

        [DllImport("GpsLibCE")]
        private static extern int ShapeFile_GetAttributeByID(int handle, int id);

        [DllImport("GpsLibCE")]
        private static extern int ShapeFile_Copy(int handle);

        [DllImport("GpsLibCE")]
        private static extern int ShapeFile_IsCacheInitialized(int handle);

        [DllImport("GpsLibCE")]
        private static extern void ShapeFile_WriteProjection(int handle);

        private Error m_error;

        public ShapeFile()
        {
            try
            {
                m_handle = ShapeFile_New();
            }
            catch (System.Exception)
            {
                // Any failure of the first native call is reported with this installation message,
                // including the native library not being found.
                GC.SuppressFinalize(this);
                throw new System.Exception("GpsLibCE.dll is missing! Visit gpsvendor.example/gpstools for instructions on how to install it.");
            }
            // The error handle is fetched only after the native object exists. Every later
            // m_check_err goes through m_error.
            m_error = new Error(ShapeFile_GetErrHandle(this.m_handle));
        }

        /// <summary>
        /// Wraps an existing native handle and takes ownership of it, because Dispose and the
        /// finalizer delete it. A zero handle is not rejected here.
        /// </summary>
        public ShapeFile(int handle)
        {
            m_handle = handle;
            m_error = new Error(ShapeFile_GetErrHandle(m_handle));
        }

        /// <summary>
        /// The finalizer still deletes the native object, so a ShapeFile that is never disposed
        /// frees its handle when it is collected.
        /// </summary>
        ~ShapeFile()
        {
            Dispose(false);
        }

        /**
        * <p>If there is no cached data set seek file position to offset,
        * otherwise seek in the cache.
        * @param Offset file position in shape file
        */
        public void Seek(int Offset)
        {
            m_check_disposed();
            ShapeFile_Seek(m_handle, Offset);
            this.m_check_err();
        }

        /**
        * <p>Writes the shape passed in to the shape file.
        * If there is no cached data set seek write 
        * to file, otherwise write to cache.
        * @param objShape the shape to be written to file / cache
        */
        public void Write(Shape objShape)
        {
            m_check_disposed();
            // A null shape is passed to the native side as handle 0.
            ShapeFile_Write(m_handle, objShape == null ? 0 : objShape.Handle);
            this.m_check_err();
        }

        /**
         * Reads the next shape the same way as Read; the resolution
         * parameters are not used.
         * @param resX The x-direction.
         * @param resY The y-direction.
         */
        public Shape ReadByResolution(double resX, double resY)
        {
            m_check_disposed();
            int ref_shape = ShapeFile_Read(m_handle);
            // Same order as Read: check the error first, then map a zero handle to null.
            this.m_check_err();
            if (ref_shape == 0) 
                return null;
            return new Shape(ref_shape);
        }

        /**
         * Read shape object from file or cache.
         * File seek position is moved to the end of the shape.
         * Read attributes and references can be read after this.
         */
        public Shape Read()
        {
            m_check_disposed();
            int ref_shape = ShapeFile_Read(m_handle);
            // The error state is checked before the zero test, so a reported error such as -21 is
            // handled before null is returned. A zero handle with no error means no further shape
            // was returned.
            this.m_check_err();
            if (ref_shape == 0)
                return null;
            return new Shape(ref_shape);
        }

        /**
         * <p>Closes the shape file.
         */
        public void Close()
        {
            m_check_disposed();
            ShapeFile_Close(m_handle);
            this.m_check_err();
        }

        /**
         * <p>Open shape file.
         * @param FileName Name of shape file.
         * @param FileMode Opening mode: Read, Write or Append.
         */
        public void Open(string FileName, FileMode FileMode)
        {
            m_check_disposed();
            // The enum is passed by its numeric value, so its values must match the codes the
            // native Open expects.
            ShapeFile_Open(m_handle, FileName, (int)FileMode);
            this.m_check_err();
        }

        /**
         * <p>Gets the bounding box for the entire shape file.
         * If Shape file was opened/created with UseCache, the bounding box
            will be the same as the bounding box returning by calling GetMinMaxBoundingBox.
            Otherwise the bounding box will be taken directly from the file.
         * @param Xmin X min out from bounding box
         * @param Xmax X max out from bounding box
         * @param Ymin Y min out from bounding box
         * @param Ymax Y max out from bounding box
         * @param Zmin Z min out from bounding box
         * @param Zmax Z max out from bounding box
         * @param Mmin M min out from bounding box
         * @param Mmax M max out from bounding box
         * */
        public void GetBoundingBox(out double Xmin, out double Xmax, out double Ymin,
                                    out double Ymax, out double Zmin, out double Zmax,
                                    out double Mmin, out double Mmax)
        {
            m_check_disposed();
            ShapeFile_GetBoundingBox(m_handle ,out Xmin, out Xmax, out Ymin, out Ymax,out Zmin,out Zmax,out Mmin,out Mmax);
            this.m_check_err();
        }

        /**
        * <p>Propagate file and point cache for shapes within the search box
        * at the specified resolution.
        * @param Xmin X min for search box
        * @param Xmax X max for search box
        * @param Ymin Y min for search box
        * @param Ymax Y max for search box
        * @param resolution The resolution for the shape search
        * */
        public void SelectByBoundingBoxAndResolution(double Xmin, double Xmax, double Ymin, double Ymax, double resolution)
        {
            m_check_disposed();
            // The arguments are passed by ref to match the native signature. They are copies of
            // the parameters, so any change the native side makes never reaches the caller.
            ShapeFile_SelectByBoundingBoxAndResolution(m_handle, ref Xmin, ref Xmax, ref Ymin, ref Ymax, ref resolution);
            this.m_check_err();
        }

        /**
         * <p>Propagate file and point cache for all shapes that
         * contain the specified position.
         * This function may result in error -21 if shape corresponding to shape pos
         * is placed earlier than current file seek position pointer, see Seek(int offset).
         * @param objPos Position
         * */
        public void SelectByIsInside(Position objPos)
        {
            m_check_disposed();
            // A null objPos throws NullReferenceException here, before the native call is made.
            ShapeFile_SelectByIsInside(m_handle, objPos.Handle);
            this.m_check_err();
        }

        public void WriteCache()
        {
            m_check_disposed();
            ShapeFile_WriteCache(m_handle);
            this.m_check_err();
        }

        public void WriteProjection()
        {
            m_check_disposed();
            ShapeFile_WriteProjection(m_handle);
            this.m_check_err();
        }

        public ShapeFile Copy()
        {
            m_check_disposed();
            int shapefile_handle = ShapeFile_Copy(m_handle);
            this.m_check_err();
            // A zero handle from the native copy is returned as null. Otherwise the new ShapeFile
            // owns the copy and must be disposed separately.
            if (shapefile_handle == 0) return null;
            ShapeFile ret = new ShapeFile(shapefile_handle);
            return ret;
        }

        /**
         * <p>Searches the attribute list for
         * an attribute with the correct id.
         * @param id ID of the attribute
         * */
        public DataRecord GetAttribute(int id)
        {
            m_check_disposed();
            int attr_handle = ShapeFile_GetAttributeByID(m_handle, id);
            this.m_check_err();
            // Zero means no attribute with this id was found.
            if (attr_handle == 0)
                return null;
            DataRecord res = new DataRecord(attr_handle);
            return res;
        }

        /**
         * <p>Returns the shape file handle
         */
        public int Handle
        {
            get
            {
                // Throws ObjectDisposedException after disposal instead of returning the zeroed
                // handle.
                m_check_disposed();
                return m_handle;
            }
        }

        /**
         * <p>Gets the filename for the shape file.
         * */
        public string FileName
        {
            get
            {
                m_check_disposed();
                IntPtr filename = new IntPtr(0);
                ShapeFile_GetFileName(m_handle, ref filename);
                // The conversion happens before the error check, so it also runs when the native
                // call reported an error.
                string result = Tools.BstrToString(filename);
                this.m_check_err();
                return result;
            }
        }

        /**
         * <p>Gets or sets the type of the shape file.
         * */
        public ShapeFileType ShapeFileType
        {
            get
            {
                m_check_disposed();
                // The native integer is cast without range checks, so an unknown code becomes an
                // unnamed ShapeFileType value.
                int result = ShapeFile_GetShapeFileType(m_handle);
                this.m_check_err();
                return (ShapeFileType)result;
            }
            set
            {
                m_check_disposed();
                ShapeFile_SetShapeFileType(m_handle, (int)value);
                this.m_check_err();
            }
        }

        /**
         * <p>Gets the read-only status of a shape file.
         * */
        public bool ReadOnly
        {
            get
            {
                m_check_disposed();
                bool result = ShapeFile_GetReadOnly(m_handle);
                this.m_check_err();
                return result;
            }
            set
            {
                m_check_disposed();
                ShapeFile_SetReadOnly(m_handle, value);
                this.m_check_err();
            }
        }

        public bool IsCacheInitialized
        {
            get
            {
                m_check_disposed();
                int result = ShapeFile_IsCacheInitialized(m_handle);
                this.m_check_err();
                // The native side returns an int, and any nonzero value counts as initialized.
                return result != 0;
            }
        }

        public Position DatumGridTemplate
        {
            get
            {
                m_check_disposed();
                int ret = ShapeFile_GetDatumGridTemplate(m_handle);
                this.m_check_err();
                // Zero means no template is set.
                if (ret == 0)
                    return null;
                else
                {
                    return new Position(ret);
                }
            }
            set
            {
                m_check_disposed();
                // Null clears the template by passing handle 0.
                ShapeFile_SetDatumGridTemplate(m_handle, value == null ? 0 : value.Handle);
                this.m_check_err();
            }
        }

        private void m_check_err()
        {
            m_error.m_check_err();
        }
        #region Disposal
        private bool m_disposed = false;

        public void Dispose()
        {
            Dispose(true);
            // Deletion has already happened, so the finalizer is suppressed to avoid another
            // ShapeFile_Delete.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose and the finalizer both come here. m_disposed is set outside the test, so a
        /// second call never deletes the same handle twice.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Only the managed reference is cleared when disposing. On the finalizer path
                    // other managed objects may already have been finalized, so they are left
                    // alone.
                    m_error = null;
                }
                ShapeFile_Delete(this.m_handle);
                m_handle = 0;
            }
            m_disposed = true;
        }

        /// <summary>
        /// Every public member calls this before touching m_handle, so no native call is made with
        /// the zeroed handle after disposal.
        /// </summary>
        private void m_check_disposed()
        {
            if (m_disposed)
            {
                throw new ObjectDisposedException("ShapeFile");
            }
        }

        #endregion
    }
}
