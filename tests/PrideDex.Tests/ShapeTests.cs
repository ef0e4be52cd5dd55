/*
 * Writes point, polyline and polygon shapefiles and reads them back. It also checks geometry
 * queries on a square with a hole, locked shapes and read-only files, spatial selection, UTM
 * projection output, attribute tables written by SaveDBF, field type conversions and DXF export.
 * Shapes are built with Rings and compared as text by Nodes, which walks every part and node
 * through the shape's PartIndex and NodeIndex cursor. ShapeFile objects are opened, read and
 * closed explicitly, with paths supplied by TestFiles.
 */
using System;
using System.IO;
using System.Linq;
using GpsShapeNET;
using GpsToolsNET;
using ShapeCollection;
using Xunit;
using DB = DBFiles.DBFiles;

namespace PrideDex.Tests
{
    public class ShapeTests
    {
        /// <summary>
        /// A shape of one part for each ring of (x, y) pairs, z the node's number.
        /// </summary>
        public static Shape Rings(params double[][] rings)
        {
            Shape shape = new Shape();
            foreach (double[] ring in rings)
            {
                shape.NewPart(-1);
                // The flat array is read as pairs, so it must have even length; the pair at i = 4
                // becomes node 2 with Z set to 2.
                for (int i = 0; i < ring.Length; i += 2)
                {
                    shape.NewNode(-1);
                    shape.SetNode(ring[i], ring[i + 1], i / 2, 0);
                }
            }
            return shape;
        }

        /// <summary>
        /// Both rings repeat their first point at the end; the hole spans 3 to 7, area 16, so the
        /// holed square's area is 100 - 16 = 84.
        /// </summary>
        private static readonly double[] Square = { 0, 0, 0, 10, 10, 10, 10, 0, 0, 0 };  // clockwise
        private static readonly double[] Hole = { 3, 3, 7, 3, 7, 7, 3, 7, 3, 3 };        // counter-clockwise

        /// <summary>
        /// Moves the shape's part and node cursors and leaves them on the last node visited; the
        /// output is "x y z" for each node and "|" after each part, joined by commas.
        /// </summary>
        private static string Nodes(Shape shape)
        {
            var text = new System.Collections.Generic.List<string>();
            for (int p = 0; p < shape.PartCount; p++)
            {
                shape.PartIndex = p;
                for (int n = 0; n < shape.NodeCount; n++)
                {
                    shape.NodeIndex = n;
                    text.Add(shape.X + " " + shape.Y + " " + shape.Z);
                }
                text.Add("|");
            }
            return string.Join(",", text);
        }

