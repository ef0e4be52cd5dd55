/*
 * Wraps a native GpsLibCE position object, addressed by an Int32 handle, and exposes its
 * coordinates through this class. These include latitude and longitude in degrees, radians or DMS,
 * grid northing, easting and zone, altitude, datum and grid, plus distance, bearing and move
 * operations between positions. Almost every public member follows the same three steps: throw
 * ObjectDisposedException if disposed, make one native call on m_handle, then call m_check_err so
 * the Error object tied to the same native object can act on what that call recorded. String
 * results arrive as BSTR pointers that Tools.BstrToString converts and frees. The native handle is
 * deleted at most once, by Dispose or by the finalizer.
 */
using System;
using System.Runtime.InteropServices;
namespace GpsToolsNET
{
   /// <summary>
   /// Position object
   /// </summary>
   public class Position : IDisposable
   {
      /// <summary>
      /// Native handle owned by this instance and passed first to every native call; Dispose sets
      /// it to 0 after deleting it.
      /// </summary>
      private Int32 m_handle;
      /// <summary>
      /// Error wrapper built from this object's own native error handle; m_check_err delegates to
      /// it, and Dispose(true) drops the reference.
      /// </summary>
      private Error m_error;

      #region Win32

      /// <summary>
      /// Each import takes this object's handle first. Results come back either as the return value
      /// or through ref parameters that point at a local the native side writes.
      /// </summary>
      [DllImportAttribute("GpsLibCE")]
      private static extern Int32 Position_New();

      [DllImportAttribute("GpsLibCE")]
      private static extern void Position_Delete(Int32 handle);

      [DllImportAttribute("GpsLibCE")]
      private static extern Int32 Position_GetErrHandle(Int32 handle);

      [DllImportAttribute("GpsLibCE")]
      private static extern void Position_SetLatitudeRads(Int32 handle, ref Double v);

      [DllImportAttribute("GpsLibCE")]
      private static extern void Position_GetLatitudeRads(Int32 handle, ref Double v);

      [DllImportAttribute("GpsLibCE")]
      private static extern void Position_SetLongitudeRads(Int32 handle, ref Double v);

      [DllImportAttribute("GpsLibCE")]
      private static extern void Position_GetLongitudeRads(Int32 handle, ref Double v);

      /// <summary>
      /// The wrappers do not read the Int16 results of the DMS and string calls; error state is
      /// taken from m_check_err instead.
      /// </summary>
      [DllImportAttribute("GpsLibCE")]
      private static extern Int16 Position_GetLatitudeDMS(
         Int32 handle, ref Int16 Degrees, ref Int16 Minutes, ref Double Seconds, ref IntPtr Hemisphere);

      [DllImportAttribute("GpsLibCE")]
      private static extern Int16 Position_GetLongitudeDMS(
         Int32 handle, ref Int16 Degrees, ref Int16 Minutes, ref Double Seconds, ref IntPtr Hemisphere);

      /// <summary>
      /// CharSet.Unicode marshals Hemisphere as a UTF-16 string; a null string goes across as a
      /// null pointer.
      /// </summary>
      [DllImportAttribute("GpsLibCE", CharSet=CharSet.Unicode)]
      private static extern Int16 Position_SetLatitudeDMS(
         Int32 handle, ref Double Degrees, ref Double Minutes, ref Double Seconds, String Hemisphere);

      [DllImportAttribute("GpsLibCE", CharSet=CharSet.Unicode)]
      private static extern Int16 Position_SetLongitudeDMS(
         Int32 handle, ref Double Degrees, ref Double Minutes, ref Double Seconds, String Hemisphere);

      [DllImportAttribute("GpsLibCE")]
      private static extern Int16 Position_GetLatitudeString(Int32 handle, ref IntPtr str, Int16 frm);

      [DllImportAttribute("GpsLibCE", CharSet=CharSet.Unicode)]
      private static extern Int16 Position_GetLongitudeString(Int32 handle, ref IntPtr str, Int16 frm);

      [DllImportAttribute("GpsLibCE")]
      private static extern void Position_GetAltitude(Int32 handle, Int16 frm, ref Double v);

      [DllImportAttribute("GpsLibCE")]
      private static extern void Position_SetAltitude(Int32 handle, ref Double Alt, Int16 frm);

      [DllImportAttribute("GpsLibCE")]
      private static extern void Position_SetNorthing(Int32 handle, ref Double v);

      [DllImportAttribute("GpsLibCE")]
      private static extern void Position_GetNorthing(Int32 handle, ref Double v);

      [DllImportAttribute("GpsLibCE")]
      private static extern void Position_SetEasting(Int32 handle, ref Double v);

