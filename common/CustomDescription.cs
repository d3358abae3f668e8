/*
 * Shows the picture and edits the ImageDescription value. Only the OK button, or Enter through
 * AcceptButton, writes the text, so Cancel or closing the window stores nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CaptureCommon
{
    /// <summary>
    /// Shows one picture before it is imported and asks for its description. OK writes the text as
    /// ImageDescription into the part's Settings.ini section, where the import reads it back; the
    /// import takes the tooth numbers from a text such as "Tooth: 3, 14".
    /// </summary>
    public class CustomDescription : Form
    {
        private PictureBox pictureBox;
        private Label labelDescription;
        private TextBox textBoxDescription;
        private Button buttonOK;
        private Button buttonCancel;

        public CustomDescription(string imagePath)
        {
            InitializeComponent();
            // The picture is copied into a new Bitmap and the one read from the file is disposed,
            // so the dialog does not keep the image file open.
            using (Bitmap bmp = new Bitmap(imagePath))
            {
                pictureBox.Image = new Bitmap(bmp);
            }
            Text = "Description of " + System.IO.Path.GetFileName(imagePath);
        }

        private void CustomDescription_Shown(object sender, EventArgs e)
        {
            // The caret goes after the "Tooth: " label, so typing adds the numbers to it.
            textBoxDescription.Select(textBoxDescription.TextLength, 0);
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // The whole box is stored with its "Tooth: " prefix, so leaving the box untouched
            // saves "Tooth: " alone.
            ImportSettings.Write("ImageDescription", textBoxDescription.Text);
        }

        private void InitializeComponent()
        {
            this.pictureBox = new System.Windows.Forms.PictureBox();
            this.labelDescription = new System.Windows.Forms.Label();
            this.textBoxDescription = new System.Windows.Forms.TextBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // pictureBox
            // 
            this.pictureBox.Location = new System.Drawing.Point(12, 12);
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.Size = new System.Drawing.Size(376, 260);
            this.pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            // 
            // labelDescription
            // 
            this.labelDescription.AutoSize = true;
            this.labelDescription.Location = new System.Drawing.Point(12, 282);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Text = "Description:";
            // 
            // textBoxDescription
            // 
            this.textBoxDescription.Location = new System.Drawing.Point(12, 300);
            this.textBoxDescription.Name = "textBoxDescription";
            this.textBoxDescription.Size = new System.Drawing.Size(376, 20);
            this.textBoxDescription.Text = "Tooth: ";
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(232, 332);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.Text = "OK";
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(313, 332);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.Text = "Cancel";
            // 
            // CustomDescription
            // 
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(400, 367);
            this.Controls.Add(this.pictureBox);
            this.Controls.Add(this.labelDescription);
            this.Controls.Add(this.textBoxDescription);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CustomDescription";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Shown += new System.EventHandler(this.CustomDescription_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
