using System;

namespace Saraff.Twain.DS.Dat {

	/// <summary>
	/// The screen's request to its data source: transfer the images with these values.
	/// </summary>
	internal sealed class AcquireEventArgs : EventArgs {

		public Args Args { get; set; }
	}

	/// <summary>
	/// The values the user chose on the screen (ICAP_XRESOLUTION, ICAP_PIXELTYPE, CAP_FEEDERENABLED,
	/// ICAP_BITDEPTH) and the number of images to transfer.
	/// </summary>
	internal sealed class Args {

		public float Resolution { get; set; }

		public TwPixelType PixelType { get; set; }

		public bool FeederEnable { get; set; }

		public int XferCount { get; set; }

		public ushort BitDepth { get; set; }
	}
}
