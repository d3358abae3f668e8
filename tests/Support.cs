using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.WebSockets;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Runs the built programs the way their users do, in a folder made for the test.</summary>
    static class Support
    {
        public static string Bin => AppDomain.CurrentDomain.BaseDirectory;

        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "suite-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Writes a file under the exact (Windows-style) name the code uses, below dir.</summary>
        public static string Put(string dir, string name, string text)
        {
            string path = Path.Combine(dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>Puts a stand-in program where a window starts it (pf + the Windows name): Mono
        /// looks for the path with slashes and then runs the name as given.</summary>
        public static void PutProgram(string pf, string stub, string name)
        {
            string source = Path.GetFullPath(Path.Combine(Bin, "../../../stubs", stub, "bin/Debug", Path.GetFileName(name.Replace('\\', '/'))));
            foreach (string path in new[] { pf + name, (pf + name).Replace('\\', '/') })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.Copy(source, path, true);
                Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
            }
        }

        public static Process Running(string name) => Process.GetProcessesByName(name).FirstOrDefault();

        /// <summary>The phone app's message: a zip of the pictures, as base64 text.</summary>
        public static string Zip(params string[] jpegs)
        {
            using (var memory = new MemoryStream())
            {
                using (var zip = new ZipArchive(memory, ZipArchiveMode.Create))
                {
                    foreach (string jpeg in jpegs)
                    {
                        using (var entry = zip.CreateEntry(Path.GetFileName(jpeg)).Open())
                        {
                            entry.Write(File.ReadAllBytes(jpeg), 0, (int)new FileInfo(jpeg).Length);
                        }
                    }
                }
                return Convert.ToBase64String(memory.ToArray());
            }
        }

        /// <summary>The phone app: its messages, one after the other, to the capture program's listener.</summary>
        public static void SendFromPhone(params string[] messages)
        {
            using (var phone = new ClientWebSocket())
            {
                phone.ConnectAsync(new Uri("ws://127.0.0.1:8181/"), CancellationToken.None).Wait();
                foreach (string message in messages)
                {
                    phone.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(message)), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
                    Thread.Sleep(500);
                }
            }
        }

        public static bool Listening(int port)
        {
            try
            {
                using (new TcpClient("127.0.0.1", port)) return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public static int FreePort()
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Runs `mono exe` in dir and returns its standard output; fails on a non-zero exit.</summary>
        public static string RunMono(string exe, string dir, params (string, string)[] env)
        {
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, exe) + "\"")
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            foreach (var (name, value) in env) info.EnvironmentVariables[name] = value;
            using (var process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                string error = process.StandardError.ReadToEnd();
                Assert.True(process.WaitForExit(120000), exe + " did not end");
                Assert.True(process.ExitCode == 0, exe + " failed: " + output + error);
                return output;
            }
        }
    }

    /// <summary>
    /// The window tests' one UI thread (Mono's WinForms under Xvfb): forms are made, driven and
    /// closed on it, as the programs' own message loop would.
    /// </summary>
    static class Ui
    {
        static Control marshal;

        static Control Loop
        {
            get
            {
                if (marshal != null) return marshal;
                var ready = new ManualResetEvent(false);
                var thread = new Thread(() =>
                {
                    var control = new Control();
                    control.CreateControl();
                    marshal = control;
                    ready.Set();
                    while (true) Application.Run();
                }) { IsBackground = true };
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                ready.WaitOne();
                return marshal;
            }
        }

        public static T Run<T>(Func<T> function) => (T)Call(function);

        public static void Run(Action action) => Call(action);

        static bool hung;

        /// <summary>
        /// Calls on the UI thread. A UI thread that gives no answer within a minute hangs (a window
        /// waits for an X event that it will not get): that test and all later window tests fail,
        /// rather than the run hanging.
        /// </summary>
        static object Call(Delegate call)
        {
            if (!Loop.InvokeRequired) return Loop.Invoke(call);
            var answer = Loop.BeginInvoke(call);
            if (hung || !answer.AsyncWaitHandle.WaitOne(60000))
            {
                hung = true;
                throw new TimeoutException("the UI thread does not answer");
            }
            return Loop.EndInvoke(answer);
        }

        /// <summary>Starts an action that opens a modal dialog, without waiting for it.</summary>
        public static void Post(Action action) => Loop.BeginInvoke(action);

        /// <summary>Waits until the condition, read on the UI thread, holds.</summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds = 20000)
        {
            for (var clock = Stopwatch.StartNew(); clock.ElapsedMilliseconds < milliseconds; Thread.Sleep(50))
                if (Run(condition)) return true;
            return false;
        }

        /// <summary>The open form whose caption contains the text (a message box or dialog), once it is shown.</summary>
        public static Form Dialog(string caption)
        {
            Form found = null;
            WaitFor(() => (found = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Text.Contains(caption))) != null);
            Assert.True(found != null, "no dialog '" + caption + "' opened");
            return found;
        }

        /// <summary>Clicks the button of that text on the dialog of that caption.</summary>
        public static void Answer(string caption, string button)
        {
            var dialog = Dialog(caption);
            Run(() => Controls(dialog).OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick());
        }

        /// <summary>
        /// Two pictures described in turn as they are filed: the first is deleted while its
        /// description is asked for, so it cannot be filed; its error box is answered, then the
        /// second picture's description.
        /// </summary>
        public static void LoseFirstWhileDescribed(string folder, string first, string next)
        {
            Form dialog = Dialog("Description of " + first);
            File.Delete(Path.Combine(folder, first));
            Answer("Description of " + first, "OK");
            Assert.True(WaitFor(() => !dialog.Visible));
            Answer("", "OK");
            Answer("Description of " + next, "OK");
        }

        static System.Collections.Generic.IEnumerable<Control> Controls(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controls(c)));

        /// <summary>Calls a member of the form by name (its event handlers are private, as the designer makes them).</summary>
        public static object Call(object target, string method, params object[] args) =>
            Run(() => target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, args));

        /// <summary>
        /// Tears down a closed capture window's DirectShow graph as its finalizer would (its own
        /// public Dispose()), on the UI thread, and keeps the finalizer from doing it again: under
        /// Mono the finalizer may run after the graph's COM wrappers were finalized, and a call
        /// through such a wrapper ends the process (Windows throws an exception the code catches).
        /// </summary>
        public static void Release(Form form) =>
            Run(() => { form.GetType().GetMethod("Dispose", Type.EmptyTypes).Invoke(form, null); GC.SuppressFinalize(form); });

        /// <summary>Raises a mouse event of a control (its protected On… method), as a click does.</summary>
        public static void Mouse(Control control, string on, MouseButtons button, int x, int y, int clicks = 1) =>
            typeof(Control).GetMethod(on, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { new MouseEventArgs(button, clicks, x, y, 0) });

        public static T Field<T>(object target, string field) =>
            Run(() => (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target));
    }

    static class Pictures
    {
        /// <summary>
        /// A picture made for the run: four coloured quadrants, so that a saved frame can be told
        /// apart from another device's and its orientation checked.
        /// </summary>
        public static string Make(string path, int width, int height, Color topLeft)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb))
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                graphics.FillRectangle(new SolidBrush(topLeft), 0, 0, width / 2, height / 2);
                graphics.FillRectangle(Brushes.Blue, width / 2, 0, width - width / 2, height / 2);
                graphics.FillRectangle(Brushes.Lime, 0, height / 2, width / 2, height - height / 2);
                bitmap.Save(path, path.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) ? ImageFormat.Jpeg : ImageFormat.Png);
            }
            return path;
        }

        /// <summary>A saved frame of a picture made by Make: its four quadrants in place.</summary>
        public static void AssertFrame(string file, Color topLeft)
        {
            using (var picture = new Bitmap(new MemoryStream(File.ReadAllBytes(file))))
            {
                int w = picture.Width, h = picture.Height;
                Assert.True(Near(picture.GetPixel(w / 4, h / 4), topLeft), file + " top left " + picture.GetPixel(w / 4, h / 4));
                Assert.True(Near(picture.GetPixel(3 * w / 4, h / 4), Color.Blue), file + " top right");
                Assert.True(Near(picture.GetPixel(w / 4, 3 * h / 4), Color.Lime), file + " bottom left");
                Assert.True(Near(picture.GetPixel(3 * w / 4, 3 * h / 4), Color.White), file + " bottom right");
            }
        }

        /// <summary>Whether a pixel is near a colour (JPEG and scaling move colours a little).</summary>
        public static bool Near(Color actual, Color expected, int tolerance = 40) =>
            Math.Abs(actual.R - expected.R) <= tolerance && Math.Abs(actual.G - expected.G) <= tolerance && Math.Abs(actual.B - expected.B) <= tolerance;
    }
}