      [DllImportAttribute("GpsLibCE")]
      private static extern void Position_GetEasting(Int32 handle, ref Double v);

      [DllImportAttribute("GpsLibCE")]
      private static extern void Position_GetZone(Int32 handle, ref IntPtr zone_str);

      [DllImportAttribute("GpsLibCE")]
      private static extern void Position_SetZone(Int32 handle, Int16 v);

      [DllImportAttribute("GpsLibCE")]
      private static extern Int16 Position_GetDatum(Int32 handle);

      [DllImportAttribute("GpsLibCE")]
      private static extern void Position_SetDatum(Int32 handle, Int16 v);

      [DllImportAttribute("GpsLibCE")]
      private static extern Int16 Position_GetGrid(Int32 handle);

      [DllImportAttribute("GpsLibCE")]
      private static extern void Position_SetGrid(Int32 handle, Int16 v);

      [DllImportAttribute("GpsLibCE")]
      private static extern void Position_SetLatitudeDecDeg(Int32 handle, ref Double v);

      [DllImportAttribute("GpsLibCE")]
      private static extern void Position_GetLatitudeDecDeg(Int32 handle, ref Double v);

      [DllImportAttribute("GpsLibCE")]
      private static extern void Position_SetLongitudeDecDeg(Int32 handle, ref Double v);

      [DllImportAttribute("GpsLibCE")]
      private static extern void Position_GetLongitudeDecDeg(Int32 handle, ref Double v);

      /// <summary>
      /// Returns a new native handle; Copy treats 0 as no result.
      /// </summary>
      [DllImportAttribute("GpsLibCE")]
      private static extern Int32 Position_Copy(Int32 handle);

      /// <summary>
      /// pos2 is the other Position's raw handle, and method is a DistanceMethod value widened to
      /// Int32.
      /// </summary>
      [DllImportAttribute("GpsLibCE")]
      private static extern void Position_Distance(Int32 handle, Int32 pos2, Int32 method, ref Double v);

      [DllImportAttribute("GpsLibCE")]
      private static extern void Position_Bearing(Int32 handle, Int32 pos2, Int32 method, ref Double v);

      [DllImportAttribute("GpsLibCE")]
      private static extern void Position_Move(Int32 handle, ref Double distance, ref Double bearing, Int32 method);

      /// <summary>
      /// The CustomDatum setter passes 0 here when given null; the same holds for the grid import
      /// below.
      /// </summary>
      [DllImportAttribute("GpsLibCE")]
      private static extern void Position_SetCustomDatum(Int32 handle, Int32 custom_datum);

      [DllImportAttribute("GpsLibCE")]
      private static extern Int32 Position_GetCustomDatum(Int32 handle);

      [DllImportAttribute("GpsLibCE")]
      private static extern void Position_SetCustomGrid(Int32 handle, Int32 custom_grid);

      [DllImportAttribute("GpsLibCE")]
      private static extern Int32 Position_GetCustomGrid(Int32 handle);

      [DllImportAttribute("GpsLibCE")]
      private static extern void Position_MakeSameDatum(Int32 handle, Int32 pos2);

      [DllImportAttribute("GpsLibCE")]
      private static extern void Position_MakeSameGrid(Int32 handle, Int32 pos2);

      [DllImportAttribute("GpsLibCE")]
      private static extern Boolean Position_IsSameDatum(Int32 handle, Int32 pos2);

      [DllImportAttribute("GpsLibCE")]
      private static extern Boolean Position_IsSameGrid(Int32 handle, Int32 pos2);
      #endregion


      /// <summary>
      /// Once set by Dispose(bool), m_check_disposed makes every public member throw
      /// ObjectDisposedException.
      /// </summary>
      private Boolean m_disposed = false;

      /// <summary>
      /// For internal use
      /// </summary>
      public Position(Int32 handle)
      {
         // Takes ownership of an existing native handle, such as one from Position_Copy, so
         // Dispose or the finalizer will call Position_Delete on it.
         m_handle = handle;
         m_error = new Error(Position_GetErrHandle(m_handle));
      }

