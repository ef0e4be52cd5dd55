/*
 * A control that draws satellite signal bars, the satellite numbers under them and a used/visible
 * count, from data the caller stores in its public arrays and counters. OnPaint fills the
 * background and border and then calls PaintSelf without clearing; a caller can also call
 * PaintSelf with clearing to redraw over an existing image. PaintSelf splits the client area into
 * three stacked bands, and each painter splits the width into dwVisibleSat columns, GPS slots
 * first and GLONASS slots after, so bars, numbers and count boxes line up. An array slot is drawn
 * only when its inPRN equals its index plus one.
 */
using System;
using System.Drawing;
using Microsoft.WindowsCE.Forms;


namespace Signal
{
    /// <summary>
    /// Because a slot is drawn only when inPRN is its index plus one, the drawable PRNs run from 1
    /// to 140.
    /// </summary>
    public class NumSatellites
    {
        /// <summary>
        /// This is the size of both satellite arrays and the bound of every loop over them.
        /// </summary>
        public const int MaxNumSatellites = 140;
    };

    /// <summary>
    /// Zobrazeni kvalita signal.
    /// </summary>
    public class Signal : System.Windows.Forms.Control
    {
        /// <summary>
        /// Number of columns every painter divides the width by; PaintSelf draws nothing while it
        /// is 0.
        /// </summary>
        public int dwVisibleSat = 0;
        public int dwVisibleGPSSat = 0;
        public int dwVisibleGlonassSat = 0;
        /// <summary>
        /// Count of filled boxes in the count band; boxes above it up to dwVisibleSat are outlined.
        /// </summary>
        public int dwUsedSat = 0;
        public int dwUsedGPSSat = 0;
        public int dwUsedGlonassSat = 0;

        /// <summary>
        /// Slot j holds the satellite whose inPRN is j + 1; any other inPRN, such as the 0 set by
        /// the clear methods, hides the slot.
        /// </summary>
        public TGPSSattelite[] rcGlonassSattelite = new TGPSSattelite[NumSatellites.MaxNumSatellites];
        public TGPSSattelite[] rcGPSSattelite = new TGPSSattelite[NumSatellites.MaxNumSatellites];

        /// <summary>
        /// Subtracted from each column's width to leave a gap between neighbouring bars and boxes.
        /// </summary>
        private int cSigDSPLeftSpace = 3;

        private int cSigDSPTopSpace = 0;

        /// <summary>
        /// Together with cSigDSPTopSpace this is kept free when PaintSelf sizes the bar band;
        /// cSigDSPTxSpace is the gap between the three bands.
        /// </summary>
        private int cSigDSPBotSpace = 5;

        private int cSigDSPTxSpace = 3;

        /// <summary>
        /// backgroundColor is used by OnPaint and the clear methods, useColor and nonUseColor mark
        /// used and unused satellites, and numbersColor draws the count text and the border.
        /// </summary>
        private System.Drawing.Color backgroundColor = System.Drawing.Color.LightGray;
        private System.Drawing.Color nonUseColor = System.Drawing.Color.Red;
        private System.Drawing.Color numbersColor = System.Drawing.Color.Black;
        private System.Drawing.Color useColor = System.Drawing.Color.Black;

        /// <summary>
        /// The setters only store the colour; it shows on the next paint.
        /// </summary>
        public System.Drawing.Color BackgroundColor
        {
            get { return this.backgroundColor; }
            set { this.backgroundColor = value; }
        }

        public System.Drawing.Color NonUseColor
        {
            get { return this.nonUseColor; }
            set { this.nonUseColor = value; }
        }

        public System.Drawing.Color UseColor
        {
            get { return this.useColor; }
            set { this.useColor = value; }
        }

        public System.Drawing.Color NumbersColor
        {
            get { return this.numbersColor; }
            set { this.numbersColor = value; }
        }


