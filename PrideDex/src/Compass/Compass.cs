/*
 * Draws a compass dial as a Windows Forms control, with a dash every 5 degrees, longer dashes and
 * labels every 30 degrees, and N, E, S, W at the quarters. OnPaint fills the background and
 * border, then hands off to PaintSelf, which rebuilds the dash point tables from the client size
 * and draws the dial, the heading mark and the course line. Callers set Azimut or Course and then
 * call DrawAzimut or DrawNavigation, which draw straight onto the control outside the paint cycle.
 * With DrawCourse false, north stays at the top and the heading mark is erased and redrawn in
 * place. With DrawCourse true, the dial turns so the heading points up, and each update repaints
 * the whole dial.
 */
namespace Compass
{
    #region using directives
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;
    #endregion

    public class Compass : Control
    {
        /// <summary>
        /// Takes effect at the next paint. The erase strokes in DrawAzimut and DrawNavigation also
        /// use this color, so it must match what is on screen for those strokes to hide the old
        /// marks.
        /// </summary>
        private Color backgroundColor = Color.LightGray;
        private Color directionColor = Color.Red;
        private Color numbersColor = Color.Black;
        private Color navColor = Color.Black;

        /// <summary>
        /// Angles are in degrees, clockwise from north. A negative value means no heading, and
        /// every drawing path skips the heading mark while it stays below zero.
        /// </summary>
        private double azimut = -1D;
        /// <summary>
        /// Holds the heading set just before the current one, so DrawAzimut can paint over its mark
        /// in the background color. -1 means there is nothing to erase.
        /// </summary>
        private double oldAzimut = -1D;
        private double oldcourse = -1D;
        /// <summary>
        /// Course to show, in degrees like azimut. It is drawn only when DrawCourse is true and the
        /// value is zero or more.
        /// </summary>
        private double course = -1D;
        /// <summary>
        /// Set only through the write-only Dist property and shown beside the course line near the
        /// center.
        /// </summary>
        private string dist = "";

        /// <summary>
        /// True keeps north at the top of the dial, and false turns the dial by the heading. Only
        /// the DrawCourse setter changes it, always to the opposite of drawCourse.
        /// </summary>
        private bool fFixMode = true;

        /// <summary>
        /// Length in pixels of a short dash. Long dashes at label positions are twice this, and the
        /// inner outline sits this far inside the outer one.
        /// </summary>
        private int cCompassDashsLenght = 8;
        /// <summary>
        /// How far inside the outer rim, in pixels, each label is centered.
        /// </summary>
        private int cCompassAccountDistance = 28;

        /// <summary>
        /// Twelve label steps with fArcMultiplier dashes each give 12 × 6 = 72 dashes, one every 5
        /// degrees. Labels show kCnt * fArcAccStep, so fArcAccStep must equal 360 / fArcAccCount
        /// for the numbers to match the dashes.
        /// </summary>
        private int fArcAccCount = 12;
        private int fArcAccStep = 30;
        private int fArcMultiplier = 6;

        private bool drawCourse = false;
        /// <summary>
        /// Both are set by PaintSelf on each paint and stay zero before the first one.
        /// </summary>
        int TotalArcAccCount = 0;
        Double DashsStep;

        /// <summary>
        /// Point tables indexed by dash number: slot 0 lies on the given radius and slot 1 lies
        /// cCompassAccountDistance pixels further in. The fill loops also write row
        /// TotalArcAccCount, so that count must stay below 360.
        /// </summary>
        private Point[,] CompassDashs = new Point[360, 2];
        /// <summary>
        /// Same layout for an inner radius. PaintSelf fills it twice, first for the short dashes
        /// and then for the long ones.
        /// </summary>
        private Point[,] CompassDashsInt = new Point[360, 2];
        private Double[] CompassAngl = new Double[2];

        #region Properties


        public Color NavColor
        {
            get
            {
                return navColor;
            }
            set
            {
                navColor = value;
            }
        }

        public double Azimut
        {
            get
            {
                return azimut;
            }
            set
            {
                // Each set replaces oldAzimut, so DrawAzimut erases only the mark of the value
                // held just before the latest set. Call DrawAzimut after each set to keep the
                // screen in step.
                oldAzimut = azimut;
                azimut = value;
            }
        }

