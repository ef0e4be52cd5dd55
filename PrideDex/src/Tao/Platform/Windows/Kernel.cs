/*
 * P/Invoke wrappers for Windows CE coredll functions, plus a device-bound licence scheme built on
 * them. GetDeviceID turns the device identifier into dash-separated two-digit hex bytes. It tries
 * KernelIoControl, then GetDeviceUniqueID, then IOCTL_HAL_GET_DEVICEID, and may append "-11" or
 * "-22". The licence routines reverse that ID's byte order, use alternate bytes, and match each
 * against a licence byte equal to the device byte XOR 123 (GetCode). The licence file hides each
 * licence byte at a random offset in its own 50-byte block, with the offsets kept in a 50-byte
 * header. IsLicenceValid calls CreateNewLicenceFile, which asks for a key through the Register
 * dialog, when no file exists.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using PrideDex;


namespace Tao.Platform.Windows
{
    /// <summary>
    /// This sealed class allows for invoking unmanaged Kernel (system)
    /// functions.
    /// </summary>
    public sealed class Kernel
    {
        // Error return codes (the full set should be typed as Win32Error).
        private const int ERROR_NOT_SUPPORTED      = 50;
        /// <summary>
        /// KernelIoControl reports this when OutBuf is too small; the size it needs is then read
        /// from the buffer's first four bytes.
        /// </summary>
        private const int ERROR_INSUFFICIENT_BUFFER = 122;

        /// <summary>
        /// Only GetWindowsDirectory binds through this constant; the other imports name coredll.dll
        /// directly.
        /// </summary>
        private const string KERNEL_NATIVE_LIBRARY = "CoreDll.dll";
        private const CallingConvention CALLING_CONVENTION=System.Runtime.InteropServices.CallingConvention.Winapi;

        static int FILE_DEVICE_HAL = 0x00000101;
        static int FILE_ANY_ACCESS = 0;
        static int METHOD_BUFFERED = 0;
        /// <summary>
        /// Evaluates to 0x01010054: device type 0x101 in the high word, zero access and method
        /// bits, and 0x54 ORed into the low bits.
        /// </summary>
        static int IOCTL_HAL_GET_DEVICEID = (FILE_DEVICE_HAL<<16)|(FILE_ANY_ACCESS<<14)|0x54|METHOD_BUFFERED;

        /// <summary>
        /// Fills deviceIDOuput with an identifier derived from both the device and AppData, and
        /// sets pcbDeviceIDOutput to the number of bytes written.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint="GetDeviceUniqueID")]
        private static extern int GetDeviceUniqueID(
            [In, Out] byte[] AppData,
            int cbApplictionData,
            int dwDeviceIDVersion,
            [In, Out] byte[] deviceIDOuput,
            out uint pcbDeviceIDOutput);

        /// <summary>
        /// Writes the Windows directory path into buffer, which must have room for size characters.
        /// </summary>
        [DllImport(Tao.Platform.Windows.Kernel.KERNEL_NATIVE_LIBRARY,
                            CharSet = CharSet.Auto,SetLastError = true)]
        public static extern int
                              GetWindowsDirectory([Out]StringBuilder buffer,
                                                  int size);

        /// <summary>
        /// Callers pass no input buffer and an output buffer whose first four bytes they set to its
        /// own length. SetLastError lets Marshal.GetLastWin32Error read the failure code.
        /// </summary>
        [DllImport("CoreDll.dll", EntryPoint = "KernelIoControl", SetLastError = true)]
        private static extern bool KernelIoControl(
            int IoControlCode,
            IntPtr InputBuffer,
            int InputBufferSize,
            byte[] OutputBuffer,
            int OutputBufferSize,
            ref int BytesReturned);

        [DllImport("coredll.dll", EntryPoint = "GetDeviceCaps")]
        public static extern int GetDeviceCaps(IntPtr hdc, int index);

        [DllImport("coredll.dll", EntryPoint = "GetCapture")]
        public static extern int GetCapture();

        [DllImport("deviceConstantsAccess.dll", EntryPoint = "getSerialNumber", SetLastError = true)]
        public static extern bool getSerialNumber(
            byte[] OutputBuffer,
            int BytesReturned);

        /// <summary>
        /// The three sources are tried in order, and each formats nonzero bytes as uppercase hex
        /// joined by dashes. VelleVanVer 1 appends "-11", 0 appends "-22", and any other value
        /// appends nothing. If a source yields only zero bytes, the result is just the suffix, or
        /// "" when there is none.
        /// </summary>
        public static string GetDeviceID(int VelleVanVer)
        {
            int ioctlcode = 2053;
            byte[] InBuf = new byte[0x100];
            int InBufSize = InBuf.Length;
            // The buffer length is written little-endian into the first four bytes before the
            // call.
            BitConverter.GetBytes(InBufSize).CopyTo(InBuf, 0);

            int BytesReturned = 0;
            // On success, the loop below scans the full 256-byte buffer rather than only
            // BytesReturned bytes.
            bool bStatus = Tao.Platform.Windows.Kernel.KernelIoControl(ioctlcode, IntPtr.Zero, 0, InBuf, InBufSize, ref BytesReturned);

            System.Text.StringBuilder sb = new StringBuilder();

            if (bStatus)
            {
                bool FirstOut =false;
                for(int i=0;i<InBufSize;i++)
                {
                    // Zero bytes are skipped and dashes go only between emitted bytes, so 00 0A 00
                    // B0 gives "0A-B0".
                    if (InBuf[i] != 0)
                    {
                        if (!FirstOut)
                        {
                            FirstOut = true;
                        }
                        else
                        {
                            sb.Append("-");
                        }
                        sb.Append(string.Format("{0:X2}", InBuf[i]));
                    }
                }
            }
            else
            {
                string AppData = "VelleVan CE";

                int cbApplictionData = 1;
                // Each character is cast to a byte, keeping only its low eight bits; the 11
                // characters give 11 bytes.
                byte[] pAppData = new byte[AppData.Length];
                for(int i=0;i<AppData.Length;i++)
                {
                    pAppData[i] =(byte)AppData[i];
                }
                cbApplictionData= pAppData.Length;

                int dwDeviceIDVersion = 1;
                byte[] deviceIDOuput=new byte[20];

                uint pcbDeviceIDOutput=20;

                try
                {
                    GetDeviceUniqueID(pAppData, cbApplictionData, dwDeviceIDVersion, deviceIDOuput, out pcbDeviceIDOutput);
                    // Success is judged by the byte count, not by the function's return value, and
                    // an exception such as a missing entry point counts as failure.
                    bStatus = pcbDeviceIDOutput!=0;
                }
                catch (Exception)
                {
                    bStatus = false;
                }
                if (bStatus)
                {
                    bool FirstOut = false;
                    // Only the first pcbDeviceIDOutput bytes of the 20-byte buffer are read.
                    for (int i = 0; i < pcbDeviceIDOutput; i++)
                    {
                        if (deviceIDOuput[i] != 0)
                        {
                            if (!FirstOut)
                            {
                                FirstOut = true;
                            }
                            else
                            {
                                sb.Append("-");
                            }
                            sb.Append(string.Format("{0:X2}", deviceIDOuput[i]));
                        }
                    }
                }
                else
                {

                    // Starts with 60 bytes; the loop below grows the buffer if the driver reports
                    // it is too small.
                    byte[] OutBuf = new byte[60];
                    int lError;

                    bool bDone = false;
                    int OutBufSize = OutBuf.Length;
                    BitConverter.GetBytes(OutBufSize).CopyTo(OutBuf, 0);

                    BytesReturned = 0;

                    // Repeats until the call succeeds. Each ERROR_INSUFFICIENT_BUFFER regrows the
                    // buffer, and any other error leaves the method with an exception instead of
                    // returning an ID.
                    while (!bDone)
                    {
                        bDone = Tao.Platform.Windows.Kernel.KernelIoControl(
                            IOCTL_HAL_GET_DEVICEID, IntPtr.Zero, 0, OutBuf, OutBufSize, ref BytesReturned);

                        if (!bDone)
                        {
                            lError = Marshal.GetLastWin32Error();
                            switch (lError)
                            {
                                case ERROR_INSUFFICIENT_BUFFER:
                                    // The first four bytes now hold the size the driver asked for.
                                    // The new buffer gets that size stamped into its own first
                                    // four bytes before the retry.
                                    OutBufSize = BitConverter.ToInt32(OutBuf, 0);
                                    OutBuf = new byte[OutBufSize];
                                    BitConverter.GetBytes(OutBufSize).CopyTo(OutBuf, 0);
                                    break;

                                case ERROR_NOT_SUPPORTED:
                                    throw new NotSupportedException("IOCTL_HAL_GET_DEVICEID is not supported on this device",
                                        new Win32Exception(lError));

                                default:
                                    throw new Win32Exception(lError, "Unexpected error");
                            }
                        }
                    }
                    // The result starts with 32-bit header fields: preset ID offset and size at
                    // bytes 4 and 8, platform ID offset and size at 12 and 16. Only the preset ID
                    // bytes are formatted.
                    int dwPresetIDOffset = BitConverter.ToInt32(OutBuf, 4);
                    int dwPresetIDSize = BitConverter.ToInt32(OutBuf, 8);
                    int dwPlatformIDOffset = BitConverter.ToInt32(OutBuf, 12);
                    int dwPlatformIDSize = BitConverter.ToInt32(OutBuf, 16);
                    bool FirstOut = false;
                    for (int i = dwPresetIDOffset; i < dwPresetIDOffset + dwPresetIDSize; i++)
                    {
                        // This source leaves out both 0x00 and 0xFF bytes.
                        if (OutBuf[i] != 0 && OutBuf[i] != 255)
                        {
                            if (!FirstOut)
                            {
                                FirstOut = true;
                            }
                            else
                            {
                                sb.Append("-");
                            }
                            sb.Append(string.Format("{0:X2}", OutBuf[i]));
                        }
                    }
                }
            }
            // Version 2, and any value other than 0 or 1, leaves the ID unchanged.
            if (VelleVanVer != 2)
            {
                if (VelleVanVer == 1)
                {
                    sb.Append("-");
                    sb.Append("1");
                    sb.Append("1");
                }
                else if (VelleVanVer == 0)
                {
                    sb.Append("-");
                    sb.Append("2");
                    sb.Append("2");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// XOR with 123 (0x7B) is its own inverse: 0x3F gives 0x44, and 0x44 gives 0x3F again.
        /// </summary>
        public static byte GetCode(byte mvalue)
        {
            byte mRes=(byte)(mvalue ^123);
            return mRes;
        }

        /// <summary>
        /// Keeps the groups at even positions and joins them without dashes, so "AA-BB-CC-DD"
        /// becomes "AACC".
        /// </summary>
        public static string PrevedNaHeslovany(string mvalue)
        {
            string mres="";
            string[] ArPom = mvalue.Split(Convert.ToChar("-"));
            int pomi = 0;
            foreach (string mpomS in ArPom)
            {
                if(pomi==0)
                {
                    mres += mpomS;
                    pomi=1;
                }
                else
                {
                    pomi=0;
                }
            }
            return mres;
        }

        /// <summary>
        /// Trims the input and splits it into dash-separated pairs, so "AACCE" becomes "AA-CC"; an
        /// odd last character is dropped.
        /// </summary>
        public static string PrevedZHeslovanyho(string mvalue)
        {
            string mres="";
            mvalue = mvalue.Trim();
            for (int i = 0; i < mvalue.Length; i = i + 2)
            {
                if ((i + 1) < mvalue.Length)
                {
                    string mpom = mvalue.Substring(i, 2);
                    if (i != 0)
                        mres += "-";
                    mres += mpom;
                }
            }
            return mres;
        }

        /// <summary>
        /// DeviceID groups are first reversed, so "01-02-03" becomes "03-02-01". At positions 0, 2,
        /// 4 and so on of that list, each nonzero byte must match the LicenceID element at the same
        /// index once passed through GetCode; a mismatch returns false at once. For example, a
        /// reversed ID starting "3F" needs LicenceID element 0 to be "44".
        /// </summary>
        public static bool TestLicenceID(string DeviceID, string LicenceID)
        {
            string mDeviceID="";
            int i = 0;
            string[] ArPom = DeviceID.Split(Convert.ToChar("-"));
            // Prepending each group to the string built so far reverses the group order.
            foreach (string mpom in ArPom)
            {
                if (i != 0)
                    mDeviceID = "-" + mDeviceID;
                mDeviceID = mpom + mDeviceID;
                i++;
            }
            ArPom = mDeviceID.Split(Convert.ToChar("-"));
            i = 0;
            int par = 0;
            foreach (string mn in ArPom)
            {
                string mpomS = mn.Trim();
                byte ma = FromHexToByte(mpomS);
                byte xmbye = GetCode(ma);
                if (par == 0)
                {
                    if (ma > 0)
                    {
                        // Reassigning ArPom does not disturb the outer foreach, which keeps
                        // enumerating the reversed device array it started with.
                        ArPom = LicenceID.Split(Convert.ToChar("-"));
                        int pl = 0;
                        foreach (string mxpom in ArPom)
                        {
                            if (pl == i)
                            {
                                string mpom2S = mxpom.Trim();
                                byte mkbyte = FromHexToByte(mpom2S);
                                if (xmbye != mkbyte)
                                    return false;
                                break;
                            }
                            pl++;
                        }
                    }
                    par = 1;
                }
                else
                {
                    par = 0;
                }
                i++;
            }
            return true;
        }

        /// <summary>
        /// Parses one or two hex digits in either case; an unknown character counts as 0, and a
        /// string longer than two characters returns 0. For "3F", the first digit has me = 1 and
        /// adds 1*16*3 = 48, and the second adds 15, giving 63.
        /// </summary>
        public static byte FromHexToByte(string pomS)
        {
            int plus = 0;
            pomS = pomS.Trim();
            if (pomS.Length <= 2)
            {
                for (int i = 0; i < pomS.Length; i++)
                {
                    // me is the digit's place: 1 for the high digit of a two-character string, 0
                    // for the last digit.
                    int me = (pomS.Length - 1) - i;
                    char x = pomS[i];
                    if (me == 0)
                    {
                        switch (x)
                        {
                            case '0': plus = plus + 0; break;
                            case '1': plus = plus + 1; break;
                            case '2': plus = plus + 2; break;
                            case '3': plus = plus + 3; break;
                            case '4': plus = plus + 4; break;
                            case '5': plus = plus + 5; break;
                            case '6': plus = plus + 6; break;
                            case '7': plus = plus + 7; break;
                            case '8': plus = plus + 8; break;
                            case '9': plus = plus + 9; break;
                            case 'A': plus = plus + 10; break;
                            case 'a': plus = plus + 10; break;
                            case 'B': plus = plus + 11; break;
                            case 'b': plus = plus + 11; break;
                            case 'C': plus = plus + 12; break;
                            case 'c': plus = plus + 12; break;
                            case 'D': plus = plus + 13; break;
                            case 'd': plus = plus + 13; break;
                            case 'E': plus = plus + 14; break;
                            case 'e': plus = plus + 14; break;
                            case 'F': plus = plus + 15; break;
                            case 'f': plus = plus + 15; break;
                            default: break;
                        }
                    }
                    else
                    {
                        switch (x)
                        {
                            case '0': plus = plus + 0; break;
                            case '1': plus = plus + me * 16; break;
                            case '2': plus = plus + me * 16 * 2; break;
                            case '3': plus = plus + me * 16 * 3; break;
                            case '4': plus = plus + me * 16 * 4; break;
                            case '5': plus = plus + me * 16 * 5; break;
                            case '6': plus = plus + me * 16 * 6; break;
                            case '7': plus = plus + me * 16 * 7; break;
                            case '8': plus = plus + me * 16 * 8; break;
                            case '9': plus = plus + me * 16 * 9; break;
                            case 'A': plus = plus + me * 16 * 10; break;
                            case 'a': plus = plus + me * 16 * 10; break;
                            case 'B': plus = plus + me * 16 * 11; break;
                            case 'b': plus = plus + me * 16 * 11; break;
                            case 'C': plus = plus + me * 16 * 12; break;
                            case 'c': plus = plus + me * 16 * 12; break;
                            case 'D': plus = plus + me * 16 * 13; break;
                            case 'd': plus = plus + me * 16 * 13; break;
                            case 'E': plus = plus + me * 16 * 14; break;
                            case 'e': plus = plus + me * 16 * 14; break;
                            case 'F': plus = plus + me * 16 * 15; break;
                            case 'f': plus = plus + me * 16 * 15; break;
                            default: break;
                        }
                    }
                }
            }
            return (byte)plus;
        }

        /// <summary>
        /// Returns 0 when a file was written, 1 when the key fails TestLicenceID or a write throws,
        /// and 2 when the dialog is cancelled. The dialog shows the reversed device ID reduced to
        /// its even-position groups. The typed key is split into pairs and checked before anything
        /// is written.
        /// </summary>
        public static int CreateNewLicenceFile(string FILE_NAME, string DeviceID,string LanguageName)
        {
            string kDeviceID = "";
            int i = 0;
            string[] ArPom = DeviceID.Split(Convert.ToChar("-"));
            foreach (string mpom in ArPom)
            {
                if (i != 0)
                    kDeviceID = "-" + kDeviceID;
                kDeviceID = mpom + kDeviceID;
                i++;
            }
            kDeviceID = PrevedNaHeslovany(kDeviceID);
            Register mPom = new Register();
            mPom.Start(LanguageName);
            mPom.laDeviceID.Text = kDeviceID;
            mPom.textBox1.Text = "";

            // Any dialog result other than Cancel goes on to the key check.
            DialogResult diRes = mPom.ShowDialog();
            if (diRes != DialogResult.Cancel)
            {
                string LicenceID = PrevedZHeslovanyho(mPom.textBox1.Text);
                if (TestLicenceID(DeviceID, LicenceID))
                {
                    // Any existing file is deleted first, because FileMode.CreateNew throws when
                    // the file already exists.
                    if (System.IO.File.Exists(FILE_NAME))
                    {
                        System.IO.File.Delete(FILE_NAME);
                    }
                    FileStream mofs = new FileStream(FILE_NAME, System.IO.FileMode.CreateNew);
                    BinaryWriter myoldfilestream = new BinaryWriter(mofs);
                    // Bytes 0 to 49 form the header; header byte i will hold the offset of licence
                    // byte i inside block i.
                    for (int q = 0; q < 50; q++)
                    {
                        byte pombyte = 0x00;
                        myoldfilestream.Write(pombyte);
                    }
                    // Each dash-separated key element gets one header slot and one 50-byte block,
                    // in key order.
                    ArPom = LicenceID.Split(Convert.ToChar("-"));
                    i = 0;
                    foreach (string mpom in ArPom)
                    {
                        string mpomKS = mpom.Trim();
                        byte ma = FromHexToByte(mpomKS);
                        if (ma >= 0)
                        {
                            byte[] tRandomX = new byte[1];
                            IntPtr phProvX = IntPtr.Zero;
                            if (
                                !TimeProc.TimeProc.PocketGuid.WinApi.CryptAcquireContext(
                                    ref phProvX, null, null, 1,
                                    0xf0000000)) //PROV_RSA_FULL, CRYPT_VERIFYCONTEXT
                            {
                                throw new SystemException("Failed to acquire cryptography handle.");
                            }
                            if (!TimeProc.TimeProc.PocketGuid.WinApi.CryptGenRandom(phProvX,
                                tRandomX.Length,//length of bytes to generate
                                tRandomX))
                            {
                                throw new SystemException("Failed to generate cryptography random bytes.");
                            }
                            // Subtracting 50 until the value drops below 50 maps the random byte
                            // into 0..49; 173 becomes 23, a valid offset inside a block.
                            byte strbyte = tRandomX[0];
                            while (strbyte >= 50)
                            {
                                strbyte = (byte)(strbyte - 50);
                            }
                            // Stores the offset in header slot i.
                            mofs.Position = i;
                            myoldfilestream.Write(strbyte);
                            try
                            {
                                // Block i spans bytes (i+1)*50 to (i+1)*50+49. For i = 2 and
                                // offset 23, the licence byte lands at byte 173, and the other 49
                                // bytes of the block are random.
                                mofs.Position = (i + 1) * 50;
                                for (int j = 0; j < 50; j++)
                                {
                                    byte valbyte;
                                    if (j != strbyte)
                                    {
                                        if (!TimeProc.TimeProc.PocketGuid.WinApi.CryptGenRandom(phProvX,
                                            tRandomX.Length,//length of bytes to generate
                                            tRandomX))
                                        {
                                            throw new SystemException("Failed to generate cryptography random bytes.");
                                        }
                                        valbyte = tRandomX[0];
                                    }
                                    else
                                    {
                                        valbyte = ma;
                                    }
                                    myoldfilestream.Write(valbyte);
                                }
                            }
                            catch
                            {
                                // On a write failure, the partly written file stays on disk and 1
                                // is returned.
                                myoldfilestream.Close();
                                mofs.Close();
                                return 1;
                            }
                        }
                        else
                        {
                            try
                            {
                                byte[] tRandomX = new byte[1];
                                IntPtr phProvX = IntPtr.Zero;

                                if (
                                    !TimeProc.TimeProc.PocketGuid.WinApi.CryptAcquireContext(
                                        ref phProvX, null, null, 1,
                                            0xf0000000)) //PROV_RSA_FULL, CRYPT_VERIFYCONTEXT
                                {
                                    throw new SystemException("Failed to acquire cryptography handle.");
                                }
                                mofs.Position = (i + 1) * 50;
                                for (int j = 0; j < 50; j++)
                                {
                                    if (!TimeProc.TimeProc.PocketGuid.WinApi.CryptGenRandom(phProvX,
                                        tRandomX.Length,//length of bytes to generate
                                        tRandomX))
                                    {
                                        throw new SystemException("Failed to generate cryptography random bytes.");
                                    }
                                    byte strbyte = tRandomX[0];
                                    myoldfilestream.Write(strbyte);
                                }
                            }
                            catch
                            {
                                myoldfilestream.Close();
                                mofs.Close();
                                return 1;
                            }
                        }
                        i++;
                    }
                    myoldfilestream.Close();
                    mofs.Close();
                    return 0;
                }
                else
                    return 1;
            }
            else
                return 2;
        }

        /// <summary>
        /// Returns 0 when every checked byte matches, 1 on a mismatch or a read failure, and
        /// CreateNewLicenceFile's result when the file is missing. Here, zero bytes of the reversed
        /// device ID do not advance the alternation, but i still counts them. Header slots and
        /// blocks are therefore indexed by position in the full reversed list.
        /// </summary>
        public static int IsLicenceValid(string FILE_NAME, string DeviceID,string LanguageName)
        {
            if (System.IO.File.Exists(FILE_NAME))
            {
                // Opened read-only; this path never changes the file.
                FileStream mofs = new FileStream(FILE_NAME, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                BinaryReader myoldfilestream = new BinaryReader(mofs);
                string mDeviceID="";
                int i = 0;
                string[] ArPom = DeviceID.Split(Convert.ToChar("-"));
                foreach (string mpom in ArPom)
                {
                    if (i != 0)
                        mDeviceID = "-" + mDeviceID;
                    mDeviceID = mpom + mDeviceID;
                    i++;
                }
                ArPom = mDeviceID.Split(Convert.ToChar("-"));
                i = 0;
                int par = 0;
                foreach (string mn in ArPom)
                {
                    string mpomS = mn.Trim();
                    byte ma = FromHexToByte(mpomS);
                    if (ma > 0)
                    {
                        if (par == 0)
                        {
                            par = 1;

                            mofs.Position = i;
                            // Header byte i gives the offset of the stored licence byte inside
                            // block i.
                            byte strbyte = myoldfilestream.ReadByte();
                            byte itbyte = GetCode(ma);
                            try
                            {
                                // For i = 2 and header byte 23, this reads byte 173. A file too
                                // short to reach it makes ReadByte throw, which the catch below
                                // handles.
                                mofs.Position = (strbyte + ((i + 1) * 50));
                                byte atbyte = myoldfilestream.ReadByte();
                                // The stored byte must equal the device byte XOR 123, the same
                                // value TestLicenceID required the typed key to contain.
                                if (atbyte != itbyte)
                                {
                                    myoldfilestream.Close();
                                    mofs.Close();
                                    return 1;
                                }
                            }
                            catch
                            {
                                MessageBox.Show("Error reading file: "+i.ToString());
                                myoldfilestream.Close();
                                mofs.Close();
                                return 1;
                            }
                        }
                        else
                        {
                            par = 0;
                        }
                    }
                    i++;
                }
                myoldfilestream.Close();
                mofs.Close();
                return 0;
            }
            else
                return CreateNewLicenceFile(FILE_NAME, DeviceID,LanguageName);
        }

    }
}