        [Fact]
        public void WrittenFilesReadBackWithTheirTypesNodesAndBoxes()
        {
            using (TestFiles files = new TestFiles())
            {
                var written = new[]
                {
                    new { Type = ShapeFileType.SHAPE_TYPE_POINT_Z, Shapes = new[] { Rings(new double[] { 5, 6 }), Rings(new double[] { -1, 2 }) } },
                    new { Type = ShapeFileType.SHAPE_TYPE_POLYLINE_Z, Shapes = new[] { Rings(new double[] { 0, 0, 4, 3, 8, 0 }, new double[] { 1, 1, 2, 2 }) } },
                    new { Type = ShapeFileType.SHAPE_TYPE_POLYGON_Z, Shapes = new[] { Rings(Square, Hole) } },
                };
                foreach (var layer in written)
                {
                    // Each layer goes to a file named after its type.
                    string name = files.PathOf(layer.Type + ".shp");
                    ShapeFile file = new ShapeFile();
                    file.Open(name, GpsShapeNET.FileMode.FILE_WRITE);
                    file.ShapeFileType = layer.Type;
                    for (int i = 0; i < layer.Shapes.Length; i++)
                    {
                        file.Write(layer.Shapes[i]);
                        // Write numbers the records from 0 in ShapeID.
                        Assert.Equal(i, layer.Shapes[i].ShapeID);
                    }
                    file.Close();

                    file.Open(name, GpsShapeNET.FileMode.FILE_READ);
                    Assert.Equal(layer.Type, file.ShapeFileType);
                    Assert.True(file.ReadOnly);
                    foreach (Shape expected in layer.Shapes)
                        Assert.Equal(Nodes(expected), Nodes(file.Read()));
                    // Reading past the last record returns null once and then throws -21, and
                    // Seek(0) rewinds to the start.
                    Assert.Null(file.Read());
                    Assert.StartsWith("[-21] ", Assert.Throws<Exception>(() => file.Read()).Message);
                    file.Seek(0);
                    Assert.NotNull(file.Read());
                    file.Close();
                }

                ShapeFile polygons = new ShapeFile();
                // Opening without the .shp extension finds the same file, and FileName reports the
                // path as given.
                polygons.Open(files.PathOf("SHAPE_TYPE_POLYGON_Z"), GpsShapeNET.FileMode.FILE_READ);
                polygons.GetBoundingBox(out double xMin, out double xMax, out double yMin, out double yMax, out double zMin, out double zMax, out _, out _);
                // The box is the outer square 0 to 10 with Z 0 to 4 from the node numbers; the
                // last two outputs are discarded.
                Assert.Equal(new double[] { 0, 10, 0, 10, 0, 4 }, new[] { xMin, xMax, yMin, yMax, zMin, zMax });
                Assert.Equal(files.PathOf("SHAPE_TYPE_POLYGON_Z"), polygons.FileName);

                // A point file keeps the first node of a longer shape; appending adds records.
                ShapeFile points = new ShapeFile();
                points.Open(files.PathOf("SHAPE_TYPE_POINT_Z.shp"), GpsShapeNET.FileMode.FILE_APPEND);
                Shape line = Rings(new double[] { 7, 8, 9, 9 });
                points.Write(line);
                // Appending continues the numbering after the two points, so the new record gets
                // ID 2, and Seek(2) reads it.
                Assert.Equal(2, line.ShapeID);
                points.Close();
                points.Open(files.PathOf("SHAPE_TYPE_POINT_Z.shp"), GpsShapeNET.FileMode.FILE_READ);
                points.Seek(2);
                Assert.Equal("7 8 0,|", Nodes(points.Read()));
            }
        }

        [Fact]
        public void AreaInsideIntersectionAndClosest()
        {
            Shape holed = Rings(Square, Hole);
            // Area subtracts the hole, 100 - 16 = 84, while PartArea reports part 1's 16 as a
            // positive number.
            Assert.Equal(84, holed.Area(), 9);
            holed.PartIndex = 1;
            Assert.Equal(16, holed.PartArea(), 9);
            // (1,1) lies in the ring, (5,5) in the hole and (11,5) outside.
            Assert.True(holed.IsInside(1, 1));
            Assert.False(holed.IsInside(5, 5));
            Assert.False(holed.IsInside(11, 5));
            Assert.True(holed.IsCleanPolygon);
            // This ring crosses itself in a bow tie, so it is not clean.
            Assert.False(Rings(new double[] { 0, 0, 10, 10, 10, 0, 0, 10, 0, 0 }).IsCleanPolygon);

            // A square over the corner intersects, a triangle wholly inside the ring also counts,
            // and a distant one does not.
            Assert.True(holed.IsIntersecting(Rings(new double[] { 8, 8, 12, 8, 12, 12, 8, 12, 8, 8 })));
            Assert.True(holed.IsIntersecting(Rings(new double[] { 1, 1, 2, 1, 2, 2, 1, 1 })));
            Assert.False(holed.IsIntersecting(Rings(new double[] { 20, 20, 30, 20, 30, 30, 20, 20 })));

            // The node nearest (8,8) is the hole corner (7,7) at √2, and the cursor is left there:
            // part 1, node 2, whose NodeID 7 counts part 0's five nodes first.
            Assert.Equal(Math.Sqrt(2), holed.FindClosestNode(8, 8), 9);
            Assert.Equal(new[] { 1, 2 }, new[] { holed.PartIndex, holed.NodeIndex });
            Assert.Equal(7, holed.NodeID);
            // The closest segment to (5,9) is the top edge from node 1 (0,10) to (10,10), at
            // distance 1, and the cursor moves to its starting node.
            Assert.Equal(1, holed.FindClosestVector(5, 9), 9);
            Assert.Equal(new[] { 0, 1 }, new[] { holed.PartIndex, holed.NodeIndex });

            holed.PartIndex = 0;
            // Distance(1, 3) sums part 0's edges from node 1 to node 3: 10 + 10 = 20.
            Assert.Equal(20, holed.Distance(1, 3), 9);
            // Copy(1, 3) takes those nodes with their Z values 1 to 3, while Copy() keeps all 10
            // nodes of both parts.
            Shape piece = holed.Copy(1, 3);
            Assert.Equal("0 10 1,10 10 2,10 0 3,|", Nodes(piece));
            Assert.Equal(10, holed.Copy().TotalNodeCount);
        }