        public double Course
        {
            get
            {
                return course;
            }
            set
            {
                // Kept so DrawNavigation can paint over the previous course mark. As with Azimut,
                // only the value just before the latest set is remembered.
                oldcourse = course;
                course = value;
            }
        }

        public string Dist
        {
            set
            {
                // The new text appears at the next full paint or DrawNavigation call.
                dist = value;
            }
        }

        public bool DrawCourse
        {
            get
            {
                return drawCourse;
            }
            set
            {
                drawCourse = value;
                // Showing the course switches the dial into turning mode, and hiding it returns to
                // fixed north. Nothing is repainted here, so the caller has to trigger a redraw.
                fFixMode = !drawCourse;
            }
        }

        public Color BackgroundColor
        {
            get
            {
                return backgroundColor;
            }

            set
            {
                backgroundColor = value;
            }
        }

        public Color DirectionColor
        {
            get
            {
                return directionColor;
            }

            set
            {
                directionColor = value;
            }
        }

        public Color NumbersColor
        {
            get
            {
                return numbersColor;
            }

            set
            {
                numbersColor = value;
            }
        }

        #endregion

        /// <summary>
        /// Calculate coordinates for point at circle
        /// </summary>
        /// <param name="CenterX">Circle center X</param>
        /// <param name="CenterY">Circle center Y</param>
        /// <param name="Radius">Circle radius</param>
        /// <param name="Lambda">Angle number</param>
        private Point CalcPointAtCircle(double CenterX, double CenterY, double Radius, double Lambda)
        {
            // Lambda is in radians, clockwise from straight up, because screen Y grows downward.
            // Math.Round rounds halves to even, so center (89.5, 99.5) with Radius 87 at Lambda 0
            // gives (90, 12), and Lambda π/2 gives (176, 100).
            Point Result = new Point((int)Math.Round(CenterX + Radius * Math.Sin(Lambda)),
                (int)Math.Round(CenterY - Radius * Math.Cos(Lambda)));
            return Result;
        }

        /// <summary>
        /// Calc points for compass on circle
        /// </summary>
        /// <param name="CenterX">circle center X</param>
        /// <param name="CenterY">circle center Y</param>
        /// <param name="Radius">circle radius</param>
        /// <param name="Azm">start angle in radians</param>
        private void CalcPointsFromCompass(double CenterX, double CenterY, double Radius, Double Azm)
        {
            // Fills TotalArcAccCount + 1 rows, so the last row repeats the first angle one full
            // turn later. The drawing loops read only up to TotalArcAccCount - 1.
            for (int i = 0; i <= TotalArcAccCount; i++)
            {
                // Slot 0 is where a dash ends on the rim, and slot 1 is the anchor a label is
                // centered on.
                CompassDashs[i, 0] = CalcPointAtCircle(CenterX, CenterY, Radius, Azm);
                CompassDashs[i, 1] = CalcPointAtCircle(CenterX, CenterY, Radius - cCompassAccountDistance, Azm);
                Azm = Azm + DashsStep;
            }
        }

        /// <summary>
        /// Same fill as CalcPointsFromCompass but into CompassDashsInt. Callers pass a smaller
        /// radius, so slot 0 becomes the inner end of a dash.
        /// </summary>
        private void CalcPointsFromCompassInt(double CenterX, double CenterY, double Radius, Double Azm)
        {
            for (int i = 0; i <= TotalArcAccCount; i++)
            {
                CompassDashsInt[i, 0] = CalcPointAtCircle(CenterX, CenterY, Radius, Azm);
                CompassDashsInt[i, 1] = CalcPointAtCircle(CenterX, CenterY, Radius - cCompassAccountDistance, Azm);
                Azm = Azm + DashsStep;
            }
        }

