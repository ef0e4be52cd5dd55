/*
 * Runs the GPS screen and the layer tools in one window. The constructor takes the receiver's port
 * and baud rate. Form1_Load sets demo or full mode from the licence, then opens the NMEA parser,
 * whose events draw the heading, the satellite bars and the course to the target. Menu handlers
 * act on the shared m_layer, the last layer opened, and most of them stop through HasLayer while
 * it is null. m_demo decides whether attribute tables are padded, saved or exported. m_target, set
 * by the navigation point dialog, is read on each GPS fix.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using GpsShapeNET;
using GpsToolsNET;
using NavPointsCollection;
using ShapeCollection;
using Tao.Platform.Windows;

namespace PrideDex
{
    /// <summary>
    /// The main window: the compass and the satellites' signal fed by the GPS receiver, the layers
    /// with their attribute tables, and the dialogs that set them.
    /// </summary>
    public class Form1 : System.Windows.Forms.Form
    {
        #region variables
        /// <summary>
        /// Sets how long a demo session lasts. Form1_Load turns it into a Timer interval of 30 × 60
        /// × 1000 = 1,800,000 ms.
        /// </summary>
        private const int DemoMinutes = 30;

        /// <summary>
        /// These are the receiver settings used when the command line leaves them out. The
        /// constructor replaces them from args[0] and args[1].
        /// </summary>
        private short m_comPort = 1;
        private int m_baudRate = 4800;
        private string m_languageFile;
        private string m_licenceFile;
        /// <summary>
        /// Starts as true, so everything behaves as demo until Form1_Load replaces it with the
        /// result of the licence check.
        /// </summary>
        private bool m_demo = true;
        /// <summary>
        /// Created only in demo mode and null otherwise, which is why Dispose checks it.
        /// </summary>
        private Timer m_demoTimer;

        /// <summary>
        /// Stays null until Form1_Load runs. Dispose sets it back to null after disposing it.
        /// </summary>
        private NmeaParser m_parser;
        /// <summary>
        /// Holds the newest non-null fix position. Parser_OnGpsFix disposes the previous one before
        /// replacing it.
        /// </summary>
        private Position m_lastPosition;

        /// <summary>
        /// Lists every layer that opened without error, in order, so each layer's LayerID equals
        /// its index here.
        /// </summary>
        private ShapeFiles m_layers = new ShapeFiles();
        /// <summary>
        /// The layer the menu commands act on, which is always the last one opened. HasLayer blocks
        /// those commands while it is null.
        /// </summary>
        private ShapeFileF m_layer;
        private NavPoints m_navPoints = new NavPoints();
        /// <summary>
        /// The most recently accepted navigation point. Parser_OnGpsFix draws the course and
        /// distance to it, and does nothing while it is null.
        /// </summary>
        private mNavPoint m_target;

        /// <summary>
        /// The cursor colour starts as 255, 0, 0. Only miCursor_Click reads and writes these five
        /// fields.
        /// </summary>
        private short m_cursorR = 255;
        private short m_cursorG = 0;
        private short m_cursorB = 0;
        private short m_cursorType = 0;
        private short m_cursorThickness = 1;

        private TabControl tabControl1;
        private TabPage tpCompass;
        private TabPage tpSignal;
        private Compass.Compass compass1;
        private Signal.Signal signal1;
        private StatusBar statusBar1;
        private MainMenu mainMenu1;
        #endregion

        #region constructor
        /// <summary>
        /// args: [COM port] [baud rate] of the GPS receiver.
        /// </summary>
        public Form1(string[] args)
        {
            // Parsed with the invariant culture. A non-numeric value, or one outside the short
            // range for the port, throws from the constructor and no window is created.
            if (args.Length > 0)
                m_comPort = short.Parse(args[0], CultureInfo.InvariantCulture);
            if (args.Length > 1)
                m_baudRate = int.Parse(args[1], CultureInfo.InvariantCulture);
            // The language and licence files are looked up beside the assembly, not in the working
            // directory.
            string folder = Path.GetDirectoryName(typeof(Form1).Assembly.Location);
            m_languageFile = Path.Combine(folder, "PrideDex.lng");
            m_licenceFile = Path.Combine(folder, "PrideDex.lic");
            InitializeComponent();
        }
        #endregion

        #region windows generated code
        /// <summary>
        /// Builds the menus, the two tab pages and the status bar, and hooks Form1_Load. Each menu
        /// item is bound to its handler here.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl1 = new TabControl();
            this.tpCompass = new TabPage();
            this.tpSignal = new TabPage();
            this.compass1 = new Compass.Compass();
            this.signal1 = new Signal.Signal();
            this.statusBar1 = new StatusBar();
            this.mainMenu1 = new MainMenu();
            // 
            // mainMenu1
            // 
            MenuItem file = new MenuItem("File");
            file.MenuItems.Add(new MenuItem("Open layer...", new EventHandler(this.miOpenLayer_Click)));
            file.MenuItems.Add(new MenuItem("Save attributes", new EventHandler(this.miSaveAttributes_Click)));
            file.MenuItems.Add(new MenuItem("Export DXF...", new EventHandler(this.miExportDxf_Click)));
            file.MenuItems.Add(new MenuItem("Exit", new EventHandler(this.miExit_Click)));
            MenuItem settings = new MenuItem("Settings");
            settings.MenuItems.Add(new MenuItem("Color...", new EventHandler(this.miColor_Click)));
            settings.MenuItems.Add(new MenuItem("Label...", new EventHandler(this.miLabel_Click)));
            settings.MenuItems.Add(new MenuItem("Cursor...", new EventHandler(this.miCursor_Click)));
            settings.MenuItems.Add(new MenuItem("New navigation point...", new EventHandler(this.miNavPoint_Click)));
            this.mainMenu1.MenuItems.Add(file);
            this.mainMenu1.MenuItems.Add(settings);
            // 
            // compass1 and signal1 draw from their own Left and Top, so each fills its own page.
            // 
            this.compass1.Dock = DockStyle.Fill;
            this.signal1.Dock = DockStyle.Fill;
            this.tpCompass.Text = "Compass";
            this.tpCompass.Controls.Add(this.compass1);
            this.tpSignal.Text = "Signal";
            this.tpSignal.Controls.Add(this.signal1);
            this.tabControl1.Dock = DockStyle.Fill;
            this.tabControl1.Controls.Add(this.tpCompass);
            this.tabControl1.Controls.Add(this.tpSignal);
            // 
            // Form1
            // 
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.statusBar1);
            this.Menu = this.mainMenu1;
            this.Text = "PrideDex";
            this.Load += new EventHandler(this.Form1_Load);
        }

        /// <summary>
        /// Clean up any resources being used. The parser's dispatch thread keeps the process
        /// alive until the parser is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The parser and timer are released only on an explicit dispose. m_parser is set to
            // null so that a second Dispose call does not dispose it again.
            if (disposing)
            {
                if (m_parser != null)
                    m_parser.Dispose();
                m_parser = null;
                if (m_demoTimer != null)
                    m_demoTimer.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region start
        /// <summary>
        /// The licence check first; without a licence the program runs in demo mode, as the
        /// Register dialog says: it saves nothing and closes after half an hour. Then the GPS.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            // Any nonzero result from the licence check counts as no licence, so the session runs
            // in demo mode.
            m_demo = Kernel.IsLicenceValid(m_licenceFile, Kernel.GetDeviceID(2), m_languageFile) != 0;
            if (m_demo)
            {
                this.Text = "PrideDex - Demo";
                // This is a Windows Forms timer, whose Tick runs on the UI thread, so Close can be
                // called straight from the handler.
                m_demoTimer = new Timer();
                m_demoTimer.Interval = DemoMinutes * 60 * 1000;
                m_demoTimer.Tick += delegate { this.Close(); };
                m_demoTimer.Start();
            }

            // All three handlers are attached before PortEnabled is set, so the first sentences
            // from the port already reach them.
            m_parser = new NmeaParser();
            m_parser.Parent = this;
            m_parser.OnMovement += new OnMovement(this.Parser_OnMovement);
            m_parser.OnSatellites += new OnSatellites(this.Parser_OnSatellites);
            m_parser.OnGpsFix += new OnGpsFix(this.Parser_OnGpsFix);
            // Any exception from setting the port only reaches the status bar. The window stays
            // open with no GPS data.
            try
            {
                m_parser.ComPort = m_comPort;
                m_parser.BaudRate = m_baudRate;
                m_parser.PortEnabled = true;
            }
            catch (Exception ex)
            {
                Say("GPS: " + ex.Message);
            }
        }

        /// <summary>
        /// The status bar shows one message; each call replaces the previous text.
        /// </summary>
        private void Say(string text)
        {
            statusBar1.Text = text;
        }
        #endregion

        #region GPS events
        private void Parser_OnMovement(Movement movement)
        {
            // Only the heading is used. The Movement object is disposed once it has been read.
            compass1.Azimut = movement.Heading;
            compass1.DrawAzimut();
            movement.Dispose();
        }

        /// <summary>
        /// PRN 1 to 64 are GPS satellites, 65 to 140 Glonass; each has the slot PRN - 1. A receiver
        /// reports each kind in a group of its own, which replaces the slots of that kind.
        /// </summary>
        private void Parser_OnSatellites(Satellites satellites)
        {
            // The IDs, SNRs and used flags are copied into arrays first, so each Satellite and the
            // collection can be disposed before the Signal control is touched.
            int count = satellites.Count;
            int[] prns = new int[count], snrs = new int[count];
            bool[] used = new bool[count];
            for (short i = 0; i < count; i++)
            {
                using (Satellite satellite = satellites.Item(i))
                {
                    prns[i] = satellite.ID;
                    snrs[i] = satellite.SNR;
                    used[i] = satellite.UsedForFix;
                }
            }
            satellites.Dispose();

            // Only the kind present in this group is cleared. For example, a group with PRNs 5 and
            // 12 clears the GPS slots and keeps the Glonass slots from the previous Glonass group.
            if (Array.Exists(prns, prn => prn >= 1 && prn <= 64))
                signal1.ClearGPSSatt();
            if (Array.Exists(prns, prn => prn > 64 && prn <= Signal.NumSatellites.MaxNumSatellites))
                signal1.ClearGlonassSatt();
            for (int i = 0; i < count; i++)
            {
                // PRNs below 1 or above MaxNumSatellites were not counted by the checks above and
                // are not written.
                if (prns[i] < 1 || prns[i] > Signal.NumSatellites.MaxNumSatellites)
                    continue;
                // Both arrays are indexed by PRN − 1, so PRN 12 goes to rcGPSSattelite[11] and PRN
                // 70 to rcGlonassSattelite[69].
                Signal.TGPSSattelite[] slots = prns[i] <= 64 ? signal1.rcGPSSattelite : signal1.rcGlonassSattelite;
                slots[prns[i] - 1].inPRN = prns[i];
                // The SNR is scaled by 100 as TGPSSattelite stores it: an SNR of 38 is stored as
                // 3800.
                slots[prns[i] - 1].inSRN = snrs[i] * 100;
                slots[prns[i] - 1].inUse = used[i] ? 1 : 0;
            }
            // The counts are taken over all slots, not just this group. So the GPS total still
            // includes slots kept from an earlier GPS group when this one held only Glonass.
            signal1.dwVisibleGPSSat = ShownSlots(signal1.rcGPSSattelite, false);
            signal1.dwVisibleGlonassSat = ShownSlots(signal1.rcGlonassSattelite, false);
            signal1.dwVisibleSat = signal1.dwVisibleGPSSat + signal1.dwVisibleGlonassSat;
            signal1.dwUsedGPSSat = ShownSlots(signal1.rcGPSSattelite, true);
            signal1.dwUsedGlonassSat = ShownSlots(signal1.rcGlonassSattelite, true);
            signal1.dwUsedSat = signal1.dwUsedGPSSat + signal1.dwUsedGlonassSat;
            signal1.Invalidate();
        }

        /// <summary>
        /// The slots Signal shows (those holding their own PRN), or of those the ones used.
        /// </summary>
        private static int ShownSlots(Signal.TGPSSattelite[] slots, bool used)
        {
            // A slot counts only when inPRN equals its index + 1, which is how the loop above
            // writes it. With used set, inUse must also be nonzero. For example, slot 4 holding
            // PRN 5 counts, while slot 4 holding 0 does not.
            int n = 0;
            for (int j = 0; j < slots.Length; j++)
            {
                if (slots[j].inPRN == j + 1 && (!used || slots[j].inUse != 0))
                    n++;
            }
            return n;
        }

        private void Parser_OnGpsFix(GpsFix fix)
        {
            // The position is read out before the fix is disposed. A null position leaves
            // m_lastPosition and the compass as they were.
            Position position = fix.Position;
            fix.Dispose();
            if (position == null)
                return;
            if (m_lastPosition != null)
                m_lastPosition.Dispose();
            m_lastPosition = position;
            if (m_target != null)
            {
                // A temporary Position is built from the target's Lat and Lon only for the
                // great-circle distance and bearing, and is disposed right after.
                using (Position target = new Position())
                {
                    target.Latitude = m_target.Lat;
                    target.Longitude = m_target.Lon;
                    double distance = position.Distance(target, DistanceMethod.GREAT_CIRCLE_DISTANCE);
                    compass1.DrawCourse = true;
                    compass1.Course = position.Bearing(target, DistanceMethod.GREAT_CIRCLE_DISTANCE);
                    // Below 1000 m the distance is shown in whole metres, otherwise in km with two
                    // decimals. For example, 845.6 gives "846 m" and 12340 gives "12.34 km".
                    compass1.Dist = distance < 1000
                        ? distance.ToString("0", CultureInfo.InvariantCulture) + " m"
                        : (distance / 1000).ToString("0.00", CultureInfo.InvariantCulture) + " km";
                    // DrawCourse, Course and Dist are all set before DrawNavigation so that it
                    // draws the new values.
                    compass1.DrawNavigation();
                }
            }
        }
        #endregion

        #region layers
        private static bool IsPolygon(ShapeFileType type)
        {
            // The plain, Z and M variants are handled alike, by colour dialog and DXF export.
            return type == ShapeFileType.SHAPE_TYPE_POLYGON || type == ShapeFileType.SHAPE_TYPE_POLYGON_Z || type == ShapeFileType.SHAPE_TYPE_POLYGON_M;
        }

        private static bool IsPoint(ShapeFileType type)
        {
            // Multipoint layers count as point layers, so ExportDxf writes them with WritePnt and
            // the colour dialog treats them as points.
            return type == ShapeFileType.SHAPE_TYPE_POINT || type == ShapeFileType.SHAPE_TYPE_POINT_Z || type == ShapeFileType.SHAPE_TYPE_POINT_M
                || type == ShapeFileType.SHAPE_TYPE_MULTIPOINT || type == ShapeFileType.SHAPE_TYPE_MULTIPOINT_Z || type == ShapeFileType.SHAPE_TYPE_MULTIPOINT_M;
        }

        private bool HasLayer()
        {
            // Shows the message as well as returning false, so callers only need to return.
            if (m_layer == null)
                Say("Open a layer first.");
            return m_layer != null;
        }

        /// <summary>
        /// Opens a .shp as the current layer, with its attribute table; the table gets a record
        /// for each shape (not in demo mode).
        /// </summary>
        public void OpenLayer(string FileName)
        {
            // The layer is filled locally and added to m_layers only after the .shp reads without
            // error. If reading fails, m_layer and m_layers stay as they were.
            ShapeFileF layer = new ShapeFileF();
            int shapes = 0;
            ShapeFile file = new ShapeFile();
            try
            {
                file.Open(FileName, GpsShapeNET.FileMode.FILE_READ);
                layer.LayearName = FileName;
                layer.shapeFileType = file.ShapeFileType;
                double zMin, zMax, mMin, mMax;
                file.GetBoundingBox(out layer.MinX, out layer.MaxX, out layer.MinY, out layer.MaxY, out zMin, out zMax, out mMin, out mMax);
                Shape shape;
                // Shapes are read only to count them, and each one is disposed at once. The count
                // is later compared with the attribute records.
                while ((shape = file.Read()) != null)
                {
                    shape.Dispose();
                    shapes++;
                }
                file.Close();
            }
            catch (Exception ex)
            {
                Say(ex.Message);
                return;
            }
            finally
            {
                // Runs on the early return from the catch as well, so the shape file is always
                // disposed.
                file.Dispose();
            }

            // ReadDB is given the .shp path and reads the attribute table for it. CheckTableDef
            // then gives columns that match a TableDef template that template's limits.
            DBFiles.DBFiles.ReadDB(layer, FileName);
            DBFiles.DBFiles.CheckTableDef(FileName, layer);
            // In full mode, missing records are filled with copies of the last record and the
            // table is saved. In demo mode nothing is written, and the note appears only when
            // there are more shapes than records and at least one record, for example 10 shapes
            // and 7 records.
            if (!m_demo)
                DBFiles.DBFiles.CheckNumberOfObj(layer, shapes, Path.ChangeExtension(FileName, ".dbf"));
            else if (shapes > layer.RecordDBFColl.Count && layer.RecordDBFColl.Count > 0)
                Say("Demo: the attribute table is not completed.");
            // LayerID is taken before Add, so it equals the layer's index in m_layers: the first
            // layer gets 0.
            layer.LayerID = m_layers.Count;
            m_layers.Add(layer);
            m_layer = layer;
        }

        private void miOpenLayer_Click(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "Shape files (*.shp)|*.shp";
            if (dialog.ShowDialog() == DialogResult.OK)
                OpenLayer(dialog.FileName);
        }

        private void miSaveAttributes_Click(object sender, EventArgs e)
        {
            if (!HasLayer())
                return;
            if (m_demo)
            {
                Say("Demo: attributes are not saved.");
                return;
            }
            // The record count passed is the number in memory, so the .dbf holds exactly those
            // records.
            DBFiles.DBFiles.SaveDBF(Path.ChangeExtension(m_layer.LayearName, ".dbf"), m_layer, m_layer.RecordDBFColl.Count);
            Say("Attributes saved.");
        }

        /// <summary>
        /// Writes every shape of the current layer into a DXF file: points, lines and polygons.
        /// </summary>
        public void ExportDxf(string FileName)
        {
            if (!HasLayer())
                return;
            if (m_demo)
            {
                Say("Demo: DXF is not exported.");
                return;
            }
            // The shapes are not kept in memory, so the layer's .shp is read again from
            // LayearName.
            ShapeFile file = new ShapeFile();
            StreamWriter writer = new StreamWriter(FileName);
            try
            {
                file.Open(m_layer.LayearName, GpsShapeNET.FileMode.FILE_READ);
                // The DXF header gets the bounding box stored by OpenLayer.
                DxfOut.DxfOut.writeHead(m_layer.MinX, m_layer.MinY, m_layer.MaxX, m_layer.MaxY, writer);
                DxfOut.DxfOut.WriteBegSection(writer);
                Shape shape;
                while ((shape = file.Read()) != null)
                {
                    // A shape is written only when its PartCount is above zero, and it is disposed
                    // either way.
                    if (shape.PartCount > 0)
                    {
                        // The writer is chosen by the layer's type, not the shape's. Every type
                        // that is neither point nor polygon, such as a polyline, goes to WriteLin.
                        if (IsPoint(m_layer.shapeFileType))
                            DxfOut.DxfOut.WritePnt(writer, shape);
                        else if (IsPolygon(m_layer.shapeFileType))
                            DxfOut.DxfOut.WritePlg(writer, shape);
                        else
                            DxfOut.DxfOut.WriteLin(writer, shape);
                    }
                    shape.Dispose();
                }
                // WriteEnd and the success message are reached only when every shape was read
                // without an exception.
                DxfOut.DxfOut.WriteEnd(writer);
                file.Close();
                Say("DXF exported.");
            }
            catch (Exception ex)
            {
                Say(ex.Message);
            }
            finally
            {
                // The writer is closed in finally, so output written before an error is flushed
                // and the file is released.
                writer.Close();
                file.Dispose();
            }
        }

        private void miExportDxf_Click(object sender, EventArgs e)
        {
            if (!HasLayer())
                return;
            // The layer check comes before the dialog, so no file is chosen when there is nothing
            // to export.
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "DXF (*.dxf)|*.dxf";
            if (dialog.ShowDialog() == DialogResult.OK)
                ExportDxf(dialog.FileName);
        }

        private void miExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        #endregion

        #region dialogs
        /// <summary>
        /// The layer's settings are copied into the dialog and copied back only on OK. Cancel
        /// leaves the layer unchanged.
        /// </summary>
        private void miColor_Click(object sender, EventArgs e)
        {
            if (!HasLayer())
                return;
            fColor dialog = new fColor();
            // Polyline layers get both flags false, since they are neither polygon nor point.
            dialog.Area = IsPolygon(m_layer.shapeFileType);
            dialog.mPointType = IsPoint(m_layer.shapeFileType);
            dialog.ButtonColorR = m_layer.R;
            dialog.ButtonColorG = m_layer.G;
            dialog.ButtonColorB = m_layer.B;
            dialog.BorderColorR = m_layer.Rb;
            dialog.BorderColorG = m_layer.Gb;
            dialog.BorderColorB = m_layer.Bb;
            dialog.thickness = m_layer.Thickness;
            dialog.verteces = m_layer.DispVerteces;
            dialog.Start(m_languageFile);
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                m_layer.R = dialog.ButtonColorR;
                m_layer.G = dialog.ButtonColorG;
                m_layer.B = dialog.ButtonColorB;
                m_layer.Rb = dialog.BorderColorR;
                m_layer.Gb = dialog.BorderColorG;
                m_layer.Bb = dialog.BorderColorB;
                m_layer.Thickness = dialog.thickness;
                m_layer.DispVerteces = dialog.verteces;
            }
            // The dialog is disposed only after its values are read.
            dialog.Dispose();
        }

        /// <summary>
        /// labelIdx: 1 perimeter, 2 area, the combo's index + 2 for a field, 0 none.
        /// </summary>
        private void miLabel_Click(object sender, EventArgs e)
        {
            if (!HasLayer())
                return;
            fLabel dialog = new fLabel();
            dialog.Start(m_languageFile, m_layer);
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                // The checks are tried in order, so checkBox1 wins over checkBox2 and the combo.
                // Combo index 0 means no label, and index 2 gives labelIdx 4.
                if (dialog.checkBox1.Checked)
                    m_layer.labelIdx = 1;
                else if (dialog.checkBox2.Checked)
                    m_layer.labelIdx = 2;
                else if (dialog.comboBox1.SelectedIndex > 0)
                    m_layer.labelIdx = (short)(dialog.comboBox1.SelectedIndex + 2);
                else
                    m_layer.labelIdx = 0;
                // Transparency is stored whichever label was chosen.
                m_layer.LabelTransparent = dialog.checkBox3.Checked;
            }
            dialog.Dispose();
        }

        /// <summary>
        /// Unlike the other dialogs this one needs no layer. Its values live in Form1's cursor
        /// fields.
        /// </summary>
        private void miCursor_Click(object sender, EventArgs e)
        {
            fCursor dialog = new fCursor();
            dialog.ButtonColorR = m_cursorR;
            dialog.ButtonColorG = m_cursorG;
            dialog.ButtonColorB = m_cursorB;
            dialog.CursorType = m_cursorType;
            dialog.thickness = m_cursorThickness;
            dialog.Start(m_languageFile);
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                m_cursorR = dialog.ButtonColorR;
                m_cursorG = dialog.ButtonColorG;
                m_cursorB = dialog.ButtonColorB;
                m_cursorType = dialog.CursorType;
                m_cursorThickness = dialog.thickness;
            }
            dialog.Dispose();
        }

        /// <summary>
        /// A new navigation point becomes the target the compass shows the course to.
        /// </summary>
        private void miNavPoint_Click(object sender, EventArgs e)
        {
            NavPoint dialog = new NavPoint();
            dialog.Start(m_languageFile);
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                double lon, lat;
                // The invariant culture requires a decimal point, so "49,5" fails both parses.
                // Then no point is added and the status bar explains why.
                if (double.TryParse(dialog.textBox2.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out lon) &&
                    double.TryParse(dialog.textBox3.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out lat))
                {
                    mNavPoint point = new mNavPoint();
                    point.description = dialog.textBox1.Text;
                    point.Lon = lon;
                    point.Lat = lat;
                    m_navPoints.Add(point);
                    // The new point replaces the target, but the course appears only at the next
                    // GPS fix, since Parser_OnGpsFix draws it.
                    m_target = point;
                }
                else
                {
                    Say("Longitude and latitude must be numbers.");
                }
            }
            dialog.Dispose();
        }
        #endregion
    }
}