        [Fact]
        public void LockedShapeAndReadOnlyFileRefuseChanges()
        {
            Shape shape = Rings(Square);
            // ModifiedCount then rises by one for the single X change made after unlocking.
            int edits = shape.ModifiedCount;
            shape.LockObject();
            // While the shape is locked, node edits and new parts are refused with -1.
            Assert.StartsWith("[-1] ", Assert.Throws<Exception>(() => shape.X = 3).Message);
            Assert.StartsWith("[-1] ", Assert.Throws<Exception>(() => shape.NewPart(-1)).Message);
            shape.UnlockObject();
            shape.X = 3;
            Assert.Equal(edits + 1, shape.ModifiedCount);
            // FixedSize forbids removing nodes even though the shape is unlocked.
            shape.FixedSize = true;
            Assert.StartsWith("[-1] ", Assert.Throws<Exception>(() => shape.DeleteNode()).Message);

            using (TestFiles files = new TestFiles())
            {
                ShapeFile file = new ShapeFile();
                file.Open(files.PathOf("a.shp"), GpsShapeNET.FileMode.FILE_WRITE);
                file.ShapeFileType = ShapeFileType.SHAPE_TYPE_POLYGON;
                file.ReadOnly = true;
                // With ReadOnly set, Write fails with -4, and opening a file that does not exist
                // gives the same code.
                Assert.StartsWith("[-4] ", Assert.Throws<Exception>(() => file.Write(shape)).Message);
                Assert.StartsWith("[-4] ", Assert.Throws<Exception>(() => file.Open(files.PathOf("none.shp"), GpsShapeNET.FileMode.FILE_READ)).Message);
            }
        }

        [Fact]
        public void PolygonIsSelectedByBoxAndByAPositionInside()
        {
            using (TestFiles files = new TestFiles())
            {
                ShapeFile file = new ShapeFile();
                file.Open(files.PathOf("fields.shp"), GpsShapeNET.FileMode.FILE_WRITE);
                file.ShapeFileType = ShapeFileType.SHAPE_TYPE_POLYGON;
                // Two 0.1-degree squares at x 14 and 15 get IDs 0 and 1.
                file.Write(Rings(new double[] { 14, 50, 14, 50.1, 14.1, 50.1, 14.1, 50, 14, 50 }));
                file.Write(Rings(new double[] { 15, 50, 15, 50.1, 15.1, 50.1, 15.1, 50, 15, 50 }));
                file.Close();

                file.Open(files.PathOf("fields.shp"), GpsShapeNET.FileMode.FILE_READ);
                // The box from 14.9 to 16 by 49 to 51 takes only the second square, so reading
                // yields that one record, and the bounding box then starts at x 15.
                file.SelectByBoundingBoxAndResolution(14.9, 16, 49, 51, 0);
                Assert.True(file.IsCacheInitialized);
                Assert.Equal(1, file.Read().ShapeID);
                Assert.Null(file.Read());
                file.GetBoundingBox(out double xMin, out _, out _, out _, out _, out _, out _, out _);
                Assert.Equal(15, xMin);

                // A second ShapeFile on the same path has its own selection; longitude 14.05 and
                // latitude 50.05 lie only inside the first square.
                ShapeFile other = new ShapeFile();
                other.Open(files.PathOf("fields.shp"), GpsShapeNET.FileMode.FILE_READ);
                Position inside = new Position();
                inside.Latitude = 50.05;
                inside.Longitude = 14.05;
                other.SelectByIsInside(inside);
                Assert.Equal(0, other.Read().ShapeID);
                Assert.Null(other.Read());
            }
        }