        public void DrawAzimut()
        {
            // Nothing is drawn while no heading has been set.
            if (azimut >= 0)
            {
                if (fFixMode)
                {
                    // The box and center must be worked out exactly as in PaintSelf. Otherwise the
                    // erase strokes miss the old mark by a pixel and leave traces.
                    Rectangle bounds = new Rectangle(0, 0, this.ClientSize.Width, this.ClientSize.Height);
                    bounds.X = bounds.Left + 3;
                    bounds.Y = bounds.Top + 13;
                    bounds.Width = bounds.Width - 26;
                    bounds.Height = bounds.Height - 26;

                    // The integer sum is halved before 0.5 is taken off. For example, with a width
                    // of 200 the box runs from 3 to 177, so CenterX is 89.5.
                    double CenterX = (bounds.Left + bounds.Right) / 2 - 0.5;
                    // With a height of 200 the box runs from 13 to 187, so CenterY is 99.5 and cY
                    // rounds to 100.
                    double CenterY = (bounds.Top + bounds.Bottom) / 2 - 0.5;
                    // Uses integer division of the width only, so a width of 200 gives Radius 87.
                    // The outline in PaintSelf follows the full box, so the marks sit on it only
                    // when the box is square.
                    double Radius = (bounds.Right - bounds.Left) / 2;
                    int cX = (int)Math.Round(CenterX);
                    int cY = (int)Math.Round(CenterY);

                    int pR = 3;
                    // These strokes are drawn straight onto the screen, so the next OnPaint
                    // replaces them with a rendering from the current fields.
                    Graphics mGraphics = this.CreateGraphics();

                    // The previous mark is painted over in the background color first and the new
                    // one is drawn after it, so only the latest heading shows.
                    if (oldAzimut >= 0)
                    {
                        Pen pBackground = new Pen(backgroundColor);
                        // Degrees to radians: 90 becomes π/2, which points right on the fixed
                        // dial.
                        Double v = oldAzimut / 180 * Math.PI;
                        // The outer tick runs from just outside the rim to 10 pixels beyond it, so
                        // it does not cover the dashes.
                        Point sP = CalcPointAtCircle(CenterX, CenterY, Radius + 1, v);
                        Point eP = CalcPointAtCircle(CenterX, CenterY, Radius + 10, v);
                        // Needle length is cY / 2 in integer math, so cY = 100 gives a 50-pixel
                        // needle whatever Radius is.
                        Point cP = CalcPointAtCircle(CenterX, CenterY, cY / 2, v);
                        mGraphics.DrawLine(pBackground, sP.X, sP.Y, eP.X, eP.Y);
                        mGraphics.DrawLine(pBackground, cX, cY, cP.X, cP.Y);

                        // Hub circle around the center, drawn in a box 1 + 2 * pR = 7 pixels wide.
                        bounds.X = cX - pR;
                        bounds.Y = cY - pR;
                        bounds.Width = 1 + 2 * pR;
                        bounds.Height = 1 + 2 * pR;
                        mGraphics.DrawEllipse(pBackground, bounds);
                    }

                    Pen pDirection = new Pen(directionColor);
                    Double vD = azimut / 180 * Math.PI;
                    Point sPD = CalcPointAtCircle(CenterX, CenterY, Radius + 1, vD);
                    Point ePD = CalcPointAtCircle(CenterX, CenterY, Radius + 10, vD);
                    Point cPD = CalcPointAtCircle(CenterX, CenterY, cY / 2, vD);
                    mGraphics.DrawLine(pDirection, sPD.X, sPD.Y, ePD.X, ePD.Y);
                    mGraphics.DrawLine(pDirection, cX, cY, cPD.X, cPD.Y);

                    bounds.X = cX - pR;
                    bounds.Y = cY - pR;
                    bounds.Width = 1 + 2 * pR;
                    bounds.Height = 1 + 2 * pR;
                    mGraphics.DrawEllipse(pDirection, bounds);
                    mGraphics.Dispose();
                }
                else
                {
                    // In turning mode the whole dial rotates with the heading, so it is cleared
                    // and rebuilt through PaintSelf instead of patched.
                    Graphics mGraphics = this.CreateGraphics();
                    mGraphics.Clear(backgroundColor);
                    this.PaintSelf(mGraphics);
                    mGraphics.Dispose();
                }
            }
        }

