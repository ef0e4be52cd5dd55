/*
 * Tests the program's dialogs on their own, without the main window. Each dialog is built and
 * started with a language file path (the label dialog also takes a layer). The tests then read
 * back captions, button texts, or the values that the dialog's buttons step through. Every test
 * calls Start before it reads or clicks anything. Buttons are picked by left-to-right position,
 * not by name, so index 0 is the leftmost button.
 */
using System.Linq;
using System.Windows.Forms;
using DBFiles;
using ShapeCollection;
using Xunit;

namespace PrideDex.Tests
{
    public class DialogTests
    {
        /// <summary>
        /// Sorts the form's direct Button children by Left, so x counts buttons from the left edge.
        /// ElementAt throws when the form has x or fewer buttons.
        /// </summary>
        private static string ButtonText(Form form, int x)
        {
            return form.Controls.OfType<Button>().OrderBy(b => b.Left).ElementAt(x).Text;
        }

        [Fact]
        public void LanguageFileChangesCaptionsAndMissingFileKeepsDefaults()
        {
            using (TestFiles files = new TestFiles())
            {
                // The file mixes quoted values, a blank line, a key no dialog reads and an
                // unquoted value. The asserts below show that all five dialogs take their button
                // texts from the fColor keys.
                string lng = files.Write("PrideDex.lng",
                    "fColorText = \"Barva\"\nfColorbuOKText = \"Ano\"\nflabelText = \"Popis\"\n" +
                    "fnavpointText = \"Bod\"\nregisterText = \"Registrace\"\n\nunknownKey = \"x\"\nfColorbuCancelText = X\n");
                ShapeFileF layer = new ShapeFileF();

                fColor color = new fColor();
                color.Start(lng);
                fCursor cursor = new fCursor();
                cursor.Start(lng);
                fLabel label = new fLabel();
                label.Start(lng, layer);
                NavPoint navPoint = new NavPoint();
                navPoint.Start(lng);
                Register register = new Register();
                register.Start(lng);
                // The cursor dialog shows Barva although the file has no key of its own for it, so
                // its caption comes from the colour dialog's key.
                Assert.Equal(new[] { "Barva", "Barva", "Popis", "Bod", "Registrace" },
                    new[] { color.Text, cursor.Text, label.Text, navPoint.Text, register.Text });
                Assert.Equal(new[] { "Ano", "Ano", "Ano", "Ano", "Ano" },
                    new Form[] { color, cursor, label, navPoint, register }.Select(f => ButtonText(f, 0)));
                // A one-letter value without quotes is taken as it stands.
                Assert.Equal(new[] { "X", "X", "X", "X", "X" },
                    new Form[] { color, cursor, label, navPoint, register }.Select(f => ButtonText(f, 1)));

                // A path to a file that does not exist is not an error: the built-in English
                // captions stay.
                fColor defaults = new fColor();
                defaults.Start(files.PathOf("missing.lng"));
                Assert.Equal("Color", defaults.Text);
                Assert.Equal("Cancel", ButtonText(defaults, 1));
            }
        }

        [Fact]
        public void ColorButtonCyclesPaletteAndReachesTransparentOnlyForAreas()
        {
            // Starting from 0,0,0, an area dialog steps through the transparent entry -1,-1,-1,
            // then grey 128 and then red 255,0,0, as the three asserts trace.
            fColor area = new fColor();
            area.Area = true;
            area.ButtonColorR = area.ButtonColorG = area.ButtonColorB = 0;
            area.Start("");
            TestFiles.Click(area, "BuColor");
            Assert.Equal(new short[] { -1, -1, -1 }, new[] { area.ButtonColorR, area.ButtonColorG, area.ButtonColorB });
            TestFiles.Click(area, "BuColor");
            Assert.Equal(new short[] { 128, 128, 128 }, new[] { area.ButtonColorR, area.ButtonColorG, area.ButtonColorB });
            TestFiles.Click(area, "BuColor");
            Assert.Equal(new short[] { 255, 0, 0 }, new[] { area.ButtonColorR, area.ButtonColorG, area.ButtonColorB });

            // Without Area, the step from 0,0,0 goes straight to grey, so the transparent entry is
            // reached only for area fills.
            fColor line = new fColor();
            line.ButtonColorR = line.ButtonColorG = line.ButtonColorB = 0;
            line.Start("");
            TestFiles.Click(line, "BuColor");
            Assert.Equal(new short[] { 128, 128, 128 }, new[] { line.ButtonColorR, line.ButtonColorG, line.ButtonColorB });

            // Colours that are not in the palette start again at its first colour.
            fColor other = new fColor();
            other.Area = true;
            other.ButtonColorR = other.BorderColorR = 1;
            other.Start("");
            // BuColor steps the fill channels and BuBorder the border channels, each on its own;
            // both land on 128,128,128.
            TestFiles.Click(other, "BuColor");
            TestFiles.Click(other, "BuBorder");
            Assert.Equal(new short[] { 128, 128, 128, 128, 128, 128 }, new[] { other.ButtonColorR, other.ButtonColorG, other.ButtonColorB,
                other.BorderColorR, other.BorderColorG, other.BorderColorB });
        }

        [Fact]
        public void CursorDialogCyclesTypesAndKeepsThicknessWithinOneToFive()
        {
            // From type 1, BuBorder steps to 2 and then wraps to 0, so cursor types run 0 to 2.
            fCursor cursor = new fCursor();
            cursor.CursorType = 1;
            cursor.Start("");
            TestFiles.Click(cursor, "BuBorder");
            Assert.Equal(2, cursor.CursorType);
            TestFiles.Click(cursor, "BuBorder");
            Assert.Equal(0, cursor.CursorType);

            // Seven steps each way are more than the range needs, so the asserts show thickness
            // stopping at 5 and at 1 rather than wrapping.
            for (int i = 0; i < 7; i++)
                TestFiles.Click(cursor, "TimeUp");
            Assert.Equal(5, cursor.thickness);
            for (int i = 0; i < 7; i++)
                TestFiles.Click(cursor, "timeDown");
            Assert.Equal(1, cursor.thickness);
        }

        [Fact]
        public void LabelDialogListsNoneAndTheLayerColumnsAndSelectsByLabelIdx()
        {
            ShapeFileF layer = new ShapeFileF();
            layer.PolDBFDefColl.Add(new DBFiles.DBFiles.TPolDBFDef { Jmeno = "ID" });
            layer.PolDBFDefColl.Add(new DBFiles.DBFiles.TPolDBFDef { Jmeno = "NAME" });
            // Here and in the main window test, labelIdx 4 selects combo index 2 (NAME, the index
            // plus two). labelIdx 2 shows none with checkBox2 ticked, and ticking checkBox1 stores
            // 1.
            layer.labelIdx = 4;
            layer.LabelTransparent = true;
            fLabel label = new fLabel();
            label.Start("", layer);
            Assert.Equal(new object[] { "none", "ID", "NAME" }, label.comboBox1.Items.Cast<object>());
            Assert.Equal(2, label.comboBox1.SelectedIndex);
            // LabelTransparent is shown on checkBox3.
            Assert.True(label.checkBox3.Checked);

            // The same layer is reused with a fresh dialog, so only labelIdx differs from the
            // first case.
            layer.labelIdx = 2;
            label = new fLabel();
            label.Start("", layer);
            Assert.Equal(0, label.comboBox1.SelectedIndex);
            Assert.True(label.checkBox2.Checked);
            Assert.False(label.checkBox1.Checked);
        }
    }
}
