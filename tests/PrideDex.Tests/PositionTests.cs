/*
 * Checks Position: great-circle distance and bearing on a known route, Move followed by distance
 * and bearing back, degree-minute-second splitting and string formats in all four hemispheres,
 * altitude units, range checks, and the licence and version types. Failures are matched by the
 * bracketed code that starts each exception message.
 */
using System;
using GpsToolsNET;
using Xunit;

namespace PrideDex.Tests
{
    public class PositionTests
    {
        /// <summary>
        /// Builds a Position from decimal degrees and is also used by other test classes.
        /// </summary>
        public static Position At(double latitude, double longitude)
        {
            Position p = new Position();
            p.Latitude = latitude;
            p.Longitude = longitude;
            return p;
        }

        [Fact]
        public void DistanceAndBearingOnTheGreatCircle()
        {
            // Land's End to John o' Groats: 968.9 km at an initial bearing of 009 07' 11"
            // (the haversine example of the Movable Type scripts, earth radius 6371 km).
            Position landsEnd = new Position();
            landsEnd.SetLatitudeDMS(50, 3, 59, "N");
            landsEnd.SetLongitudeDMS(5, 42, 53, "W");
            Position johnOGroats = new Position();
            johnOGroats.SetLatitudeDMS(58, 38, 38, "N");
            johnOGroats.SetLongitudeDMS(3, 4, 12, "W");
            // Distance in metres is divided by 1000 to compare with 968.9 km at one decimal place.
            Assert.Equal(968.9, landsEnd.Distance(johnOGroats, DistanceMethod.GREAT_CIRCLE_DISTANCE) / 1000, 1);
            // The expected bearing of 9 + 7/60 + 11/3600 degrees is about 9.1197.
            Assert.Equal(9 + 7 / 60.0 + 11 / 3600.0, landsEnd.Bearing(johnOGroats, DistanceMethod.GREAT_CIRCLE_DISTANCE), 3);
            // The radian method gives distance as an angle on the sphere: 968.9 / 6371 is about
            // 0.1521.
            Assert.Equal(968.9 / 6371, landsEnd.Distance(johnOGroats, DistanceMethod.GREAT_CIRCLE_DISTANCE_RADIANS), 4);
            // Passing 2 as the method gives the bearing in radians, about 0.15917.
            Assert.Equal((9 + 7 / 60.0 + 11 / 3600.0) * Math.PI / 180, landsEnd.Bearing(johnOGroats, 2), 5);
        }

        [Fact]
        public void MoveThenDistanceAndBearingBack()
        {
            Position start = At(49.2, 16.6);
            // Copy gives a separate Position, so moving it leaves start at 49.2.
            Position moved = start.Copy();
            // Moving 12345 m on bearing 300, then measuring from start, returns both values to six
            // places.
            moved.Move(12345, 300, DistanceMethod.GREAT_CIRCLE_DISTANCE);
            Assert.Equal(12345, start.Distance(moved, DistanceMethod.GREAT_CIRCLE_DISTANCE), 6);
            Assert.Equal(300, start.Bearing(moved, DistanceMethod.GREAT_CIRCLE_DISTANCE), 6);
            Assert.Equal(49.2, start.Latitude);

            moved = start.Copy();
            // With the radian method, distance 0.01 and bearing pi are angles: due south by 0.01
            // rad lowers latitude by about 0.573 degrees and keeps the longitude.
            moved.Move(0.01, Math.PI, DistanceMethod.GREAT_CIRCLE_DISTANCE_RADIANS);
            Assert.Equal(49.2 - 0.01 * 180 / Math.PI, moved.Latitude, 9);
            Assert.Equal(16.6, moved.Longitude, 9);

            // Method 7 is not an accepted value, so Distance throws -1.
            Exception e = Assert.Throws<Exception>(() => start.Distance(moved, 7));
            Assert.StartsWith("[-1] ", e.Message);
        }

