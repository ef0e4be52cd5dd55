/*
 * Checks Position's grid projections and datum changes against independently worked figures.
 * Points come from PositionTests.At, brought in by the static using. Each test then sets a grid or
 * datum and reads back eastings, northings, zones or shifted coordinates. Custom objects are
 * assigned before CUSTOM_DATUM or CUSTOM_GRID is selected. Failures show up as a plain Exception
 * whose message starts with a bracketed code, [-1] or [-3] in these tests.
 */
using System;
using GpsToolsNET;
using Xunit;
using static PrideDex.Tests.PositionTests;

namespace PrideDex.Tests
{
    public class GridTests
    {
        private static CustomDatum Airy()
        {
            // OSGB 36: Airy 1830 and the EPSG:1314 shift to WGS 84.
            CustomDatum airy = new CustomDatum();
            airy.SemiMajorAxis = 6377563.396;
            // E2 is the squared first eccentricity, 1 - (b/a)^2, taken from the semi-minor axis
            // 6356256.909 and the semi-major axis 6377563.396.
            airy.E2 = 1 - Math.Pow(6356256.909 / 6377563.396, 2);
            airy.DeltaX = 446.448;
            airy.DeltaY = -125.157;
            airy.DeltaZ = 542.06;
            airy.RotX = 0.15;
            airy.RotY = 0.247;
            airy.RotZ = 0.842;
            airy.ScaleFactor = -20.489;
            return airy;
        }

        [Fact]
        public void Wgs84PointToUtmAndBack()
        {
            // Figures from the Krueger series of the UTM projection, worked out apart from PROJ.
            Position p = At(50.0875, 14.4214);
            // Setting Grid projects the stored point. Longitude 14.42 falls in UTM zone 33, which
            // spans 12 to 18 degrees east.
            p.Grid = Grid.UTM_NORTH;
            Assert.Equal("33", p.Zone);
            // The third argument is the number of decimal places compared, so eastings and
            // northings must agree to the centimetre.
            Assert.Equal(458608.862, p.Easting, 2);
            Assert.Equal(5548519.733, p.Northing, 2);
            // Projecting leaves the geographic latitude exactly as it was set.
            Assert.Equal(50.0875, p.Latitude);

            // Easting 500000 is the central meridian of zone 33, 15 degrees east, so these two
            // sets move the point to 50N 15E.
            p.Easting = 500000;
            p.Northing = 5538630.703;
            Assert.Equal(50, p.Latitude, 7);
            Assert.Equal(15, p.Longitude, 7);

            // A zone that is set is kept whatever the longitude.
            p.Zone = "34";
            Assert.Equal("34", p.Zone);
            // Zone 34 is centred on 21 degrees east, so a point at 15 degrees east lies about 6
            // degrees west of it and its easting drops far below the 500000 false easting.
            Assert.True(p.Easting < 100000);
        }

        [Fact]
        public void PointOnOsgb36InTheBritishGrid()
        {
            // The worked example of the Ordnance Survey's guide to coordinate systems in Great Britain.
            Position p = new Position();
            // The datum is chosen before the DMS coordinates, so they are taken as OSGB 36 values
            // rather than being converted from another datum.
            p.Datum = Datum.OSGB_36;
            p.SetLatitudeDMS(52, 39, 27.2531, "N");
            p.SetLongitudeDMS(1, 43, 4.5177, "E");
            p.Grid = Grid.BRITISH_GRID;
            Assert.Equal(651409.903, p.Easting, 2);
            Assert.Equal(313177.270, p.Northing, 2);
            // The British grid has no zones, so Zone reads as an empty string.
            Assert.Equal("", p.Zone);
        }

        [Fact]
        public void DatumChangeMovesThePoint()
        {
            // A datum whose centre is 100 m along the X axis: at 0N 90E the point turns east by
            // atan(100 m / a).
            Position p = At(0, 90);
            CustomDatum shifted = new CustomDatum();
            shifted.SemiMajorAxis = 6378137;
            shifted.E2 = 0.00669437999014;
            shifted.DeltaX = 100;
            // This datum, with its axis and E2 set, reports Transformable; flat below, with
            // nothing set, does not.
            Assert.True(shifted.Transformable);
            p.CustomDatum = shifted;
            p.Datum = Datum.CUSTOM_DATUM;
            // Worked: 100 / 6378137 is about 1.568e-5 rad, about 0.000898 degrees, added to 90.
            Assert.Equal(90 + Math.Atan(100 / 6378137.0) * 180 / Math.PI, p.Longitude, 9);
            Assert.Equal(0, p.Latitude, 9);

            Position ed50 = At(50, 14);
            ed50.Datum = Datum.ED_50;
            // The ED 50 shift must move the point by more than 0.0005 degrees in total, roughly 55
            // m of latitude.
            Assert.True(Math.Abs(ed50.Latitude - 50) + Math.Abs(ed50.Longitude - 14) > 0.0005);
            Position wgs = At(50, 14);
            Assert.False(wgs.IsSameDatum(ed50));
            // MakeSameDatum converts wgs into ed50's datum, after which both report the same
            // latitude.
            wgs.MakeSameDatum(ed50);
            Assert.True(wgs.IsSameDatum(ed50));
            Assert.Equal(ed50.Latitude, wgs.Latitude, 9);
            // Switching back to WGS 84 returns to 50N 14E within 1e-6 degrees, so the conversion
            // is reversible.
            ed50.Datum = Datum.WGS_84;
            Assert.Equal(50, ed50.Latitude, 6);
            Assert.Equal(14, ed50.Longitude, 6);

            CustomDatum flat = new CustomDatum();
            p.CustomDatum = flat;
            Assert.False(flat.Transformable);
            // p now holds a datum that cannot be transformed, so converting into p's datum fails
            // with code -1.
            Assert.StartsWith("[-1] ", Assert.Throws<Exception>(() => wgs.MakeSameDatum(p)).Message);
        }

