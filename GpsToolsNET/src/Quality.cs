/*
 * Wraps a native GpsLibCE quality object and exposes its dilution-of-precision values HDOP, VDOP
 * and PDOP. Each value is fetched live by one native call on the handle, after a disposed check
 * and followed by an error check, so nothing is cached. Instances are created only inside the
 * assembly from an existing handle, which the object then owns and deletes at most once, through
 * Dispose or the finalizer.
 */
using System;
using System.Runtime.InteropServices;
namespace GpsToolsNET
{
   /// <summary>
   /// Quality object
   /// </summary>
   public class Quality : IDisposable
   {
      private Int32 m_handle;
      private Error m_error;

      #region Win32
      /// <summary>
      /// Internal rather than private, so other types in this assembly can call it.
      /// </summary>
      [DllImportAttribute("GpsLibCE")]
      internal static extern void Quality_Delete(Int32 handle);

      [DllImportAttribute("GpsLibCE")]
      private static extern Int32 Quality_GetErrHandle(Int32 handle);

      [DllImportAttribute("GpsLibCE")]
      private static extern void Quality_GetHDOP(Int32 handle, ref Double v);

      [DllImportAttribute("GpsLibCE")]
      private static extern void Quality_GetVDOP(Int32 handle, ref Double v);

      [DllImportAttribute("GpsLibCE")]
      private static extern void Quality_GetPDOP(Int32 handle, ref Double v);
      #endregion


      private Boolean m_disposed = false;

      /// <summary>
      /// For internal use
      /// </summary>
      internal Quality(Int32 handle)
      {
         // Takes ownership of the given handle, so it will later be passed to Quality_Delete.
         m_handle = handle;
         m_error = new Error(Quality_GetErrHandle(m_handle));
      }

      ~Quality()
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
         // This guard makes sure the handle is deleted only once, however Dispose and the
         // finalizer interleave.
         if (!m_disposed)
         {
            if (disposing)
            {
               m_error = null;
            }

            // Release unmanaged resources. 
            Quality_Delete(m_handle);
            m_handle = 0;
         }
         m_disposed = true;         
      }

      private void m_check_disposed()
      {
         if (m_disposed)
         {
            throw new ObjectDisposedException("Quality");
         }
      }

      /// <summary>
      /// Horizontal Dilution of Precision
      /// </summary>
      public Double HDOP
      {
         get
         {
            m_check_disposed();
            Double v = 0;
            // The native call writes into the local v, which starts at 0.
            Quality_GetHDOP(m_handle, ref v);
            m_check_err();
            return v;
         }
      }

      /// <summary>
      /// Vertical Dilution of Precision
      /// </summary>
      public Double VDOP
      {
         get
         {
            m_check_disposed();
            Double v = 0;
            Quality_GetVDOP(m_handle, ref v);
            m_check_err();
            return v;
         }
      }

      /// <summary>
      /// Position Dilution of Precision
      /// </summary>
      public Double PDOP
      {
         get
         {
            m_check_disposed();
            Double v = 0;
            Quality_GetPDOP(m_handle, ref v);
            m_check_err();
            return v;
         }
      }

      private void m_check_err()
      {
         // Checks the error state of this quality object's own native error handle.
         m_error.m_check_err();
      }
   }
}