        /// <summary>
        /// Draws one column per matching slot, a stack of 1 to 7 segments chosen from inSRN, filled
        /// for a satellite in use and outlined otherwise. The band height plus one is split into
        /// seven parts, and the first cell % 7 segments step up one extra pixel to spread the
        /// remainder. For a 72 px band the cell is 73, segments are 10 px apart with 8 px drawn,
        /// and an inSRN of 4000 (four segments) places them at Bottom-10, -21, -32 and -42.
        /// </summary>
        private void PaintNivo(System.Drawing.Graphics gr, System.Drawing.Rectangle HalfScr)
        {
            int dwWidthOfBox;
            int cSigDSPCellHeight = HalfScr.Height + 1;
            int j, k, n;
            int dwGUOneBarSpacer;
            int dwGUOneBarHeight;

            int RectHeight;

            dwGUOneBarHeight = cSigDSPCellHeight / 7;
            dwGUOneBarSpacer = cSigDSPCellHeight % 7;

            if (cSigDSPCellHeight < 2)
                return;

            // The division is on integers before the result becomes a double, and Convert.ToInt32
            // rounds halves to even: 234 px with 10 visible gives 23, then 22.5, then 22; 240 px
            // gives 24, then 23.5, then 24.
            double drr = (HalfScr.Width) / (dwVisibleSat);
            dwWidthOfBox = Convert.ToInt32(drr - 0.5);
            HalfScr.Width = dwWidthOfBox - this.cSigDSPLeftSpace;


            // Bottom is captured before HalfScr.Height is reused as the segment height, since
            // changing Height moves Bottom.
            n = HalfScr.Bottom;
            for (j = 0; j < NumSatellites.MaxNumSatellites; ++j)
            {
                // Columns are packed left to right in slot order, so they fit the band only if no
                // more slots match than dwVisibleSat.
                if (j + 1 == rcGPSSattelite[j].inPRN)
                {

                    // Maps inSRN to a segment count, for example 3700 gives 3 and anything from
                    // 4400 up gives 7; every value gives at least one.
                    if (rcGPSSattelite[j].inSRN < 3300)
                        RectHeight = 1;
                    else if (rcGPSSattelite[j].inSRN < 3650)
                        RectHeight = 2;
                    else if (rcGPSSattelite[j].inSRN < 3900)
                        RectHeight = 3;
                    else if (rcGPSSattelite[j].inSRN < 4100)
                        RectHeight = 4;
                    else if (rcGPSSattelite[j].inSRN < 4250)
                        RectHeight = 5;
                    else if (rcGPSSattelite[j].inSRN < 4400)
                        RectHeight = 6;
                    else
                        RectHeight = 7;


                    if (RectHeight > 0)
                    {
                        HalfScr.Height = dwGUOneBarHeight - 2;
                        HalfScr.Y = n - dwGUOneBarHeight;
                        for (k = 1; k <= Math.Min(dwGUOneBarSpacer, RectHeight); ++k)
                        {
                            if (rcGPSSattelite[j].inUse != 0)
                            {
                                // PRNs below 32 use the settable colours; in this loop higher PRNs
                                // are always drawn red.
                                if (rcGPSSattelite[j].inPRN < 32)
                                    gr.FillRectangle(new SolidBrush(useColor), HalfScr.X, HalfScr.Y, HalfScr.Width, HalfScr.Height);
                                else
                                    gr.FillRectangle(new SolidBrush(Color.Red), HalfScr.X, HalfScr.Y, HalfScr.Width, HalfScr.Height);
                            }
                            else
                            {
                                if (rcGPSSattelite[j].inPRN < 32)
                                    gr.DrawRectangle(new Pen(nonUseColor), HalfScr);
                                else
                                    gr.DrawRectangle(new Pen(Color.Red), HalfScr);
                            }

                            // The first loop steps up by the segment pitch plus one pixel.
                            HalfScr.Y = HalfScr.Y - dwGUOneBarHeight - 1;

                        }

                        // Takes back one pixel of the last step, so the following segments keep
                        // the plain pitch.
                        HalfScr.Y = HalfScr.Y + 1;

                        for (k = dwGUOneBarSpacer + 1; k <= RectHeight; ++k)
                        {
                            if (rcGPSSattelite[j].inUse != 0)
                            {
                                if (rcGPSSattelite[j].inPRN < 32)
                                    gr.FillRectangle(new SolidBrush(useColor), HalfScr.X, HalfScr.Y, HalfScr.Width, HalfScr.Height);
                                else
                                    gr.FillRectangle(new SolidBrush(Color.Red), HalfScr.X, HalfScr.Y, HalfScr.Width, HalfScr.Height);
                            }
                            else
                            {
                                if (rcGPSSattelite[j].inPRN < 32)
                                    gr.DrawRectangle(new Pen(nonUseColor), HalfScr);
                                else
                                    gr.DrawRectangle(new Pen(Color.Red), HalfScr);
                            }

                            HalfScr.Y = HalfScr.Y - dwGUOneBarHeight;
                        }
                    }

                    // X moves only after a drawn column, so unmatched slots leave no gap; the
                    // GLONASS columns continue from here.
                    HalfScr.X = HalfScr.X + dwWidthOfBox;

                }
            }


            for (j = 0; j < NumSatellites.MaxNumSatellites; ++j)
            {
                // Same layout as the GPS loop, with green instead of red for PRNs from 32 up.
                if (j + 1 == rcGlonassSattelite[j].inPRN)
                {

                    if (rcGlonassSattelite[j].inSRN < 3300)
                        RectHeight = 1;
                    else if (rcGlonassSattelite[j].inSRN < 3650)
                        RectHeight = 2;
                    else if (rcGlonassSattelite[j].inSRN < 3900)
                        RectHeight = 3;
                    else if (rcGlonassSattelite[j].inSRN < 4100)
                        RectHeight = 4;
                    else if (rcGlonassSattelite[j].inSRN < 4250)
                        RectHeight = 5;
                    else if (rcGlonassSattelite[j].inSRN < 4400)
                        RectHeight = 6;
                    else
                        RectHeight = 7;


                    if (RectHeight > 0)
                    {
                        HalfScr.Height = dwGUOneBarHeight - 2;
                        HalfScr.Y = n - dwGUOneBarHeight;
                        for (k = 1; k <= Math.Min(dwGUOneBarSpacer, RectHeight); ++k)
                        {
                            if (rcGlonassSattelite[j].inUse != 0)
                            {
                                if (rcGlonassSattelite[j].inPRN < 32)
                                    gr.FillRectangle(new SolidBrush(useColor), HalfScr.X, HalfScr.Y, HalfScr.Width, HalfScr.Height);
                                else
                                    gr.FillRectangle(new SolidBrush(Color.Green), HalfScr.X, HalfScr.Y, HalfScr.Width, HalfScr.Height);
                            }
                            else
                            {
                                if (rcGlonassSattelite[j].inPRN < 32)
                                    gr.DrawRectangle(new Pen(nonUseColor), HalfScr);
                                else
                                    gr.DrawRectangle(new Pen(Color.Green), HalfScr);
                            }

                            HalfScr.Y = HalfScr.Y - dwGUOneBarHeight - 1;

                        }

                        HalfScr.Y = HalfScr.Y + 1;

                        for (k = dwGUOneBarSpacer + 1; k <= RectHeight; ++k)
                        {
                            if (rcGlonassSattelite[j].inUse != 0)
                            {
                                if (rcGlonassSattelite[j].inPRN < 32)
                                    gr.FillRectangle(new SolidBrush(useColor), HalfScr.X, HalfScr.Y, HalfScr.Width, HalfScr.Height);
                                else
                                    gr.FillRectangle(new SolidBrush(Color.Green), HalfScr.X, HalfScr.Y, HalfScr.Width, HalfScr.Height);
                            }
                            else
                            {
                                if (rcGlonassSattelite[j].inPRN < 32)
                                    gr.DrawRectangle(new Pen(nonUseColor), HalfScr);
                                else
                                    gr.DrawRectangle(new Pen(Color.Green), HalfScr);
                            }

                            HalfScr.Y = HalfScr.Y - dwGUOneBarHeight;
                        }
                    }

                    HalfScr.X = HalfScr.X + dwWidthOfBox;

                }
            }
        }

