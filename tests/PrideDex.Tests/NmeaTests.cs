/*
 * Runs known NMEA sentences through the parser and checks what comes back as fix, movement,
 * quality and satellite objects. It also checks that checksums are enforced, times GetGpsFix's
 * waiting and once-only delivery, and checks which thread runs the event handlers and how events
 * are held back. Most tests set NoEvents and pull results with the Get methods instead of
 * receiving them in handlers. Port tests point a numbered COM port at a file or a pseudo-terminal
 * through a GPSLIBCE_COM environment variable that is set before ComPort. Errors are recognised by
 * the bracketed code at the start of each exception message, and returned objects are disposed in
 * using blocks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using GpsToolsNET;
using Xunit;

namespace PrideDex.Tests
{
    public class NmeaTests
    {
        // A receiver's log (the worked examples of the NMEA 0183 sentences).
        public const string GGA = "$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*47";
        /// <summary>
        /// RMC repeats GGA's time and adds the date 230394, speed 022.4 knots, track 084.4 and
        /// variation 003.1 W, which are read back as 23 March 1994, 22.4, 84.4 and -3.1.
        /// </summary>
        public const string RMC = "$GPRMC,123519,A,4807.038,N,01131.000,E,022.4,084.4,230394,003.1,W*6A";
        /// <summary>
        /// GSA lists the satellites used for the fix (4, 5, 9, 12, 24), followed by PDOP, HDOP and
        /// VDOP.
        /// </summary>
        public const string GSA = "$GPGSA,A,3,04,05,,09,12,,,24,,,,,2.5,1.3,2.1*39";
        /// <summary>
        /// The two GSV sentences form one set of two messages with four satellites each, eight in
        /// all; the satellite list is complete only after the second one.
        /// </summary>
        public const string GSV1 = "$GPGSV,2,1,08,01,40,083,46,02,17,308,41,12,07,344,39,14,22,228,45*75";
        public const string GSV2 = "$GPGSV,2,2,08,04,56,102,44,05,30,240,40,09,12,056,36,24,65,170,47*7D";
        /// <summary>
        /// VTG gives true track 054.7, magnetic track 034.4 and speed 005.5 knots or 010.2 km/h.
        /// </summary>
        public const string VTG = "$GPVTG,054.7,T,034.4,M,005.5,N,010.2,K*48";
        /// <summary>
        /// GLL has a western longitude, so it is read as negative.
        /// </summary>
        public const string GLL = "$GPGLL,4916.45,N,12311.12,W,225444,A*31";
        /// <summary>
        /// GGA2 is GGA one and a half seconds later, with fractional seconds 20.50 and a slightly
        /// moved position, so it carries its own checksum.
        /// </summary>
        public const string GGA2 = "$GPGGA,123520.50,4807.040,N,01131.010,E,1,08,0.9,545.6,M,46.9,M,,*6A";

        [Fact]
        public void ReceiverLogGivesFixMovementQualityAndSatellites()
        {
            // Sentences go one at a time into one parser, so each Get call sees the state built up
            // from everything parsed before it.
            using (NmeaParser parser = new NmeaParser())
            {
                parser.NoEvents = true;
                parser.Parse(GGA);
                // GGA carries no date, so the fix's UTC has year 1, January 1, and only the time
                // 12:35:19 is filled in.
                using (GpsFix fix = parser.GetGpsFix(0, -1))
                using (Position position = fix.Position)
                {
                    Assert.Equal(1, fix.FixType);
                    Assert.Equal(new DateTime(1, 1, 1, 12, 35, 19), fix.UTC);
                    // Latitude comes from ddmm.mmm: 4807.038 is 48 degrees plus 7.038 minutes,
                    // about 48.1173 degrees, compared to nine decimal places.
                    Assert.Equal(48 + 7.038 / 60, position.Latitude, 9);
                    Assert.Equal(11 + 31.0 / 60, position.Longitude, 9);
                    // Altitude(0) is in metres, and 545.4 is the GGA altitude field.
                    Assert.Equal(545.4, position.Altitude(0), 9);
                }

                // RMC supplies the date and GGA2 then moves the time on, so the fix joins RMC's 23
                // March 1994 with GGA2's 12:35:20.50.
                parser.Parse(RMC);
                parser.Parse(GGA2);
                using (GpsFix fix = parser.GetGpsFix(0, -1))
                    Assert.Equal(new DateTime(1994, 3, 23, 12, 35, 20, 500), fix.UTC);
                using (Movement movement = parser.GetMovement(0))
                {
                    // Speed units by index are 0 knots as sent, 1 km/h at 1.852 per knot, 2
                    // statute miles per hour and 3 metres per second; for example 22.4 knots gives
                    // 41.4848 km/h and about 11.524 m/s.
                    Assert.Equal(22.4, movement.Speed(0), 9);
                    Assert.Equal(22.4 * 1.852, movement.Speed(1), 9);
                    Assert.Equal(22.4 * 1852 / 1609.344, movement.Speed(2), 9);
                    Assert.Equal(22.4 * 1852 / 3600, movement.Speed(3), 9);
                    Assert.Equal(84.4, movement.Heading, 9);
                    // A westerly variation is negative, so 003.1,W becomes -3.1.
                    Assert.Equal(-3.1, movement.MagneticVariation, 9);
                    // Unit 4 lies outside 0 to 3, so Speed throws with code -1.
                    Assert.StartsWith("[-1] ", Assert.Throws<Exception>(() => movement.Speed(4)).Message);
                }
                // VTG replaces RMC's movement with 5.5 knots and heading 54.7, and the variation
                // is derived as true minus magnetic track: 54.7 - 34.4 = 20.3.
                parser.Parse(VTG);
                using (Movement movement = parser.GetMovement(0))
                    Assert.Equal(new[] { 5.5, 54.7, 54.7 - 34.4 }, new[] { movement.Speed(0), movement.Heading, movement.MagneticVariation });

                parser.Parse(GSA);
                using (Quality quality = parser.GetQuality(0))
                    Assert.Equal(new[] { 2.5, 1.3, 2.1 }, new[] { quality.PDOP, quality.HDOP, quality.VDOP });

                parser.Parse(GSV1);
                // After only the first GSV of two, no satellite set is complete, so GetSatellites
                // returns null.
                Assert.Null(parser.GetSatellites(0));
                parser.Parse(GSV2);
                using (Satellites satellites = parser.GetSatellites(0))
                {
                    // Count 8 is the total announced in both GSV sentences.
                    Assert.Equal(8, satellites.Count);
                    var seen = new List<string>();
                    for (short i = 0; i < satellites.Count; i++)
                        using (Satellite s = satellites.Item(i))
                            seen.Add(s.ID + "/" + s.Elevation + "/" + s.Azimuth + "/" + s.SNR + (s.UsedForFix ? "*" : ""));
                    Assert.Equal(new[] { "1/40/83/46", "2/17/308/41", "12/7/344/39*", "14/22/228/45",
                        "4/56/102/44*", "5/30/240/40*", "9/12/56/36*", "24/65/170/47*" }, seen);
                    // Item is zero-based, so index 8 of 8 is out of range.
                    Assert.StartsWith("[-1] ", Assert.Throws<Exception>(() => satellites.Item(8)).Message);
                }

                parser.Parse(GLL);
                // After GLL, the longitude 12311.12,W gives -(123 + 11.12/60), about -123.1853
                // degrees.
                using (GpsFix fix = parser.GetGpsFix(0, 1))
                using (Position position = fix.Position)
                    Assert.Equal(-(123 + 11.12 / 60), position.Longitude, 9);
            }
        }

        [Fact]
        public void ChecksumsAreChecked()
        {
            using (NmeaParser parser = new NmeaParser())
            {
                parser.NoEvents = true;
                // Changing the hex digits after the star breaks the checksum and gives code -5.
                Assert.StartsWith("[-5] ", Assert.Throws<Exception>(() => parser.Parse(GGA.Replace("*47", "*48"))).Message);
                // A sentence without its leading $ is also rejected with -5.
                Assert.StartsWith("[-5] ", Assert.Throws<Exception>(() => parser.Parse(GGA.Substring(1))).Message);
                // bare keeps everything before the star, so it has no checksum at all and passes
                // until ChecksumMandatory is set.
                string bare = GGA.Substring(0, GGA.IndexOf('*'));
                parser.Parse(bare);
                parser.ChecksumMandatory = true;
                Assert.StartsWith("[-5] ", Assert.Throws<Exception>(() => parser.Parse(bare)).Message);
                // A correctly checksummed sentence still parses while the checksum is mandatory.
                parser.Parse(GGA);
            }
        }

        [Fact]
        public void GetGpsFixWaitsAndGivesEachFixOnce()
        {
            using (NmeaParser parser = new NmeaParser())
            {
                parser.NoEvents = true;
                // With nothing parsed, GetGpsFix(300, -1) waits out its timeout and returns null;
                // the check asks only for 250 ms, so a slightly early wake-up still passes.
                Stopwatch watch = Stopwatch.StartNew();
                Assert.Null(parser.GetGpsFix(300, -1));
                Assert.True(watch.ElapsedMilliseconds >= 250);

                parser.Parse(GGA);
                // After one GGA, a call with 2 as the second argument gives no fix.
                Assert.Null(parser.GetGpsFix(0, 2));
                parser.Parse(GGA);
                // A newly parsed GGA is handed out once: the call right after it returns a fix,
                // and the next call, with no new sentence, returns null.
                using (GpsFix fix = parser.GetGpsFix(0, -1))
                    Assert.NotNull(fix);
                Assert.Null(parser.GetGpsFix(0, -1));

                // A pool thread parses RMC after 200 ms while GetGpsFix(5000, 1) blocks; the year
                // 1994 shows that the fix came from RMC's date.
                ThreadPool.QueueUserWorkItem(delegate { Thread.Sleep(200); parser.Parse(RMC); });
                using (GpsFix fix = parser.GetGpsFix(5000, 1))
                    Assert.Equal(1994, fix.UTC.Year);
            }
        }

        [Fact]
        public void EveryEventReachesItsHandlerOnTheDispatchThreadOrTheParentsThread()
        {
            // Handlers add to seen from whatever thread raises the events, so every access locks
            // it.
            var seen = new HashSet<string>();
            using (NmeaParser parser = new NmeaParser())
            {
                // Each handler disposes the object it receives.
                parser.Generic += s => { lock (seen) seen.Add("Generic " + s.Command); s.Dispose(); };
                parser.OnGpsFix += f => { lock (seen) seen.Add("GpsFix " + f.FixType); f.Dispose(); };
                parser.OnMovement += m => { lock (seen) seen.Add("Movement " + m.Heading); m.Dispose(); };
                parser.OnQuality += q => { lock (seen) seen.Add("Quality " + q.PDOP); q.Dispose(); };
                parser.OnSatellites += s => { lock (seen) seen.Add("Satellites " + s.Count); s.Dispose(); };
                parser.OnComStatus += c => { lock (seen) seen.Add("ComStatus " + c.ValidNmea); c.Dispose(); };
                foreach (string sentence in new[] { GGA, RMC, GSA, GSV1, GSV2 })
                    parser.Parse(sentence);
                // Only a subset is awaited: two generic events plus one of each typed event,
                // carrying GGA's fix type, RMC's heading, GSA's PDOP and the GSV satellite count.
                string[] expected = { "Generic GPGGA", "Generic GPGSV", "GpsFix 1", "Movement 84.4", "Quality 2.5", "Satellites 8", "ComStatus True" };
                // Events arrive asynchronously, so the assertion waits until all expected entries
                // are present instead of checking right after Parse.
                Assert.True(TestFiles.WaitUntil(() => { lock (seen) return Array.TrueForAll(expected, seen.Contains); }));
            }

            using (Form form = new Form())
            using (NmeaParser parser = new NmeaParser())
            {
                // Reading Handle creates the form's window on the test thread; with Parent set to
                // the form, the OnGpsFix handler is expected to run on that same thread.
                IntPtr created = form.Handle;
                int uiThread = Thread.CurrentThread.ManagedThreadId, handlerThread = 0;
                parser.Parent = form;
                parser.OnGpsFix += f => { handlerThread = Thread.CurrentThread.ManagedThreadId; f.Dispose(); };
                parser.Parse(GGA);
                Assert.True(TestFiles.WaitUntil(() => handlerThread != 0));
                Assert.Equal(uiThread, handlerThread);
                // A condition that never holds turns WaitUntil into a 300 ms pause before the form
                // and parser are disposed.
                TestFiles.WaitUntil(() => false, 300);
            }
        }

        [Fact]
        public void NoEventsAndEventIntervalHoldEventsBack()
        {
            // The counters are raised with Interlocked because the handlers run on another thread.
            int generic = 0, fixes = 0;
            using (NmeaParser parser = new NmeaParser())
            {
                parser.Generic += s => { Interlocked.Increment(ref generic); s.Dispose(); };
                parser.OnGpsFix += f => { Interlocked.Increment(ref fixes); f.Dispose(); };
                // The first GGA is parsed with events off, so it counts for neither handler.
                parser.NoEvents = true;
                parser.Parse(GGA);
                parser.NoEvents = false;
                // After EventInterval(60000, 5), each of the next three sentences still raises
                // Generic, giving 3, but only one GpsFix event gets through within the 60 s
                // interval.
                parser.EventInterval(60000, 5);
                parser.Parse(GGA);
                parser.Parse(GGA2);
                parser.Parse(RMC);
                Assert.True(TestFiles.WaitUntil(() => generic == 3));
                // The 300 ms pause gives any extra fix event time to arrive before fixes is
                // checked to be 1.
                TestFiles.WaitUntil(() => false, 300);
                Assert.Equal(1, fixes);
            }
        }

        /// <summary>
        /// These libc pseudo-terminal calls open a master side, and the path of its slave device is
        /// handed to the parser as a serial port.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        private static extern int posix_openpt(int flags);
        [DllImport("libc")]
        private static extern int grantpt(int fd);
        [DllImport("libc")]
        private static extern int unlockpt(int fd);
        [DllImport("libc")]
        private static extern IntPtr ptsname(int fd);
        /// <summary>
        /// write and read return ssize_t, which is declared as IntPtr so its width matches the
        /// platform.
        /// </summary>
        [DllImport("libc")]
        private static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")]
        private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")]
        private static extern int close(int fd);

        [Fact]
        public void PortReadsARecordingAndATerminalAndWritesToIt()
        {
            using (TestFiles files = new TestFiles())
            using (NmeaParser parser = new NmeaParser())
            {
                parser.NoEvents = true;
                // COM7 is pointed at a file holding a GSA and an RMC line, and enabling the port
                // starts reading it at 9600 baud.
                Environment.SetEnvironmentVariable("GPSLIBCE_COM7", files.Write("walk.nmea", GSA + "\n" + RMC + "\n"));
                parser.ComPort = 7;
                parser.BaudRate = 9600;
                parser.PortEnabled = true;
                // The first fix comes from RMC, hence the year 1994.
                using (GpsFix fix = parser.GetGpsFix(3000, -1))
                    Assert.Equal(1994, fix.UTC.Year);
                // The recording starts again at its end.
                using (GpsFix fix = parser.GetGpsFix(3000, -1))
                    Assert.NotNull(fix);
                // ComStatus reports the port as a short, the baud rate, and that both valid NMEA
                // and a valid fix were seen.
                using (ComStatus status = parser.GetComStatus())
                    Assert.Equal(new object[] { (short)7, 9600, true, true }, new object[] { status.ComPort, status.BaudRate, status.ValidNmea, status.ValidFix });
                parser.PortEnabled = false;
                // WriteData on a disabled port fails with -4.
                Assert.StartsWith("[-4] ", Assert.Throws<Exception>(() => parser.WriteData("x")).Message);

                int master = posix_openpt(0x102);  // O_RDWR | O_NOCTTY
                // grantpt and unlockpt must both succeed before the slave named by ptsname can be
                // opened.
                Assert.True(master >= 0 && grantpt(master) == 0 && unlockpt(master) == 0);
                try
                {
                    Environment.SetEnvironmentVariable("GPSLIBCE_COM8", Marshal.PtrToStringAnsi(ptsname(master)));
                    parser.ComPort = 8;
                    parser.PortEnabled = true;
                    // The line ends in CR LF, as a receiver sends it, and GGA2's 20.50 seconds
                    // appear as 500 ms.
                    byte[] line = Encoding.ASCII.GetBytes(GGA2 + "\r\n");
                    write(master, line, (IntPtr)line.Length);
                    using (GpsFix fix = parser.GetGpsFix(3000, -1))
                        Assert.Equal(500, fix.UTC.Millisecond);

                    // Bytes passed to WriteData come out unchanged on the master side, and one
                    // read of up to 64 bytes returns the whole sentence.
                    parser.WriteData("$PSRF100,1*00\r\n");
                    byte[] answer = new byte[64];
                    int n = (int)read(master, answer, (IntPtr)answer.Length);
                    Assert.Equal("$PSRF100,1*00\r\n", Encoding.ASCII.GetString(answer, 0, n));
                    parser.PortEnabled = false;
                }
                finally
                {
                    // The master descriptor is closed even when an assertion fails.
                    close(master);
                }

                // A path that does not exist makes enabling COM9 fail with -4.
                Environment.SetEnvironmentVariable("GPSLIBCE_COM9", files.PathOf("no-such-port"));
                parser.ComPort = 9;
                Assert.StartsWith("[-4] ", Assert.Throws<Exception>(() => parser.PortEnabled = true).Message);
            }
        }

        [Fact]
        public void ComStatusEventsFollowThePort()
        {
            var statuses = new List<string>();
            using (TestFiles files = new TestFiles())
            using (NmeaParser parser = new NmeaParser())
            {
                // Handlers run off the test thread, so statuses is locked on every access.
                parser.OnComStatus += c => { lock (statuses) statuses.Add(c.ComPort + " " + c.ValidNmea + " " + c.ValidFix); c.Dispose(); };
                Environment.SetEnvironmentVariable("GPSLIBCE_COM6", files.Write("walk.nmea", GGA + "\n"));
                parser.ComPort = 6;
                parser.PortEnabled = true;
                // Enabling the port reports no NMEA, then NMEA without a fix, then NMEA with a
                // fix, and disabling it adds a fourth event with both flags still True.
                Assert.True(TestFiles.WaitUntil(() => { lock (statuses) return statuses.Count >= 3; }));
                parser.PortEnabled = false;
                Assert.True(TestFiles.WaitUntil(() => { lock (statuses) return statuses.Count >= 4; }));
                // Only the first four entries are compared, because the repeating recording may
                // add more.
                Assert.Equal(new[] { "6 False False", "6 True False", "6 True True", "6 True True" }, statuses.GetRange(0, 4));
            }
        }

        /// <summary>
        /// Reads the private m_dispatch_thread field by reflection so the tests can watch that
        /// thread's lifetime.
        /// </summary>
        private static Thread DispatchThread(NmeaParser parser)
        {
            return (Thread)typeof(NmeaParser).GetField("m_dispatch_thread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(parser);
        }

        [Fact]
        public void DisposeOrADisposedHandlerEndsTheDispatchThread()
        {
            // There is no using block, because the parser is disposed by hand and then checked
            // after disposal.
            NmeaParser parser = new NmeaParser();
            Thread dispatch = DispatchThread(parser);
            Assert.True(dispatch.IsAlive);
            // A parser that is never disposed must not keep the process alive.
            Assert.True(dispatch.IsBackground);
            parser.Dispose();
            // Join(5000) is true only if the thread ended within 5 s of Dispose, and Parse
            // afterwards throws ObjectDisposedException.
            Assert.True(dispatch.Join(5000));
            Assert.Throws<ObjectDisposedException>(() => parser.Parse(GGA));

            parser = new NmeaParser();
            dispatch = DispatchThread(parser);
            // The handler throws once Parse is back, as a closed form's Invoke does.
            ManualResetEvent parsed = new ManualResetEvent(false);
            // The handler blocks until Parse has returned and then throws; the thread ending and
            // later Parse calls being refused show that such an exception shuts the parser down.
            parser.OnGpsFix += f => { f.Dispose(); parsed.WaitOne(); throw new ObjectDisposedException("form"); };
            parser.Parse(GGA);
            parsed.Set();
            Assert.True(dispatch.Join(5000));
            Assert.Throws<ObjectDisposedException>(() => parser.Parse(GGA));
            // Dispose is still called after that shutdown.
            parser.Dispose();
        }

        [Fact]
        public void SentenceFieldsAndChecksum()
        {
            using (NmeaSentence sentence = new NmeaSentence())
            {
                // Setting FullCommand splits the sentence: Command is the address without the $,
                // Fields are zero-based after it, and Sentence is the text between the first comma
                // and the star.
                sentence.FullCommand = GGA;
                Assert.Equal("GPGGA", sentence.Command);
                // GGA has 14 fields, counting the two empty ones before the checksum, so index 14
                // is out of range.
                Assert.Equal(14, sentence.FieldCount);
                Assert.Equal("4807.038", sentence.Fields(1));
                Assert.Equal(GGA.Substring(7, GGA.IndexOf('*') - 7), sentence.Sentence);
                Assert.Equal(GGA, sentence.FullCommand);
                Assert.StartsWith("[-1] ", Assert.Throws<Exception>(() => sentence.Fields(14)).Message);

                // Setting SetField(5) on a four-field sentence adds an empty field 4, and
                // FullCommand is rebuilt with a newly computed checksum.
                sentence.Command = "GPXTE";
                sentence.Sentence = "A,A,0.67,L";
                sentence.SetField(5, "N");
                Assert.Equal("$GPXTE,A,A,0.67,L,,N*43", sentence.FullCommand);
                // Assigning a FullCommand whose checksum does not match throws -5.
                Assert.StartsWith("[-5] ", Assert.Throws<Exception>(() => sentence.FullCommand = "$GPXTE,A,A,0.67,L,,N*00").Message);
            }
        }
    }
}
