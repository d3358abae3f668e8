/*
 * Event data carrying the CameraAction that a button event reports.
 */
using System;

namespace Dental.Acquisition.Camera
{
    public class ButtonActionEventArgs : EventArgs
    {
        public CameraAction Action { get; }

        public ButtonActionEventArgs(CameraAction action)
        {
            Action = action;
        }
    }
}
