/*
 * Writes and reads attribute tables with DBFiles inside a TestFiles folder, checking columns and
 * values after each round trip. Layer builds an in-memory table with an N4 ID column and a C10
 * NAME column, and Values and Columns turn a table back into comparable strings. The TableDef XML
 * is written beside the layer and checks that LoadTableDefs, CreateDBByTemplate and CheckTableDef
 * agree on the same templates. The built-in templates, deleted records, padding and coordinate
 * system files each have a test of their own.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GpsShapeNET;
using GpsToolsNET;
using ShapeCollection;
using Xunit;
using DB = DBFiles.DBFiles;

namespace PrideDex.Tests
{
    public class DBFilesTests
    {
        /// <summary>
        /// Each record is a list of values given in column order, for example { "1", "Oak" } for ID
        /// and NAME.
        /// </summary>
        private static ShapeFileF Layer(params string[][] records)
        {
            ShapeFileF layer = new ShapeFileF();
            layer.PolDBFDefColl.Add(new DB.TPolDBFDef { Jmeno = "ID", Typ = 'N', CelkMist = 4 });
            layer.PolDBFDefColl.Add(new DB.TPolDBFDef { Jmeno = "NAME", Typ = 'C', CelkMist = 10 });
            foreach (string[] values in records)
            {
                DB.TPolDBFColl record = new DB.TPolDBFColl();
                foreach (string value in values)
                    record.Add(new DB.TPolDBF { Hodnota = value });
                layer.RecordDBFColl.Add(record);
            }
            return layer;
        }

        private static string[][] Values(ShapeFileF layer)
        {
            return layer.RecordDBFColl.Cast<DB.TPolDBFColl>()
                .Select(r => r.Cast<DB.TPolDBF>().Select(f => f.Hodnota).ToArray()).ToArray();
        }

        private static string[] Columns(ShapeFileF layer)
        {
            // Each column is shown as name, colon, type, width, dot and decimals. An unset DesMist
            // prints 0, as in "ID:N4.0".
            return layer.PolDBFDefColl.Cast<DB.TPolDBFDef>().Select(d => d.Jmeno + ":" + d.Typ + d.CelkMist + "." + d.DesMist).ToArray();
        }

        [Fact]
        public void SaveThenReadGivesBackColumnsAndValuesAndEveryWrittenRow()
        {
            using (TestFiles files = new TestFiles())
            {
                string dbf = files.PathOf("layer.dbf");
                DB.SaveDBF(dbf, Layer(new[] { "1", "Oak" }, new[] { "2", "Birch tree!" }), 2);
                ShapeFileF read = new ShapeFileF();
                // ReadDB is given the .shp path here and reads layer.dbf beside it. Later calls
                // pass the .dbf path directly.
                DB.ReadDB(read, files.PathOf("layer.shp"));
                Assert.Equal(new[] { "ID:N4.0", "NAME:C10.0" }, Columns(read));
                // NAME is 10 wide, so "Birch tree!" comes back cut to "Birch tree".
                Assert.Equal(new[] { new[] { "1", "Oak" }, new[] { "2", "Birch tree" } }, Values(read));

                // More shapes than stored records: the last record is repeated and counted.
                DB.SaveDBF(dbf, Layer(new[] { "7", "Elm" }), 3);
                read = new ShapeFileF();
                DB.ReadDB(read, dbf);
                Assert.Equal(3, read.LoadPocetZaznamu);
                Assert.Equal(new[] { new[] { "7", "Elm" }, new[] { "7", "Elm" }, new[] { "7", "Elm" } }, Values(read));

                // A name past the 11-byte slot or with a non-ASCII letter still gets its column.
                ShapeFileF wide = Layer(new[] { "5", "Ash" });
                wide.PolDBFDefColl.Add(new DB.TPolDBFDef { Jmeno = "N\u00c1ZEV_STROMU", Typ = 'C', CelkMist = 3 });
                wide.RecordDBFColl[0].Add(new DB.TPolDBF { Hodnota = "x" });
                DB.SaveDBF(dbf, wide, 1);
                read = new ShapeFileF();
                DB.ReadDB(read, dbf);
                // The 12-character name comes back cut to 11 characters, with the non-ASCII letter
                // read back as '?'.
                Assert.Equal(new[] { "ID:N4.0", "NAME:C10.0", "N?ZEV_STROM:C3.0" }, Columns(read));
                Assert.Equal(new[] { new[] { "5", "Ash", "x" } }, Values(read));
            }
        }

        [Fact]
        public void ReadStructThenReadAzTedLoadsTheRecordsOnce()
        {
            using (TestFiles files = new TestFiles())
            {
                // A count of 0 still writes both stored records, as the later assert on Values
                // shows.
                DB.SaveDBF(files.PathOf("layer.dbf"), Layer(new[] { "1", "A" }, new[] { "2", "B" }), 0);
                ShapeFileF layer = new ShapeFileF();
                layer.LayearName = files.PathOf("layer.shp");
                DB.ReadDBStruct(layer, layer.LayearName);
                Assert.Equal(2, layer.PolDBFDefColl.Count);
                // ReadDBStruct loads only the column definitions and leaves the records for
                // ReadAzTed.
                Assert.Empty(layer.RecordDBFColl);
                DB.ReadAzTed(layer);
                // The second ReadAzTed must not add the records again: the assert expects two
                // rows, not four.
                DB.ReadAzTed(layer);
                Assert.Equal(new[] { new[] { "1", "A" }, new[] { "2", "B" } }, Values(layer));
            }
        }

        [Fact]
        public void DeletedRecordIsSkipped()
        {
            using (TestFiles files = new TestFiles())
            {
                string dbf = files.PathOf("layer.dbf");
                DB.SaveDBF(dbf, Layer(new[] { "1", "A" }, new[] { "2", "B" }, new[] { "3", "C" }), 0);
                byte[] bytes = File.ReadAllBytes(dbf);
                // Bytes 8 and 10 of a dBase header hold the header length and the record length.
                // So header + length is the first byte of the second record, its deletion flag,
                // and '*' marks record "2" as deleted.
                int header = BitConverter.ToUInt16(bytes, 8), length = BitConverter.ToUInt16(bytes, 10);
                bytes[header + length] = (byte)'*';
                File.WriteAllBytes(dbf, bytes);
                ShapeFileF read = new ShapeFileF();
                DB.ReadDB(read, dbf);
                Assert.Equal(new[] { new[] { "1", "A" }, new[] { "3", "C" } }, Values(read));
            }
        }

        [Fact]
        public void CheckNumberOfObjPadsWithCopiesOfTheLastRecordAndSaves()
        {
            using (TestFiles files = new TestFiles())
            {
                string dbf = files.PathOf("layer.dbf");
                ShapeFileF layer = Layer(new[] { "1", "A" }, new[] { "2", "B" });
                // Asks for 4 shapes with 2 records, so "2", "B" is copied twice. The table is also
                // saved, which the read-back compares.
                DB.CheckNumberOfObj(layer, 4, dbf);
                Assert.Equal(new[] { new[] { "1", "A" }, new[] { "2", "B" }, new[] { "2", "B" }, new[] { "2", "B" } }, Values(layer));
                ShapeFileF read = new ShapeFileF();
                DB.ReadDB(read, dbf);
                Assert.Equal(Values(layer), Values(read));

                ShapeFileF empty = Layer();
                // A table with no records has nothing to copy, so it stays empty and no file is
                // created.
                DB.CheckNumberOfObj(empty, 4, files.PathOf("empty.dbf"));
                Assert.Empty(empty.RecordDBFColl);
                Assert.False(File.Exists(files.PathOf("empty.dbf")));
            }
        }

        [Fact]
        public void TemplatesGiveColumnsByLayerType()
        {
            ShapeFileF layer = new ShapeFileF();
            // Built-in templates need no file, so the path is null. Template 0 gives only the ID
            // column whatever the layer type.
            DB.CreateDBByTemplate(null, 0, layer);
            Assert.Equal(new[] { "ID:N4.0" }, Columns(layer));

            layer = new ShapeFileF { shapeFileType = ShapeFileType.SHAPE_TYPE_POLYGON };
            DB.CreateDBByTemplate(null, 1, layer);
            Assert.Equal(new[] { "ID:N4.0", "AREA:N8.2", "PERIMETER:N10.3" }, Columns(layer));

            layer = new ShapeFileF { shapeFileType = ShapeFileType.SHAPE_TYPE_POINT_Z };
            DB.CreateDBByTemplate(null, 2, layer);
            // Template 2 on a point layer, including a Z variant, adds the position, fix type and
            // comment columns.
            Assert.Equal(new[] { "ID:N4.0", "Y:N14.3", "X:N14.3", "Z:N8.3", "FIXTYPE:N5.0", "COMMENT:C20.0" }, Columns(layer));

            layer = new ShapeFileF { shapeFileType = ShapeFileType.SHAPE_TYPE_POLYLINE };
            DB.CreateDBByTemplate(null, 2, layer);
            // The same template on a polyline layer gives only ID and COMMENT, and TemplateID
            // records 2.
            Assert.Equal(new[] { "ID:N4.0", "COMMENT:C20.0" }, Columns(layer));
            Assert.Equal(2, layer.TemplateID);
        }

        /// <summary>
        /// Holds five tables. "empty" has no columns, the tree table sets positions, fixed values
        /// and an interval, and the other three have one column each. They also show the
        /// Description attribute set, empty or missing.
        /// </summary>
        private const string TableDef =
            "<Project><ProjectDef>" +
            "<TableDef Name=\"empty\" Description=\"Nothing\"/>" +
            "<TableDef Name=\"trees\" Description=\"\"><PositionDef Defined=\"1\"/>" +
            "<ColumnDef Name=\"KIND\" Type=\"129\" Precision=\"12\"><PositionDef Left=\"5\" Top=\"6\" Width=\"70\" Height=\"20\"/>" +
            "<ValuesDef><ValueDef><Value Value=\"oak\"/></ValueDef><ValueDef><Value Value=\"elm\"/></ValueDef></ValuesDef></ColumnDef>" +
            "<ColumnDef Name=\"HEIGHT\" Type=\"3\"><IntervalsDef><IntervalDef><LeftValue Value=\"1\"/><RightValue Value=\"90\"/></IntervalDef></IntervalsDef></ColumnDef>" +
            "<ColumnDef Name=\"OK\" Type=\"11\"/></TableDef>" +
            "<TableDef Name=\"rocks\"><ColumnDef Name=\"ROCK\" Type=\"3\"/></TableDef>" +
            "<TableDef Description=\"\" Name=\"pits\"><ColumnDef Name=\"PIT\" Type=\"3\"/></TableDef>" +
            "<TableDef Name=\"wells\" Description=\"Wells\"><ColumnDef Name=\"DEPTH\" Type=\"5\"/></TableDef>" +
            "</ProjectDef></Project>";

        [Fact]
        public void TableDefTemplatesAreListedLoadedAndChecked()
        {
            using (TestFiles files = new TestFiles())
            {
                files.Write("TableDef.xml", TableDef);
                string shp = files.PathOf("layer.shp");
                ComboBox combo = new ComboBox();
                DB.LoadTableDefs(shp, combo.Items);
                // The table without columns is not listed. Each listed table shows its Description
                // when that is not empty, otherwise its Name, whatever the attribute order.
                Assert.Equal(new object[] { "trees", "rocks", "pits", "Wells" }, combo.Items.Cast<object>());
                ShapeFileF well = new ShapeFileF();
                // Tables from the file start at template 3, after the built-in ones, so the list
                // index is offset by 3.
                DB.CreateDBByTemplate(shp, 3 + combo.Items.IndexOf("Wells"), well);
                // The asserts show that Type 5 gives N20.8, Type 129 with Precision 12 gives
                // C12.0, Type 3 gives N10.0 and Type 11 gives B1.0.
                Assert.Equal(new[] { "DEPTH:N20.8" }, Columns(well));

                ShapeFileF layer = new ShapeFileF();
                DB.CreateDBByTemplate(shp, 3, layer);
                Assert.Equal(new[] { "KIND:C12.0", "HEIGHT:N10.0", "OK:B1.0" }, Columns(layer));
                Assert.True(layer.PolDBFDefColl.PositionDef);
                DB.TPolDBFDef kind = layer.PolDBFDefColl[0], height = layer.PolDBFDefColl[1];
                Assert.Equal(new[] { "oak", "elm" }, kind.Values.Cast<DB.TPolDBF>().Select(v => v.Hodnota));
                Assert.Equal(new[] { 5, 6, 70, 20 }, new[] { kind.PositionLeft, kind.PositionTop, kind.PositionWidth, kind.PositionHeight });
                // The HEIGHT column has an interval in the XML; it reads back with Omezeni 2 and
                // the limits 1 and 90.
                Assert.Equal(2, height.Omezeni);
                Assert.Equal(new[] { 1, 90 }, new[] { height.Interval.LValueI, height.Interval.RValueI });

                // A table read from a file gets the limits of the template its columns match.
                ShapeFileF wells = new ShapeFileF();
                wells.PolDBFDefColl.Add(new DB.TPolDBFDef { Jmeno = "DEPTH", Typ = 'N', CelkMist = 20, DesMist = 8 });
                DB.CheckTableDef(shp, wells);
                // DEPTH N20.8 matches the wells table, which has no PositionDef, so PositionDef
                // stays false.
                Assert.False(wells.PolDBFDefColl.PositionDef);
                ShapeFileF trees = new ShapeFileF();
                trees.PolDBFDefColl.Add(new DB.TPolDBFDef { Jmeno = "KIND", Typ = 'C', CelkMist = 12 });
                DB.CheckTableDef(shp, trees);
                Assert.True(trees.PolDBFDefColl.PositionDef);
                Assert.Equal(new[] { "oak", "elm" }, trees.PolDBFDefColl[0].Values.Cast<DB.TPolDBF>().Select(v => v.Hodnota));
                ShapeFileF other = new ShapeFileF();
                other.PolDBFDefColl.Add(new DB.TPolDBFDef { Jmeno = "KIND", Typ = 'N', CelkMist = 12 });
                // A column matches only when its type matches too: KIND as N does not match the C
                // column, so it gets no values.
                DB.CheckTableDef(shp, other);
                Assert.Empty(other.PolDBFDefColl[0].Values);
            }
        }

        [Fact]
        public void CoordinateSystemFilesDescribeWgs84JtskAndUtm()
        {
            using (TestFiles files = new TestFiles())
            {
                DB.CreateCSxml(files.PathOf("wgs.xml"));
                Assert.Contains("<GEOGCS><NAME>WGS 84</NAME>", File.ReadAllText(files.PathOf("wgs.xml")));
                DB.CreateCSxmlMinusJTSK(files.PathOf("jtsk.xml"));
                Assert.Contains("<PROJCS><NAME>Minus JTSK</NAME>", File.ReadAllText(files.PathOf("jtsk.xml")));

                DB.CreateCSxmlUTM(files.PathOf("north.xml"), Grid.UTM_NORTH, "33");
                string north = File.ReadAllText(files.PathOf("north.xml"));
                Assert.Contains("<NAME>UTM 33 WGS 84</NAME>", north);
                // The central meridian is given in radians: zone 33 is at 33 × 6 − 183 = 15°,
                // which is 0.2618 rad.
                Assert.Contains("<central_meridian>0.261799387799149</central_meridian>", north);
                Assert.Contains("<false_northing>0</false_northing>", north);

                // Zone 19 is at 19 × 6 − 183 = −69°, or −1.2043 rad. The southern grid adds "S" to
                // the name and a false northing of 10,000,000.
                DB.CreateCSxmlUTM(files.PathOf("south.xml"), Grid.UTM_SOUTH, "19");
                string south = File.ReadAllText(files.PathOf("south.xml"));
                Assert.Contains("<NAME>UTM 19S WGS 84</NAME>", south);
                Assert.Contains("<central_meridian>-1.204277183876090</central_meridian>", south);
                Assert.Contains("<false_northing>10000000</false_northing>", south);
            }
        }
    }
}
