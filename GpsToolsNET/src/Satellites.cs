/*
 * Wraps two kinds of GpsLibCE objects: a satellite collection and the individual satellites it
 * hands out. Satellites.Item asks the native collection for the handle at an index and wraps it in
 * a new Satellite, which then owns that handle and deletes it on Dispose or finalization. Count
 * reports how many entries the collection holds. Every property reads its value live from the
 * native object after a disposed check and then runs that object's own error check. Both classes
 * can be constructed only inside the assembly, from handles obtained elsewhere.
 */
using System;
using System.Runtime.InteropServices;
namespace GpsToolsNET
{
   /// <summary>
   /// Satellite object
   /// </summary>
   public class Satellite : IDisposable
   {
      private Int32 m_handle;
      private Error m_error;

      #region Win32
      [DllImportAttribute("GpsLibCE")]
      private static extern void Satellite_Delete(Int32 handle);

      [DllImportAttribute("GpsLibCE")]
      private static extern Int32 Satellite_GetErrHandle(Int32 handle);

      /// <summary>
      /// These getters return their values directly as Int16 or Boolean instead of through ref
      /// parameters.
      /// </summary>
      [DllImportAttribute("GpsLibCE")]
      private static extern Int16 Satellite_GetID(Int32 handle);

      [DllImportAttribute("GpsLibCE")]
      private static extern Int16 Satellite_GetSNR(Int32 handle);

      [DllImportAttribute("GpsLibCE")]
      private static extern Int16 Satellite_GetElevation(Int32 handle);

      [DllImportAttribute("GpsLibCE")]
      private static extern Int16 Satellite_GetAzimuth(Int32 handle);

      /// <summary>
      /// The Boolean return marshals as a 4-byte BOOL, so any nonzero value means true.
      /// </summary>
      [DllImportAttribute("GpsLibCE")]
      private static extern Boolean Satellite_GetUsedForFix(Int32 handle);
      #endregion


      private Boolean m_disposed = false;

      /// <summary>
      /// For internal use
      /// </summary>
      internal Satellite(Int32 handle)
      {
         // Takes ownership of the handle; Dispose or the finalizer passes it to Satellite_Delete.
         m_handle = handle;
         m_error = new Error(Satellite_GetErrHandle(m_handle));
      }

      ~Satellite()
      {
         Dispose(false);
      }
      /// <summary>
      /// Release all resources
      /// </summary>
      public void Dispose()
      {
         Dispose(true);

         GC.SuppressFinalize(this);
      }

      /// <summary>
      /// Release all resources
      /// </summary>
      protected virtual void Dispose(bool disposing)
      {
         // This guard keeps the handle from being deleted twice.
         if (!m_disposed)
         {
            if (disposing)
            {
               m_error = null;
            }

            // Release unmanaged resources. 
            Satellite_Delete(m_handle);
            m_handle = 0;
         }
         m_disposed = true;         
      }

      private void m_check_disposed()
      {
         if (m_disposed)
         {
            throw new ObjectDisposedException("Satellite");
         }
      }

      /// <summary>
      /// ID of satellite
      /// </summary>
      public Int16 ID
      {
         get
         {
            m_check_disposed();
            Int16 v = Satellite_GetID(m_handle);
            m_check_err();
            return v;
         }
      }

      /// <summary>
      /// Signal to noise ratio
      /// </summary>
      public Int16 SNR
      {
         get
         {
            m_check_disposed();
            // The native Int16 is returned as is, with no scaling or conversion; Elevation and
            // Azimuth below work the same way.
            Int16 v = Satellite_GetSNR(m_handle);
            m_check_err();
            return v;
         }
      }

      /// <summary>
      /// Elevation angle in degrees
      /// </summary>
      public Int16 Elevation
      {
         get
         {
            m_check_disposed();
            Int16 v = Satellite_GetElevation(m_handle);
            m_check_err();
            return v;
         }
      }

      /// <summary>
      /// Azimuth in degrees
      /// </summary>
      public Int16 Azimuth
      {
         get
         {
            m_check_disposed();
            Int16 v = Satellite_GetAzimuth(m_handle);
            m_check_err();
            return v;
         }
      }

      /// <summary>
      /// True if a satellite is used to calculate coordinates
      /// </summary>
      public Boolean UsedForFix
      {
         get
         {
            m_check_disposed();
            Boolean v = Satellite_GetUsedForFix(m_handle);
            m_check_err();
            return v;
         }
      }

      private void m_check_err()
      {
         m_error.m_check_err();
      }
   }

   /// <summary>
   /// Satellites object
   /// </summary>
   public class Satellites : IDisposable
   {
      private Int32 m_handle;
      private Error m_error;

      #region Win32
      /// <summary>
      /// Internal, so other types in the assembly can release a collection handle.
      /// </summary>
      [DllImportAttribute("GpsLibCE")]
      internal static extern void Satellites_Delete(Int32 handle);

      [DllImportAttribute("GpsLibCE")]
      private static extern Int32 Satellites_GetErrHandle(Int32 handle);

      /// <summary>
      /// Returns the handle of the satellite at inx, and Item treats 0 as none.
      /// </summary>
      [DllImportAttribute("GpsLibCE")]
      private static extern Int32 Satellites_Item(Int32 handle, Int16 inx);

      [DllImportAttribute("GpsLibCE")]
      private static extern Int16 Satellites_GetCount(Int32 handle);
      #endregion


      private Boolean m_disposed = false;

      /// <summary>
      /// For internal use
      /// </summary>
      internal Satellites(Int32 handle)
      {
         m_handle = handle;
         m_error = new Error(Satellites_GetErrHandle(m_handle));
      }

      ~Satellites()
      {
         Dispose(false);
      }
      /// <summary>
      /// Release all resources
      /// </summary>
      public void Dispose()
      {
         Dispose(true);

         GC.SuppressFinalize(this);
      }

      /// <summary>
      /// Release all resources
      /// </summary>
      protected virtual void Dispose(bool disposing)
      {
         if (!m_disposed)
         {
            if (disposing)
            {
               m_error = null;
            }

            // Release unmanaged resources. 
            Satellites_Delete(m_handle);
            // The handle is zeroed once it has been deleted.
            m_handle = 0;
         }
         m_disposed = true;         
      }

      private void m_check_disposed()
      {
         if (m_disposed)
         {
            throw new ObjectDisposedException("Satellites");
         }
      }

      /// <summary>
      /// Satellite item
      /// </summary>
      public Satellite Item(Int16 Index)
      {
         m_check_disposed();
         // Index is not checked against Count here and goes straight to the native call.
         Int32 h = Satellites_Item(m_handle, Index);
         m_check_err();
         if (h != 0)
         {
            // Each call wraps the returned handle in a new Satellite that the caller should
            // dispose.
            return new Satellite(h);
         }
         else
         {
            return null;
         }
      }

      /// <summary>
      /// Number of satellites
      /// </summary>
      public Int16 Count
      {
         get
         {
            m_check_disposed();
            // Count is read fresh on every get, so it follows whatever the native collection holds
            // now.
            Int16 v = Satellites_GetCount(m_handle);
            m_check_err();
            return v;
         }
      }

      private void m_check_err()
      {
         m_error.m_check_err();
      }
   }
}
