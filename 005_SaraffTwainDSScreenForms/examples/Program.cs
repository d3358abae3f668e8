// The data source's part for the screen (005), as a TWAIN data source does it when the host asks
// for its user interface: it fills the lists of its capabilities (ICAP_XRESOLUTION,
// ICAP_PIXELTYPE, ICAP_BITDEPTH) with their current values, opens the screen and takes the
// screen's transfer request, which it prints. The transfer itself is the data source's.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Saraff.Twain.DS;
using Saraff.Twain.DS.Screen.Forms;

static class Program
{
    [STAThread]
    static void Main()
    {
        Application.EnableVisualStyles();
        var form = new AcquireForm();
        form.resolutionBindingSource.DataSource = new List<float> { 100f, 200f, 300f };
        form.resolutionBindingSource.Position = 2;
        form.pixelTypeBindingSource.DataSource = new List<TwPixelType> { TwPixelType.BW, TwPixelType.Gray, TwPixelType.RGB };
        form.pixelTypeBindingSource.Position = 2;
        form.bitDepthBindingSource.DataSource = new List<ushort> { 1, 8, 24 };
        form.bitDepthBindingSource.Position = 2;
        form.AcquireRequred += (sender, e) => Console.WriteLine(
            "Transfer requested: {0} image(s), resolution {1}, pixel type {2}, bit depth {3}, feeder {4}",
            e.Args.XferCount, e.Args.Resolution, e.Args.PixelType, e.Args.BitDepth, e.Args.FeederEnable);
        Application.Run(form);
    }
}