        [Fact]
        public void CustomTransverseMercatorOnCustomDatumEqualsTheBritishGrid()
        {
            // These transverse Mercator figures with the Airy datum should give the same result as
            // BRITISH_GRID to 0.1 m.
            CustomGrid national = new CustomGrid();
            national.Algorithm = Algorithm.TRANSVERSE_MERCATOR;
            national.LatitudeOfOrigin = 49;
            national.LongitudeOfOrigin = -2;
            national.ScaleFactor = 0.9996012717;
            national.FalseEasting = 400000;
            national.FalseNorthing = -100000;
            national.Datum = Datum.CUSTOM_DATUM;
            national.CustomDatum = Airy();
            // Reading the axis back shows the grid keeps the datum's values.
            Assert.Equal(6377563.396, national.CustomDatum.SemiMajorAxis);

            Position custom = At(51.5007, -0.1246);
            // CustomGrid is set before Grid, so the projection uses it as soon as CUSTOM_GRID is
            // selected.
            custom.CustomGrid = national;
            custom.Grid = Grid.CUSTOM_GRID;
            Position british = At(51.5007, -0.1246);
            british.Grid = Grid.BRITISH_GRID;
            Assert.Equal(british.Easting, custom.Easting, 1);
            Assert.Equal(british.Northing, custom.Northing, 1);

            // Changes through the grid's own object reach the position.
            custom.CustomGrid.FalseEasting = 500000;
            // Adding 100000 to the false easting shifts the easting by exactly that amount, and
            // the two grids no longer count as the same.
            Assert.Equal(british.Easting + 100000, custom.Easting, 1);
            Assert.False(custom.IsSameGrid(british));
        }

        [Fact]
        public void PythagorasOnTheGrid()
        {
            // b is offset 3000 m east and 4000 m north of a, a 3-4-5 triangle: distance 5000 m,
            // bearing atan2(3,4) = 36.87 degrees from grid north.
            Position a = At(50, 15), b = At(50, 15);
            a.Grid = b.Grid = Grid.UTM_NORTH;
            a.Easting = 500000;
            a.Northing = 5500000;
            b.Easting = 503000;
            b.Northing = 5504000;
            Assert.Equal(5000, a.Distance(b, DistanceMethod.PYTHAGORAS), 6);
            Assert.Equal(Math.Atan2(3, 4) * 180 / Math.PI, a.Bearing(b, DistanceMethod.PYTHAGORAS), 6);
            // Moving 5000 m on the reverse bearing, 216.87 degrees, brings b back onto a.
            b.Move(5000, 180 + Math.Atan2(3, 4) * 180 / Math.PI, DistanceMethod.PYTHAGORAS);
            Assert.Equal(500000, b.Easting, 5);
            Assert.Equal(5500000, b.Northing, 5);

            Position c = At(50, 15);
            // c has no grid yet, so a distance that needs one fails with code -3.
            Assert.StartsWith("[-3] ", Assert.Throws<Exception>(() => a.Distance(c, 3)).Message);
            // c at 50N 15E projects to 500000, 5538630.703 (the figure from the UTM test). Its
            // distance from a is therefore just the northing difference, 38630.703 m.
            c.MakeSameGrid(a);
            Assert.True(c.IsSameGrid(a));
            Assert.Equal(5538630.703 - 5500000, a.Distance(c, 3), 2);
        }

        [Fact]
        public void MakeSameGridTakesTheZoneTheOtherPositionIsIn()
        {
            // Stockholm at 18.07 degrees east lies in zone 34, while p at 10 degrees east would
            // fall in zone 32. The assert shows that p takes the other position's zone.
            Position stockholm = At(59.3293, 18.0686);
            stockholm.Grid = Grid.UTM_NORTH;
            Position p = At(10, 10);
            p.MakeSameGrid(stockholm);
            Assert.True(p.IsSameGrid(stockholm));
            Assert.Equal("34", p.Zone);
        }

        [Fact]
        public void NoGridAndUnsupportedMembersAreErrors()
        {
            // Reading Northing without a grid fails with -3. Asking for SPCS_27 also fails with -3
            // and leaves NO_GRID in place. An undefined enum value fails with -1, as does
            // CUSTOM_GRID with no CustomGrid object.
            Position p = At(40, -100);
            Assert.StartsWith("[-3] ", Assert.Throws<Exception>(() => p.Northing).Message);
            Assert.StartsWith("[-3] ", Assert.Throws<Exception>(() => p.Grid = Grid.SPCS_27).Message);
            Assert.Equal(Grid.NO_GRID, p.Grid);
            Assert.StartsWith("[-1] ", Assert.Throws<Exception>(() => p.Grid = (Grid)99).Message);
            p.Grid = Grid.CUSTOM_GRID;
            Assert.StartsWith("[-1] ", Assert.Throws<Exception>(() => p.Easting).Message);
            CustomGrid system34 = new CustomGrid();
            // With a CustomGrid present, the failure changes to -3 for this algorithm.
            system34.Algorithm = Algorithm.SYSTEM_34_JYLLAND;
            p.CustomGrid = system34;
            Assert.StartsWith("[-3] ", Assert.Throws<Exception>(() => p.Easting).Message);
        }
    }
}