        /// <summary>
        /// Draws the course mark and the distance text over the fixed-north dial. It also paints
        /// over the previous course mark in the background color. A turning dial is rebuilt.
        /// </summary>
        public void DrawNavigation()
        {
            // Setting DrawCourse to true also sets fFixMode to false, and the turning dial draws
            // the course and distance as it is rebuilt.
            if ((DrawCourse == true) && (course >= 0) && (fFixMode == false))
                DrawAzimut();
            // The turning-mode call above shows the course only once azimut is zero or more,
            // because DrawAzimut draws nothing before that.
            if ((DrawCourse == true) && (course >= 0) && (fFixMode == true))
            {
                Rectangle bounds = new Rectangle(0, 0, this.ClientSize.Width, this.ClientSize.Height);
                bounds.X = bounds.Left + 3;
                bounds.Y = bounds.Top + 13;
                bounds.Width = bounds.Width - 26;
                bounds.Height = bounds.Height - 26;

                double CenterX = (bounds.Left + bounds.Right) / 2 - 0.5;
                double CenterY = (bounds.Top + bounds.Bottom) / 2 - 0.5;
                double Radius = (bounds.Right - bounds.Left) / 2;
                int cX = (int)Math.Round(CenterX);
                int cY = (int)Math.Round(CenterY);

                Graphics mGraphics = this.CreateGraphics();

                // Erases the previous course tick and needle. There is no hub to erase here.
                if (oldcourse >= 0)
                {
                    Pen pBackground = new Pen(backgroundColor);
                    Double v = oldcourse / 180 * Math.PI;
                    Point sP = CalcPointAtCircle(CenterX, CenterY, Radius + 1, v);
                    Point eP = CalcPointAtCircle(CenterX, CenterY, Radius + 10, v);
                    Point cP = CalcPointAtCircle(CenterX, CenterY, cY / 2, v);
                    mGraphics.DrawLine(pBackground, sP.X, sP.Y, eP.X, eP.Y);
                    mGraphics.DrawLine(pBackground, cX, cY, cP.X, cP.Y);
                }

                Pen pDirection = new Pen(navColor);
                Double vD = course / 180 * Math.PI;
                Point sPD = CalcPointAtCircle(CenterX, CenterY, Radius + 1, vD);
                Point ePD = CalcPointAtCircle(CenterX, CenterY, Radius + 10, vD);
                Point cPD = CalcPointAtCircle(CenterX, CenterY, cY / 2, vD);
                mGraphics.DrawLine(pDirection, sPD.X, sPD.Y, ePD.X, ePD.Y);
                mGraphics.DrawLine(pDirection, cX, cY, cPD.X, cPD.Y);

                // The distance text has its top-left corner at the center here, while PaintSelf
                // centers it horizontally below the center. The two placements differ until the
                // next full paint.
                Font f = new Font(this.Font.Name, 9, FontStyle.Bold);
                mGraphics.DrawString(dist, f, new SolidBrush(numbersColor), cX, cY);
                mGraphics.Dispose();
            }
        }