        /// <summary>
        /// Zeroing inPRN makes every slot fail the index check, so no GPS columns or numbers are
        /// drawn; the counters are left unchanged.
        /// </summary>
        public void ClearGPSSatt()
        {
            for (int i = 0; i < NumSatellites.MaxNumSatellites; ++i)
            {
                rcGPSSattelite[i].inPRN = 0;
            }
        }

        public void ClearGlonassSatt()
        {
            for (int i = 0; i < NumSatellites.MaxNumSatellites; ++i)
            {
                rcGlonassSattelite[i].inPRN = 0;
            }
        }

        /// <summary>
        /// Fills the band with the background, leaving the rightmost 5 px and the bottom pixel
        /// untouched.
        /// </summary>
        private void PaintNivoClear(System.Drawing.Graphics gr, System.Drawing.Rectangle HalfScr)
        {
            Rectangle rClear = new Rectangle(HalfScr.X, HalfScr.Y, HalfScr.Width - 5, HalfScr.Height - 1);
            gr.FillRectangle(new SolidBrush(backgroundColor), rClear);
        }

        /// <summary>
        /// Writes each matching slot's PRN under its bar, walking the slots in the same order and
        /// with the same column width as PaintNivo so each number lands under its own bar. drX
        /// starts at the middle of the first bar: with a 22 px column and a 3 px gap it is Left +
        /// 9, then moves 22 px per label.
        /// </summary>
        private void PaintID(System.Drawing.Graphics gr, System.Drawing.Rectangle HalfScr)
        {
            int dwWidthOfBox;
            double drr;

            drr = (HalfScr.Width) / (dwVisibleSat);

            dwWidthOfBox = Convert.ToInt32(drr - 0.5);
            int drX;

            drX = HalfScr.Left + ((dwWidthOfBox - this.cSigDSPLeftSpace) / 2);


            // Labels use a 5-point bold font in the control's font family; each is centred on drX
            // by subtracting half its measured width.
            System.Drawing.Font font = new Font(this.Font.Name, 5.0f, FontStyle.Bold);
            int j;
            for (j = 0; j < NumSatellites.MaxNumSatellites; ++j)
            {
                if (j + 1 == rcGPSSattelite[j].inPRN)
                {
                    string txt = rcGPSSattelite[j].inPRN.ToString();
                    SizeF stringSize = gr.MeasureString(txt, font);

                    if (rcGPSSattelite[j].inUse != 0)
                    {
                        gr.DrawString(txt, font, new SolidBrush(useColor), drX - stringSize.Width / 2, HalfScr.Top);
                    }
                    else
                    {
                        gr.DrawString(txt, font, new SolidBrush(nonUseColor), drX - stringSize.Width / 2, HalfScr.Top);
                    }

                    drX += dwWidthOfBox;
                }
            }

            for (j = 0; j < NumSatellites.MaxNumSatellites; ++j)
            {
                if (j + 1 == rcGlonassSattelite[j].inPRN)
                {
                    string txt = rcGlonassSattelite[j].inPRN.ToString();
                    SizeF stringSize = gr.MeasureString(txt, font);

                    if (rcGlonassSattelite[j].inUse != 0)
                    {
                        // In-use GLONASS numbers are drawn green rather than in useColor.
                        gr.DrawString(txt, font, new SolidBrush(Color.Green), drX - stringSize.Width / 2, HalfScr.Top);
                    }
                    else
                    {
                        gr.DrawString(txt, font, new SolidBrush(nonUseColor), drX - stringSize.Width / 2, HalfScr.Top);
                    }

                    drX += dwWidthOfBox;
                }
            }

        }

