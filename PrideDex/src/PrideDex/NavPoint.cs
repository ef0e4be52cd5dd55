/*
 * Shows a dialog for entering a navigation point as three free-text fields (description, longitude
 * and latitude), which stay in the public text boxes for the caller to read after OK or Cancel
 * sets DialogResult. Start first lets ReadControlTexts overwrite the default caption strings from
 * a key = value text file. It then has AssignControlTexts copy them onto the labels, buttons and
 * title, so those two calls must stay in that order. The soft input panel is enabled while any of
 * the three text boxes has focus and disabled when that box loses focus.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;

namespace PrideDex
{
    public class NavPoint : Form
    {
        #region constructor
        public NavPoint()
        {
            InitializeComponent();
        }
        #endregion constructor

        #region variables and properties
        /// <summary>
        /// Default captions; each one stays as written unless the text file has a line whose key
        /// equals the field name exactly.
        /// </summary>
        private string fnavpointlabel1Text = "Description";
        private string fnavpointlabel2Text = "Longitude";
        private string fnavpointlabel3Text = "Latitude";
        private string fnavpointText = "New navigation point";
        private string fColorbuOKText = "OK";
        private string fColorbuCancelText = "Cancel";
        #endregion

        #region private method

        #endregion

        #region method
        #region AssignControlTexts
        /// <summary>
        /// Must run after ReadControlTexts, because it only copies whatever the string fields hold
        /// at that moment.
        /// </summary>
        private void AssignControlTexts()
        {
            this.label1.Text = fnavpointlabel1Text;
            this.label2.Text = fnavpointlabel2Text;
            this.label3.Text = fnavpointlabel3Text;
            this.Text = fnavpointText;
            this.buOK.Text = fColorbuOKText;
            this.buCancel.Text = fColorbuCancelText;
        }
        #endregion AssignControlTexts

        #region ReadControlTexts
        /// <summary>
        /// A missing file leaves every default unchanged. Each line is split on '=', and blank
        /// pieces are skipped without being counted. The first non-blank piece is the key and the
        /// second is the value; any further pieces are dropped, so "a=b=c" gives the value "b".
        /// </summary>
        private void ReadControlTexts(string FileName)
        {
            if (File.Exists(FileName))
            {
                StreamReader sr = File.OpenText(FileName);
                string read;
                while ((read = sr.ReadLine()) != null)
                {
                    string line;
                    // Declared per line, so a line with only a key, such as "fnavpointText =",
                    // assigns nothing.
                    string key = "";
                    string value = "";
                    line = read.Trim();
                    string[] parts = line.Split('=');
                    int i;
                    i = 0;
                    foreach (string part in parts)
                    {
                        // Because blanks are skipped, a leading '=' shifts the roles: "=OK" makes
                        // "OK" the key and sets nothing.
                        if (part.Trim() != "")
                        {
                            if (i == 0)
                            {
                                key = part.Trim();
                            }
                            else
                                if (i == 1)
                                {
                                    value = part.Trim();
                                    // Drops the quotes around the value, so a line looks like
                                    // key = "text": " \"OK\"" gives "OK".
                                    value = value.Trim('"');
                                    // Keys are compared case-sensitively, and unknown keys are
                                    // ignored.
                                    if (key == "fnavpointlabel1Text") { fnavpointlabel1Text = value; }
                                    else if (key == "fnavpointlabel2Text") { fnavpointlabel2Text = value; }
                                    else if (key == "fnavpointlabel3Text") { fnavpointlabel3Text = value; }
                                    else if (key == "fColorbuOKText") { fColorbuOKText = value; }
                                    else if (key == "fColorbuCancelText") { fColorbuCancelText = value; }
                                    else if (key == "fnavpointText") { fnavpointText = value; }
                                }
                            i++;
                        }
                    }
                }
                sr.Close();
            }
        }

        #endregion ReadControlTexts
        #endregion method
        #region windows generated code
        private System.Windows.Forms.Label label1;
        public System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Label label2;
        public System.Windows.Forms.TextBox textBox2;
        private System.Windows.Forms.Label label3;
        private Microsoft.WindowsCE.Forms.InputPanel inputPanel1;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.Button buOK;
        private System.Windows.Forms.Button buCancel;
        public System.Windows.Forms.TextBox textBox3;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        #endregion

        /// <summary>
        /// Places the controls at fixed pixel positions in a 240 by 268 client area; the texts set
        /// here match the field defaults and show until AssignControlTexts replaces them.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.textBox3 = new System.Windows.Forms.TextBox();
            this.inputPanel1 = new Microsoft.WindowsCE.Forms.InputPanel();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.buOK = new System.Windows.Forms.Button();
            this.buCancel = new System.Windows.Forms.Button();
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.label1.Location = new System.Drawing.Point(8, 16);
            this.label1.Size = new System.Drawing.Size(100, 16);
            this.label1.Text = "Description";
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(40, 32);
            this.textBox1.Size = new System.Drawing.Size(184, 21);
            this.textBox1.LostFocus += new System.EventHandler(this.textBox1_LostFocus);
            this.textBox1.GotFocus += new System.EventHandler(this.textBox1_GotFocus);
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.label2.Location = new System.Drawing.Point(8, 64);
            this.label2.Size = new System.Drawing.Size(100, 20);
            this.label2.Text = "Longitude";
            // 
            // textBox2
            // 
            this.textBox2.Location = new System.Drawing.Point(40, 80);
            this.textBox2.Size = new System.Drawing.Size(184, 21);
            this.textBox2.LostFocus += new System.EventHandler(this.textBox2_LostFocus);
            this.textBox2.GotFocus += new System.EventHandler(this.textBox2_GotFocus);
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.label3.Location = new System.Drawing.Point(8, 112);
            this.label3.Size = new System.Drawing.Size(100, 20);
            this.label3.Text = "Latitude";
            // 
            // textBox3
            // 
            this.textBox3.Location = new System.Drawing.Point(40, 128);
            this.textBox3.Size = new System.Drawing.Size(184, 21);
            this.textBox3.LostFocus += new System.EventHandler(this.textBox3_LostFocus);
            this.textBox3.GotFocus += new System.EventHandler(this.textBox3_GotFocus);
            // 
            // buOK
            // 
            this.buOK.Location = new System.Drawing.Point(36, 165);
            this.buOK.Size = new System.Drawing.Size(60, 32);
            this.buOK.Text = "OK";
            this.buOK.Click += new System.EventHandler(this.buOK_Click);
            // 
            // buCancel
            // 
            this.buCancel.Location = new System.Drawing.Point(132, 165);
            this.buCancel.Size = new System.Drawing.Size(60, 32);
            this.buCancel.Text = "Cancel";
            this.buCancel.Click += new System.EventHandler(this.buCancel_Click);
            // 
            // NavPoint
            // 
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.buCancel);
            this.Controls.Add(this.buOK);
            this.Controls.Add(this.textBox3);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.textBox2);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.label1);
            this.Menu = this.mainMenu1;
            this.Text = "New navigation point";

        }

        /// <summary>
        /// Moving focus between boxes raises LostFocus on the old box before GotFocus on the new
        /// one, so the panel ends up enabled.
        /// </summary>
        private void textBox1_GotFocus(object sender, EventArgs e)
        {
            inputPanel1.Enabled = true;
        }

        private void textBox1_LostFocus(object sender, EventArgs e)
        {
            inputPanel1.Enabled = false;
        }

        private void textBox2_GotFocus(object sender, EventArgs e)
        {
            inputPanel1.Enabled = true;
        }

        private void textBox2_LostFocus(object sender, EventArgs e)
        {
            inputPanel1.Enabled = false;
        }

        private void textBox3_GotFocus(object sender, EventArgs e)
        {
            inputPanel1.Enabled = true;
        }

        private void textBox3_LostFocus(object sender, EventArgs e)
        {
            inputPanel1.Enabled = false;
        }

        /// <summary>
        /// Setting DialogResult closes a dialog shown with ShowDialog and hands this value back to
        /// the caller.
        /// </summary>
        private void buOK_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
        }

        private void buCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Call before showing the form; a file name that does not exist keeps the built-in
        /// captions.
        /// </summary>
        public void Start(string FileName)
        {
            ReadControlTexts(FileName);
            AssignControlTexts();
        }

    }
}
