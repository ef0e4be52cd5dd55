/*
 * Runs the main window end to end. Start builds Form1 with a port number and 4800, shows it and
 * cancels the licence dialog, so every test runs in demo mode. Menu entries are clicked by their
 * text, and private fields are read through TestFiles.Field. One test sends a recorded NMEA walk
 * through the port and waits for the compass and signal controls. The others build a small polygon
 * layer and check that dialog results reach the layer and form and that demo mode writes no files.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GpsShapeNET;
using GpsToolsNET;
using NavPointsCollection;
using ShapeCollection;
using Xunit;
using DB = DBFiles.DBFiles;

namespace PrideDex.Tests
{
    public class MainWindowTests
    {
        /// <summary>
        /// Form1 as Main starts it; the licence check on load is answered with Cancel, as no
        /// licence exists: the program runs in demo mode.
        /// </summary>
        private static Form1 Start(string port)
        {
            Form1 form = new Form1(new[] { port, "4800" });
            using (TestFiles.Answer<Register>(register => TestFiles.Press(register, "Cancel")))
                form.Show();
            return form;
        }

        private static void Menu(Form1 form, string text)
        {
            // Searches only the entries under each top-level menu and clicks the first whose text
            // matches exactly; First throws if none does.
            form.Menu.MenuItems.Cast<MenuItem>().SelectMany(m => m.MenuItems.Cast<MenuItem>()).First(m => m.Text == text).PerformClick();
        }

        private static string Status(Form1 form)
        {
            return TestFiles.Field<StatusBar>(form, "statusBar1").Text;
        }

        [Fact]
        public void EventsFromThePortReachCompassAndSignal()
        {
            string walk = Path.Combine(Path.GetDirectoryName(typeof(MainWindowTests).Assembly.Location), "walk.nmea");
            // Points port 11 at the walk.nmea file beside the test assembly; Start("11") below
            // opens that port.
            Environment.SetEnvironmentVariable("GPSLIBCE_COM11", walk);
            using (Form1 form = Start("11"))
            {
                Assert.Equal("PrideDex - Demo", form.Text);
                // Adding a target point is what gives the compass a course to draw, which is
                // checked below.
                using (TestFiles.Answer<NavPoint>(dialog =>
                {
                    dialog.textBox1.Text = "Spilberk";
                    dialog.textBox2.Text = "16.6";
                    dialog.textBox3.Text = "49.2";
                    TestFiles.Press(dialog, "OK");
                }))
                    Menu(form, "New navigation point...");

                Compass.Compass compass = TestFiles.Field<Compass.Compass>(form, "compass1");
                Signal.Signal signal = TestFiles.Field<Signal.Signal>(form, "signal1");
                // Values arrive as the port is read, so the test polls for up to 10000 ms until
                // the azimuth, eight visible satellites and a course are all in.
                Assert.True(TestFiles.WaitUntil(() => compass.Azimut == 45 && signal.dwVisibleSat == 8 && compass.Course >= 0, 10000));
                Assert.Equal(6, signal.dwUsedSat);
                // Slots are indexed by PRN minus one, so PRN 13 sits in slot 12. SRN holds the
                // signal value times 100, as the Glonass check shows with 30 becoming 3000.
                Assert.Equal(new[] { 13, 4600, 1 }, new[] { signal.rcGPSSattelite[12].inPRN, signal.rcGPSSattelite[12].inSRN, signal.rcGPSSattelite[12].inUse });
                Assert.Equal(0, signal.rcGPSSattelite[8].inUse);
                Assert.True(compass.DrawCourse);
                // The target lies north-west of the walk.
                Assert.InRange(compass.Course, 270, 360);

                // Glonass satellites take the slots of their own kind.
                TestFiles.Field<NmeaParser>(form, "m_parser").Parse("$GLGSV,1,1,02,70,30,100,40,71,20,200,30");
                // PRNs 70 and 71 land in slots 69 and 70 by the same PRN-minus-one rule.
                Assert.True(TestFiles.WaitUntil(() => signal.rcGlonassSattelite[69].inPRN == 70 && signal.dwVisibleGlonassSat == 2, 10000));
                Assert.Equal(3000, signal.rcGlonassSattelite[70].inSRN);
                form.Close();
            }
        }

        /// <summary>
        /// Writes a 10 by 10 square, a 5 by 5 square and a triangle, giving an extent of 0,0 to
        /// 35,10, but only two table rows. The table is saved beside the .shp, and the .shp path is
        /// returned for OpenLayer.
        /// </summary>
        private static string PolygonLayer(TestFiles files)
        {
            string shp = files.PathOf("fields.shp");
            ShapeFile file = new ShapeFile();
            file.Open(shp, GpsShapeNET.FileMode.FILE_WRITE);
            file.ShapeFileType = ShapeFileType.SHAPE_TYPE_POLYGON;
            file.Write(ShapeTests.Rings(new double[] { 0, 0, 0, 10, 10, 10, 10, 0, 0, 0 }));
            file.Write(ShapeTests.Rings(new double[] { 20, 0, 20, 5, 25, 5, 25, 0, 20, 0 }));
            file.Write(ShapeTests.Rings(new double[] { 30, 0, 30, 5, 35, 5, 30, 0 }));
            file.Close();
            ShapeFileF table = new ShapeFileF { shapeFileType = ShapeFileType.SHAPE_TYPE_POLYGON };
            // The asserts in the demo test show this template creates the ID, AREA, PERIMETER and
            // COMMENT columns. Each row fills ID and leaves the other columns empty.
            DB.CreateDBByTemplate(null, 2, table);
            foreach (string id in new[] { "1", "2" })
            {
                DB.TPolDBFColl record = new DB.TPolDBFColl();
                foreach (DB.TPolDBFDef column in table.PolDBFDefColl)
                    record.Add(new DB.TPolDBF { Hodnota = column.Jmeno == "ID" ? id : "" });
                table.RecordDBFColl.Add(record);
            }
            DB.SaveDBF(files.PathOf("fields.dbf"), table, 2);
            return shp;
        }

        [Fact]
        public void DemoModeOpensALayerButWritesNothing()
        {
            using (TestFiles files = new TestFiles())
            using (Form1 form = Start("12"))
            {
                // With no layer open, Save attributes only reports on the status bar.
                Menu(form, "Save attributes");
                Assert.Equal("Open a layer first.", Status(form));

                string shp = PolygonLayer(files);
                // The table bytes are kept to show later that demo mode leaves the file unchanged.
                byte[] table = File.ReadAllBytes(files.PathOf("fields.dbf"));
                form.OpenLayer(shp);
                ShapeFileF layer = TestFiles.Field<ShapeFileF>(form, "m_layer");
                Assert.Equal(shp, layer.LayearName);
                Assert.Equal(ShapeFileType.SHAPE_TYPE_POLYGON, layer.shapeFileType);
                Assert.Equal(new double[] { 0, 0, 35, 10 }, new[] { layer.MinX, layer.MinY, layer.MaxX, layer.MaxY });
                Assert.Equal(new[] { "ID", "AREA", "PERIMETER", "COMMENT" }, layer.PolDBFDefColl.Cast<DB.TPolDBFDef>().Select(d => d.Jmeno));
                Assert.Equal(2, layer.RecordDBFColl.Count);
                // The table keeps two rows for three shapes, because demo mode skips completing
                // it.
                Assert.Equal("Demo: the attribute table is not completed.", Status(form));

                Menu(form, "Save attributes");
                Assert.Equal("Demo: attributes are not saved.", Status(form));
                form.ExportDxf(files.PathOf("fields.dxf"));
                Assert.Equal("Demo: DXF is not exported.", Status(form));
                Assert.False(File.Exists(files.PathOf("fields.dxf")));
                Assert.Equal(table, File.ReadAllBytes(files.PathOf("fields.dbf")));
                form.Close();
            }
        }

        [Fact]
        public void DialogResultsAreStoredBackAndABadNavigationPointIsRefused()
        {
            using (TestFiles files = new TestFiles())
            using (Form1 form = Start("13"))
            {
                // Color... also needs an open layer first.
                Menu(form, "Color...");
                Assert.Equal("Open a layer first.", Status(form));
                form.OpenLayer(PolygonLayer(files));
                ShapeFileF layer = TestFiles.Field<ShapeFileF>(form, "m_layer");

                using (TestFiles.Answer<fColor>(dialog =>
                {
                    // Two BuColor clicks and one BuBorder click end on grey 128 for both fill and
                    // border, and one TimeUp gives thickness 2, as the assert after the dialog
                    // records.
                    TestFiles.Click(dialog, "BuColor");
                    TestFiles.Click(dialog, "BuColor");
                    TestFiles.Click(dialog, "BuBorder");
                    TestFiles.Click(dialog, "TimeUp");
                    TestFiles.Press(dialog, "OK");
                }))
                    Menu(form, "Color...");
                Assert.Equal(new short[] { 128, 128, 128, 128, 128, 128, 2 }, new[] { layer.R, layer.G, layer.B, layer.Rb, layer.Gb, layer.Bb, layer.Thickness });

                using (TestFiles.Answer<fLabel>(dialog =>
                {
                    // Combo index 2 is stored as labelIdx 4, and ticking checkBox1 in the next
                    // dialog stores 1, matching the label dialog test.
                    dialog.comboBox1.SelectedIndex = 2;
                    dialog.checkBox3.Checked = true;
                    TestFiles.Press(dialog, "OK");
                }))
                    Menu(form, "Label...");
                Assert.Equal(4, layer.labelIdx);
                Assert.True(layer.LabelTransparent);
                using (TestFiles.Answer<fLabel>(dialog =>
                {
                    dialog.checkBox1.Checked = true;
                    TestFiles.Press(dialog, "OK");
                }))
                    Menu(form, "Label...");
                Assert.Equal(1, layer.labelIdx);

                using (TestFiles.Answer<fCursor>(dialog =>
                {
                    // After one click of each button, the form stores cursor type 1 and thickness
                    // 1.
                    TestFiles.Click(dialog, "BuBorder");
                    TestFiles.Click(dialog, "timeDown");
                    TestFiles.Press(dialog, "OK");
                }))
                    Menu(form, "Cursor...");
                Assert.Equal(1, TestFiles.Field<short>(form, "m_cursorType"));
                Assert.Equal(1, TestFiles.Field<short>(form, "m_cursorThickness"));

                using (TestFiles.Answer<NavPoint>(dialog =>
                {
                    // A comma decimal with a trailing letter is not read as a number, so the point
                    // is refused. Nothing is added to the navigation points and no target is set.
                    dialog.textBox2.Text = "16,6 E";
                    dialog.textBox3.Text = "49.2";
                    TestFiles.Press(dialog, "OK");
                }))
                    Menu(form, "New navigation point...");
                Assert.Equal("Longitude and latitude must be numbers.", Status(form));
                Assert.Empty(TestFiles.Field<NavPoints>(form, "m_navPoints"));
                Assert.Null(TestFiles.Field<mNavPoint>(form, "m_target"));
                form.Close();
            }
        }
    }
}
