/*
 * Turns BSTR pointers returned by GpsLibCE into managed strings and frees them through
 * SysFreeString.
 */
using System;
using System.Runtime.InteropServices;
namespace GpsToolsNET
{
   internal class Tools
   {
      internal Tools()
      {
      }

      [DllImport("oleaut32.dll")]
      static extern Int32 SysFreeString(IntPtr bstr);

      internal static String BstrToString(IntPtr bz)
      {
         // A zero pointer yields null and nothing is freed. Otherwise the UTF-16 text up to the
         // first null character is copied before the BSTR is released, so the returned string
         // outlives the native memory.
         String v = (bz != IntPtr.Zero) ? Marshal.PtrToStringUni(bz) : null;
         if (bz != IntPtr.Zero)
         {
            SysFreeString(bz);
         }
         return v;
      }
   }
}
