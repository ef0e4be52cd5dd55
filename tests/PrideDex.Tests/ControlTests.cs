/*
 * Draws Compass and Signal controls into bitmaps or onto the screen, then counts pixels of exact
 * colours. The compass and signal tests draw the same control at two locations and require equal
 * counts, so drawing must be relative to the control itself. The second test captures the real
 * screen after DrawNavigation to show it paints without a full repaint.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace PrideDex.Tests
{
    public class ControlTests
    {
        /// <summary>
        /// Colours are compared by ARGB value, so only exact matches count; anti-aliased edge
        /// pixels in between are not counted.
        /// </summary>
        private static int Count(Bitmap bitmap, Color color)
        {
            int n = 0;
            for (int x = 0; x < bitmap.Width; x++)
                for (int y = 0; y < bitmap.Height; y++)
                    if (bitmap.GetPixel(x, y).ToArgb() == color.ToArgb())
                        n++;
            return n;
        }

        [Fact]
        public void CompassPaintsHeadingAndCourseWhereverItIsPlaced()
        {
            int[] red = new int[2], blue = new int[2];
            // The second place is offset, so a control drawing at its parent's coordinates would
            // lose pixels off its bitmap and the counts would differ.
            Point[] places = { Point.Empty, new Point(30, 40) };
            for (int i = 0; i < places.Length; i++)
            {
                Compass.Compass compass = new Compass.Compass();
                compass.Location = places[i];
                compass.Size = new Size(200, 220);
                compass.NavColor = Color.Blue;
                compass.Azimut = 45;
                compass.DrawCourse = true;
                compass.Course = 100;
                compass.Dist = "1.2 km";
                Bitmap bitmap = new Bitmap(200, 220);
                // Each control is drawn into its own 200 × 220 bitmap, starting at the bitmap's
                // corner whatever its Location is.
                compass.DrawToBitmap(bitmap, new Rectangle(0, 0, 200, 220));
                red[i] = Count(bitmap, Color.Red);
                blue[i] = Count(bitmap, Color.Blue);
            }
            Assert.True(red[0] > 10);
            Assert.True(blue[0] > 10);
            // The heading and course must give the same number of pixels at both places.
            Assert.Equal(red[0], red[1]);
            Assert.Equal(blue[0], blue[1]);
        }

        [Fact]
        public void CompassDrawsTheCourseOnTheScreenWhenNavigationStarts()
        {
            using (Form form = new Form())
            {
                Compass.Compass compass = new Compass.Compass();
                compass.Size = new Size(200, 220);
                compass.NavColor = Color.Blue;
                form.ClientSize = compass.Size;
                form.Controls.Add(compass);
                form.StartPosition = FormStartPosition.Manual;
                form.Location = new Point(10, 10);
                compass.Azimut = 45;
                form.Show();
                // Every pending paint is done before navigation starts, so only DrawNavigation draws.
                TestFiles.WaitUntil(() => false, 200);
                compass.DrawCourse = true;
                compass.Course = 100;
                compass.Dist = "1.2 km";
                compass.DrawNavigation();
                // Reads back what the screen shows over the compass, so the form must be visible
                // and uncovered for the count to pass.
                Bitmap screen = new Bitmap(200, 220);
                using (Graphics g = Graphics.FromImage(screen))
                    g.CopyFromScreen(compass.PointToScreen(Point.Empty), Point.Empty, screen.Size);
                Assert.True(Count(screen, Color.Blue) > 10);
            }
        }

        [Fact]
        public void SignalPaintsABarPerSatelliteWhereverItIsPlaced()
        {
            Assert.Equal(SignalBlue(Point.Empty), SignalBlue(new Point(0, 40)));
        }

        private static int SignalBlue(Point location)
        {
            Signal.Signal signal = new Signal.Signal();
            signal.Location = location;
            signal.Size = new Size(240, 120);
            signal.UseColor = Color.Blue;
            // Fills GPS slots for three PRNs at index PRN − 1, as Form1 does. Each slot gets an
            // SNR of 45 stored as 4500, and PRN 22 is marked as not used, so the visible and used
            // counts are 3 and 2.
            int[] prns = { 3, 17, 22 };
            foreach (int prn in prns)
            {
                signal.rcGPSSattelite[prn - 1].inPRN = prn;
                signal.rcGPSSattelite[prn - 1].inSRN = 4500;
                signal.rcGPSSattelite[prn - 1].inUse = prn == 22 ? 0 : 1;
            }
            signal.dwVisibleSat = 3;
            signal.dwUsedSat = 2;
            Bitmap bitmap = new Bitmap(240, 120);
            signal.DrawToBitmap(bitmap, new Rectangle(0, 0, 240, 120));
            Assert.True(Count(bitmap, Color.Blue) > 100);
            Assert.True(Count(bitmap, Color.Red) > 10);
            return Count(bitmap, Color.Blue);
        }
    }
}
