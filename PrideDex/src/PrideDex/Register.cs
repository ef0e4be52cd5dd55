/*
 * A Windows CE dialog that shows a device identifier box and a licence number box, with OK and
 * Cancel buttons that set the dialog result. The constructor builds the controls with built-in
 * English texts. Start then reads name=value overrides from a text file into the text fields and
 * copies those fields onto the controls, so it must run before the form is shown for the overrides
 * to appear. Both text boxes are public, so the caller fills and reads them around the dialog. The
 * on-screen keyboard is switched on only while the licence box has focus.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

using GpsShapeNET;
using GpsToolsNET;


namespace PrideDex
{
	/// <summary>
	/// Summary description for Register.
	/// </summary>
	public class Register : System.Windows.Forms.Form
	{
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label3;

        /// <summary>
        /// Licence number entry, placed under label3; being public, it can be read by the caller
        /// after the dialog returns.
        /// </summary>
        public System.Windows.Forms.TextBox textBox1;
        /// <summary>
        /// Enabled by textBox1_GotFocus and disabled by textBox1_LostFocus, so it is on only while
        /// the licence box has focus.
        /// </summary>
        private Microsoft.WindowsCE.Forms.InputPanel inputPanel1;

        /// <summary>
        /// Default texts, the same as those set in InitializeComponent; ReadControlTexts may
        /// overwrite any of them through a key equal to the field name, and AssignControlTexts puts
        /// them on screen.
        /// </summary>
        private string registerlabel1Text = "Registration number ";
        private string registerlabel3Text = "Licence number ";
        private string registerlabel4Text = "If you do not enter licence number the application will run only in Demo mode. It will not save any data and it will work only 1/2 hour.";
        private string registerText = "Register";
        private string fColorbuOKText = "OK";
        private string fColorbuCancelText = "Cancel";
        private string fWWW = "www.mapmaker.example";

        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.MainMenu mainMenu1;

        private System.Windows.Forms.Button buOK;
        private System.Windows.Forms.Button buCancel;
        private System.Windows.Forms.Label label6;
        /// <summary>
        /// Box at the top under label1; nothing in this form sets its text, so any value shown
        /// comes from the caller.
        /// </summary>
        public System.Windows.Forms.TextBox laDeviceID;

        /// <summary>
        /// Applies the seven text fields to the labels, buttons and caption; without a prior
        /// ReadControlTexts it just repeats the designer defaults.
        /// </summary>
        private void AssignControlTexts()
        {
            this.label1.Text = registerlabel1Text;
            this.label3.Text = registerlabel3Text;
            this.label4.Text = registerlabel4Text ;
            this.buOK.Text = fColorbuOKText;
            this.buCancel.Text = fColorbuCancelText;
            this.Text = registerText;
            this.label6.Text = fWWW;

        }

        /// <summary>
        /// Reads overrides one line at a time: the trimmed line is split on '=', empty pieces are
        /// skipped, the first remaining piece is the key and the second the value, and later pieces
        /// are ignored. For fWWW = a=b the value is just a; a line with no second piece changes
        /// nothing.
        /// </summary>
        private void ReadControlTexts(string FileName)
        {
            // A missing file leaves every default in place.
            if (File.Exists(FileName))
            {
                StreamReader sr = File.OpenText(FileName);
                string impline;
                while ((impline = sr.ReadLine()) != null)
                {
                    string s;
                    string VarName = "";
                    string VarValue = "";
                    s = impline.Trim();
                    int i;
                    string[] impstring;
                    impstring = s.Split('=');
                    i = 0;
                    foreach (string s1 in impstring)
                    {
                        string s2 = s1.Trim();
                        // Empty pieces do not advance i, so a line like = OK makes OK the key and
                        // sets nothing.
                        if (s2 != "")
                        {
                            if (i == 0)
                            {
                                VarName = s2;
                            }
                            else if (i == 1)
                            {
                                VarValue = s2;
                                // The quotes around the value are dropped: for registerText =
                                // "Register" the piece is ' "Register"', which gives Register.
                                VarValue = VarValue.Trim('"');
                                // Keys are compared case-sensitively against the field names; an
                                // unknown key is ignored without error.
                                if (VarName == "registerlabel1Text")
                                {
                                    this.registerlabel1Text = VarValue;
                                }
                                else if (VarName == "registerlabel3Text")
                                {
                                    this.registerlabel3Text = VarValue;
                                }
                                else if (VarName == "registerlabel4Text")
                                {
                                    this.registerlabel4Text = VarValue;
                                }
                                else if (VarName == "fColorbuOKText")
                                {
                                    this.fColorbuOKText = VarValue;
                                }
                                else if (VarName == "fColorbuCancelText")
                                {
                                    this.fColorbuCancelText = VarValue;
                                }
                                else if (VarName == "registerText")
                                {
                                    this.registerText = VarValue;
                                }
                                else if (VarName == "fWWW")
                                {
                                    this.fWWW = VarValue;
                                }
                            }
                            i++;
                        }
                    }
                }
                sr.Close();
            }
        }
        /// <summary>
        /// Builds the controls with default texts; call Start afterwards to apply a text file.
        /// </summary>
        public Register()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
            base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.label1 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.inputPanel1 = new Microsoft.WindowsCE.Forms.InputPanel();
            this.label4 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.buOK = new System.Windows.Forms.Button();
            this.buCancel = new System.Windows.Forms.Button();
            this.laDeviceID = new System.Windows.Forms.TextBox();
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.label1.Location = new System.Drawing.Point(8, 16);
            this.label1.Size = new System.Drawing.Size(168, 20);
            this.label1.Text = "Registration number ";
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.label3.Location = new System.Drawing.Point(8, 80);
            this.label3.Size = new System.Drawing.Size(168, 20);
            this.label3.Text = "Licence number ";
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(8, 96);
            this.textBox1.Size = new System.Drawing.Size(224, 21);
            this.textBox1.GotFocus += new System.EventHandler(this.textBox1_GotFocus);
            this.textBox1.LostFocus += new System.EventHandler(this.textBox1_LostFocus);
            // 
            // label4
            // 
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.label4.Location = new System.Drawing.Point(8, 130);
            this.label4.Size = new System.Drawing.Size(224, 77);
            this.label4.Text = "If you do not enter licence number the application will run only in Demo mode. It" +
                " will not save any data and it will work only 1/2 hour.";
            // 
            // label6
            // 
            this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.label6.Location = new System.Drawing.Point(8, 255);
            this.label6.Size = new System.Drawing.Size(224, 20);
            this.label6.Text = "www.mapmaker.example";
            // 
            // buOK
            // 
            this.buOK.Location = new System.Drawing.Point(34, 210);
            this.buOK.Size = new System.Drawing.Size(72, 33);
            this.buOK.Text = "OK";
            this.buOK.Click += new System.EventHandler(this.buOK_Click);
            // 
            // buCancel
            // 
            this.buCancel.Location = new System.Drawing.Point(124, 210);
            this.buCancel.Size = new System.Drawing.Size(72, 33);
            this.buCancel.Text = "Cancel";
            this.buCancel.Click += new System.EventHandler(this.buCancel_Click);
            // 
            // laDeviceID
            // 
            this.laDeviceID.Location = new System.Drawing.Point(8, 30);
            this.laDeviceID.Size = new System.Drawing.Size(224, 21);
            // 
            // Register
            // 
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.laDeviceID);
            this.Controls.Add(this.buCancel);
            this.Controls.Add(this.buOK);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label1);
            this.Menu = this.mainMenu1;
            this.Text = "Register";
        }
		#endregion

        private void textBox1_GotFocus(object sender, System.EventArgs e)
        {
            this.inputPanel1.Enabled = true;
        }

        private void textBox1_LostFocus(object sender, System.EventArgs e)
        {
            this.inputPanel1.Enabled = false;
        }

        /// <summary>
        /// Setting DialogResult closes a form shown with ShowDialog and returns OK to the caller.
        /// </summary>
        private void buOK_Click(object sender, System.EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
        }

        private void buCancel_Click(object sender, System.EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// The file must be read before the fields are assigned to the controls, or the overrides
        /// would not reach the screen.
        /// </summary>
        public void Start(string FileName)
        {
            ReadControlTexts(FileName);
            AssignControlTexts();
        }
    }
}