      /// <summary>
      /// Position object
      /// </summary>
      public Position()
      {
         try
         {
            // GpsLibCE is loaded on the first call into it, so a missing library shows up at this
            // call.
            m_handle = Position_New();
         }
         catch(Exception)
         {
            // Any exception from the call is replaced by this one, and the original exception is
            // not kept. There is no handle, so the finalizer must not delete one.
            GC.SuppressFinalize(this);
            throw new Exception("GpsLibCE.dll is missing! Visit gpslib-vendor.example/gpstools for instructions on how to install it.");
         }
         // Reached only when Position_New returned without throwing.
         m_error = new Error(Position_GetErrHandle(m_handle));
      }
      ~Position()
      {
         // Finalizer path: disposing is false, so only the native handle is released and m_error
         // is left untouched.
         Dispose(false);
      }
      /// <summary>
      /// Release all resources
      /// </summary>
      public void Dispose()
      {
         Dispose(true);

         // Finalization would only find m_disposed already set, so it is skipped.
         GC.SuppressFinalize(this);
      }

      /// <summary>
      /// Release all resources
      /// </summary>
      protected virtual void Dispose(bool disposing)
      {
         // This guard keeps a second Dispose, or the finalizer after Dispose, from deleting the
         // handle twice.
         if (!m_disposed)
         {
            if (disposing)
            {
               m_error = null;
            }

            // Release unmanaged resources. 
            Position_Delete(m_handle);
            // A disposed Position read directly through m_handle by another Position's Distance or
            // Bearing then supplies 0.
            m_handle = 0;
         }
         m_disposed = true;         
      }

      private void m_check_disposed()
      {
         if (m_disposed)
         {
            throw new ObjectDisposedException("Position");
         }
      }

      /// <summary>
      /// For internal use
      /// </summary>
      public Int32 Handle
      {
         get
         {
            m_check_disposed();
            return m_handle;
         }
      }

      /// <summary>
      /// Latitude as DMS
      /// </summary>
      public void LatitudeDMS(out Int16 Degrees, out Int16 Minutes, out Double Seconds, out String Hemisphere)
      {
         m_check_disposed();
         Int16 v1 = 0;
         Int16 v2 = 0;
         Double v3 = 0;
         IntPtr v4 = new IntPtr(0);
         Position_GetLatitudeDMS(m_handle, ref v1, ref v2, ref v3, ref v4);
         // The BSTR is converted and freed before m_check_err, so it is released even when the
         // error check throws.
         Hemisphere = Tools.BstrToString(v4);
         m_check_err();
         // The numeric out values are assigned only after the error check passes. Degrees and
         // Minutes are whole Int16 values, while Seconds carries the fraction.
         Degrees = v1;
         Minutes = v2;
         Seconds = v3;
      }

      /// <summary>
      /// Works the same way as LatitudeDMS, but through the longitude entry point.
      /// </summary>
      public void LongitudeDMS(out Int16 Degrees, out Int16 Minutes, out Double Seconds, out String Hemisphere)
      {
         m_check_disposed();
         Int16 v1 = 0;
         Int16 v2 = 0;
         Double v3 = 0;
         IntPtr v4 = new IntPtr(0);
         Position_GetLongitudeDMS(m_handle, ref v1, ref v2, ref v3, ref v4);
         Hemisphere = Tools.BstrToString(v4);
         m_check_err();
         Degrees = v1;
         Minutes = v2;
         Seconds = v3;
      }

      /// <summary>
      /// Latitude as string
      /// </summary>
      public String LatitudeString(Int16 frm)
      {
         // frm is passed unchanged to the native call.
         m_check_disposed();
         IntPtr str = new IntPtr(0);

         Position_GetLatitudeString(m_handle, ref str, frm);
         // Yields null if the native call leaves the pointer at zero; the conversion runs before
         // the error check so the BSTR is always freed.
         String ret = Tools.BstrToString(str);
         m_check_err();
         return ret;
      }

      /// <summary>
      /// Longitude as string
      /// </summary>
      public String LongitudeString(Int16 frm)
      {
         m_check_disposed();
         IntPtr str = new IntPtr(0);

         Position_GetLongitudeString(m_handle, ref str, frm);
         // Uses the same convert-then-check order as LatitudeString.
         String ret = Tools.BstrToString(str);
         m_check_err();
         return ret;
      }

      /// <summary>
      /// Altitude
      /// </summary>
      public Double Altitude(Int16 frm)
      {
         m_check_disposed();
         Double v = 0;
         // The argument order is handle, format, result; SetAltitude takes the value before the
         // format.
         Position_GetAltitude(m_handle, frm, ref v);
         m_check_err();
         return v;
      }

      /// <summary>
      /// Degrees and Minutes are Double here, unlike the Int16 values LatitudeDMS returns, so
      /// fractional parts are accepted. They are passed by ref from this method's own copies, so
      /// the caller's variables never change.
      /// </summary>
      public void SetLatitudeDMS(Double Degrees, Double Minutes, Double Seconds, String Hemisphere)
      {
         m_check_disposed();
         Position_SetLatitudeDMS(m_handle, ref Degrees, ref Minutes, ref Seconds, Hemisphere);
         m_check_err();
      }

