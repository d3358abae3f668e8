using System;
using System.Threading;
using System.Windows.Forms;

namespace CaptureCommon
{
    /// <summary>
    /// Shows that images are being received. UpdateProgress may be called from any thread.
    /// </summary>
    public class ProgressDialog : Form
    {
        private ProgressBar progressBar;
        private Label labelMessage;

        public ProgressDialog()
        {
            InitializeComponent();
            Load += (sender, e) => { if (ended) BeginInvoke(new Action(Close)); };
        }

        private volatile bool ended;

        /// <summary>
        /// Shows the dialog until the calling thread, which the callers start for it, is ended
        /// (they abort it when the transfer is done): the window then goes with that thread, as
        /// Windows destroys the windows of a thread that ends. The window runs on a thread of its
        /// own that the caller's thread waits for, so that the abort lands in that wait and never
        /// inside the window's drawing (Mono's windows of all threads share one X connection).
        /// </summary>
        public new DialogResult ShowDialog()
        {
            var window = new Thread(() => { if (!ended) Application.Run(this); }) { IsBackground = true };
            window.SetApartmentState(ApartmentState.STA);
            window.Start();
            try
            {
                window.Join();
            }
            catch (ThreadAbortException)
            {
                // Without a window yet, Load closes it as soon as it has one.
                ended = true;
                if (IsHandleCreated)
                {
                    BeginInvoke(new Action(Close));
                }
            }
            return DialogResult;
        }

        public void UpdateProgress(int progress)
        {
            if (IsDisposed)
            {
                return;
            }
            if (InvokeRequired)
            {
                BeginInvoke(new Action<int>(UpdateProgress), progress);
                return;
            }
            progressBar.Value = progress;
        }

        private void InitializeComponent()
        {
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.labelMessage = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // labelMessage
            // 
            this.labelMessage.AutoSize = true;
            this.labelMessage.Location = new System.Drawing.Point(12, 12);
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.Text = "Transferring images, please wait...";
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(12, 36);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(360, 23);
            this.progressBar.Maximum = 100;
            // 
            // ProgressDialog
            // 
            this.ClientSize = new System.Drawing.Size(384, 72);
            this.Controls.Add(this.labelMessage);
            this.Controls.Add(this.progressBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProgressDialog";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Progress";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
