/*
 * A modal WinForms dialog for editing a fill colour, a border colour, a line thickness and a
 * vertex-display flag. The caller first sets the public fields, then calls Start with a language
 * file path so the labels and the initial preview are set up, then shows the dialog and reads the
 * fields back. The colour buttons step through a twelve-entry palette. Three lookup methods
 * convert between palette index, Color and the RGB shorts the caller sees. Colour and thickness
 * clicks write the public fields at once, while verteces is written only by OK.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System;


namespace PrideDex
{
	/// <summary>
	/// Dialog for choosing colors, thickness and vertex display.
	/// </summary>
	public class fColor : System.Windows.Forms.Form
	{
		/// <summary>
		/// timeDown lowers thickness and TimeUp raises it, within 1 to 5.
		/// </summary>
		private ImageButton timeDown;
		private ImageButton TimeUp;
		private System.Windows.Forms.Label laThickness;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.CheckBox checkBox1;
		private PictureButton pictureButton1;
		private System.Windows.Forms.Label laColor;
		private ImageButton BuColor;
		private ImageButton BuBorder;
		private System.Windows.Forms.Label laBorder;
		private System.Windows.Forms.Button buOK;
		private System.Windows.Forms.Button buCancel;

		/// <summary>
		/// Must run after ReadControlTexts so that texts loaded from the language file replace the
		/// defaults.
		/// </summary>
		private void AssignControlTexts()
		{
			laColor.Text = fColorlaColorText;
			laBorder.Text = fColorlaBorderText;
			buOK.Text = fColorbuOKText;
			buCancel.Text = fColorbuCancelText;
			this.Text = fColorText;
			label12.Text = fColorlabel12Text;
			checkBox1.Text = fColorCheckBox1Text;
		}
		/// <summary>
		/// Reads the control texts from a language file.
		/// </summary>
		/// <param name="FileName"></param>
		private void ReadControlTexts(string FileName)
		{
			// A missing file leaves every text at its default. Each line is expected as key =
			// "value", and unknown keys are skipped.
			if (File.Exists(FileName))
			{
				StreamReader r = File.OpenText(FileName);
				string read;
				while ((read = r.ReadLine()) != null)
				{
					string line;
					string key = "";
					string value = "";
					line = read.Trim();
					// Splitting on '=' cuts a value that itself contains '=': the line a = "b=c"
					// yields the value b.
					string[] tokens = line.Split('=');
					int u = 0;
					// u counts only non-empty tokens, so blank pieces such as a leading '=' are
					// skipped, and any token after the second is ignored.
					foreach (string s in tokens)
					{
						if (s.Trim() != "")
						{
							if (u == 0)
							{
								key = s.Trim();
							}
							else
							{
								if (u == 1)
								{
									value = s.Trim();
									// Drops the quotes around the value: with key = "OK" the token
									// is ` "OK"`, which gives OK.
									value = value.Trim('"');
									// Keys are matched case-sensitively, and if a key appears
									// twice the later line wins.
									if (key == "fColorlaColorText") { fColorlaColorText = value; }
									else if (key == "fColorlaBorderText") { fColorlaBorderText = value; }
									else if (key == "fColorbuOKText") { fColorbuOKText = value; }
									else if (key == "fColorbuCancelText") { fColorbuCancelText = value; }
									else if (key == "fColorText") { fColorText = value; }
									else if (key == "fColorlabel12Text") { fColorlabel12Text = value; }
									else if (key == "fColorCheckBox1Text") { fColorCheckBox1Text = value; }
								}
							}
							u++;
						}
					}
				}
				r.Close();
			}
		}

		/// <summary>
		/// Defaults, kept for any key the language file does not supply.
		/// </summary>
		string fColorlaColorText = "Color";
		string fColorlaBorderText = "Border color";
		string fColorbuOKText = "OK";
		string fColorbuCancelText = "Cancel";
		string fColorText = "Color";
		string fColorlabel12Text = "Thickness";
		string fColorCheckBox1Text = "Display verteces";

		/// <summary>
		/// Area shows the border controls and adds a transparent step to the fill cycle; mPointType
		/// hides the vertex checkbox.
		/// </summary>
		public bool Area = false;
		public bool mPointType = false;
		/// <summary>
		/// Fill colour as RGB. Start treats a negative R as transparent, and BuColor_Click sets all
		/// three to -1 for that state.
		/// </summary>
		public short ButtonColorR = 255;
		public short ButtonColorG = 0;
		public short ButtonColorB = 0;
		public short BorderColorR = 0;
		public short BorderColorG = 0;
		public short BorderColorB = 0;
		/// <summary>
		/// Kept between 1 and 5 by the arrow buttons, but Start shows the incoming value without
		/// clamping it.
		/// </summary>
		public short thickness = 1;
		public bool verteces = false;

		/// <summary>
		/// Palette position from 0 to 11, or -1 for a transparent fill or an RGB value not in the
		/// table. Each click adds one before the lookup.
		/// </summary>
		private int ColorIndex = 0;
		private int BorderIndex = 0;
		
		public fColor()
		{
			InitializeComponent();
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		/// <summary>
		/// Maps RGB to a palette entry. An RGB not in the table gives index -1 with Black, so the
		/// next click starts again at index 0.
		/// </summary>
		private Color GetColorByRGB(short R, short G, short B, out int Index)
		{
			// Uses the same table as GetRGBbyColor, so an RGB value from the palette maps to a
			// Color and back to the same three values.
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
			else
			{
				Index = -1;
				return Color.Black;
			}
		}

		/// <summary>
		/// Follows the same index order as GetColorByRGB. Any other index gives Maroon, which
		/// GetRGBbyColor turns into 100, 100, 100, so callers keep the index between 0 and 11.
		/// </summary>
		private Color GetColorByIndex(int Index)
		{
			if (Index == 0)
				return Color.DarkGray;
			else if (Index == 1)
				return Color.Red;
			else if (Index == 2)
				return Color.Green;
			else if (Index == 3)
				return Color.Blue;
			else if (Index == 4)
				return Color.LightGray;
			else if (Index == 5)
				return Color.IndianRed;
			else if (Index == 6)
				return Color.LightGreen;
			else if (Index == 7)
				return Color.LightBlue;
			else if (Index == 8)
				return Color.Yellow;
			else if (Index == 9)
				return Color.Brown;
			else if (Index == 10)
				return Color.Magenta;
			else if (Index == 11)
				return Color.Black;
			else return Color.Maroon;
		}

		/// <summary>
		/// Compares against the same twelve known colours that GetColorByIndex returns, so every
		/// palette index finds its RGB entry.
		/// </summary>
		private void GetRGBbyColor(Color color, out short R, out short G, out short B)
		{
			if (color == Color.DarkGray)
			{
				R = 128;
				G = 128;
				B = 128;
				return;
			}
			else if (color == Color.Red)
			{
				R = 255;
				G = 0;
				B = 0;
				return;
			}
			else if (color == Color.Green)
			{
				R = 0;
				G = 255;
				B = 0;
				return;
			}
			else if (color == Color.Blue)
			{
				R = 0;
				G = 0;
				B = 255;
				return;
			}
			else if (color == Color.LightGray)
			{
				R = 192;
				G = 192;
				B = 192;
				return;
			}
			else if (color == Color.IndianRed)
			{
				R = 255;
				G = 128;
				B = 128;
				return;
			}
			else if (color == Color.LightGreen)
			{
				R = 128;
				G = 255;
				B = 128;
				return;
			}
			else if (color == Color.LightBlue)
			{
				R = 128;
				G = 128;
				B = 255;
				return;
			}
			else if (color == Color.Yellow)
			{
				R = 255;
				G = 255;
				B = 0;
				return;
			}
			else if (color == Color.Brown)
			{
				R = 128;
				G = 64;
				B = 0;
				return;
			}
			else if (color == Color.Magenta)
			{
				R = 255;
				G = 0;
				B = 255;
				return;
			}
			else if (color == Color.Black)
			{
				R = 0;
				G = 0;
				B = 0;
				return;
			}
			// Fallback for a colour outside the palette.
			R = 100;
			G = 100;
			B = 100;
		}
		/// <summary>
		/// Initialization
		/// </summary>
		/// <param name="FileName"></param>
		public void Start(string FileName)
		{
			// Loads the texts before assigning them, so the file's values appear on the controls.
			ReadControlTexts(FileName);
			AssignControlTexts();
			if (!Area)
			{
				BuBorder.Visible = false;
				laBorder.Visible = false;
			}
			if (mPointType)
			{
				checkBox1.Visible = false;
			}
			// The border index is set even when the border controls are hidden, so a later click
			// continues from the current colour.
			pictureButton1.BorderColor = GetColorByRGB(BorderColorR, BorderColorG, BorderColorB, out BorderIndex);
			// Only R is tested, so -1 in R alone is enough to start with a transparent fill.
			// ColorIndex -1 then makes the next click choose index 0.
			if (ButtonColorR >= 0)
				pictureButton1.ButtonColor = GetColorByRGB(ButtonColorR, ButtonColorG, ButtonColorB, out ColorIndex);
			else
			{
				ColorIndex = -1;
				pictureButton1.ButtonColor = Color.White;
				pictureButton1.Trans = true;
			}
			// The preview bitmap is rebuilt after both colours and Trans are set, so it shows the
			// starting state.
			pictureButton1.image = pictureButton1.MakeBitmap();
			laThickness.Text = thickness.ToString();
			checkBox1.Checked = verteces;
		}
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(fColor));
			this.laColor = new System.Windows.Forms.Label();
			this.laBorder = new System.Windows.Forms.Label();
			this.buOK = new System.Windows.Forms.Button();
			this.buCancel = new System.Windows.Forms.Button();
			this.laThickness = new System.Windows.Forms.Label();
			this.label12 = new System.Windows.Forms.Label();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.timeDown = new PrideDex.ImageButton();
			this.TimeUp = new PrideDex.ImageButton();
			this.BuBorder = new PrideDex.ImageButton();
			this.BuColor = new PrideDex.ImageButton();
			this.pictureButton1 = new PrideDex.PictureButton();
			// 
			// laColor
			// 
			this.laColor.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.laColor.Location = new System.Drawing.Point(130, 22);
			this.laColor.Size = new System.Drawing.Size(100, 20);
			this.laColor.Text = "Color";
			this.laColor.TextAlign = ContentAlignment.TopCenter;
			// 
			// laBorder
			// 
			this.laBorder.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.laBorder.Location = new System.Drawing.Point(130, 80);
			this.laBorder.Size = new System.Drawing.Size(100, 20);
			this.laBorder.Text = "Border color";
			this.laBorder.TextAlign = ContentAlignment.TopCenter;
			// 
			// buOK
			// 
			this.buOK.Location = new System.Drawing.Point(14, 248);
			this.buOK.Size = new System.Drawing.Size(60, 32);
			this.buOK.Text = "OK";
			this.buOK.Click += new System.EventHandler(this.buOK_Click);
			// 
			// buCancel
			// 
			this.buCancel.Location = new System.Drawing.Point(143, 248);
			this.buCancel.Size = new System.Drawing.Size(60, 32);
			this.buCancel.Text = "Cancel";
			this.buCancel.Click += new System.EventHandler(this.buCancel_Click);
			// 
			// laThickness
			// 
			this.laThickness.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.laThickness.Location = new System.Drawing.Point(92, 158);
			this.laThickness.Size = new System.Drawing.Size(32, 16);
			this.laThickness.Text = "1";
			// 
			// label12
			// 
			this.label12.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.label12.Location = new System.Drawing.Point(14, 158);
			this.label12.Size = new System.Drawing.Size(69, 16);
			this.label12.Text = "Thickness";
			// 
			// checkBox1
			// 
			this.checkBox1.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.checkBox1.Location = new System.Drawing.Point(14, 200);
			this.checkBox1.Size = new System.Drawing.Size(208, 20);
			this.checkBox1.Text = "Display verteces";
			// 
			// timeDown
			// 
			this.timeDown.Image = ((System.Drawing.Image)(resources.GetObject("timeDown.Image")));
			this.timeDown.Location = new System.Drawing.Point(194, 152);
			this.timeDown.Size = new System.Drawing.Size(32, 32);
			this.timeDown.Text = "imageButton2";
			this.timeDown.Click += new System.EventHandler(this.timeDown_Click);
			// 
			// TimeUp
			// 
			this.TimeUp.Image = ((System.Drawing.Image)(resources.GetObject("TimeUp.Image")));
			this.TimeUp.Location = new System.Drawing.Point(130, 152);
			this.TimeUp.Size = new System.Drawing.Size(32, 32);
			this.TimeUp.Text = "imageButton2";
			this.TimeUp.Click += new System.EventHandler(this.TimeUp_Click_1);
			// 
			// BuBorder
			// 
			this.BuBorder.Image = ((System.Drawing.Image)(resources.GetObject("BuBorder.Image")));
			this.BuBorder.Location = new System.Drawing.Point(161, 100);
			this.BuBorder.Size = new System.Drawing.Size(32, 32);
			this.BuBorder.Text = "imageButton2";
			this.BuBorder.Click += new System.EventHandler(this.BuBorder_Click);
			// 
			// BuColor
			// 
			this.BuColor.Image = ((System.Drawing.Image)(resources.GetObject("BuColor.Image")));
			this.BuColor.Location = new System.Drawing.Point(161, 42);
			this.BuColor.Size = new System.Drawing.Size(32, 32);
			this.BuColor.Text = "imageButton1";
			this.BuColor.Click += new System.EventHandler(this.BuColor_Click);
			//  
			// pictureButton1
			// 
			this.pictureButton1.Location = new System.Drawing.Point(14, 22);
			this.pictureButton1.Size = new System.Drawing.Size(110, 110);
			// 
			// fColor
			// 
			this.ClientSize = new System.Drawing.Size(240, 294);
			this.Controls.Add(this.checkBox1);
			this.Controls.Add(this.timeDown);
			this.Controls.Add(this.TimeUp);
			this.Controls.Add(this.laThickness);
			this.Controls.Add(this.label12);
			this.Controls.Add(this.buCancel);
			this.Controls.Add(this.buOK);
			this.Controls.Add(this.laBorder);
			this.Controls.Add(this.BuBorder);
			this.Controls.Add(this.BuColor);
			this.Controls.Add(this.laColor);
			this.Controls.Add(this.pictureButton1);
			this.Text = "Color";
		}

		private void BuColor_Click(object sender, System.EventArgs e)
		{
			// With Area, the cycle is 0 to 11, then transparent at -1, then 0 again. For example,
			// Black at 11 goes to 12, becomes transparent with RGB all -1, and the next click
			// gives 0, DarkGray. Without Area, 11 wraps straight to 0.
			ColorIndex ++;
			if ((ColorIndex == 12) && (Area == true))
			{
				ColorIndex = -1;
				ButtonColorB = ButtonColorG = ButtonColorR = -1;
				pictureButton1.ButtonColor = Color.White;
				pictureButton1.Trans = true;
			}
			else
			{
				if (ColorIndex == 12)
					ColorIndex = 0;
				pictureButton1.ButtonColor = GetColorByIndex(ColorIndex);
				// The RGB fields change on every click, so a cancelled dialog leaves them changed
				// and the caller has to check DialogResult.
				GetRGBbyColor(pictureButton1.ButtonColor, out ButtonColorR, out ButtonColorG, out ButtonColorB);
				pictureButton1.Trans = false;
			}
			// The bitmap is rebuilt and then invalidated so that the preview repaints with the new
			// colour.
			pictureButton1.image = pictureButton1.MakeBitmap();
			pictureButton1.Invalidate();
		}

		private void BuBorder_Click(object sender, System.EventArgs e)
		{
			// The border has no transparent step and wraps from 11 to 0, so an unknown starting
			// colour (-1) moves to 0.
			BorderIndex ++;
			if (BorderIndex == 12)
				BorderIndex = 0;
			pictureButton1.BorderColor = GetColorByIndex(BorderIndex);
			GetRGBbyColor(pictureButton1.BorderColor, out BorderColorR, out BorderColorG, out BorderColorB);
			pictureButton1.image = pictureButton1.MakeBitmap();
			pictureButton1.Invalidate();
		}

		private void buOK_Click(object sender, System.EventArgs e)
		{
			// The checkbox is copied only here, so Cancel keeps the incoming value of verteces.
			verteces = checkBox1.Checked;
			// Setting DialogResult on a form shown with ShowDialog closes it and returns this
			// value to the caller.
			this.DialogResult = DialogResult.OK;
		}

		private void buCancel_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
		}

		private void TimeUp_Click_1(object sender, System.EventArgs e)
		{
			// 5 is the upper limit, so further clicks do nothing.
			if (thickness < 5)
			{
				thickness++;
				laThickness.Text = thickness.ToString();
			}
		}

		private void timeDown_Click(object sender, System.EventArgs e)
		{
			// 1 is the lower limit, so thickness never reaches zero through this button.
			if (thickness > 1)
			{
				thickness--;
				laThickness.Text = thickness.ToString();
			}
		}
	}
}
