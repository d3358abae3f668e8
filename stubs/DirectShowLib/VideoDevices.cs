// Stand-in: the video input devices of this machine (no camera is here). They are named by the
// environment variable STANDIN_VIDEO_DEVICES: entries separated by ';', each `Name` or
// `Name=path of a picture file`; without it there is one device, `Virtual Camera`. A device
// delivers its picture (a plain generated one, 640x480, when none is given), scaled to the size
// asked for; it offers the picture's own size (its width cut down to a multiple of 4, as camera
// formats are), 640x480 and 320x240, largest first. The Accord stand-in serves the same devices.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;

namespace DirectShowLib.StandIn
{
    /// <summary>One frame: a picture and its bytes as DirectShow's RGB24 (rows bottom-up, padded to 4 bytes).</summary>
    sealed class Frame
    {
        public readonly Bitmap Picture;
        public readonly byte[] Bits;
        public readonly int Width, Height;

        public Frame(Bitmap picture)
        {
            Picture = picture;
            Width = picture.Width;
            Height = picture.Height;
            int stride = (picture.Width * 3 + 3) & ~3;
            Bits = new byte[stride * picture.Height];
            var data = picture.LockBits(new Rectangle(Point.Empty, picture.Size), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            try
            {
                for (int y = 0; y < picture.Height; y++)
                    Marshal.Copy(data.Scan0 + (picture.Height - 1 - y) * data.Stride, Bits, y * stride, picture.Width * 3);
            }
            finally { picture.UnlockBits(data); }
        }
    }

    public sealed class VideoDevice
    {
        readonly Bitmap picture;
        readonly Dictionary<Size, Frame> frames = new Dictionary<Size, Frame>();
        internal int WhiteBalance = 25;
        internal VideoProcAmpFlags WhiteBalanceFlags = VideoProcAmpFlags.Auto;

        public string Name { get; }

        /// <summary>The device's moniker display name (unique among the devices).</summary>
        public string MonikerString { get; }

        /// <summary>The frame sizes the device offers, largest first.</summary>
        public Size[] Sizes { get; }

        internal VideoDevice(string name, string picturePath, int index)
        {
            Name = name;
            MonikerString = @"@device:pnp:\\?\standin#vid_0000&pid_" + index.ToString("x4") + "#" + index + "#{65e8773d-8f56-11d0-a3b9-00a0c9223196}\\global";
            picture = picturePath == null ? Generated(name) : Load(picturePath) ?? Generated(name);
            Sizes = new[] { picture.Size, new Size(640, 480), new Size(320, 240) }.Distinct().OrderByDescending(s => s.Width * s.Height).ToArray();
        }

        /// <summary>A new frame of the device at a size (the caller disposes it).</summary>
        public Bitmap GetFrame(Size size)
        {
            var frame = FrameAt(size);
            lock (frame.Picture) return frame.Picture.Clone(new Rectangle(Point.Empty, size), PixelFormat.Format24bppRgb);
        }

        internal Frame FrameAt(VideoFormat format) => FrameAt(new Size(format.Width, format.Height));

        internal Frame FrameAt(Size size)
        {
            lock (frames)
            {
                if (frames.TryGetValue(size, out var frame)) return frame;
                if (size == picture.Size) return frames[size] = new Frame(picture);
                var scaled = new Bitmap(size.Width, size.Height, PixelFormat.Format24bppRgb);
                using (var graphics = Graphics.FromImage(scaled))
                {
                    graphics.InterpolationMode = InterpolationMode.HighQualityBilinear;
                    graphics.DrawImage(picture, new Rectangle(Point.Empty, size));
                }
                return frames[size] = new Frame(scaled);
            }
        }

        static Bitmap Load(string path)
        {
            try
            {
                using (var file = new Bitmap(path))
                {
                    int width = file.Width & ~3;
                    return file.Clone(new Rectangle(0, 0, width, file.Height), PixelFormat.Format24bppRgb);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("STANDIN_VIDEO_DEVICES: cannot read " + path + ": " + e.Message);
                return null;
            }
        }

        static Bitmap Generated(string name)
        {
            var bitmap = new Bitmap(640, 480, PixelFormat.Format24bppRgb);
            using (var graphics = Graphics.FromImage(bitmap))
            using (var brush = new LinearGradientBrush(new Rectangle(0, 0, 640, 480), Color.MidnightBlue, Color.Teal, 45f))
            {
                graphics.FillRectangle(brush, 0, 0, 640, 480);
                try
                {
                    using (var font = new Font(FontFamily.GenericSansSerif, 28f))
                        graphics.DrawString(name, font, Brushes.White, 24f, 24f);
                }
                catch (Exception) { /* no font: the gradient alone */ }
            }
            return bitmap;
        }
    }

    public static class VideoDevices
    {
        static readonly object gate = new object();
        static IReadOnlyList<VideoDevice> all;
        static string allSetting;

        /// <summary>The devices named by STANDIN_VIDEO_DEVICES (read again when it changes), in that order.</summary>
        public static IReadOnlyList<VideoDevice> All
        {
            get
            {
                lock (gate)
                {
                    string setting = Environment.GetEnvironmentVariable("STANDIN_VIDEO_DEVICES") ?? "Virtual Camera";
                    if (all != null && setting == allSetting) return all;
                    var devices = new List<VideoDevice>();
                    foreach (var entry in setting.Split(';').Select(e => e.Trim()).Where(e => e.Length > 0))
                    {
                        int equals = entry.IndexOf('=');
                        devices.Add(equals < 0
                            ? new VideoDevice(entry, null, devices.Count)
                            : new VideoDevice(entry.Substring(0, equals).Trim(), entry.Substring(equals + 1).Trim(), devices.Count));
                    }
                    allSetting = setting;
                    return all = devices;
                }
            }
        }
    }
}
