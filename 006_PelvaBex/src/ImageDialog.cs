/*
 * Shows one image file in a docked ImageViewer and, when the form closes, raises CropImageChanged
 * with the last preview image the viewer reported, the viewer and the file path. SetImage loads
 * the file on a background thread. The constructor wires the viewer's PreviewImageChanged handler,
 * which is the only thing that fills CropImage.
 */
using System.Drawing;
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;




namespace PelvaBex
{
    public class CropImageChangedArgs : EventArgs
    {
        public Image CropImage { get; private set; }
        public ImageViewer activeImageViewer { get; private set; }
        public string fileName { get; private set; }
        public CropImageChangedArgs(
           Image img, ImageViewer imageViewerActive, string file)
        {
            this.CropImage = img;
            this.activeImageViewer = imageViewerActive;
            this.fileName = file;
        }
    }

    public class ImageDialog : Form
    {
        public event EventHandler<CropImageChangedArgs> CropImageChanged;

        /// <summary>
        /// A later PreviewImageChanged replaces an earlier one, so only the final preview is passed
        /// on at closing.
        /// </summary>
        private Image CropImage = null;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelMain;

        /// <summary>
        /// Set by SetImage or DeleteImage and sent in CropImageChangedArgs so the receiver knows
        /// which file the image came from.
        /// </summary>
        private string file;

        private System.ComponentModel.IContainer components = null;
        private ImageViewer imageViewerFull;

        public ImageDialog()
            : base()
        {
            InitializeComponent();

            CropImage = null;
            this.imageViewerFull.PreviewImageChanged +=
                                          ImageViewer_PreviewImageChanged;

        }
        public void SetImage(string filename)
        {
            file = filename;
            new Thread(new ParameterizedThreadStart(SetImageIntern))
            {
                IsBackground = true
            }.Start(filename);
        }
        public void DeleteImage(string filename)
        {
            file = filename;
            Thread t = new Thread(new ParameterizedThreadStart(RemoveImageIntern));
            t.IsBackground = false;
            // The viewer keeps showing its image after this, because SetImageIntern displays a
            // copy rather than the file itself.
            File.Delete(filename);

        }

        /// <summary>
        /// Runs on SetImage's thread, and the path arrives boxed as object, hence ToString.
        /// </summary>
        private void SetImageIntern(object filename)
        {
            Image image;
            // A Bitmap built from a path keeps the file open, so the image is copied and this one
            // disposed to release the file while the copy is shown.
            using (Bitmap bmp = new Bitmap(filename.ToString()))
            {
                image = new Bitmap(bmp);
            }
            imageViewerFull.Image = image;
            imageViewerFull.ImageLocation = filename.ToString();

            imageViewerFull.Invalidate();
        }

        private void RemoveImageIntern(object filename)
        {
            imageViewerFull.Invalidate();
        }

        /// <summary>
        /// The viewer is docked to fill the form, so it repaints whenever the form's size changes.
        /// </summary>
        private void ImageDialog_Resize(object sender, EventArgs e)
        {
            imageViewerFull.Invalidate();
        }

        private void ImageDialog_Closing(object sender, FormClosingEventArgs e)
        {
            if (CropImage != null) // If you haven't cropped, it's null
            {
                // Bubble the event up to the main Form
                CropImageChanged?.Invoke(this, new CropImageChangedArgs(
                  CropImage, imageViewerFull, file));

                GC.Collect();
            }
        }

        private void ImageViewer_PreviewImageChanged(
                             object sender, PreviewImageChangedArgs e)
        {
            CropImage = e.PreviewImage;
        }

        /// <summary>
        /// Returns the decoder whose FormatID equals the format's Guid, for example the PNG decoder
        /// for ImageFormat.Png, or null when no decoder matches.
        /// </summary>
        private static System.Drawing.Imaging.ImageCodecInfo GetEncoder(System.Drawing.Imaging.ImageFormat format)
        {
            System.Drawing.Imaging.ImageCodecInfo[] codecs = System.Drawing.Imaging.ImageCodecInfo.GetImageDecoders();

            foreach (System.Drawing.Imaging.ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }

            }
            return null;

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the viewer before the constructor subscribes to its event, and hooks Resize and
        /// FormClosing.
        /// </summary>
        private void InitializeComponent()
        {
            this.imageViewerFull = new ImageViewer();
            this.SuspendLayout();
            // 
            // imageViewerFull
            // 
            this.imageViewerFull.AutoValidate = System.Windows.Forms.AutoValidate.EnableAllowFocusChange;
            this.imageViewerFull.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.imageViewerFull.Dock = System.Windows.Forms.DockStyle.Fill;
            this.imageViewerFull.Image = null;
            this.imageViewerFull.ImageLocation = null;
            this.imageViewerFull.IsActive = false;
            this.imageViewerFull.IsThumbnail = false;
            this.imageViewerFull.Location = new System.Drawing.Point(0, 0);
            this.imageViewerFull.Name = "imageViewerFull";
            this.imageViewerFull.Size = new System.Drawing.Size(800, 600);
            this.imageViewerFull.TabIndex = 0;
            // 
            // ImageDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(800, 600);
            this.Controls.Add(this.imageViewerFull);
            this.Name = "ImageDialog";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Image Viewer";
            this.Resize += new System.EventHandler(this.ImageDialog_Resize);
            this.ResumeLayout(false);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ImageDialog_Closing);
        }

    }
}