        private void PaintSelf(Graphics mGraphics)
        {
            // Recomputed on every paint: 6 × 12 = 72 dashes, so DashsStep is 2π / 72, one dash
            // every 5 degrees.
            TotalArcAccCount = fArcMultiplier * fArcAccCount;
            DashsStep = 2 * Math.PI / TotalArcAccCount;

            // Same inset as in DrawAzimut and DrawNavigation: 3 pixels from the left, 13 from the
            // top, and 26 pixels off the width and height.
            Rectangle bounds = new Rectangle(0, 0, this.ClientSize.Width, this.ClientSize.Height);

            bounds.X = bounds.Left + 3;
            bounds.Y = bounds.Top + 13;
            bounds.Width = bounds.Width - 26;
            bounds.Height = bounds.Height - 26;


            double CenterX = (bounds.Left + bounds.Right) / 2 - 0.5;
            double CenterY = (bounds.Top + bounds.Bottom) / 2 - 0.5;
            double Radius = (bounds.Right - bounds.Left) / 2;
            int cX = (int)Math.Round(CenterX);
            int cY = (int)Math.Round(CenterY);

            // Fixed mode starts dash 0 at the top. Turning mode starts it at minus the heading so
            // the heading comes out on top. For azimut 90 the start is -π/2, which puts N on the
            // left.
            if (fFixMode)
            {
                // The outer ring at Radius gives the dash ends and label anchors. The ring at
                // Radius - 8 gives the inner ends of the short dashes.
                CalcPointsFromCompass(CenterX, CenterY, Radius, 0);
                CalcPointsFromCompassInt(CenterX, CenterY, Radius - cCompassDashsLenght, 0);
            }
            else
            {
                Double v = -azimut / 180 * Math.PI;
                CalcPointsFromCompass(CenterX, CenterY, Radius, v);
                CalcPointsFromCompassInt(CenterX, CenterY, Radius - cCompassDashsLenght, v);
            }

            mGraphics.DrawEllipse(new Pen(numbersColor), bounds);
            // Short dashes go at every index that is not a multiple of fArcMultiplier. They must
            // be drawn before CompassDashsInt is refilled below.
            for (int i = 0; i <= TotalArcAccCount - 1; i++)
            {
                if (i % fArcMultiplier != 0)
                {
                    mGraphics.DrawLine(new Pen(numbersColor),
                        CompassDashsInt[i, 0].X, CompassDashsInt[i, 0].Y,
                        CompassDashs[i, 0].X, CompassDashs[i, 0].Y);
                }
            }

            // The inner outline sits 8 pixels inside the outer one on each side, where the short
            // dashes begin.
            bounds.X = bounds.X + cCompassDashsLenght;
            bounds.Y = bounds.Y + cCompassDashsLenght;
            bounds.Width = bounds.Width - 2 * cCompassDashsLenght;
            bounds.Height = bounds.Height - 2 * cCompassDashsLenght;
            mGraphics.DrawEllipse(new Pen(numbersColor), bounds);

            // Refills CompassDashsInt at Radius - 16, so the long dashes are twice the length of
            // the short ones.
            if (fFixMode)
            {
                CalcPointsFromCompassInt(CenterX, CenterY, Radius - (2 * cCompassDashsLenght), 0);
            }

            else
            {
                Double v = -azimut / 180 * Math.PI;
                CalcPointsFromCompassInt(CenterX, CenterY, Radius - (2 * cCompassDashsLenght), v);
            }

            for (int i = 0; i <= TotalArcAccCount - 1; i++)
            {
                if (i % fArcMultiplier == 0)
                {
                    mGraphics.DrawLine(new Pen(numbersColor),
                        CompassDashsInt[i, 0].X, CompassDashsInt[i, 0].Y,
                        CompassDashs[i, 0].X, CompassDashs[i, 0].Y);
                }
            }

            // iCnt counts quarters to pick N, E, S, W. kCnt counts every label step, quarters
            // included, so the numbers keep advancing past the letters. With Quart = 18, index 6
            // gives 30, index 12 gives 60, index 18 gives E and index 24 gives 120.
            int iCnt = 1;
            int kCnt = 0;
            int Quart = TotalArcAccCount / 4;

            for (int i = 0; i < TotalArcAccCount - 1; i++)
            {
                if (i % fArcMultiplier == 0)
                {
                    if (i % Quart != 0)
                    {
                        //other numbers 
                        Font f = new Font(this.Font.Name, 9, FontStyle.Bold);
                        string s = (kCnt * fArcAccStep).ToString();
                        // The text is measured so it can be centered on its anchor 28 pixels
                        // inside the rim.
                        SizeF sF = mGraphics.MeasureString(s, f);
                        mGraphics.DrawString(s, f, new SolidBrush(numbersColor),
                            CompassDashs[i, 1].X - sF.Width / 2, CompassDashs[i, 1].Y - sF.Height / 2);
                    }
                    else
                    {
                        //numbers N, E, S, W
                        Font f = new Font(this.Font.Name, 12, FontStyle.Bold);
                        string s = "N";
                        // The size measured for N is used to center all four letters.
                        SizeF sF = mGraphics.MeasureString(s, f);
                        if (iCnt == 1)
                        {
                            mGraphics.DrawString("N", f, new SolidBrush(numbersColor),
                                CompassDashs[i, 1].X - sF.Width / 2, CompassDashs[i, 1].Y - sF.Height / 2);
                        }
                        else if (iCnt == 2)
                        {
                            mGraphics.DrawString("E", f, new SolidBrush(numbersColor),
                                CompassDashs[i, 1].X - sF.Width / 2, CompassDashs[i, 1].Y - sF.Height / 2);
                        }
                        else if (iCnt == 3)
                        {
                            mGraphics.DrawString("S", f, new SolidBrush(numbersColor),
                                CompassDashs[i, 1].X - sF.Width / 2, CompassDashs[i, 1].Y - sF.Height / 2);
                        }
                        else if (iCnt == 4)
                        {
                            mGraphics.DrawString("W", f, new SolidBrush(numbersColor),
                                CompassDashs[i, 1].X - sF.Width / 2, CompassDashs[i, 1].Y - sF.Height / 2);
                        }

                        iCnt += 1;
                    }
                    kCnt += 1;
                }
            }

            // On a full paint the heading mark is redrawn from the current azimut. No erase is
            // needed because the background was just filled.
            if (azimut >= 0)
            {
                int pR = 3;
                Pen pDirection = new Pen(directionColor);
                if (!fFixMode)
                {
                    // In turning mode the heading is always straight up. The line runs from the
                    // center to y = 8, near the top of the control, not to the rim.
                    mGraphics.DrawLine(pDirection, cX, cY, cX, cCompassDashsLenght);
                }
                else
                {
                    Double v = azimut / 180 * Math.PI;
                    Point sP = CalcPointAtCircle(CenterX, CenterY, Radius + 1, v);
                    Point eP = CalcPointAtCircle(CenterX, CenterY, Radius + 10, v);
                    Point cP = CalcPointAtCircle(CenterX, CenterY, cY / 2, v);
                    mGraphics.DrawLine(pDirection, sP.X, sP.Y, eP.X, eP.Y);
                    mGraphics.DrawLine(pDirection, cX, cY, cP.X, cP.Y);
                }

                bounds.X = cX - pR;
                bounds.Y = cY - pR;
                bounds.Width = 1 + 2 * pR;
                bounds.Height = 1 + 2 * pR;
                mGraphics.DrawEllipse(pDirection, bounds);
            }

            if (DrawCourse == true && course >= 0)
            {
                Pen pDirection = new Pen(navColor);
                if (!fFixMode)
                {
                    // The dial is turned by -azimut, so the course is drawn relative to the
                    // heading: azimut 90 and course 135 give 45 degrees, toward the upper right.
                    // The line length is cY - 8, which is 92 pixels for cY = 100.
                    Double v = (course - azimut) / 180 * Math.PI;
                    Point ePD = CalcPointAtCircle(CenterX, CenterY, cY - cCompassDashsLenght, v);
                    mGraphics.DrawLine(pDirection, cX, cY, ePD.X, ePD.Y);
                }
                else
                {
                    Double v = course / 180 * Math.PI;
                    Point sPD = CalcPointAtCircle(CenterX, CenterY, Radius + 1, v);
                    Point ePD = CalcPointAtCircle(CenterX, CenterY, Radius + 10, v);
                    // Fixed mode draws the outer tick and a needle of length cY - 4, longer than
                    // the cY / 2 heading needle.
                    Point cPD = CalcPointAtCircle(CenterX, CenterY, cY - 4, v);
                    mGraphics.DrawLine(pDirection, sPD.X, sPD.Y, ePD.X, ePD.Y);
                    mGraphics.DrawLine(pDirection, cX, cY, cPD.X, cPD.Y);
                }
                Font f = new Font(this.Font.Name, 9, FontStyle.Bold);
                SizeF sF = mGraphics.MeasureString(dist, f);
                // The distance text is centered horizontally on the center, with its top half a
                // text height below cY.
                mGraphics.DrawString(dist, f, new SolidBrush(numbersColor), cX - sF.Width / 2, cY + sF.Height / 2);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Width and height are reduced by one so the border stays inside the client area.
            e.Graphics.FillRectangle(new SolidBrush(backgroundColor),
                0, 0, this.ClientSize.Width - 1, this.ClientSize.Height - 1);

            e.Graphics.DrawRectangle(
                new Pen(numbersColor), 0, 0,
                this.ClientSize.Width - 1, this.ClientSize.Height - 1);

            PaintSelf(e.Graphics);
            // Runs last, so Paint handlers draw on top of the dial.
            base.OnPaint(e);
        }
    }
}