        private void PaintIDClear(System.Drawing.Graphics gr, System.Drawing.Rectangle HalfScr)
        {
            Rectangle rClear = new Rectangle(HalfScr.X, HalfScr.Y, HalfScr.Width - 5, HalfScr.Height - 1);
            gr.FillRectangle(new SolidBrush(backgroundColor), rClear);

        }


        /// <summary>
        /// Draws dwUsedSat filled boxes followed by outlined boxes up to dwVisibleSat, then writes
        /// visible/used at the band's left edge. With 8 visible and 5 used it draws 5 filled boxes,
        /// 3 outlined ones and the text 8/5; if dwUsedSat is larger than dwVisibleSat, only the
        /// filled boxes are drawn.
        /// </summary>
        private void PaintFastCount(System.Drawing.Graphics gr, System.Drawing.Rectangle HalfScr)
        {
            int dwWidthOfBox;
            int grBox;

            double drr;

            int i;

            int grX;

            grX = HalfScr.Left;

            drr = (HalfScr.Width) / (dwVisibleSat);

            dwWidthOfBox = Convert.ToInt32(drr - 0.5);

            grBox = dwWidthOfBox;
            grBox -= cSigDSPLeftSpace;
            HalfScr.Width = grBox;


            for (i = 1; i <= dwUsedSat; ++i)
            {
                gr.FillRectangle(new SolidBrush(useColor), HalfScr.X, HalfScr.Y, HalfScr.Width, HalfScr.Height);

                // Left equals X, so each step moves one column width to the right.
                HalfScr.X = HalfScr.Left + dwWidthOfBox;
            }

            //free space
            for (i = dwUsedSat + 1; i <= dwVisibleSat; ++i)
            {
                gr.DrawRectangle(new Pen(nonUseColor), HalfScr.X, HalfScr.Y, HalfScr.Width, HalfScr.Height);

                HalfScr.X = HalfScr.Left + dwWidthOfBox;
            }



            System.Drawing.Font font = new Font(this.Font.Name, 9.0f, FontStyle.Bold);
            // The text is drawn below the band's bottom edge, inside the extra 20 px that
            // PaintFastCountClear clears.
            gr.DrawString(dwVisibleSat.ToString() + "/" + dwUsedSat.ToString(), font, new SolidBrush(numbersColor), grX, HalfScr.Bottom);

        }

