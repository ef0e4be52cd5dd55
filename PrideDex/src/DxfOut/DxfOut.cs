/*
 * Writes a drawing in the DXF text format, where every item is a group-code line followed by a
 * value line. Callers must keep this order: writeHead, which also builds the two static number
 * formats that every later writer uses; WriteBegSection, which opens the ENTITIES section; any
 * number of WriteLin, WritePlg or WritePnt calls; and finally WriteEnd. The caller owns the
 * StreamWriter, and nothing here flushes or closes it. Every method returns 1 whatever it writes.
 */
namespace DxfOut {
    //--------------------------------------------------------------------------
    public sealed class DxfOut {
        //----------------------------------------------------------------------
        static System.Globalization.NumberFormatInfo nfi;
        /// <summary>
        /// Format for Z with three decimals, so 12.3456 is written as 12.346.
        /// </summary>
        static System.Globalization.NumberFormatInfo nfiZ;
        //----------------------------------------------------------------------
        public static int writeHead(double MinX, double MinY, double MaxX, double MaxY, System.IO.StreamWriter stW) {
            nfi = new System.Globalization.CultureInfo("en-US", false).NumberFormat;
            nfi.NumberDecimalDigits = 7;
            nfi.NumberDecimalSeparator = ".";
            nfi.NumberGroupSeparator = "";
            nfiZ = new System.Globalization.CultureInfo("en-US", false).NumberFormat;
            nfiZ.NumberDecimalDigits = 3;
            nfiZ.NumberDecimalSeparator = ".";
            nfiZ.NumberGroupSeparator = "";

            // Group code 0 starts a section or entity, 2 names the section, 9 names a header
            // variable, and 10 and 20 carry the X and Y values that follow.
            stW.WriteLine("  0");
            stW.WriteLine("SECTION");
            stW.WriteLine("  2");
            stW.WriteLine("HEADER");
            stW.WriteLine("  9");
            stW.WriteLine("$ACADVER");
            stW.WriteLine("  1");
            stW.WriteLine("AC1009");
            stW.WriteLine("  9");
            stW.WriteLine("$LIMMIN");
            stW.WriteLine(" 10");
            stW.WriteLine(MinX.ToString("N", nfi));
            stW.WriteLine(" 20");
            stW.WriteLine(MinY.ToString("N", nfi));
            stW.WriteLine("  9");
            stW.WriteLine("$LIMMAX");
            stW.WriteLine(" 10");
            stW.WriteLine(MaxX.ToString("N", nfi));
            stW.WriteLine(" 20");
            stW.WriteLine(MaxY.ToString("N", nfi));
            stW.WriteLine("  0");
            stW.WriteLine("ENDSEC");
            return 1;
        }
        //----------------------------------------------------------------------
        public static int WriteBegSection(System.IO.StreamWriter stW) {
            stW.WriteLine("  0");
            stW.WriteLine("SECTION");
            stW.WriteLine("  2");
            stW.WriteLine("ENTITIES");
            return 1;
        }
        //----------------------------------------------------------------------
        public static int WriteEnd(System.IO.StreamWriter stW) {
            // Closes the ENTITIES section and marks the end of the file, so nothing should be
            // written after this call.
            stW.WriteLine("  0");
            stW.WriteLine("ENDSEC");
            stW.WriteLine("  0");
            stW.WriteLine("EOF");
            return 1;
        }
        //----------------------------------------------------------------------
        public static int WriteLin(System.IO.StreamWriter stW, GpsShapeNET.Shape shape) {
            stW.WriteLine("  0");
            stW.WriteLine("POLYLINE");
            stW.WriteLine("  8");
            stW.WriteLine("LIN");
            stW.WriteLine("  62");
            stW.WriteLine("7");
            stW.WriteLine("  40");
            stW.WriteLine("0.000000");
            stW.WriteLine("  41");
            stW.WriteLine("0.000000");
            stW.WriteLine("  66");
            stW.WriteLine("     1");
            stW.WriteLine("  70");
            stW.WriteLine("    8");
            for (int i = 0; i < shape.NodeCount; i++) {
                stW.WriteLine("  0");
                stW.WriteLine("VERTEX");
                stW.WriteLine("  8");
                stW.WriteLine("LIN");
                stW.WriteLine("  62");
                stW.WriteLine("7");
                stW.WriteLine("  70");
                stW.WriteLine("    32");
                stW.WriteLine("  10");
                shape.NodeIndex = i;
                stW.WriteLine(shape.X.ToString("N", nfi));
                stW.WriteLine("  20");
                stW.WriteLine(shape.Y.ToString("N", nfi));
                stW.WriteLine("  30");
                stW.WriteLine(shape.Z.ToString("N", nfiZ));
            }
            stW.WriteLine("  0");
            stW.WriteLine("SEQEND");
            stW.WriteLine("  8");
            stW.WriteLine("LIN");
            return 1;
        }
        //----------------------------------------------------------------------
        public static int WritePlg(System.IO.StreamWriter stW, GpsShapeNET.Shape shape) {
            stW.WriteLine("  0");
            stW.WriteLine("POLYLINE");
            stW.WriteLine("  8");
            stW.WriteLine("LIN");
            stW.WriteLine("  62");
            stW.WriteLine("7");
            stW.WriteLine("  40");
            stW.WriteLine("0.000000");
            stW.WriteLine("  41");
            stW.WriteLine("0.000000");
            stW.WriteLine("  66");
            stW.WriteLine("     1");
            stW.WriteLine("  70");
            stW.WriteLine("    8");
            for (int i = 0; i < shape.NodeCount; i++) {
                stW.WriteLine("  0");
                stW.WriteLine("VERTEX");
                stW.WriteLine("  8");
                stW.WriteLine("LIN");
                stW.WriteLine("  62");
                stW.WriteLine("7");
                stW.WriteLine("  70");
                stW.WriteLine("    32");
                stW.WriteLine("  10");
                shape.NodeIndex = i;
                stW.WriteLine(shape.X.ToString("N", nfi));
                stW.WriteLine("  20");
                stW.WriteLine(shape.Y.ToString("N", nfi));
                stW.WriteLine("  30");
                stW.WriteLine(shape.Z.ToString("N", nfiZ));
            }
            stW.WriteLine("  0");
            stW.WriteLine("SEQEND");
            stW.WriteLine("  8");
            stW.WriteLine("LIN");
            return 1;
        }
        //----------------------------------------------------------------------
        public static int WritePnt(System.IO.StreamWriter stW, GpsShapeNET.Shape shape) {
            stW.WriteLine("  0");
            stW.WriteLine("POINT");
            stW.WriteLine("  8");
            stW.WriteLine("PNT");
            stW.WriteLine("  62");
            stW.WriteLine("7");
            stW.WriteLine("  10");
            stW.WriteLine(shape.X.ToString("N", nfi));
            stW.WriteLine("  20");
            stW.WriteLine(shape.Y.ToString("N", nfi));
            stW.WriteLine("  30");
            stW.WriteLine(shape.Z.ToString("N", nfiZ));
            return 1;
        }
    }
}