        [Fact]
        public void UtmTemplateGivesProjectionAndConversion()
        {
            using (TestFiles files = new TestFiles())
            {
                Position utm = new Position();
                utm.Grid = Grid.UTM_NORTH;
                utm.Zone = "33";
                ShapeFile file = new ShapeFile();
                file.Open(files.PathOf("utm.shp"), GpsShapeNET.FileMode.FILE_WRITE);
                // WriteProjection without a DatumGridTemplate fails with -3; with the zone 33
                // north template it writes utm.prj next to the .shp.
                Assert.StartsWith("[-3] ", Assert.Throws<Exception>(() => file.WriteProjection()).Message);
                file.DatumGridTemplate = utm;
                file.WriteProjection();
                Assert.StartsWith("PROJCS[\"WGS_1984_UTM_Zone_33N\"", File.ReadAllText(files.PathOf("utm.prj")));

                Shape shape = Rings(new double[] { 15, 50, 14, 50 });
                // Longitude 15 is zone 33's central meridian, hence easting 500000, and latitude
                // 50 gives a northing of about 5538630.70 m.
                shape.ConvertDatumGrid(utm);
                shape.PartIndex = 0;
                Assert.Equal(500000, shape.X, 3);
                Assert.Equal(5538630.703, shape.Y, 2);
                Assert.Equal(Grid.UTM_NORTH, shape.DatumGridTemplate.Grid);
                // Position converts the current node back, giving latitude 50.
                using (Position node = shape.Position)
                    Assert.Equal(50, node.Latitude, 9);

                Shape screen = Rings(new double[] { 15, 50 });
                // A pixel shape is left as it is by ConvertDatumGrid, so X stays 15.
                screen.PixelShape = true;
                screen.ConvertDatumGrid(utm);
                screen.PartIndex = 0;
                Assert.Equal(15, screen.X);
            }
        }

        [Fact]
        public void AttributesOfATableWrittenBySaveDBF()
        {
            using (TestFiles files = new TestFiles())
            {
                ShapeFile file = new ShapeFile();
                file.Open(files.PathOf("trees.shp"), GpsShapeNET.FileMode.FILE_WRITE);
                file.ShapeFileType = ShapeFileType.SHAPE_TYPE_POINT;
                file.Write(Rings(new double[] { 1, 1 }));
                file.Write(Rings(new double[] { 2, 2 }));
                file.Close();

                ShapeFileF layer = new ShapeFileF();
                // The table defines ID as type 'N', width 4, and NAME as type 'C', width 10, with
                // a single record holding 7 and Oak.
                layer.PolDBFDefColl.Add(new DB.TPolDBFDef { Jmeno = "ID", Typ = 'N', CelkMist = 4 });
                layer.PolDBFDefColl.Add(new DB.TPolDBFDef { Jmeno = "NAME", Typ = 'C', CelkMist = 10 });
                DB.TPolDBFColl record = new DB.TPolDBFColl();
                record.Add(new DB.TPolDBF { Hodnota = "7" });
                record.Add(new DB.TPolDBF { Hodnota = "Oak" });
                layer.RecordDBFColl.Add(record);
                DB.SaveDBF(files.PathOf("trees.dbf"), layer, 2);

                file.Open(files.PathOf("trees.shp"), GpsShapeNET.FileMode.FILE_READ);
                // GetAttribute(1) yields the saved record, and GetAttribute(2) yields null.
                DataRecord attributes = file.GetAttribute(1);
                Assert.Equal(2, attributes.Count);
                Assert.Equal(new[] { "ID", "NAME" }, new[] { attributes.GetColumnNameByIndex(0), attributes.GetColumnNameByIndex(1) });
                DataField id = attributes.GetFieldByIndex(0), name = attributes.GetFieldByIndex(1);
                // The 'N' column reads as the number 7 and as the text "7", while "Oak" cannot be
                // read as a number, which throws -1.
                Assert.Equal(FieldType.gtNumberType, id.FieldType);
                Assert.Equal(7, id.NumberField);
                Assert.Equal("7", id.StringField);
                Assert.Equal("Oak", name.StringField);
                Assert.StartsWith("[-1] ", Assert.Throws<Exception>(() => name.NumberField).Message);
                // Past the last column, GetFieldByIndex returns null while GetColumnNameByIndex
                // throws.
                Assert.Null(attributes.GetFieldByIndex(2));
                Assert.StartsWith("[-1] ", Assert.Throws<Exception>(() => attributes.GetColumnNameByIndex(2)).Message);
                Assert.Null(file.GetAttribute(2));
            }
        }

