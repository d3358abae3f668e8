// Stand-in for the Canon EDSDK wrapper (EOSDigital.API; not served) and for the camera on USB.
// The camera is a folder named by the environment variable STANDIN_CANON_FOLDER: while that
// folder exists the API has one camera (named after the folder), and a JPEG newly put into it is
// a photo taken. The API looks every half second, on its own thread as the SDK's events come:
// when the folder appears (or is there when the API is created) it raises CameraAdded; when it
// goes away the camera raises StateChanged(Shutdown). With the session open and SaveTo set to
// Host, each new photo raises DownloadReady, and DownloadFile copies it into the folder given,
// under its own name, reporting ProgressChanged. JPEGs already in the folder when the session
// opens are on the card and are not sent. Errors on that thread go to ErrorHandler.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using EOSDigital.SDK;

namespace EOSDigital.API
{
    public delegate void CameraAddedHandler(CanonAPI sender);
    public delegate void ProgressHandler(object sender, int progress);
    public delegate void StateChangeHandler(Camera sender, StateEventID eventID, int parameter);
    public delegate void DownloadHandler(Camera sender, DownloadInfo Info);
    public delegate void SDKExceptionHandler(object sender, ErrorCode ex);
    public delegate void GeneralExceptionHandler(object sender, Exception ex);

    public static class ErrorHandler
    {
        public static event GeneralExceptionHandler SevereErrorHappened;
        public static event SDKExceptionHandler NonSevereErrorHappened;

        internal static void Report(object sender, Exception ex)
        {
            if (ex is IOException)
            {
                NonSevereErrorHappened?.Invoke(sender, ErrorCode.FILE_IO_ERROR);
            }
            else
            {
                SevereErrorHappened?.Invoke(sender, ex);
            }
        }
    }

    public class CanonAPI : IDisposable
    {
        private readonly string folder = Environment.GetEnvironmentVariable("STANDIN_CANON_FOLDER");
        private readonly Thread watcher;
        private volatile bool disposed;
        private Camera camera;

        public event CameraAddedHandler CameraAdded;

        public CanonAPI()
        {
            watcher = new Thread(Watch) { IsBackground = true };
            watcher.Start();
        }

        public List<Camera> GetCameraList()
        {
            Camera current = camera;
            return current == null ? new List<Camera>() : new List<Camera> { current };
        }

        private void Watch()
        {
            while (!disposed)
            {
                // The first look comes after the caller has had time to subscribe CameraAdded.
                Thread.Sleep(500);
                try
                {
                    bool present = !string.IsNullOrEmpty(folder) && Directory.Exists(folder);
                    if (present && camera == null)
                    {
                        camera = new Camera(Path.GetFullPath(folder));
                        CameraAdded?.Invoke(this);
                    }
                    else if (!present && camera != null)
                    {
                        Camera gone = camera;
                        camera = null;
                        gone.ShutDown();
                    }
                    camera?.LookForPhotos();
                }
                catch (Exception ex)
                {
                    ErrorHandler.Report(this, ex);
                }
            }
        }

        public void Dispose()
        {
            disposed = true;
            camera?.Dispose();
        }
    }

    public class Camera : IDisposable
    {
        private readonly string folder;
        private readonly Dictionary<PropertyID, int> settings = new Dictionary<PropertyID, int> { { PropertyID.SaveTo, (int)SaveTo.Camera } };
        private HashSet<string> onCard = new HashSet<string>();

        public event ProgressHandler ProgressChanged;
        public event StateChangeHandler StateChanged;
        public event DownloadHandler DownloadReady;

        internal Camera(string folder)
        {
            this.folder = folder;
            DeviceName = Path.GetFileName(folder);
        }

        public string DeviceName { get; }
        public string ID => folder;
        public bool SessionOpen { get; private set; }

        public void OpenSession()
        {
            onCard = new HashSet<string>(Photos());
            SessionOpen = true;
        }

        public void CloseSession()
        {
            SessionOpen = false;
        }

        public void SetSetting(PropertyID propID, object value, int inParam = 0)
        {
            settings[propID] = Convert.ToInt32(value);
        }

        public void SetCapacity(int bytesPerSector, int numberOfFreeClusters)
        {
        }

        /// <summary>The values this camera offers for a property.</summary>
        public CameraValue[] GetSettingsList(PropertyID propId)
        {
            string[] values;
            switch (propId)
            {
                case PropertyID.Av: values = new[] { "4.0", "5.6", "8.0" }; break;
                case PropertyID.Tv: values = new[] { "1/60", "1/125", "1/250" }; break;
                case PropertyID.ISO: values = new[] { "ISO 100", "ISO 200", "ISO 400" }; break;
                default: values = new string[0]; break;
            }
            return values.Select((text, index) => new CameraValue(text, index)).ToArray();
        }

        public void DownloadFile(DownloadInfo Info, string directory)
        {
            byte[] data = File.ReadAllBytes(Info.Source);
            using (var target = File.Create(Path.Combine(directory, Info.FileName)))
            {
                const int chunk = 64 * 1024;
                for (int done = 0; done < data.Length; done += chunk)
                {
                    target.Write(data, done, Math.Min(chunk, data.Length - done));
                    ProgressChanged?.Invoke(this, (int)((done + Math.Min(chunk, data.Length - done)) * 100L / data.Length));
                }
            }
        }

        /// <summary>A JPEG that is new in the folder (and not being written) is a photo taken; it is
        /// sent to the host when the session is open and SaveTo is Host, else it stays on the card.</summary>
        internal void LookForPhotos()
        {
            DateTime settled = DateTime.UtcNow.AddMilliseconds(-500);
            foreach (string path in Photos().Where(p => !onCard.Contains(p) && File.GetLastWriteTimeUtc(p) < settled).ToList())
            {
                onCard.Add(path);
                if (SessionOpen && (settings[PropertyID.SaveTo] & (int)SaveTo.Host) != 0)
                {
                    DownloadReady?.Invoke(this, new DownloadInfo(path));
                }
            }
        }

        private IEnumerable<string> Photos()
        {
            return Directory.GetFiles(folder).Where(p => p.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || p.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase));
        }

        internal void ShutDown()
        {
            StateChanged?.Invoke(this, StateEventID.Shutdown, 0);
        }

        public void Dispose()
        {
            CloseSession();
        }
    }

    public class DownloadInfo
    {
        internal DownloadInfo(string source)
        {
            Source = source;
        }

        internal string Source { get; }
        public string FileName => Path.GetFileName(Source);
    }

    public class CameraValue
    {
        public CameraValue(string stringValue, int intValue)
        {
            StringValue = stringValue;
            IntValue = intValue;
        }

        public string StringValue { get; }
        public int IntValue { get; }
    }
}
