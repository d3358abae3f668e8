using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;

namespace CaptureCommon
{
    public delegate void ThumbnailImageEventHandler(object sender, ThumbnailImageEventArgs e);

    /// <summary>
    /// Carries the new thumbnail size (width and height in pixels) of the size trackbar.
    /// </summary>
    public class ThumbnailImageEventArgs : EventArgs
    {
        public int Size { get; private set; }
        public ThumbnailImageEventArgs(int size)
        {
            this.Size = size;
        }
    }

    /// <summary>
    /// Carries the part of the picture that the user selected with the mouse.
    /// </summary>
    public class PreviewImageChangedArgs : EventArgs
    {
        public Image PreviewImage { get; private set; }
        public PreviewImageChangedArgs(Image img)
        {
            this.PreviewImage = img;
        }
    }

    /// <summary>
    /// Shows one picture. As a thumbnail it shows the picture scaled with its file name below and
    /// a frame when it is active. As the full-size viewer it fits the picture into the control and
    /// lets the user drag a rectangle over it: the selected part becomes the shown picture and is
    /// raised in PreviewImageChanged.
    /// </summary>
    public class ImageViewer : UserControl
    {
        public event EventHandler<PreviewImageChangedArgs> PreviewImageChanged;

        private Image image;
        private bool isActive;
        private bool isThumbnail;
        private Point selectionStart;
        private Rectangle selection = Rectangle.Empty;
        private bool selecting;

        public ImageViewer()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            BackColor = SystemColors.Window;
        }

        public string ImageLocation { get; set; }

        public Image Image
        {
            get { return image; }
            set
            {
                image = value;
                selection = Rectangle.Empty;
                Invalidate();
            }
        }

        public bool IsActive
        {
            get { return isActive; }
            set
            {
                isActive = value;
                Invalidate();
            }
        }

        public bool IsThumbnail
        {
            get { return isThumbnail; }
            set
            {
                isThumbnail = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Reads the picture into a copy no larger than width x height, so the file stays free to be
        /// rewritten or deleted.
        /// </summary>
        public void LoadImage(string path, int width, int height)
        {
            using (Bitmap bmp = new Bitmap(new MemoryStream(File.ReadAllBytes(path))))
            {
                Size size = bmp.Width <= width && bmp.Height <= height
                    ? bmp.Size : FitRectangle(bmp.Size, new Rectangle(0, 0, width, height)).Size;
                Bitmap thumb = new Bitmap(Math.Max(size.Width, 1), Math.Max(size.Height, 1));
                using (Graphics g = Graphics.FromImage(thumb))
                {
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.DrawImage(bmp, 0, 0, thumb.Width, thumb.Height);
                }
                Image = thumb;
            }
            ImageLocation = path;
        }

        public void ImageSizeChanged(object sender, ThumbnailImageEventArgs e)
        {
            Width = e.Size;
            Height = e.Size;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            if (isThumbnail)
            {
                if (isActive)
                {
                    g.FillRectangle(SystemBrushes.Highlight, ClientRectangle);
                }
                int textHeight = Font.Height + 4;
                Rectangle area = new Rectangle(4, 4, Width - 8, Height - 8 - textHeight);
                if (image != null && area.Width > 0 && area.Height > 0)
                {
                    g.DrawImage(image, FitRectangle(image.Size, area));
                }
                TextRenderer.DrawText(g, Path.GetFileName(ImageLocation),
                    Font, new Rectangle(0, Height - textHeight, Width, textHeight),
                    isActive ? SystemColors.HighlightText : ForeColor,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            }
            else if (image != null)
            {
                g.DrawImage(image, FitRectangle(image.Size, ClientRectangle));
                if (selecting)
                {
                    using (Pen pen = new Pen(Color.Red, 1) { DashStyle = DashStyle.Dash })
                    {
                        g.DrawRectangle(pen, selection);
                    }
                }
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (!isThumbnail && image != null && e.Button == MouseButtons.Left)
            {
                selecting = true;
                selectionStart = e.Location;
                selection = new Rectangle(e.Location, Size.Empty);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (selecting)
            {
                selection = Rectangle.FromLTRB(Math.Min(selectionStart.X, e.X), Math.Min(selectionStart.Y, e.Y),
                                               Math.Max(selectionStart.X, e.X), Math.Max(selectionStart.Y, e.Y));
                Invalidate();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (!selecting)
                return;
            selecting = false;
            Invalidate();

            // The selection is taken from screen to picture pixels; a click or a drag shorter
            // than the system drag size selects nothing.
            Rectangle shown = FitRectangle(image.Size, ClientRectangle);
            Rectangle visible = Rectangle.Intersect(selection, shown);
            if (visible.Width <= SystemInformation.DragSize.Width || visible.Height <= SystemInformation.DragSize.Height)
                return;
            double scale = (double)image.Width / shown.Width;
            Rectangle crop = Rectangle.Intersect(new Rectangle(
                (int)((visible.X - shown.X) * scale), (int)((visible.Y - shown.Y) * scale),
                (int)(visible.Width * scale), (int)(visible.Height * scale)),
                new Rectangle(Point.Empty, image.Size));
            if (crop.Width < 1 || crop.Height < 1)
                return;

            Bitmap cropped = new Bitmap(crop.Width, crop.Height);
            using (Graphics g = Graphics.FromImage(cropped))
            {
                g.DrawImage(image, new Rectangle(0, 0, crop.Width, crop.Height), crop, GraphicsUnit.Pixel);
            }
            Image = cropped;
            PreviewImageChanged?.Invoke(this, new PreviewImageChangedArgs(cropped));
        }

        /// <summary>
        /// The largest rectangle of the picture's proportions that fits centred in area.
        /// </summary>
        private static Rectangle FitRectangle(Size picture, Rectangle area)
        {
            double scale = Math.Min((double)area.Width / picture.Width, (double)area.Height / picture.Height);
            int width = (int)(picture.Width * scale);
            int height = (int)(picture.Height * scale);
            return new Rectangle(area.X + (area.Width - width) / 2, area.Y + (area.Height - height) / 2, width, height);
        }
    }
}
