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
        }

        /// <summary>
        /// Shows the dialog until the calling thread, which the callers start for it, is ended
        /// (they abort it when the transfer is done) or the dialog is closed. The window runs on
        /// the thread of the program's main window, so that no second message loop takes that
        /// thread's X events (Mono's windows of all threads share one X connection).
        /// </summary>
        public new DialogResult ShowDialog()
        {
            var owner = Application.OpenForms[0];
            var closed = new ManualResetEvent(false);
            FormClosed += (sender, e) => closed.Set();
            try
            {
                owner.BeginInvoke(new Action(() => Show(owner)));
                closed.WaitOne();
            }
            catch (ThreadAbortException)
            {
                // Queued after Show, so the window is closed once it is there.
                owner.BeginInvoke(new Action(Close));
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