        [Fact]
        public void FieldsConvertWhereTheValueAllows()
        {
            DataRecord record = new DataRecord();
            DataField field = new DataField();
            record.AddColumn("WHEN");
            record.AddField(field);
            // An eight-digit string reads both as a yyyyMMdd date and as a number; 20240229 is a
            // valid leap day.
            field.StringField = "20240229";
            Assert.Equal(new DateTime(2024, 2, 29), field.DateField);
            Assert.Equal(20240229, field.NumberField);
            // Setting a date makes the field a date type stored as "19991231".
            field.DateField = new DateTime(1999, 12, 31);
            Assert.Equal(FieldType.gtDateType, field.FieldType);
            Assert.Equal("19991231", field.StringField);
            // A one-character string reads as a logical, and "T" is not numeric, so NumberField
            // throws -1.
            field.StringField = "F";
            Assert.Equal('F', field.LogicalField);
            field.LogicalField = 'T';
            Assert.Equal("T", field.StringField);
            Assert.StartsWith("[-1] ", Assert.Throws<Exception>(() => field.NumberField).Message);

            // The record's field is the same object as the one added.
            record.GetFieldByIndex(0).NumberField = 2.5;
            Assert.Equal("2.5", field.StringField);
        }

        [Fact]
        public void DxfOfRealShapes()
        {
            using (TestFiles files = new TestFiles())
            {
                using (StreamWriter writer = new StreamWriter(files.PathOf("out.dxf")))
                {
                    // The header takes the drawing extent 0,0 to 10,10, then the section start,
                    // the entities and the end are written.
                    DxfOut.DxfOut.writeHead(0, 0, 10, 10, writer);
                    DxfOut.DxfOut.WriteBegSection(writer);
                    Shape point = Rings(new double[] { 1234.5, 6.25 });
                    // A point writes group codes 10, 20 and 30, with x and y at seven decimals and
                    // z at three, so 12.3456 becomes 12.346; the values begin five lines after
                    // POINT.
                    point.Z = 12.3456;
                    DxfOut.DxfOut.WritePnt(writer, point);
                    Shape line = Rings(new double[] { 0, 0, 4, 3 });
                    line.PartIndex = 0;
                    // A two-node line becomes a POLYLINE with two VERTEX entities, each with seven
                    // lines before its 10 and 20 codes, ending in SEQEND on layer LIN.
                    DxfOut.DxfOut.WriteLin(writer, line);
                    DxfOut.DxfOut.WriteEnd(writer);
                }
                // Lines are trimmed so that padded group codes compare as plain text.
                string[] lines = File.ReadAllLines(files.PathOf("out.dxf")).Select(l => l.Trim()).ToArray();
                int pointAt = Array.IndexOf(lines, "POINT");
                Assert.Equal(new[] { "10", "1234.5000000", "20", "6.2500000", "30", "12.346" }, lines.Skip(pointAt + 5).Take(6));
                Assert.True(Array.IndexOf(lines, "POLYLINE") > pointAt);
                Assert.Equal(2, lines.Count(l => l == "VERTEX"));
                int vertex = Array.LastIndexOf(lines, "VERTEX");
                Assert.Equal(new[] { "10", "4.0000000", "20", "3.0000000" }, lines.Skip(vertex + 7).Take(4));
                Assert.Equal(new[] { "SEQEND", "8", "LIN", "0", "ENDSEC", "0", "EOF" }, lines.Skip(lines.Length - 7));
            }
        }
    }
}
