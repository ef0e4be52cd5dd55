/*
 * Tests the licence check in Kernel. The first test rebuilds the device id from the machine id and
 * compares it with GetDeviceID. The second runs IsLicenceValid with no licence file, answers the
 * Register dialog it opens, and checks the return code and that no file was written.
 * CheckAnswering installs its handler for the next Register dialog before the check runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Tao.Platform.Windows;
using Xunit;

namespace PrideDex.Tests
{
    public class LicenceTests
    {
        [Fact]
        public void DeviceIdIsTheDevicesUniqueIdForTheProgram()
        {
            // The trimmed machine id plus a fixed suffix is hashed with SHA-1 into 20 bytes.
            byte[] id = SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes(File.ReadAllText("/etc/machine-id").Trim() + "VelleVan CE"));
            // A last byte of 0x00 or 0x7B would let an empty licence number pass: the stand-in sets its high bit.
            if (id[19] == 0x00 || id[19] == 0x7B)
                id[19] ^= 0x80;
            // The expected id is the bytes as upper-case hex pairs joined by dashes, with every
            // zero byte dropped.
            string expected = string.Join("-", id.Where(b => b != 0).Select(b => b.ToString("X2")));
            Assert.Equal(expected, Kernel.GetDeviceID(2));
            // Argument 1 gives the same id followed by -11; argument 2 gives it bare.
            Assert.Equal(expected + "-11", Kernel.GetDeviceID(1));
        }

        private static int CheckAnswering(string licenceFile, string deviceId, string licence, string button)
        {
            bool shown = false;
            int result;
            using (TestFiles.Answer<Register>(register =>
            {
                // The dialog must come up with a device id filled in; the assert after the call
                // fails if it never opened.
                shown = register.laDeviceID.Text.Length > 0;
                register.textBox1.Text = licence;
                TestFiles.Press(register, button);
            }))
                result = Kernel.IsLicenceValid(licenceFile, deviceId, "");
            Assert.True(shown);
            return result;
        }

        [Fact]
        public void WithoutLicenceFileRegisterIsShownAndNeitherWrongNorEmptyNumberNorCancelWritesOne()
        {
            using (TestFiles files = new TestFiles())
            {
                string licenceFile = files.PathOf("PrideDex.lic");
                string deviceId = Kernel.GetDeviceID(2);
                // The number checked first is the code of the device id's last byte: give another.
                byte last = Kernel.FromHexToByte(deviceId.Split('-').Last());
                // XOR with 0xFF always gives a byte different from the expected code; 00 is then
                // appended.
                string wrong = ((byte)(Kernel.GetCode(last) ^ 0xFF)).ToString("X2") + "00";

                // OK with a wrong or empty number returns 1, and Cancel returns 2; none of them
                // creates the licence file.
                Assert.Equal(1, CheckAnswering(licenceFile, deviceId, wrong, "OK"));
                Assert.False(File.Exists(licenceFile));
                Assert.Equal(1, CheckAnswering(licenceFile, deviceId, "", "OK"));
                Assert.False(File.Exists(licenceFile));
                Assert.Equal(2, CheckAnswering(licenceFile, deviceId, "", "Cancel"));
                Assert.False(File.Exists(licenceFile));
            }
        }
    }
}
