/*
 * A dialog for picking a cursor colour, cursor type and thickness, with a live preview in a
 * PictureButton, plus a small label control that paints its own background and text. Start reads
 * optional label texts from a file and builds the preview from the public fields. Those fields
 * therefore have to be set before Start runs, and they hold the current choice afterwards. Colour
 * is kept both as a public RGB triple and as a private palette index. Every button handler updates
 * the matching field, pushes it into the preview, rebuilds its bitmap and invalidates it so it
 * repaints.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

namespace PrideDex
{
	public class fCursor : System.Windows.Forms.Form
	{
		private ImageButton timeDown;
		private ImageButton TimeUp;
		private System.Windows.Forms.Label laThickness;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.Button buCancel;
		private System.Windows.Forms.Button buOK;
		private System.Windows.Forms.Label laBorder;
		private ImageButton BuBorder;
		private ImageButton BuColor;
		private System.Windows.Forms.Label laColor;
		private PictureButton pictureButton1;
		private System.Windows.Forms.MainMenu mainMenu1;

		/// <summary>
		/// These RGB fields are matched against the fixed palette in Start, and a triple that is
		/// not in the palette gives palette index 12.
		/// </summary>
		public short ButtonColorR = 255;
		public short ButtonColorG = 0;
		public short ButtonColorB = 0;
		/// <summary>
		/// Stays within 0 to 2, because BuBorder_Click wraps it back to 0 at 3.
		/// </summary>
		public short CursorType = 0;
		/// <summary>
		/// The arrow buttons keep this between 1 and 5, but Start uses whatever value was assigned
		/// without clamping it.
		/// </summary>
		public short thickness = 1;
		/// <summary>
		/// Position in the 12-colour palette, set from the RGB fields by Start and advanced by
		/// BuColor_Click.
		/// </summary>
		private int ColorIndex = 0;

		//Texts...
		private string fColorlaColorText = "Color";
		private string fCursorlaBorderText = "Cursor type";
		private string fColorbuOKText = "OK";
		private string fColorbuCancelText = "Cancel";
		private string fColorText = "Color";
		private string fColorlabel12Text = "Thickness";

		/// <summary>
		/// Must run after ReadControlTexts, or any texts loaded from the file never reach the
		/// controls.
		/// </summary>
		private void AssignControlTexts()
		{
			this.laColor.Text = fColorlaColorText;
			this.laBorder.Text = fCursorlaBorderText;
			this.buOK.Text = fColorbuOKText;
			this.buCancel.Text = fColorbuCancelText;
			this.Text = fColorText;
			this.label12.Text = fColorlabel12Text;
		}

		/// <summary>
		/// Each line is split on '=', the first non-blank piece being the name and the second the
		/// value with its quotes trimmed. For example, fColorbuOKText = "Ja" sets the OK text to
		/// Ja. Any pieces after the second are ignored, so a value cannot contain '='. A missing
		/// file leaves the defaults in place.
		/// </summary>
		private void ReadControlTexts(string FileName)
		{
			if (File.Exists(FileName) == true)
			{
				System.IO.StreamReader RD = File.OpenText(FileName);
				string LineCmd;
				while ((LineCmd = RD.ReadLine()) != null)
				{
					string Cmd, CmdText, Befehl;
					Cmd = CmdText = Befehl = "";
					Befehl = LineCmd.Trim();
					string[] Teile = Befehl.Split('=');
					int TeilCnt = 0;
					foreach (string Teil in Teile)
					{
						// Blank pieces do not advance TeilCnt, so a==b still gives name a and
						// value b, while =b makes b the name and sets nothing.
						if (Teil.Trim() != "")
						{
							if (TeilCnt == 0)
							{
								Cmd = Teil.Trim();
							}
							else if (TeilCnt == 1)
							{
								CmdText = Teil.Trim();
								// Drops the quotes around the value, so a line written as
								// name = "text" yields text.
								CmdText = CmdText.Trim('"');

								//Here we assign our labels the needed variable...
								if (Cmd == nameof(fColorlaColorText))
								{ fColorlaColorText = CmdText; }
								else if (Cmd == nameof(fCursorlaBorderText))
								{ fCursorlaBorderText = CmdText; }
								else if (Cmd == nameof(fColorbuOKText))
								{ fColorbuOKText = CmdText; }
								else if (Cmd == nameof(fColorbuCancelText))
								{ fColorbuCancelText = CmdText; }
								else if (Cmd == nameof(fColorText))
								{ fColorText = CmdText; }
								else if (Cmd == nameof(fColorlabel12Text))
								{ fColorlabel12Text = CmdText; }
							}
							// Names that match none of the fields above are skipped silently.
							TeilCnt++;
						}
					}
				}
				RD.Close();
			}
		}

		public fCursor()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Die verwendeten Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		#region Vom Windows Form-Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(fCursor));
            mainMenu1 = new System.Windows.Forms.MainMenu();
            laThickness = new System.Windows.Forms.Label();
            label12 = new System.Windows.Forms.Label();
            buCancel = new System.Windows.Forms.Button();
            buOK = new System.Windows.Forms.Button();
            laBorder = new System.Windows.Forms.Label();
            laColor = new System.Windows.Forms.Label();
            timeDown = new ImageButton();
            TimeUp = new ImageButton();
            BuBorder = new ImageButton();
            BuColor = new ImageButton();
            pictureButton1 = new PictureButton();
            // 
            // laThickness
            // 
            laThickness.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            laThickness.Location = new System.Drawing.Point(94, 159);
            laThickness.Size = new System.Drawing.Size(32, 16);
            laThickness.Text = "1";
            // 
            // label12
            // 
            label12.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            label12.Location = new System.Drawing.Point(16, 159);
            label12.Size = new System.Drawing.Size(69, 16);
            label12.Text = "Thickness";
            // 
            // buCancel
            // 
            buCancel.Location = new System.Drawing.Point(145, 217);
            buCancel.Size = new System.Drawing.Size(60, 32);
            buCancel.Text = "Cancel";
            buCancel.Click += new System.EventHandler(buCancel_Click);
            // 
            // buOK
            // 
            buOK.Location = new System.Drawing.Point(16, 217);
            buOK.Size = new System.Drawing.Size(60, 32);
            buOK.Text = "OK";
            buOK.Click += new System.EventHandler(buOK_Click);
            // 
            // laBorder
            // 
            laBorder.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            laBorder.Location = new System.Drawing.Point(132, 81);
            laBorder.Size = new System.Drawing.Size(100, 20);
            laBorder.Text = "Cursor type";
            laBorder.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // laColor
            // 
            laColor.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            laColor.Location = new System.Drawing.Point(132, 23);
            laColor.Size = new System.Drawing.Size(100, 20);
            laColor.Text = "Color";
            laColor.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // timeDown
            // 
            timeDown.Image = ((System.Drawing.Image)(resources.GetObject("timeDown.Image")));
            timeDown.Location = new System.Drawing.Point(196, 153);
            timeDown.Size = new System.Drawing.Size(32, 32);
            timeDown.Text = "imageButton2";
            timeDown.Click += new System.EventHandler(timeDown_Click);
            // 
            // TimeUp
            // 
            TimeUp.Image = ((System.Drawing.Image)(resources.GetObject("TimeUp.Image")));
            TimeUp.Location = new System.Drawing.Point(132, 153);
            TimeUp.Size = new System.Drawing.Size(32, 32);
            TimeUp.Text = "imageButton2";
            TimeUp.Click += new System.EventHandler(TimeUp_Click_1);
            // 
            // BuBorder
            // 
            BuBorder.Image = ((System.Drawing.Image)(resources.GetObject("BuBorder.Image")));
            BuBorder.Location = new System.Drawing.Point(163, 101);
            BuBorder.Size = new System.Drawing.Size(32, 32);
            BuBorder.Text = "imageButton2";
            BuBorder.Click += new System.EventHandler(BuBorder_Click);
            // 
            // BuColor
            // 
            BuColor.Image = ((System.Drawing.Image)(resources.GetObject("BuColor.Image")));
            BuColor.Location = new System.Drawing.Point(163, 43);
            BuColor.Size = new System.Drawing.Size(32, 32);
            BuColor.Text = "imageButton1";
            BuColor.Click += new System.EventHandler(BuColor_Click);
            // 
            // pictureButton1
            // 
            pictureButton1.Location = new System.Drawing.Point(16, 23);
            pictureButton1.Size = new System.Drawing.Size(110, 110);
            // 
            // fCursor
            // 
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(timeDown);
            this.Controls.Add(TimeUp);
            this.Controls.Add(laThickness);
            this.Controls.Add(label12);
            this.Controls.Add(buCancel);
            this.Controls.Add(buOK);
            this.Controls.Add(laBorder);
            this.Controls.Add(BuBorder);
            this.Controls.Add(BuColor);
            this.Controls.Add(laColor);
            this.Controls.Add(pictureButton1);
            this.Menu = mainMenu1;
            this.Text = "fCursor";
        }
        /// <summary>
        /// Translates one of 12 exact RGB triples into its palette colour and index. An unmatched
        /// triple returns Black with Index 12, and the next BuColor_Click turns 12 into 13, which
        /// wraps to 0 (DarkGray).
        /// </summary>
        private System.Drawing.Color GetColorByRGB(short R, short G, short B, out int Index)
		{
			if (R == 128 && G == 128 && B == 128)
			{
				Index = 0;
				return Color.DarkGray;
			}
			else if (R == 255 && G == 0 && B == 0)
			{
				Index = 1;
				return Color.Red;
			}
			else if (R == 0 && G == 255 && B == 0)
			{
				Index = 2;
				return Color.Green;
			}
			else if (R == 0 && G == 0 && B == 255)
			{
				Index = 3;
				return Color.Blue;
			}
			else if (R == 192 && G == 192 && B == 192)
			{
				Index = 4;
				return Color.LightGray;
			}
			else if (R == 255 && G == 128 && B == 128)
			{
				Index = 5;
				return Color.IndianRed;
			}
			else if (R == 128 && G == 255 && B == 128)
			{
				Index = 6;
				return Color.LightGreen;
			}
			else if (R == 128 && G == 128 && B == 255)
			{
				Index = 7;
				return Color.LightBlue;
			}
			else if (R == 255 && G == 255 && B == 0)
			{
				Index = 8;
				return Color.Yellow;
			}
			else if (R == 128 && G == 64 && B == 0)
			{
				Index = 9;
				return Color.Brown;
			}
			else if (R == 255 && G == 0 && B == 255)
			{
				Index = 10;
				return Color.Magenta;
			}
			else if (R == 0 && G == 0 && B == 0)
			{
				Index = 11;
				return Color.Black;
			}
			Index = 12;
			return Color.Black;
		}

		/// <summary>
		/// Inverse of the index mapping in GetColorByRGB for 0 to 11; any other index gives Maroon.
		/// </summary>
		private System.Drawing.Color GetColorByIndex(int Index)
		{
			if (Index == 0)
			{
				return Color.DarkGray;
			}
			else if (Index == 1)
			{
				return Color.Red;
			}
			else if (Index == 2)
			{
				return Color.Green;
			}
			else if (Index == 3)
			{
				return Color.Blue;
			}
			else if (Index == 4)
			{
				return Color.LightGray;
			}
			else if (Index == 5)
			{
				return Color.IndianRed;
			}
			else if (Index == 6)
			{
				return Color.LightGreen;
			}
			else if (Index == 7)
			{
				return Color.LightBlue;
			}
			else if (Index == 8)
			{
				return Color.Yellow;
			}
			else if (Index == 9)
			{
				return Color.Brown;
			}
			else if (Index == 10)
			{
				return Color.Magenta;
			}
			else if (Index == 11)
			{
				return Color.Black;
			}
			return Color.Maroon;
		}

		/// <summary>
		/// Writes back the palette's own RGB codes rather than the named colour's real ARGB value,
		/// so that GetColorByRGB can recognise the triple again. A colour that is not in the
		/// palette yields 100,100,100.
		/// </summary>
		private void GetRGBbyColor(System.Drawing.Color color, out short R, out short G, out short B)
		{
			if (color == Color.DarkGray)
			{ R = 128; G = 128; B = 128; return; }
			else if (color == Color.Red)
			{ R = 255; G = 0; B = 0; return; }
			else if (color == Color.Green)
			{ R = 0; G = 255; B = 0; return; }
			else if (color == Color.Blue)
			{ R = 0; G = 0; B = 255; return; }
			else if (color == Color.LightGray)
			{ R = 192; G = 192; B = 192; return; }
			else if (color == Color.IndianRed)
			{ R = 255; G = 128; B = 128; return; }
			else if (color == Color.LightGreen)
			{ R = 128; G = 255; B = 128; return; }
			else if (color == Color.LightBlue)
			{ R = 128; G = 128; B = 255; return; }
			else if (color == Color.Yellow)
			{ R = 255; G = 255; B = 0; return; }
			else if (color == Color.Brown)
			{ R = 128; G = 64; B = 0; return; }
			else if (color == Color.Magenta)
			{ R = 255; G = 0; B = 255; return; }
			else if (color == Color.Black)
			{ R = 0; G = 0; B = 0; return; }
			R = 100; G = 100; B = 100;
		}

		/// <summary>
		/// Thickness goes no lower than 1; the label, the preview and its bitmap are all refreshed
		/// together.
		/// </summary>
		private void timeDown_Click(object sender, EventArgs e)
		{
			if (this.thickness > 1)
			{
				this.thickness--;
				this.laThickness.Text = this.thickness.ToString();
				this.pictureButton1.CursorTh = this.thickness;
				this.pictureButton1.image = this.pictureButton1.MakeBitmap();
				this.pictureButton1.Invalidate();
			}
		}

		/// <summary>
		/// Thickness goes no higher than 5, mirroring timeDown_Click.
		/// </summary>
		private void TimeUp_Click_1(object sender, EventArgs e)
		{
			if (this.thickness < 5)
			{
				this.thickness++;
				this.laThickness.Text = this.thickness.ToString();
				this.pictureButton1.CursorTh = this.thickness;
				this.pictureButton1.image = this.pictureButton1.MakeBitmap();
				this.pictureButton1.Invalidate();
			}
		}

        /// <summary>
        /// Texts are read before they are assigned, so overrides from the file take effect. Passing
        /// ColorIndex as the out argument keeps later colour cycling in step with the starting RGB.
        /// </summary>
        public void Start(string FileName)
		{
			ReadControlTexts(FileName);

			AssignControlTexts();
			this.pictureButton1.CursorDef = true;
			this.pictureButton1.CursorType = this.CursorType;
			this.pictureButton1.CursorTh = this.thickness;
			this.pictureButton1.ButtonColor = GetColorByRGB(this.ButtonColorR, this.ButtonColorG, this.ButtonColorB, out this.ColorIndex);
			this.pictureButton1.image = this.pictureButton1.MakeBitmap();
			this.laThickness.Text = this.thickness.ToString();
		}

		private void buCancel_Click(object sender, EventArgs e)
		{
			// Setting DialogResult on a form shown with ShowDialog closes it, and the caller
			// receives this value.
			this.DialogResult = DialogResult.Cancel;
		}

		private void buOK_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Cycles the type 0 → 1 → 2 → 0.
		/// </summary>
		private void BuBorder_Click(object sender, EventArgs e)
		{
			this.CursorType++;
			if (this.CursorType == 3)
			{
				this.CursorType = 0;
			}
			this.pictureButton1.CursorType = this.CursorType;
			this.pictureButton1.image = this.pictureButton1.MakeBitmap();
			this.pictureButton1.Invalidate();
		}

		/// <summary>
		/// Steps through the palette 0 to 11 and wraps. It then copies the new colour back into the
		/// public RGB fields so they match what the preview shows.
		/// </summary>
		private void BuColor_Click(object sender, EventArgs e)
		{
			this.ColorIndex++;
			if (this.ColorIndex >= 12)
			{
				this.ColorIndex = 0;
			}
			this.pictureButton1.ButtonColor = GetColorByIndex(this.ColorIndex);
			GetRGBbyColor(this.pictureButton1.ButtonColor, out this.ButtonColorR, out this.ButtonColorG, out this.ButtonColorB);
			this.pictureButton1.Trans = false;
			this.pictureButton1.image = this.pictureButton1.MakeBitmap();
			this.pictureButton1.Invalidate();
		}
        #endregion
    }

    /// <summary>
    /// A control that draws its own background, an optional border and its text in bold, instead of
    /// relying on the base painting.
    /// </summary>
    public class TransparentLabel : Control
    {
        public bool DrawRect = true;

        /// <summary>
        /// Setting the text measures it with the control's Font and sets the width to the measured
        /// width plus 4, giving a 2-pixel margin on each side. For example, 50.6 becomes (int)50 +
        /// 4 = 54.
        /// </summary>
        public string mText
        {
            get { return this.Text; }
            set
            {
                this.Text = value;
                Graphics g = this.CreateGraphics();
                SizeF s = g.MeasureString(this.Text, this.Font);
                g.Dispose();
                if (s.Width != this.Width)
                {
                    this.Width = (int)s.Width + 4;
                }
                this.Invalidate();
            }
        }

        /// <summary>
        /// Text is drawn at x = 2 in an 8-point bold font of the control's font family using
        /// ForeColor; empty text draws nothing.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (this.Text.Length > 0)
            {
                using (Font font = new Font(this.Font.Name, 8, FontStyle.Bold))
                using (SolidBrush brush = new SolidBrush(this.ForeColor))
                    e.Graphics.DrawString(this.Text, font, brush, 2, 0);
            }

            base.OnPaint(e);
        }
        /// <summary>
        /// Fills the whole client area with BackColor. The border is drawn one pixel short in each
        /// direction because DrawRectangle covers width + 1 pixels, so it would otherwise clip at
        /// the right and bottom edges.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            using (SolidBrush brush = new SolidBrush(this.BackColor))
                e.Graphics.FillRectangle(brush, 0, 0, this.Width, this.Height);
            if(this.DrawRect == true) 
            {
                using (Pen pen = new Pen(this.ForeColor))
                    e.Graphics.DrawRectangle(pen, 0, 0, this.Width - 1, this.Height - 1);
            }
        }
    }//class
    
}//namespace
