/*
 * Shows a dialog for choosing what a shape layer's labels display: perimeter, area, one of the
 * names listed in ShapeFile.PolDBFDefColl, or nothing, plus whether labels are transparent. Start
 * loads caption strings from a key = value file and applies them. It then fills the combo box with
 * the "none" caption followed by each name and maps ShapeFile.labelIdx and
 * ShapeFile.LabelTransparent onto the controls. The perimeter and area check boxes exclude each
 * other, and the caller reads the public controls after OK or Cancel sets DialogResult.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

namespace PrideDex
{
    public class fLabel : Form
    {
        #region constructor
        public fLabel()
        {
            InitializeComponent();
        }
        #endregion constructor

        #region variables and properties
        /// <summary>
        /// Default captions, replaced by ReadControlTexts when the file has a line whose key equals
        /// the field name.
        /// </summary>
        private string flabelcheckBox1Text = "Perimeter";
        private string flabelcheckBox2Text = "Area";
        private string flabelText = "Label";
        private string fColorbuOKText = "OK";
        private string fColorbuCancelText = "Cancel";
        /// <summary>
        /// AssignControlTexts does not show this; Start uses it as the first combo box entry, which
        /// stands for no field.
        /// </summary>
        private string Form1radioButton01Text = "none";
        private string flabelcheckBox3Text = "Transparent";
        #endregion

        #region private method



        #endregion

        #region method
        #region AssignControlTexts
        /// <summary>
        /// Only copies the current field values, so it must follow ReadControlTexts.
        /// </summary>
        private void AssignControlTexts()
        {
            this.checkBox1.Text = flabelcheckBox1Text;
            this.checkBox2.Text = flabelcheckBox2Text;
            this.checkBox3.Text = flabelcheckBox3Text;
            this.buOK.Text = fColorbuOKText;
            this.buCancel.Text = fColorbuCancelText;
            this.Text = flabelText;
        }

        #endregion AssignControlTexts

        #region ReadControlTexts
        /// <summary>
        /// A missing file keeps every default. Each line is split on '=' and blank pieces are
        /// skipped, so the first non-blank piece is the key and the second is the value. Later
        /// pieces are dropped, and a line with no second piece, such as "flabelText", sets nothing.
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
                    string key = "";
                    string value = "";
                    line = read.Trim();
                    string[] parts = line.Split('=');
                    int i;
                    i = 0;
                    foreach (string part in parts)
                    {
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
                                    // Drops the quotes around the value, which fits key = "text":
                                    // " \"Area\"" gives "Area".
                                    value = value.Trim('"');
                                    if (key == "flabelcheckBox1Text"){flabelcheckBox1Text = value;}
                                    else if (key == "flabelcheckBox2Text") { flabelcheckBox2Text = value; }
                                    else if (key == "fColorbuOKText") { fColorbuOKText = value; }
                                    else if (key == "fColorbuCancelText") { fColorbuCancelText = value; }
                                    else if (key == "flabelText") { flabelText = value; }
                                    else if (key == "Form1radioButton01Text") { Form1radioButton01Text = value; }
                                    else if (key == "flabelcheckBox3Text") { flabelcheckBox3Text = value; }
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
        public System.Windows.Forms.CheckBox checkBox1;
        private System.Windows.Forms.Button buOK;
        private System.Windows.Forms.Button buCancel;
        public System.Windows.Forms.CheckBox checkBox2;
        public System.Windows.Forms.CheckBox checkBox3;
        public System.Windows.Forms.ComboBox comboBox1;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        #endregion

        /// <summary>
        /// Lays out the controls at fixed positions in a 240 by 294 client area; the combo box
        /// starts empty and is filled only by Start.
        /// </summary>
        private void InitializeComponent()
        {
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.checkBox2 = new System.Windows.Forms.CheckBox();
            this.buOK = new System.Windows.Forms.Button();
            this.buCancel = new System.Windows.Forms.Button();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.checkBox3 = new System.Windows.Forms.CheckBox();
            // 
            // checkBox1
            // 
            this.checkBox1.Location = new System.Drawing.Point(16, 16);
            this.checkBox1.Size = new System.Drawing.Size(200, 20);
            this.checkBox1.Text = "Perimeter";
            this.checkBox1.CheckStateChanged += new System.EventHandler(this.checkBox1_CheckStateChanged);
            // 
            // checkBox2
            // 
            this.checkBox2.Location = new System.Drawing.Point(16, 56);
            this.checkBox2.Size = new System.Drawing.Size(200, 20);
            this.checkBox2.Text = "Area";
            this.checkBox2.CheckStateChanged += new System.EventHandler(this.checkBox2_CheckStateChanged);
            // 
            // buOK
            // 
            this.buOK.Location = new System.Drawing.Point(33, 172);
            this.buOK.Size = new System.Drawing.Size(60, 32);
            this.buOK.Text = "OK";
            this.buOK.Click += new System.EventHandler(this.buOK_Click);
            // 
            // buCancel
            // 
            this.buCancel.Location = new System.Drawing.Point(133, 172);
            this.buCancel.Size = new System.Drawing.Size(60, 32);
            this.buCancel.Text = "Cancel";
            this.buCancel.Click += new System.EventHandler(this.buCancel_Click);
            // 
            // comboBox1
            // 
            this.comboBox1.Location = new System.Drawing.Point(16, 94);
            this.comboBox1.Size = new System.Drawing.Size(200, 22);
            // 
            // checkBox3
            // 
            this.checkBox3.Location = new System.Drawing.Point(16, 136);
            this.checkBox3.Size = new System.Drawing.Size(100, 20);
            this.checkBox3.Text = "Transparent";
            // 
            // fLabel
            // 
            this.ClientSize = new System.Drawing.Size(240, 294);
            this.Controls.Add(this.checkBox3);
            this.Controls.Add(this.comboBox1);
            this.Controls.Add(this.buCancel);
            this.Controls.Add(this.buOK);
            this.Controls.Add(this.checkBox2);
            this.Controls.Add(this.checkBox1);
            this.Text = "Label";

        }

        /// <summary>
        /// Checking area clears perimeter. Clearing it raises checkBox1's handler, which does
        /// nothing because checkBox1 is then unchecked, so the two handlers never loop; both boxes
        /// may still be unchecked together.
        /// </summary>
        private void checkBox2_CheckStateChanged(object sender, EventArgs e)
        {
            if (checkBox2.Checked)
            {
                checkBox1.Checked = false;
            }
        }

        private void checkBox1_CheckStateChanged(object sender, EventArgs e)
        {
            if (checkBox1.Checked)
            {
                checkBox2.Checked = false;
            }
        }

        private void buOK_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
        }

        private void buCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Must be called before the form is shown, because the combo box has no items until then.
        /// </summary>
        public void Start(string FileName, ShapeCollection.ShapeFileF ShapeFile)
        {
            ReadControlTexts(FileName);
            AssignControlTexts();
            // Filled after ReadControlTexts so the first entry uses the loaded caption; index 0 is
            // always that entry, which moves PolDBFDefColl item i to combo index i + 1.
            comboBox1.Items.Clear();
            comboBox1.Items.Add(Form1radioButton01Text);
            if (ShapeFile.PolDBFDefColl.Count > 0)
            {
                for (int i = 0; i < ShapeFile.PolDBFDefColl.Count; i++)
                {
                    comboBox1.Items.Add(ShapeFile.PolDBFDefColl[i].Jmeno);
                }
            }
            else
                comboBox1.Visible = false;
            // With no names the combo is hidden but still holds the one entry, so selecting index
            // 0 is valid either way.
            comboBox1.SelectedIndex = 0;
            // labelIdx 1 checks the perimeter box, 2 the area box, and above 2 picks a name:
            // labelIdx 3 selects combo index 1, the first PolDBFDefColl entry. Any other value
            // leaves "none" selected.
            if (ShapeFile.labelIdx == 1)
            {
                checkBox1.Checked = true;
            }
            else if (ShapeFile.labelIdx == 2)
            {
                checkBox2.Checked = true;
            }
            else if (ShapeFile.labelIdx > 2)
            {
                comboBox1.SelectedIndex = ShapeFile.labelIdx - 2;
            }
            checkBox3.Checked = ShapeFile.LabelTransparent;
        }
    }
}