      public void SetLongitudeDMS(Double Degrees, Double Minutes, Double Seconds, String Hemisphere)
      {
         m_check_disposed();
         Position_SetLongitudeDMS(m_handle, ref Degrees, ref Minutes, ref Seconds, Hemisphere);
         m_check_err();
      }

      public void SetAltitude(Double Alt, Int16 frm)
      {
         m_check_disposed();
         // Alt goes by reference from the parameter copy; frm comes after it.
         Position_SetAltitude(m_handle, ref Alt, frm);
         m_check_err();
      }

      /// <summary>
      /// Latitude in radians
      /// </summary>
      public Double LatitudeRads
      {
         get
         {
            m_check_disposed();
            Double v = 0;
            Position_GetLatitudeRads(m_handle, ref v);
            m_check_err();
            return v;
         }
         set
         {
            m_check_disposed();
            // ref value hands the native side the setter's own copy of the assigned value.
            Position_SetLatitudeRads(m_handle, ref value);
            m_check_err();
         }
      }

      public Double LongitudeRads
      {
         get
         {
            m_check_disposed();
            Double v = 0;
            Position_GetLongitudeRads(m_handle, ref v);
            m_check_err();
            return v;
         }
         set
         {
            m_check_disposed();
            Position_SetLongitudeRads(m_handle, ref value);
            m_check_err();
         }
      }

      /// <summary>
      /// Grid coordinate, read and written as a Double through the native object in the same way as
      /// Easting.
      /// </summary>
      public Double Northing
      {
         get
         {
            m_check_disposed();
            Double v = 0;
            Position_GetNorthing(m_handle, ref v);
            m_check_err();
            return v;
         }
         set
         {
            m_check_disposed();
            Position_SetNorthing(m_handle, ref value);
            m_check_err();
         }
      }

      public Double Easting
      {
         get
         {
            m_check_disposed();
            Double v = 0;
            Position_GetEasting(m_handle, ref v);
            m_check_err();
            return v;
         }
         set
         {
            m_check_disposed();
            Position_SetEasting(m_handle, ref value);
            m_check_err();
         }
      }

      /// <summary>
      /// The getter returns text from a BSTR, but the setter takes a numeric string.
      /// </summary>
      public String Zone
      {
         get
         {
            m_check_disposed();
            IntPtr zone_str = new IntPtr(0);

            Position_GetZone(m_handle, ref zone_str);
            String ret = Tools.BstrToString(zone_str);
            m_check_err();
            return ret;
         }
         set
         {
            m_check_disposed();
            // Convert.ToInt16 parses the text; for example "33" becomes 33 and null becomes 0.
            // Non-numeric text throws FormatException, and values outside Int16 throw
            // OverflowException before any native call.
            Int16 v = Convert.ToInt16(value);
            Position_SetZone(m_handle, v);
            m_check_err();
         }
      }

      public Datum Datum
      {
         get
         {
            m_check_disposed();
            Int16 ret = Position_GetDatum(m_handle);
            m_check_err();
            // The enum cast does no range check, so a native value with no Datum name, such as 0,
            // comes back as an unnamed Datum.
            return (Datum)ret;
         }
         set
         {
            m_check_disposed();
            // The enum value is narrowed to Int16 for the native call, and Grid below is handled
            // the same way.
            Position_SetDatum(m_handle, (Int16)value);
            m_check_err();
         }
      }

      public Grid Grid
      {
         get
         {
            m_check_disposed();
            Int16 ret = Position_GetGrid(m_handle);
            m_check_err();
            return (Grid)ret;
         }
         set
         {
            m_check_disposed();
            Position_SetGrid(m_handle, (Int16)value);
            m_check_err();
         }
      }

      /// <summary>
      /// Latitude in decimal degrees, held in the same native object as LatitudeRads and
      /// LatitudeDMS.
      /// </summary>
      public Double Latitude
      {
         get
         {
            m_check_disposed();
            Double v = 0;
            Position_GetLatitudeDecDeg(m_handle, ref v);
            m_check_err();
            return v;
         }
         set
         {
            m_check_disposed();
            Position_SetLatitudeDecDeg(m_handle, ref value);
            m_check_err();
         }
      }

      /// <summary>
      /// Longitude in degrees
      /// </summary>
      public Double Longitude
      {
         get
         {
            m_check_disposed();
            Double v = 0;
            Position_GetLongitudeDecDeg(m_handle, ref v);
            m_check_err();
            return v;
         }
         set
         {
            m_check_disposed();
            Position_SetLongitudeDecDeg(m_handle, ref value);
            m_check_err();
         }
      }

