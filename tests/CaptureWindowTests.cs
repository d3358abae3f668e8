using System;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DirectShowLib;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The tests of the capture programs PelvaBex (006) and FastSnapshot (007): their window opened
    /// as Program.Main opens it, on the stand-in cameras "Intraoral Camera" (640x480, red corner)
    /// and "Other Camera" (800x600, orange corner), and driven as a user does.
    /// </summary>
    public abstract class CaptureWindowTests<TForm> : IDisposable where TForm : Form, new()
    {
        protected readonly string dir = Support.NewFolder();
        protected readonly string pf, data;
        protected TForm form;

        /// <summary>A run's folders and the program's settings as new, the first camera saved.</summary>
        protected CaptureWindowTests(ApplicationSettingsBase settings)
        {
            pf = Path.Combine(dir, "pf");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(dir, "data"));
            Environment.SetEnvironmentVariable("ProgramFiles(x86)", pf);
            Environment.SetEnvironmentVariable("STANDIN_CANON_FOLDER", Path.Combine(dir, "canon"));
            Environment.SetEnvironmentVariable("CANON_CCAPI_DISCOVERY", null);
            Cameras("Intraoral Camera", "Other Camera");
            settings.Reset();
            settings["CameraSelection"] = "Intraoral Camera";
            data = Ui.Run(() => Application.LocalUserAppDataPath);
        }

        public void Dispose()
        {
            if (form != null && !Ui.Run(() => form.IsDisposed))
            {
                try
                {
                    Close();
                }
                finally
                {
                    Ui.Run(() => form.Dispose());
                }
            }
            if (form != null) Ui.Release(form);
        }

        protected void Cameras(params string[] names) => Environment.SetEnvironmentVariable("STANDIN_VIDEO_DEVICES", string.Join(";", names.Select(name =>
            name + "=" + Pictures.Make(Path.Combine(dir, name + ".png"), name == "Other Camera" ? 800 : 640, name == "Other Camera" ? 600 : 480, name == "Other Camera" ? Color.Orange : Color.Red))));

        protected TForm Open() => form = Ui.Run(() => { var f = new TForm(); f.Show(); return f; });

        protected void Close()
        {
            Ui.Run(() => form.Close());
            Assert.True(Ui.WaitFor(() => form.IsDisposed), "the window did not close");
            Ui.Release(form);
        }

        protected T Field<T>(string name) => Ui.Field<T>(form, name);

        protected void Click(string control) => Ui.Run(() => Field<Control>(control).GetType().GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Field<Control>(control), new object[] { EventArgs.Empty }));

        protected void PressC() => Ui.Run(() => { var m = Message.Create(form.Handle, 0x0100, (IntPtr)Keys.C, IntPtr.Zero); form.PreProcessMessage(ref m); });

        /// <summary>What the camera's own button does, once the window waits for it: one frame out
        /// of its Still pin.</summary>
        protected void PressCameraButton()
        {
            Assert.True(Ui.WaitFor(() => Field<bool>("m_WantOne")), "the window does not wait for the camera's button");
            Ui.Run(() => Field<IAMVideoControl>("m_VidControl").SetMode(DsFindPin.ByCategory(Field<IBaseFilter>("capFilter"), PinCategory.Still, 0), VideoControlFlags.Trigger));
        }

        /// <summary>A property of a thumbnail viewer (the shared ImageViewer, linked into several parts).</summary>
        protected static object Property(object viewer, string name) => viewer.GetType().GetProperty(name).GetValue(viewer);

        protected Control[] Viewers() => Ui.Run(() => Field<FlowLayoutPanel>("flowLayoutPanelMain").Controls.Cast<Control>().ToArray());

        protected string[] Thumbnails() => Ui.Run(() => Viewers().Select(v => Path.GetFileName((string)Property(v, "ImageLocation"))).ToArray());

        protected FilterState GraphState() => Ui.Run(() => { ((IMediaControl)Field<IGraphBuilder>("graphBuilder")).GetState(0, out FilterState state); return state; });

        protected string Data(string name) => Path.Combine(data, name);

        /// <summary>The live picture as panel1 shows it.</summary>
        protected Color PanelTopLeft() => Ui.Run(() =>
        {
            var panel = Field<Control>("panel1");
            using (var shot = new Bitmap(panel.Width, panel.Height))
            {
                panel.DrawToBitmap(shot, new Rectangle(Point.Empty, panel.Size));
                return shot.GetPixel(panel.Width / 4, panel.Height / 4);
            }
        });

        /// <summary>Starts the Canon Wi-Fi camera stand-in on the pictures of card, once it
        /// listens, and points the window's camera search at it.</summary>
        protected static Process StartCanonWifiCamera(string card)
        {
            var info = new ProcessStartInfo("mono", "\"" + Path.GetFullPath(Path.Combine(Support.Bin, "../../../stubs/CanonWifiCamera/bin/Debug/CanonWifiCamera.exe")) + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
            int port = Support.FreePort(), ssdpPort = Support.FreePort();
            info.EnvironmentVariables["STANDIN_CCAPI_FOLDER"] = card;
            info.EnvironmentVariables["STANDIN_CCAPI_PORT"] = port.ToString();
            info.EnvironmentVariables["STANDIN_CCAPI_SSDP_PORT"] = ssdpPort.ToString();
            var camera = Process.Start(info);
            camera.StandardOutput.ReadLine();
            Environment.SetEnvironmentVariable("CANON_CCAPI_DISCOVERY", "127.0.0.1:" + ssdpPort);
            return camera;
        }
    }
}