        private void PaintFastCountClear(System.Drawing.Graphics gr, System.Drawing.Rectangle HalfScr)
        {
            Rectangle rClear = new Rectangle(HalfScr.X, HalfScr.Y, HalfScr.Width - 5, HalfScr.Height + 20);
            gr.FillRectangle(new SolidBrush(backgroundColor), rClear);
        }

        /// <summary>
        /// Lays out three bands inside the client area, inset 3 px at left and top and 26 px at the
        /// bottom: bars, then numbers, then the count, separated by cSigDSPTxSpace. The bar band
        /// gets what is left after two text lines, both gaps and the top and bottom spaces. For a
        /// 200 px high client and a 14 px text height, rcSrc is 174 high, the bars span Y 4 to 139,
        /// the numbers 142 to 156 and the count 159 to 173.
        /// </summary>
        public void PaintSelf(bool clear, System.Drawing.Graphics gr)
        {
            System.Drawing.Rectangle rcSrc = new Rectangle(0, 0, ClientSize.Width, ClientSize.Height);

            rcSrc.X = 3;
            rcSrc.Y = rcSrc.Top + 3;
            rcSrc.Width = rcSrc.Width - 3;
            rcSrc.Height = rcSrc.Height - 26;

            Rectangle rcNivo, rcID, rcfcount;

            //draw bars
            System.Drawing.Font font;

            font = new Font(this.Font.Name, 9.0f, FontStyle.Bold);

            // The string is measured only for its height, which sizes both text bands.
            SizeF stringSize = gr.MeasureString("00", font);
            rcNivo = new Rectangle(rcSrc.Left, rcSrc.Top + 1, rcSrc.Width, rcSrc.Height - (int)(this.cSigDSPBotSpace + stringSize.Height + stringSize.Height + (2 * this.cSigDSPTxSpace) + this.cSigDSPTopSpace));
            rcID = new Rectangle(rcNivo.Left, (rcNivo.Bottom + cSigDSPTxSpace), rcNivo.Width, (int)stringSize.Height);
            rcfcount = new Rectangle(rcNivo.Left, rcID.Bottom + cSigDSPTxSpace, rcNivo.Width, (int)stringSize.Height);

            // Every painter divides by dwVisibleSat, so this check keeps a zero count from
            // reaching them.
            if (dwVisibleSat > 0)
            {

                // With clear set, each band is wiped with the background before it is drawn again,
                // for redraws outside OnPaint.
                if (clear)
                    PaintNivoClear(gr, rcNivo); // smazande v Onpaint je to zbytecne

                PaintNivo(gr, rcNivo);

                //draw ID
                if (clear)
                    PaintIDClear(gr, rcID);
                PaintID(gr, rcID);

                //prints nums of satelits
                if (clear)
                    PaintFastCountClear(gr, rcfcount);
                PaintFastCount(gr, rcfcount);
            }
        }
        /// <summary>
        /// Paints the background and a numbersColor border over the whole control first, so
        /// PaintSelf runs with clear set to false.
        /// </summary>
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {

            e.Graphics.FillRectangle(new SolidBrush(this.backgroundColor), 0, 0, base.ClientSize.Width - 1, base.ClientSize.Height - 1);
            e.Graphics.DrawRectangle(new Pen(this.numbersColor), 0, 0, base.ClientSize.Width - 1, base.ClientSize.Height - 1);

            PaintSelf(false, e.Graphics);
            base.OnPaint(e);
        }
    }
}
