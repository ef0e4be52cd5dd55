/*
 * A WinForms control that paints only a stored image, and that can also generate a bitmap of its
 * own size in one of three styles. The first style is a centred cursor (square, circle or cross)
 * whose stroke count grows with CursorTh. The second is a bar inside a framed box that switches
 * between vertical and horizontal on each call. The third is a solid tile with a 3-pixel border
 * and an optional "Transparent" caption. MakeBitmap does not assign its result to image, and
 * background painting is suppressed, so any area the image leaves uncovered is not erased.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PrideDex
{
    public class PictureButton : System.Windows.Forms.Control
    {
        /// <summary>
        /// Colour of the cursor strokes, of the bar in Circle mode and of the plain tile's fill.
        /// </summary>
        private Color buttonColor = System.Drawing.Color.Red;
        /// <summary>
        /// Colour of the frame and bar outline in Circle mode and of the 3-pixel edge strips in the
        /// plain style.
        /// </summary>
        private Color borderColor = System.Drawing.Color.Black;
        /// <summary>
        /// OnPaint draws this at the top-left corner; when it is null, nothing is drawn.
        /// </summary>
        public Image image;
        /// <summary>
        /// When CursorDef is set, 0 selects square outlines, 1 selects circles and any other value
        /// selects a cross.
        /// </summary>
        public int CursorType = 0;
        /// <summary>
        /// Takes effect only when CursorDef is false; it is checked before the plain style.
        /// </summary>
        public bool Circle = false;
        /// <summary>
        /// Each Circle-mode MakeBitmap call flips this, so consecutive bitmaps alternate between a
        /// vertical bar (true) and a horizontal bar.
        /// </summary>
        public bool Angle = false;
        public bool CursorDef = false;
        /// <summary>
        /// Number of strokes drawn: values up to 1 still give one stroke, and values of 5 or more
        /// give five.
        /// </summary>
        public int CursorTh = 1;
        /// <summary>
        /// Adds the centred "Transparent" caption, in the plain style only.
        /// </summary>
        public bool Trans;

        public Color BorderColor
        {
            get
            {
                return borderColor;
            }
            set
            {
                borderColor = value;
            }
        }
        public Color ButtonColor
        {
            get
            {
                return buttonColor;
            }
            set
            {
                buttonColor = value;
            }
        }
        /// <summary>
        /// Styles are tried in order: CursorDef, then Circle, then the plain tile. Each call
        /// returns a new Bitmap of the control's current size that the caller owns.
        /// </summary>
        public Bitmap MakeBitmap()
        {
            Bitmap bmp = new Bitmap(Width, Height);
            Graphics gp=Graphics.FromImage(bmp);
            if (CursorDef)
            {
                gp.FillRectangle(new SolidBrush(this.BackColor), 0, 0, bmp.Width, bmp.Height);
                // Outlines are centred on (Width/2, Height/2). With CursorTh 3, squares of 20, 18
                // and 22 pixels are drawn, each one pixel inside or outside the first, which gives
                // a band three pixels wide.
                if (CursorType == 0)
                {
                    gp.DrawRectangle(new Pen(buttonColor),bmp.Width/2-10, bmp.Height / 2 - 10, 20, 20);
                    if (CursorTh > 1)
                    {
                        gp.DrawRectangle(new Pen(buttonColor), bmp.Width / 2 - 9, bmp.Height / 2 - 9, 18, 18);
                    }
                    if (CursorTh > 2)
                    {
                        gp.DrawRectangle(new Pen(buttonColor), bmp.Width / 2 - 11, bmp.Height / 2 - 11, 22, 22);
                    }
                    if (CursorTh > 3)
                    {
                        gp.DrawRectangle(new Pen(buttonColor), bmp.Width / 2 - 8, bmp.Height / 2 - 8, 16, 16);
                    }
                    if (CursorTh > 4)
                    {
                        gp.DrawRectangle(new Pen(buttonColor), bmp.Width / 2 - 12, bmp.Height / 2 - 12, 24, 24);
                    }
                }
                else if (CursorType == 1)
                {
                    gp.DrawEllipse(new Pen(buttonColor),bmp.Width/2-10, bmp.Height / 2 - 10,20,20);
                    if (CursorTh > 1)
                    {
                        gp.DrawEllipse(new Pen(buttonColor), bmp.Width / 2 - 9, bmp.Height / 2 - 9, 18, 18);
                    }
                    if (CursorTh > 2)
                    {
                        gp.DrawEllipse(new Pen(buttonColor), bmp.Width / 2 - 11, bmp.Height / 2 - 11, 22, 22);
                    }
                    if (CursorTh > 3)
                    {
                        gp.DrawEllipse(new Pen(buttonColor), bmp.Width / 2 - 8, bmp.Height / 2 - 8, 16, 16);
                    }
                    if (CursorTh > 4)
                    {
                        gp.DrawEllipse(new Pen(buttonColor), bmp.Width / 2 - 12, bmp.Height / 2 - 12, 24, 24);
                    }
                }
                else
                {
                    // Cross arms are 20 pixels long through the centre, so a 40x40 control gets a
                    // horizontal arm from (10,20) to (30,20). Extra strokes shift both arms by +1,
                    // -1, -2 and +2 pixels in turn.
                    Pen myPen=new Pen(buttonColor);
                    gp.DrawLine(myPen, bmp.Width / 2 - 10, bmp.Height / 2, bmp.Width / 2 + 10, bmp.Height / 2);
                    gp.DrawLine(myPen, bmp.Width / 2, bmp.Height / 2 - 10, bmp.Width / 2, bmp.Height / 2 + 10);
                    if (CursorTh > 1)
                    {
                        gp.DrawLine(myPen, bmp.Width / 2 - 10, bmp.Height / 2+1, bmp.Width / 2 + 10, bmp.Height / 2+1);
                        gp.DrawLine(myPen, bmp.Width / 2+1, bmp.Height / 2 - 10, bmp.Width / 2+1, bmp.Height / 2 + 10);
                    }
                    if (CursorTh > 2)
                    {
                        gp.DrawLine(myPen, bmp.Width / 2 - 10, bmp.Height / 2-1, bmp.Width / 2 + 10, bmp.Height / 2-1);
                        gp.DrawLine(myPen, bmp.Width / 2-1, bmp.Height / 2 - 10, bmp.Width / 2-1, bmp.Height / 2 + 10);
                    }
                    if (CursorTh > 3)
                    {
                        gp.DrawLine(myPen, bmp.Width / 2 - 10, bmp.Height / 2-2, bmp.Width / 2 + 10, bmp.Height / 2-2);
                        gp.DrawLine(myPen, bmp.Width / 2-2, bmp.Height / 2 - 10, bmp.Width / 2-2, bmp.Height / 2 + 10);
                    }
                    if (CursorTh > 4)
                    {
                        gp.DrawLine(myPen, bmp.Width / 2 - 10, bmp.Height / 2 + 2, bmp.Width / 2 + 10, bmp.Height / 2 + 2);
                        gp.DrawLine(myPen, bmp.Width / 2 + 2, bmp.Height / 2 - 10, bmp.Width / 2 + 2, bmp.Height / 2 + 10);
                    }
                }
            }
            else if (Circle)
            {
                // The fill and the frame stop at Width-1 and Height-1, so the one-pixel frame
                // stays inside the bitmap.
                gp.FillRectangle(new SolidBrush(this.BackColor), 0, 0, bmp.Width-1, bmp.Height-1);
                gp.DrawRectangle(new Pen(borderColor), 0, 0, bmp.Width-1, bmp.Height-1);
                if (Angle)
                {
                    // A 10-pixel-wide vertical bar, centred horizontally and inset one pixel from
                    // the top and bottom.
                    gp.FillRectangle(new SolidBrush(buttonColor), bmp.Width / 2 - 5, 1, 10, bmp.Height-3);
                    gp.DrawRectangle(new Pen(borderColor), bmp.Width / 2 - 5, 1, 10, bmp.Height-3);
                }
                else
                {
                    gp.FillRectangle(new SolidBrush(buttonColor), 1, bmp.Height / 2 - 5, bmp.Width-3, 10);
                    gp.DrawRectangle(new Pen(borderColor), 1, bmp.Height / 2 - 5, bmp.Width-3, 10);
                }
                // Toggled after drawing, so the next call draws the other orientation.
                Angle = !Angle;
            }
            else
            {
                gp.FillRectangle(new SolidBrush(buttonColor), 0, 0, bmp.Width, bmp.Height);
                if (Trans)
                {
                    string mtr = "Transparent";
                    SizeF size;
                    // The text is measured in the control's Font so it can be centred: in a 100x30
                    // control, a 60x12 text starts at (20, 9).
                    size = gp.MeasureString(mtr, Font);
                    gp.DrawString(mtr, Font, new SolidBrush(ForeColor), (Width - size.Width) / 2, (Height - size.Height) / 2);
                }
                // The four 3-pixel strips along the top, right, bottom and left are painted last,
                // over the fill and the caption. Rectangles that reach past the bitmap's edge are
                // clipped by GDI+.
                gp.FillRectangle(new SolidBrush(borderColor), 0, 0, bmp.Width, 3);
                gp.FillRectangle(new SolidBrush(borderColor), bmp.Width - 3, 0, bmp.Width, bmp.Height);
                gp.FillRectangle(new SolidBrush(borderColor), 0, bmp.Height - 3, bmp.Width, bmp.Height);
                gp.FillRectangle(new SolidBrush(borderColor), 0, 0, 3, bmp.Height);
            }
            // Only the Graphics is released here; the bitmap goes back to the caller.
            gp.Dispose();
            return bmp;
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            if (image != null)
            {
                // The image is drawn from the origin at its own size, without stretching it to fit
                // the control.
                e.Graphics.DrawImage(image,0,0);
            }
            // base.OnPaint raises the Paint event after the image is drawn, so any handlers draw
            // on top of it.
            base.OnPaint(e);
        }
        /// <summary>
        /// Left empty so the background is never cleared before OnPaint, which means stale pixels
        /// remain wherever the image does not reach.
        /// </summary>
        protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e)
        {

        }
    }
}