        [Fact]
        public void DmsAndStringsInEachHemisphere()
        {
            // -33.8568 splits into 33 degrees, then 0.8568 × 60 = 51.408 gives 51 minutes, then
            // 0.408 × 60 = 24.48 seconds, hemisphere S; 151.2153 gives 151 degrees, 12.918
            // minutes, 55.08 seconds, E.
            Position sydney = At(-33.8568, 151.2153);
            sydney.LatitudeDMS(out short degrees, out short minutes, out double seconds, out string hemisphere);
            Assert.Equal(new object[] { (short)33, (short)51, "S" }, new object[] { degrees, minutes, hemisphere });
            Assert.Equal(24.48, seconds, 6);
            sydney.LongitudeDMS(out degrees, out minutes, out seconds, out hemisphere);
            Assert.Equal(new object[] { (short)151, (short)12, "E" }, new object[] { degrees, minutes, hemisphere });
            Assert.Equal(55.08, seconds, 6);
            // Format 0 is the hemisphere plus decimal degrees to seven places, format 1 is degrees
            // and decimal minutes to four places, and format 2 is degrees, two-digit minutes and
            // seconds.
            Assert.Equal("S 33.8568000\u00B0", sydney.LatitudeString(0));
            Assert.Equal("E 151\u00B012.9180'", sydney.LongitudeString(1));

            Position newYork = At(40.6892, -74.0445);
            // 40.6892 gives 41.352 minutes, so 41' and 0.352 × 60 = 21.12"; 74.0445 gives 2.67
            // minutes, shown as 02' and 40.20".
            Assert.Equal("N 40\u00B041'21.12\"", newYork.LatitudeString(2));
            Assert.Equal("W 74\u00B002'40.20\"", newYork.LongitudeString(2));
            // Setting the DMS back restores -74.0445, and LongitudeRads is the same angle in
            // radians.
            newYork.SetLongitudeDMS(74, 2, 40.2, "W");
            Assert.Equal(-74.0445, newYork.Longitude, 9);
            Assert.Equal(-74.0445 * Math.PI / 180, newYork.LongitudeRads, 12);
            newYork.LatitudeRads = -0.5;
            Assert.Equal(-0.5 * 180 / Math.PI, newYork.Latitude, 9);

            // Format 3 is not supported.
            Assert.StartsWith("[-1] ", Assert.Throws<Exception>(() => newYork.LatitudeString(3)).Message);
        }

        [Fact]
        public void AltitudeInMetresAndFeet()
        {
            Position p = new Position();
            // The second argument is the unit, 1 for feet and 0 for metres: 1000 ft is 304.8 m and
            // 100 m is 328.0839895 ft.
            p.SetAltitude(1000, 1);
            Assert.Equal(304.8, p.Altitude(0), 9);
            p.SetAltitude(100, 0);
            Assert.Equal(328.0839895, p.Altitude(1), 6);
        }

        [Fact]
        public void BadHemisphereAndOutOfRangeValuesAreErrors()
        {
            Position p = At(10, 20);
            // A latitude hemisphere of E is rejected with -1, and the message names the
            // hemisphere.
            Exception e = Assert.Throws<Exception>(() => p.SetLatitudeDMS(10, 0, 0, "E"));
            Assert.StartsWith("[-1] ", e.Message);
            Assert.Contains("hemisphere", e.Message);
            // 90.5 is beyond latitude's range, and 180° 0' 1" is beyond longitude's.
            Assert.StartsWith("[-1] ", Assert.Throws<Exception>(() => p.Latitude = 90.5).Message);
            Assert.StartsWith("[-1] ", Assert.Throws<Exception>(() => p.SetLongitudeDMS(180, 0, 1, "W")).Message);
            // Failed setters leave the earlier values 10 and 20 unchanged.
            Assert.Equal(10, p.Latitude);
            Assert.Equal(20, p.Longitude);

            Position disposed = new Position();
            disposed.Dispose();
            // A disposed Position passed as an argument gives code -2, while using it directly
            // throws ObjectDisposedException.
            Assert.StartsWith("[-2] ", Assert.Throws<Exception>(() => p.Distance(disposed, 1)).Message);
            Assert.Throws<ObjectDisposedException>(() => disposed.Latitude);
        }

        [Fact]
        public void LicenceKeysAreRefusedAndTheVersionIsTheLibrarys()
        {
            License licence = new License();
            // Both ways of licensing fail with -6.
            Assert.StartsWith("[-6] ", Assert.Throws<Exception>(() => licence.LicenseKey = "ABCD-1234").Message);
            Assert.StartsWith("[-6] ", Assert.Throws<Exception>(() => licence.GateLicense("a@b.example", "1234")).Message);
            Assert.Equal(new Version(1, 0, 0, 1), GpsToolsVersion.GetGpsToolsVersion.GetVersion());
            Assert.Equal(1, GpsToolsVersion.GetGpsToolsVersion.MajorVersion);
        }
    }
}
