/*
 * Raises LeftMouseClickOccured on every left-button-up message the panel receives, then passes the
 * message on for normal handling.
 */
using System;
using System.Windows.Forms;

namespace PelvaBex
{
    class MyPanel : Panel
    {
        /// <summary>
        /// The empty default handler lets WndProc raise the event without a null check.
        /// </summary>
        public event EventHandler LeftMouseClickOccured = (a, b) => { };


        private const int WM_LBUTTONUP = 0x0202;

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_LBUTTONUP)
            {
                LeftMouseClickOccured(this, EventArgs.Empty);
            }
            base.WndProc(ref m);
        }
    }
}