      /// <summary>
      /// Copy Position object
      /// </summary>
      public Position Copy()
      {
         m_check_disposed();
         Int32 h = Position_Copy(m_handle);
         m_check_err();
         // A zero handle is mapped to null rather than wrapped.
         if (h != 0)
         {
            // The new Position owns the copied handle independently of this one and must be
            // disposed on its own.
            return new Position(h);
         }
         else
         {
            return null;
         }
      }

      public Double Distance(Position Position2, DistanceMethod Method)
      {
         // The enum overloads cast to Int32 and forward; the Int32 overloads pass any integer on
         // unchecked.
         return Distance(Position2, (Int32)Method);
      }

      public Double Distance(Position Position2, Int32 Method)
      {
         m_check_disposed();
         Double v = 0;
         // Position2 must not be null, or reading its m_handle throws NullReferenceException. Its
         // m_handle is read directly, so a disposed Position2 sends 0 instead of throwing
         // ObjectDisposedException.
         Position_Distance(m_handle, Position2.m_handle, Method, ref v);
         m_check_err();
         return v;
      }

      public Double Bearing(Position Position2, DistanceMethod Method)
      {
         return Bearing(Position2, (Int32)Method);
      }

      public Double Bearing(Position Position2, Int32 Method)
      {
         m_check_disposed();
         Double v = 0;
         // Bearing has the same Position2 preconditions as Distance.
         Position_Bearing(m_handle, Position2.m_handle, Method, ref v);
         m_check_err();
         return v;
      }

      public void Move(Double Distance, Double Bearing, DistanceMethod Method)
      {
         Move(Distance, Bearing, (Int32)Method);
      }

      public void Move(Double Distance, Double Bearing, Int32 Method)
      {
         m_check_disposed();
         // Distance and Bearing go by ref from this method's parameter copies, so nothing written
         // back reaches the caller.
         Position_Move(m_handle, ref Distance, ref Bearing, Method);
         m_check_err();
      }

      /// <summary>
      /// custom CustomDatum object
      /// </summary>
      public CustomDatum CustomDatum
      {
         get
         {
            m_check_disposed();
            // Each get builds a new CustomDatum wrapper around the returned handle, and a zero
            // handle yields null.
            Int32 h = Position_GetCustomDatum(m_handle);
            m_check_err();
            if (h != 0)
            {
               return new CustomDatum(h);
            }
            else
            {
               return null;
            }
         }
         set
         {
            m_check_disposed();
            // A null value is sent as handle 0.
            Position_SetCustomDatum(m_handle, value != null ? value.m_handle : 0);
            m_check_err();
         }
      }

      /// <summary>
      /// custom CustomGrid object
      /// </summary>
      public CustomGrid CustomGrid
      {
         get
         {
            m_check_disposed();
            // The CustomGrid getter and setter mirror CustomDatum, with 0 meaning no object in
            // both directions.
            Int32 h = Position_GetCustomGrid(m_handle);
            m_check_err();
            if (h != 0)
            {
               return new CustomGrid(h);
            }
            else
            {
               return null;
            }
         }
         set
         {
            m_check_disposed();
            Position_SetCustomGrid(m_handle, value != null ? value.m_handle : 0);
            m_check_err();
         }
      }

      public void MakeSameDatum(Position Position)
      {
         m_check_disposed();
         // A null Position is sent as handle 0, both here and in MakeSameGrid, IsSameDatum and
         // IsSameGrid.
         Position_MakeSameDatum(m_handle, Position != null ? Position.m_handle : 0);
         m_check_err();
      }

      public void MakeSameGrid(Position Position)
      {
         m_check_disposed();
         Position_MakeSameGrid(m_handle, Position != null ? Position.m_handle : 0);
         m_check_err();
      }

      public Boolean IsSameDatum(Position Position)
      {
         m_check_disposed();
         // Boolean marshals by default as a 4-byte Win32 BOOL, so any nonzero native result reads
         // as true.
         Boolean result = Position_IsSameDatum(m_handle, Position != null ? Position.m_handle : 0);
         m_check_err();
         return result;
      }

      public Boolean IsSameGrid(Position Position)
      {
         m_check_disposed();
         Boolean result = Position_IsSameGrid(m_handle, Position != null ? Position.m_handle : 0);
         m_check_err();
         return result;
      }

      private void m_check_err()
      {
         // Runs after each native call, using the Error object bound to this handle.
         m_error.m_check_err();
      }
   }
}
