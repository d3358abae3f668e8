/*
 * Edits the Category value in the shared import settings. The constructor fills the box from
 * ImportSettings.Read, and only the OK button writes it back, so Cancel or closing the window
 * leaves the stored value unchanged.
 */
using System;
using System.Windows.Forms;

namespace CaptureCommon
{
    /// <summary>
    /// Asks for the image category that the import files the pictures under. OK writes it as
    /// Category into the part's Settings.ini section; an empty name makes the import use "Photos".
    /// </summary>
    public class Category : Form
    {
        private Label labelCategory;
        private TextBox textBoxCategory;
        private Button buttonOK;
        private Button buttonCancel;

        public Category()
        {
            InitializeComponent();
            textBoxCategory.Text = ImportSettings.Read("Category");
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            ImportSettings.Write("Category", textBoxCategory.Text);
        }

        private void InitializeComponent()
        {
            this.labelCategory = new System.Windows.Forms.Label();
            this.textBoxCategory = new System.Windows.Forms.TextBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelCategory
            // 
            this.labelCategory.AutoSize = true;
            this.labelCategory.Location = new System.Drawing.Point(12, 12);
            this.labelCategory.Name = "labelCategory";
            this.labelCategory.Text = "Image category:";
            // 
            // textBoxCategory
            // 
            this.textBoxCategory.Location = new System.Drawing.Point(12, 30);
            this.textBoxCategory.Name = "textBoxCategory";
            this.textBoxCategory.Size = new System.Drawing.Size(276, 20);
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(132, 62);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.Text = "OK";
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(213, 62);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.Text = "Cancel";
            // 
            // Category
            // 
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(300, 97);
            this.Controls.Add(this.labelCategory);
            this.Controls.Add(this.textBoxCategory);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Category";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Image Category";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
