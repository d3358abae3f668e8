/*
 * Event data carrying the exception that a camera error event reports.
 */
using System;

namespace Dental.Acquisition.Camera
{
    public class CameraErrorEventArgs : EventArgs
    {
        public Exception Exception { get; }

        public CameraErrorEventArgs(Exception exception)
        {
            Exception = exception;
        }
    }
}
