using System.Drawing;
using Xunit;

namespace PrideDex.Tests
{
    public class ControlTests
    {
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
        public void CompassPaintsHeadingAndCourse()
        {
            Compass.Compass compass = new Compass.Compass();
            compass.Size = new Size(200, 220);
            compass.NavColor = Color.Blue;
            compass.Azimut = 45;
            compass.DrawCourse = true;
            compass.Course = 100;
            compass.Dist = "1.2 km";
            Bitmap bitmap = new Bitmap(200, 220);
            compass.DrawToBitmap(bitmap, new Rectangle(0, 0, 200, 220));
            Assert.True(Count(bitmap, Color.Red) > 10);
            Assert.True(Count(bitmap, Color.Blue) > 10);
        }

        [Fact]
        public void SignalPaintsABarPerSatellite()
        {
            Signal.Signal signal = new Signal.Signal();
            signal.Size = new Size(240, 120);
            signal.UseColor = Color.Blue;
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
        }
    }
}
