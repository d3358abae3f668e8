/*
 * Two event-data types, one carrying a camera power status and the other a play/pause status. Each
 * sets its value once in the constructor and exposes it read-only.
 */
using System;

namespace Dental.Acquisition.Camera
{
    public class CameraPowerEventArgs : EventArgs
    {
        public CameraPowerStatus Status { get; }

        public CameraPowerEventArgs(CameraPowerStatus powerStatus)
        {
            Status = powerStatus;
        }
    }

    public class CameraStatusEventArgs : EventArgs
    {
        public CameraPlayPauseStatus Status { get; }

        public CameraStatusEventArgs(CameraPlayPauseStatus status)
        {
            Status = status;
        }
    }
}
