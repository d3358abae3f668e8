/*
 * Builds a DirectShow graph for the camera picked in the form's combo box, works out the capture
 * resolution, sizes the form and preview controls to fit it, and then starts the preview; a second
 * group of members handles timers and bringing windows to the front. ChangeGraph binds the device
 * through CreateFilter and reads frame sizes with GetMaxFrameSize, or uses fixed sizes for some
 * device names. It then lays out the form and calls CloseInterfaces, Capture and CameraTimer in
 * that order. VIDEOWIDTHCAPTURE and VIDEOHEIGHTCAPTURE are shared state: a nonzero width left by
 * an earlier call makes ChangeGraph release the previous objects first, and the final values are
 * what Capture receives. The chosen camera and form size are saved to settings, and the next call
 * for that same camera restores the saved size instead of computing one.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace Saraff.Twain.DS.Screen.Forms {
	internal sealed partial class AcquireForm : System.Windows.Forms.Form, DirectShowLib.ISampleGrabberCB, DirectShowLib.ISampleGrabber2CB, System.IDisposable {

		/// <summary>
		/// Rebuilds everything for the currently selected camera. A call can come after an earlier
		/// one, so it first clears per-graph state and releases what the earlier call left behind.
		/// An item must be selected in comboBox1, because SelectedItem is dereferenced without a
		/// null check.
		/// </summary>
		private void ChangeGraph() {
			// Resets the per-graph flags and the counter text before the new graph is built.
			this.m_WantOne = false;
			this.panel1.Visible = true;
			this.textBox1.Text = "0";
			this.ButtonPressed = 0;
			DirectShowLib.IPin pin = null;
			// A nonzero width exists only if an earlier call got as far as setting a size, so this
			// is the case where m_rot and the earlier interfaces still have to be released.
			if (this.VIDEOWIDTHCAPTURE != 0) {
				if (this.m_rot != null) {
					this.m_rot.Dispose();
					this.m_rot = null;
				}
				this.CloseInterfaces();
			}
			this.graphBuilder = (DirectShowLib.IGraphBuilder)new DirectShowLib.FilterGraph();
			DirectShowLib.ICaptureGraphBuilder2 captureGraphBuilder2 = (DirectShowLib.ICaptureGraphBuilder2)new DirectShowLib.CaptureGraphBuilder2();
			// This is the same COM object as graphBuilder, reached through a cast
			// (QueryInterface), not a second graph.
			this.mediaControl = (DirectShowLib.IMediaControl)this.graphBuilder;
			// ThrowExceptionForHR turns a failing HRESULT into an exception, so a failure here or
			// at AddFilter leaves the method before any layout or settings change.
			DirectShowLib.DsError.ThrowExceptionForHR(captureGraphBuilder2.SetFiltergraph(this.graphBuilder));
			string cameraName = this.comboBox1.SelectedItem.ToString();
			// The device's friendly name is used both to find the filter and as its name inside
			// the graph.
			this.theDevice = this.CreateFilter(DirectShowLib.FilterCategory.VideoInputDevice, cameraName);
			DirectShowLib.DsError.ThrowExceptionForHR(this.graphBuilder.AddFilter(this.theDevice, cameraName));
			// Prefers the pin in the capture category. Devices without one fall back to their
			// first output pin, which can still be null if the device has no output pins.
			pin = DirectShowLib.DsFindPin.ByCategory(this.theDevice, DirectShowLib.PinCategory.Capture, 0);
			if (pin == null)
				pin = DirectShowLib.DsFindPin.ByDirection(this.theDevice, DirectShowLib.PinDirection.Output, 0);
			// Names in this list skip the pin query entirely; each of them gets a fixed size in
			// the blocks below. All other names are probed, including the three at the 1920x1088
			// block, whose probed size is then replaced.
			if (cameraName != "USB_2860" && cameraName != "Icon Cam" && cameraName != "Iris" && cameraName != "Iris HD" && cameraName != "Hi-Speed USB Video Grabber" && cameraName != "DEXIS CariVu" && cameraName != "DIAGNOcam 2170") {
				Point maxFrameSize = this.GetMaxFrameSize(pin);
				this.VIDEOWIDTHCAPTURE = maxFrameSize.X;
				this.VIDEOHEIGHTCAPTURE = maxFrameSize.Y;
			}
			// The builder and the capture pin are no longer needed once the size has been read;
			// the still pin found later is kept in a field instead.
			Marshal.ReleaseComObject(captureGraphBuilder2);
			if (pin != null) Marshal.ReleaseComObject(pin);
			// These overrides run after the probe, so they win over whatever GetMaxFrameSize
			// returned.
			if (cameraName == "DEXIS CariVu" || cameraName == "DIAGNOcam 2170") {
				this.VIDEOWIDTHCAPTURE = 640;
				this.VIDEOHEIGHTCAPTURE = 480;
			}
			if (cameraName == "USB_2860") {
				this.VIDEOWIDTHCAPTURE = 720;
				this.VIDEOHEIGHTCAPTURE = 480;
			}
			if (cameraName == "Icon Cam" || cameraName == "Iris" || cameraName == "Hi-Speed USB Video Grabber") {
				this.VIDEOWIDTHCAPTURE = 720;
				this.VIDEOHEIGHTCAPTURE = 576;
			}
			if (cameraName == "Iris HD") {
				this.VIDEOWIDTHCAPTURE = 1280;
				this.VIDEOHEIGHTCAPTURE = 1024;
			}
			if (cameraName == "FHD USB CAMERA" || cameraName == "FHD USB Camera" || cameraName == "510PF Camera") {
				this.VIDEOWIDTHCAPTURE = 1920;
				this.VIDEOHEIGHTCAPTURE = 1088;
			}
			// The still pin is stored in m_pinStill and not released here. When the device has no
			// still pin, VIDEOWIDTHSTILL and VIDEOHEIGHTSTILL keep their previous values.
			this.m_pinStill = DirectShowLib.DsFindPin.ByCategory(this.theDevice, DirectShowLib.PinCategory.Still, 0);
			if (this.m_pinStill != null) {
				Point maxFrameSize = this.GetMaxFrameSize(this.m_pinStill);
				this.VIDEOWIDTHSTILL = maxFrameSize.X;
				this.VIDEOHEIGHTSTILL = maxFrameSize.Y;
			}
			// Same camera as last time: only MinimumSize is derived from the resolution. The form
			// Size comes from settings and the preview controls keep their current size. Centering
			// is not done on this branch.
			if (cameraName == global::Saraff.Twain.DS.Screen.Forms.Properties.Settings.Default.CameraSelection) {
				// Both values are zero only when the probe returned (0,0). The early return skips
				// Capture, CameraTimer and saving settings, so this camera is not remembered as
				// the selection.
				if (this.VIDEOWIDTHCAPTURE == 0 && this.VIDEOHEIGHTCAPTURE == 0) {
					this.CloseInterfaces();
					this.button1.Enabled = false;
					this.button2.Enabled = false;
					this.checkBox1.Enabled = false;
					this.checkBox4.Enabled = false;
					this.checkBox5.Enabled = false;
					MinimumSize = new System.Drawing.Size(813, 721);
					return;
				}
				// Below 1280 wide, MinimumSize uses the full resolution plus a 173 by 241 margin;
				// for example, 640x480 gives 813x721.
				if (this.VIDEOWIDTHCAPTURE == 640 && this.VIDEOHEIGHTCAPTURE == 480) {
					this.MinimumSize = new System.Drawing.Size((this.VIDEOWIDTHCAPTURE + 173), this.VIDEOHEIGHTCAPTURE + 241);
					this.Size = Properties.Settings.Default.Size;
					this.panel1.Location = new System.Drawing.Point(0, 0);
					this.pictureBox1.Location = new System.Drawing.Point(0, 0);
				}
				// 720x416 is rewritten to 720x576. The checks are separate ifs, not else-ifs, so
				// the 720x576 block further down also runs and sets the same values again.
				if (this.VIDEOWIDTHCAPTURE == 720 && this.VIDEOHEIGHTCAPTURE == 416) {
					this.VIDEOWIDTHCAPTURE = 720;
					this.VIDEOHEIGHTCAPTURE = 576;
					this.MinimumSize = new System.Drawing.Size((this.VIDEOWIDTHCAPTURE + 173), this.VIDEOHEIGHTCAPTURE + 241);
					this.Size = Properties.Settings.Default.Size;
					this.panel1.Location = new System.Drawing.Point(0, 0);
					this.pictureBox1.Location = new System.Drawing.Point(0, 0);
				}
				if (this.VIDEOWIDTHCAPTURE == 720 && this.VIDEOHEIGHTCAPTURE == 480) {
					this.MinimumSize = new System.Drawing.Size((this.VIDEOWIDTHCAPTURE + 173), this.VIDEOHEIGHTCAPTURE + 241);
					this.Size = Properties.Settings.Default.Size;
					this.panel1.Location = new System.Drawing.Point(0, 0);
					this.pictureBox1.Location = new System.Drawing.Point(0, 0);
				}
				if (this.VIDEOWIDTHCAPTURE == 720 && this.VIDEOHEIGHTCAPTURE == 576) {
					this.MinimumSize = new System.Drawing.Size((this.VIDEOWIDTHCAPTURE + 173), this.VIDEOHEIGHTCAPTURE + 241);
					this.Size = Properties.Settings.Default.Size;
					this.panel1.Location = new System.Drawing.Point(0, 0);
					this.pictureBox1.Location = new System.Drawing.Point(0, 0);
				}
				if (this.VIDEOWIDTHCAPTURE == 752 && this.VIDEOHEIGHTCAPTURE == 480) {
					this.MinimumSize = new System.Drawing.Size((this.VIDEOWIDTHCAPTURE + 173), this.VIDEOHEIGHTCAPTURE + 241);
					this.Size = Properties.Settings.Default.Size;
					this.panel1.Location = new System.Drawing.Point(0, 0);
					this.pictureBox1.Location = new System.Drawing.Point(0, 0);
				}
				// From 1280 wide up, MinimumSize uses half the resolution; for example, 1280x720
				// gives 640+173 by 360+241 = 813x601.
				if (this.VIDEOWIDTHCAPTURE == 1280 && this.VIDEOHEIGHTCAPTURE == 720) {
					this.MinimumSize = new System.Drawing.Size((this.VIDEOWIDTHCAPTURE / 2 + 173), this.VIDEOHEIGHTCAPTURE / 2 + 241);
					this.Size = Properties.Settings.Default.Size;
					this.panel1.Location = new System.Drawing.Point(0, 0);
					this.pictureBox1.Location = new System.Drawing.Point(0, 0);
				}
				if (this.VIDEOWIDTHCAPTURE == 1280 && this.VIDEOHEIGHTCAPTURE == 1024) {
					this.MinimumSize = new System.Drawing.Size((this.VIDEOWIDTHCAPTURE / 2 + 173), this.VIDEOHEIGHTCAPTURE / 2 + 241);
					this.Size = Properties.Settings.Default.Size;
					this.panel1.Location = new System.Drawing.Point(0, 0);
					this.pictureBox1.Location = new System.Drawing.Point(0, 0);
				}
				// Only the named device has its 1600x1200 reduced to 1280x1024. The 1280x1024
				// block has already been passed, so this block does the sizing. Other devices keep
				// 1600x1200 and get a minimum of 973x841.
				if (this.VIDEOWIDTHCAPTURE == 1600 && this.VIDEOHEIGHTCAPTURE == 1200) {
					if (cameraName == "USB Video Device") {
						this.VIDEOWIDTHCAPTURE = 1280;
						this.VIDEOHEIGHTCAPTURE = 1024;
					}
					this.MinimumSize = new System.Drawing.Size((this.VIDEOWIDTHCAPTURE / 2 + 173), this.VIDEOHEIGHTCAPTURE / 2 + 241);
					this.Size = Properties.Settings.Default.Size;
					this.panel1.Location = new System.Drawing.Point(0, 0);
					this.pictureBox1.Location = new System.Drawing.Point(0, 0);
				}
				if (this.VIDEOWIDTHCAPTURE == 1920 && this.VIDEOHEIGHTCAPTURE == 1440) {
					this.VIDEOWIDTHCAPTURE = 1920;
					this.VIDEOHEIGHTCAPTURE = 1440;
					this.MinimumSize = new System.Drawing.Size((this.VIDEOWIDTHCAPTURE / 2 + 173), this.VIDEOHEIGHTCAPTURE / 2 + 241);
					this.Size = Properties.Settings.Default.Size;
					this.panel1.Location = new System.Drawing.Point(0, 0);
					this.pictureBox1.Location = new System.Drawing.Point(0, 0);
				}
				if (this.VIDEOWIDTHCAPTURE == 1920 && this.VIDEOHEIGHTCAPTURE == 1080) {
					this.VIDEOWIDTHCAPTURE = 1920;
					this.VIDEOHEIGHTCAPTURE = 1080;
					this.MinimumSize = new System.Drawing.Size((this.VIDEOWIDTHCAPTURE / 2 + 173), this.VIDEOHEIGHTCAPTURE / 2 + 241);
					this.Size = Properties.Settings.Default.Size;
					this.panel1.Location = new System.Drawing.Point(0, 0);
					this.pictureBox1.Location = new System.Drawing.Point(0, 0);
				}
				if (this.VIDEOWIDTHCAPTURE == 1920 && this.VIDEOHEIGHTCAPTURE == 1088) {
					this.VIDEOWIDTHCAPTURE = 1920;
					this.VIDEOHEIGHTCAPTURE = 1088;
					// The 1088 height uses a vertical margin of 146 instead of 241, so 1920x1088
					// gives a minimum of 1133x690. A resolution matching none of these blocks
					// changes no layout, but capture still goes ahead with it.
					this.MinimumSize = new System.Drawing.Size((this.VIDEOWIDTHCAPTURE / 2 + 173), this.VIDEOHEIGHTCAPTURE / 2 + 146);
					this.Size = Properties.Settings.Default.Size;
					this.panel1.Location = new System.Drawing.Point(0, 0);
					this.pictureBox1.Location = new System.Drawing.Point(0, 0);
				}
			} else {
				// Same dead-end as the saved-camera branch: controls are disabled and nothing is
				// started or saved.
				if (this.VIDEOWIDTHCAPTURE == 0 && this.VIDEOHEIGHTCAPTURE == 0) {
					this.CloseInterfaces();
					this.button1.Enabled = false;
					this.button2.Enabled = false;
					this.checkBox1.Enabled = false;
					this.checkBox4.Enabled = false;
					this.checkBox5.Enabled = false;
					MinimumSize = new System.Drawing.Size(813, 721);
					return;
				}
				// For a camera different from the saved one, the form Size and the preview
				// controls are set from the resolution. MinimumSize here halves only the height,
				// so 640x480 gives a minimum of 813x481 and a Size of 813x721.
				if (this.VIDEOWIDTHCAPTURE == 640 && this.VIDEOHEIGHTCAPTURE == 480) {
					this.MinimumSize = new System.Drawing.Size((this.VIDEOWIDTHCAPTURE + 173), this.VIDEOHEIGHTCAPTURE / 2 + 241);
					this.Size = new System.Drawing.Size((this.VIDEOWIDTHCAPTURE + 173), this.VIDEOHEIGHTCAPTURE + 241);
					this.panel1.Size = new System.Drawing.Size(this.VIDEOWIDTHCAPTURE, this.VIDEOHEIGHTCAPTURE);
					this.pictureBox1.Size = new System.Drawing.Size(this.VIDEOWIDTHCAPTURE, this.VIDEOHEIGHTCAPTURE);
					this.panel1.Location = new System.Drawing.Point(0, 0);
					this.pictureBox1.Location = new System.Drawing.Point(0, 0);
				}
				// As in the branch above, the rewrite to 576 lets the later 720x576 block run
				// again with the same values.
				if (this.VIDEOWIDTHCAPTURE == 720 && this.VIDEOHEIGHTCAPTURE == 416) {
					this.VIDEOWIDTHCAPTURE = 720;
					this.VIDEOHEIGHTCAPTURE = 576;
					this.MinimumSize = new System.Drawing.Size((this.VIDEOWIDTHCAPTURE + 173), this.VIDEOHEIGHTCAPTURE / 2 + 241);
					this.Size = new System.Drawing.Size((this.VIDEOWIDTHCAPTURE + 173), this.VIDEOHEIGHTCAPTURE + 241);
					this.panel1.Size = new System.Drawing.Size(this.VIDEOWIDTHCAPTURE, this.VIDEOHEIGHTCAPTURE);
					this.pictureBox1.Size = new System.Drawing.Size(this.VIDEOWIDTHCAPTURE, this.VIDEOHEIGHTCAPTURE);
					this.panel1.Location = new System.Drawing.Point(0, 0);
					this.pictureBox1.Location = new System.Drawing.Point(0, 0);
				}
				if (this.VIDEOWIDTHCAPTURE == 720 && this.VIDEOHEIGHTCAPTURE == 480) {
					this.MinimumSize = new System.Drawing.Size((this.VIDEOWIDTHCAPTURE + 173), this.VIDEOHEIGHTCAPTURE / 2 + 241);
					this.Size = new System.Drawing.Size((this.VIDEOWIDTHCAPTURE + 173), this.VIDEOHEIGHTCAPTURE + 241);
					this.panel1.Size = new System.Drawing.Size(this.VIDEOWIDTHCAPTURE, this.VIDEOHEIGHTCAPTURE);
					this.pictureBox1.Size = new System.Drawing.Size(this.VIDEOWIDTHCAPTURE, this.VIDEOHEIGHTCAPTURE);
					this.panel1.Location = new System.Drawing.Point(0, 0);
					this.pictureBox1.Location = new System.Drawing.Point(0, 0);
				}
				if (this.VIDEOWIDTHCAPTURE == 720 && this.VIDEOHEIGHTCAPTURE == 576) {
					this.MinimumSize = new System.Drawing.Size((this.VIDEOWIDTHCAPTURE + 173), this.VIDEOHEIGHTCAPTURE / 2 + 241);
					this.Size = new System.Drawing.Size((this.VIDEOWIDTHCAPTURE + 173), this.VIDEOHEIGHTCAPTURE + 241);
					this.panel1.Size = new System.Drawing.Size(this.VIDEOWIDTHCAPTURE, this.VIDEOHEIGHTCAPTURE);
					this.pictureBox1.Size = new System.Drawing.Size(this.VIDEOWIDTHCAPTURE, this.VIDEOHEIGHTCAPTURE);
					this.panel1.Location = new System.Drawing.Point(0, 0);
					this.pictureBox1.Location = new System.Drawing.Point(0, 0);
				}
				if (this.VIDEOWIDTHCAPTURE == 752 && this.VIDEOHEIGHTCAPTURE == 480) {
					this.MinimumSize = new System.Drawing.Size((this.VIDEOWIDTHCAPTURE + 173), this.VIDEOHEIGHTCAPTURE / 2 + 241);
					this.Size = new System.Drawing.Size((this.VIDEOWIDTHCAPTURE + 173), this.VIDEOHEIGHTCAPTURE + 241);
					this.panel1.Size = new System.Drawing.Size(this.VIDEOWIDTHCAPTURE, this.VIDEOHEIGHTCAPTURE);
					this.pictureBox1.Size = new System.Drawing.Size(this.VIDEOWIDTHCAPTURE, this.VIDEOHEIGHTCAPTURE);
					this.panel1.Location = new System.Drawing.Point(0, 0);
					this.pictureBox1.Location = new System.Drawing.Point(0, 0);
				}
				// For large frames, the height is compared with the height of the screen that
				// shows the form. If it is greater, the frame is halved; if exactly equal, it is
				// divided by a fixed factor; if smaller, it is shown at full size. For example,
				// 1280x720 on a 1080-high screen takes the full-size case: Size 1453x961.
				if (this.VIDEOWIDTHCAPTURE == 1280 && this.VIDEOHEIGHTCAPTURE == 720) {
					this.MinimumSize = new System.Drawing.Size((this.VIDEOWIDTHCAPTURE / 2 + 173), this.VIDEOHEIGHTCAPTURE / 2 + 241);
					var screen = System.Windows.Forms.Screen.FromControl(this);
					int screenHeight = screen.Bounds.Height;
					if (this.VIDEOHEIGHTCAPTURE > screenHeight) {
						int scaledWidth = Convert.ToInt32(this.VIDEOWIDTHCAPTURE / 2.0);
						int scaledHeight = Convert.ToInt32(this.VIDEOHEIGHTCAPTURE / 2.0);
						this.Size = new System.Drawing.Size((scaledWidth + 173), scaledHeight + 241);
						this.panel1.Size = new System.Drawing.Size(scaledWidth, scaledHeight);
						this.pictureBox1.Size = new System.Drawing.Size(scaledWidth, scaledHeight);
					}
					// Only an exact height match lands here. Convert.ToInt32 rounds to the nearest
					// integer, so 1280/1.2 = 1066.67 becomes 1067 and 720/1.2 becomes 600, giving
					// Size 1240x841.
					if (this.VIDEOHEIGHTCAPTURE == screenHeight) {
						int scaledWidth = Convert.ToInt32(this.VIDEOWIDTHCAPTURE / 1.2);
						int scaledHeight = Convert.ToInt32(this.VIDEOHEIGHTCAPTURE / 1.2);
						this.Size = new System.Drawing.Size((scaledWidth + 173), scaledHeight + 241);
						this.panel1.Size = new System.Drawing.Size(scaledWidth, scaledHeight);
						this.pictureBox1.Size = new System.Drawing.Size(scaledWidth, scaledHeight);
					}
					if (this.VIDEOHEIGHTCAPTURE < screenHeight) {
						this.Size = new System.Drawing.Size((this.VIDEOWIDTHCAPTURE + 173), this.VIDEOHEIGHTCAPTURE + 241);
						this.panel1.Size = new System.Drawing.Size(this.VIDEOWIDTHCAPTURE, this.VIDEOHEIGHTCAPTURE);
						this.pictureBox1.Size = new System.Drawing.Size(VIDEOWIDTHCAPTURE, this.VIDEOHEIGHTCAPTURE);
					}
					this.panel1.Location = new System.Drawing.Point(0, 0);
					this.pictureBox1.Location = new System.Drawing.Point(0, 0);
				}
				if (this.VIDEOWIDTHCAPTURE == 1280 && this.VIDEOHEIGHTCAPTURE == 1024) {
					this.MinimumSize = new System.Drawing.Size((this.VIDEOWIDTHCAPTURE / 2 + 173), this.VIDEOHEIGHTCAPTURE / 2 + 241);
					var screen2 = System.Windows.Forms.Screen.FromControl(this);
					int screenHeight2 = screen2.Bounds.Height;
					// On a 768-high screen, 1280x1024 is halved to 640x512, giving Size 813x753.
					// On a 1024-high screen, the equal case gives 1067x853.
					if (this.VIDEOHEIGHTCAPTURE > screenHeight2) {
						int scaledWidth = Convert.ToInt32(this.VIDEOWIDTHCAPTURE / 2.0);
						int scaledHeight = Convert.ToInt32(this.VIDEOHEIGHTCAPTURE / 2.0);
						this.Size = new System.Drawing.Size((scaledWidth + 173), scaledHeight + 241);
						this.panel1.Size = new System.Drawing.Size(scaledWidth, scaledHeight);
						this.pictureBox1.Size = new System.Drawing.Size(scaledWidth, scaledHeight);
					}
					if (this.VIDEOHEIGHTCAPTURE == screenHeight2) {
						int scaledWidth = Convert.ToInt32(this.VIDEOWIDTHCAPTURE / 1.2);
						int scaledHeight = Convert.ToInt32(this.VIDEOHEIGHTCAPTURE / 1.2);
						this.Size = new System.Drawing.Size((scaledWidth + 173), scaledHeight + 241);
						this.panel1.Size = new System.Drawing.Size(scaledWidth, scaledHeight);
						this.pictureBox1.Size = new System.Drawing.Size(scaledWidth, scaledHeight);
					}
					if (this.VIDEOHEIGHTCAPTURE < screenHeight2) {
						this.Size = new System.Drawing.Size((this.VIDEOWIDTHCAPTURE + 173), this.VIDEOHEIGHTCAPTURE + 241);
						this.panel1.Size = new System.Drawing.Size(this.VIDEOWIDTHCAPTURE, this.VIDEOHEIGHTCAPTURE);
						this.pictureBox1.Size = new System.Drawing.Size(this.VIDEOWIDTHCAPTURE, this.VIDEOHEIGHTCAPTURE);
					}
					this.panel1.Location = new System.Drawing.Point(0, 0);
					this.pictureBox1.Location = new System.Drawing.Point(0, 0);
				}
				// The reduction to 1280x1024 happens before the screen comparison, so the
				// comparison and scaling below use the reduced height.
				if (this.VIDEOWIDTHCAPTURE == 1600 && this.VIDEOHEIGHTCAPTURE == 1200) {
					if (cameraName == "USB Video Device") {
						this.VIDEOWIDTHCAPTURE = 1280;
						this.VIDEOHEIGHTCAPTURE = 1024;
					}
					this.MinimumSize = new System.Drawing.Size((this.VIDEOWIDTHCAPTURE / 2 + 173), this.VIDEOHEIGHTCAPTURE / 2 + 241);
					var screen3 = System.Windows.Forms.Screen.FromControl(this);
					int screenHeight3 = screen3.Bounds.Height;
					if (this.VIDEOHEIGHTCAPTURE > screenHeight3) {
						int scaledWidth = Convert.ToInt32(this.VIDEOWIDTHCAPTURE / 2.0);
						int scaledHeight = Convert.ToInt32(this.VIDEOHEIGHTCAPTURE / 2.0);
						this.Size = new System.Drawing.Size((scaledWidth + 173), scaledHeight + 241);
						this.panel1.Size = new System.Drawing.Size(scaledWidth, scaledHeight);
						this.pictureBox1.Size = new System.Drawing.Size(scaledWidth, scaledHeight);
					}
					if (this.VIDEOHEIGHTCAPTURE == screenHeight3) {
						int scaledWidth = Convert.ToInt32(this.VIDEOWIDTHCAPTURE / 1.2);
						int scaledHeight = Convert.ToInt32(this.VIDEOHEIGHTCAPTURE / 1.2);
						this.Size = new System.Drawing.Size((scaledWidth + 173), scaledHeight + 241);
						this.panel1.Size = new System.Drawing.Size(scaledWidth, scaledHeight);
						this.pictureBox1.Size = new System.Drawing.Size(scaledWidth, scaledHeight);
					}
					if (this.VIDEOHEIGHTCAPTURE < screenHeight3) {
						this.Size = new System.Drawing.Size((this.VIDEOWIDTHCAPTURE + 173), this.VIDEOHEIGHTCAPTURE + 241);
						this.panel1.Size = new System.Drawing.Size(this.VIDEOWIDTHCAPTURE, this.VIDEOHEIGHTCAPTURE);
						this.pictureBox1.Size = new System.Drawing.Size(this.VIDEOWIDTHCAPTURE, this.VIDEOHEIGHTCAPTURE);
					}
					this.panel1.Location = new System.Drawing.Point(0, 0);
					this.pictureBox1.Location = new System.Drawing.Point(0, 0);
				}
				if (this.VIDEOWIDTHCAPTURE == 1920 && this.VIDEOHEIGHTCAPTURE == 1440) {
					this.VIDEOWIDTHCAPTURE = 1920;
					this.VIDEOHEIGHTCAPTURE = 1440;
					this.MinimumSize = new System.Drawing.Size((this.VIDEOWIDTHCAPTURE / 2 + 173), this.VIDEOHEIGHTCAPTURE / 2 + 241);
					var screen4 = System.Windows.Forms.Screen.FromControl(this);
					int screenHeight4 = screen4.Bounds.Height;
					if (this.VIDEOHEIGHTCAPTURE > screenHeight4) {
						int scaledWidth = Convert.ToInt32(this.VIDEOWIDTHCAPTURE / 2.0);
						int scaledHeight = Convert.ToInt32(this.VIDEOHEIGHTCAPTURE / 2.0);
						this.Size = new System.Drawing.Size((scaledWidth + 173), scaledHeight + 241);
						this.panel1.Size = new System.Drawing.Size(scaledWidth, scaledHeight);
						this.pictureBox1.Size = new System.Drawing.Size(scaledWidth, scaledHeight);
					}
					// The 1440-high frame uses 1.25 for the equal case: 1920/1.25 = 1536 and
					// 1440/1.25 = 1152, giving Size 1709x1393.
					if (this.VIDEOHEIGHTCAPTURE == screenHeight4) {
						int scaledWidth = Convert.ToInt32(this.VIDEOWIDTHCAPTURE / 1.25);
						int scaledHeight = Convert.ToInt32(this.VIDEOHEIGHTCAPTURE / 1.25);
						this.Size = new System.Drawing.Size((scaledWidth + 173), scaledHeight + 241);
						this.panel1.Size = new System.Drawing.Size(scaledWidth, scaledHeight);
						this.pictureBox1.Size = new System.Drawing.Size(scaledWidth, scaledHeight);
					}
					if (this.VIDEOHEIGHTCAPTURE < screenHeight4) {
						this.Size = new System.Drawing.Size((this.VIDEOWIDTHCAPTURE + 173), this.VIDEOHEIGHTCAPTURE + 241);
						this.panel1.Size = new System.Drawing.Size(this.VIDEOWIDTHCAPTURE, this.VIDEOHEIGHTCAPTURE);
						this.pictureBox1.Size = new System.Drawing.Size(this.VIDEOWIDTHCAPTURE, this.VIDEOHEIGHTCAPTURE);
					}
					this.panel1.Location = new System.Drawing.Point(0, 0);
					this.pictureBox1.Location = new System.Drawing.Point(0, 0);
				}
				if (this.VIDEOWIDTHCAPTURE == 1920 && this.VIDEOHEIGHTCAPTURE == 1080) {
					this.VIDEOWIDTHCAPTURE = 1920;
					this.VIDEOHEIGHTCAPTURE = 1080;
					this.MinimumSize = new System.Drawing.Size((this.VIDEOWIDTHCAPTURE / 2 + 173), this.VIDEOHEIGHTCAPTURE / 2 + 241);
					var screen5 = System.Windows.Forms.Screen.FromControl(this);
					int screenHeight5 = screen5.Bounds.Height;
					if (this.VIDEOHEIGHTCAPTURE > screenHeight5) {
						int scaledWidth = Convert.ToInt32(this.VIDEOWIDTHCAPTURE / 2.0);
						int scaledHeight = Convert.ToInt32(this.VIDEOHEIGHTCAPTURE / 2.0);
						this.Size = new System.Drawing.Size((scaledWidth + 173), scaledHeight + 241);
						this.panel1.Size = new System.Drawing.Size(scaledWidth, scaledHeight);
						this.pictureBox1.Size = new System.Drawing.Size(scaledWidth, scaledHeight);
					}
					// On a 1080-high screen: 1920/1.35 = 1422.2, rounded to 1422, and 1080/1.35 =
					// 800, giving Size 1595x1041.
					if (this.VIDEOHEIGHTCAPTURE == screenHeight5) {
						int scaledWidth = Convert.ToInt32(this.VIDEOWIDTHCAPTURE / 1.35);
						int scaledHeight = Convert.ToInt32(this.VIDEOHEIGHTCAPTURE / 1.35);
						this.Size = new System.Drawing.Size((scaledWidth + 173), scaledHeight + 241);
						this.panel1.Size = new System.Drawing.Size(scaledWidth, scaledHeight);
						this.pictureBox1.Size = new System.Drawing.Size(scaledWidth, scaledHeight);
					}
					if (this.VIDEOHEIGHTCAPTURE < screenHeight5) {
						this.Size = new System.Drawing.Size((this.VIDEOWIDTHCAPTURE + 173), this.VIDEOHEIGHTCAPTURE + 241);
						this.panel1.Size = new System.Drawing.Size(this.VIDEOWIDTHCAPTURE, this.VIDEOHEIGHTCAPTURE);
						this.pictureBox1.Size = new System.Drawing.Size(this.VIDEOWIDTHCAPTURE, this.VIDEOHEIGHTCAPTURE);
					}
					this.panel1.Location = new System.Drawing.Point(0, 0);
					this.pictureBox1.Location = new System.Drawing.Point(0, 0);
				}
				if (this.VIDEOWIDTHCAPTURE == 1920 && this.VIDEOHEIGHTCAPTURE == 1088) {
					this.VIDEOWIDTHCAPTURE = 1920;
					this.VIDEOHEIGHTCAPTURE = 1088;
					// The 146 margin applies to both MinimumSize and Size here. On a 1080-high
					// screen, the 1088 frame is taller than the screen and is halved to 960x544,
					// giving Size 1133x690.
					this.MinimumSize = new System.Drawing.Size((this.VIDEOWIDTHCAPTURE / 2 + 173), this.VIDEOHEIGHTCAPTURE / 2 + 146);
					var screen6 = System.Windows.Forms.Screen.FromControl(this);
					int screenHeight6 = screen6.Bounds.Height;
					if (this.VIDEOHEIGHTCAPTURE > screenHeight6) {
						int scaledWidth = Convert.ToInt32(this.VIDEOWIDTHCAPTURE / 2.0);
						int scaledHeight = Convert.ToInt32(this.VIDEOHEIGHTCAPTURE / 2.0);
						this.Size = new System.Drawing.Size((scaledWidth + 173), scaledHeight + 146);
						this.panel1.Size = new System.Drawing.Size(scaledWidth, scaledHeight);
						this.pictureBox1.Size = new System.Drawing.Size(scaledWidth, scaledHeight);
					}
					if (this.VIDEOHEIGHTCAPTURE == screenHeight6) {
						int scaledWidth = Convert.ToInt32(this.VIDEOWIDTHCAPTURE / 1.2);
						int scaledHeight = Convert.ToInt32(this.VIDEOHEIGHTCAPTURE / 1.2);
						this.Size = new System.Drawing.Size((scaledWidth + 173), scaledHeight + 146);
						this.panel1.Size = new System.Drawing.Size(scaledWidth, scaledHeight);
						this.pictureBox1.Size = new System.Drawing.Size(scaledWidth, scaledHeight);
					}
					if (this.VIDEOHEIGHTCAPTURE < screenHeight6) {
						this.Size = new System.Drawing.Size((this.VIDEOWIDTHCAPTURE + 173), this.VIDEOHEIGHTCAPTURE + 146);
						this.panel1.Size = new System.Drawing.Size(this.VIDEOWIDTHCAPTURE, this.VIDEOHEIGHTCAPTURE);
						this.pictureBox1.Size = new System.Drawing.Size(this.VIDEOWIDTHCAPTURE, this.VIDEOHEIGHTCAPTURE);
					}
					this.panel1.Location = new System.Drawing.Point(0, 0);
					this.pictureBox1.Location = new System.Drawing.Point(0, 0);
				}
				// Centering runs only on this branch, after the new size is set, so it uses the
				// final dimensions.
				this.ReallyCenterToScreen();
			}
			// The graph built above was only needed to add the device and read its sizes; it goes
			// through CloseInterfaces before Capture starts the preview on panel1 with the final
			// width and height.
			this.CloseInterfaces();
			this.Capture(0, this.VIDEOWIDTHCAPTURE, this.VIDEOHEIGHTCAPTURE, 24, this.panel1);
			// Starts the still-pin timer, which does nothing unless EnableStillPin is set.
			this.CameraTimer();
			// Saving only after a successful start means the restore branch at the top of the
			// layout reads back the form size that this layout produced.
			Properties.Settings.Default["CameraSelection"] = cameraName;
			Properties.Settings.Default["Size"] = this.Size;
			Properties.Settings.Default.Save();
		}

		/// <summary>
		/// Returns the filter for the first device in the category whose name matches, bound
		/// through its moniker as IBaseFilter. If no name matches, source stays null and null is
		/// returned; with duplicate names, the first one listed wins.
		/// </summary>
		private DirectShowLib.IBaseFilter CreateFilter(System.Guid category, string friendlyname) {
			object source = null;
			System.Guid iid = typeof(DirectShowLib.IBaseFilter).GUID;
			foreach (DirectShowLib.DsDevice dsDevice in DirectShowLib.DsDevice.GetDevicesOfCat(category)) {
				// string.CompareTo is a culture-sensitive, case-sensitive comparison; a result of
				// 0 means the names are equal.
				if (dsDevice.Name.CompareTo(friendlyname) == 0) {
					dsDevice.Mon.BindToObject(null, null, ref iid, out source);
					break;
				}
			}
			return (DirectShowLib.IBaseFilter)source;
		}

		/// <summary>
		/// A one-shot 1 second timer. Its handler runs on the UI thread (the form synchronizes
		/// it), as it recentres the form.
		/// </summary>
		public void WindowTimer() {
			System.Timers.Timer timer = new System.Timers.Timer();
			timer.SynchronizingObject = this;
			timer.Elapsed += new System.Timers.ElapsedEventHandler(this.ActiveWindowTimer);
			timer.AutoReset = false;
			timer.Interval = 1000;
			timer.Start();
		}

		/// <summary>
		/// Takes one snapshot of running processes and brings forward the main window of every
		/// process with the first fixed name. It then does the same for the second name, so when
		/// both exist the second one's window ends up activated last.
		/// </summary>
		private void ActiveWindowTimer(object myObject, EventArgs myEventArgs) {
			Process[] processes = Process.GetProcesses();
			foreach (var proc in processes) {
				if (ProcessIsSelf(proc)) {
					ActivateSelf(proc.MainWindowHandle);
				}
			}
			foreach (var proc2 in processes) {
				if (ProcessIsWdm32(proc2)) {
					ActivateSelf(proc2.MainWindowHandle);
				}
			}
		}
		/// <summary>
		/// Both name checks use a case-insensitive, invariant-culture comparison of the process
		/// name.
		/// </summary>
		public bool ProcessIsSelf(Process proc) {
			return proc.ProcessName.Equals("VixWinSnapShot", StringComparison.InvariantCultureIgnoreCase);
		}
		public bool ProcessIsWdm32(Process proc2) {
			return proc2.ProcessName.Equals("wdm32", StringComparison.InvariantCultureIgnoreCase);
		}
		/// <summary>
		/// Brings a window forward by restoring it, making it foreground and giving it focus.
		/// </summary>
		public void ActivateSelf(IntPtr mainWindowHandle) {
			// If the window is already in the foreground, nothing happens, and that includes the
			// centering below.
			if (mainWindowHandle == GetForegroundWindow())
				return;
			// Command 9 is SW_RESTORE, which restores a minimized or maximized window to its
			// normal size before it is made foreground.
			ShowWindow(mainWindowHandle, 9);
			SetForegroundWindow(mainWindowHandle);
			SetFocus(mainWindowHandle);
			// This centers this form, not the window whose handle was passed in.
			this.CenterToScreen();
		}

		/// <summary>
		/// Arms a single 200 ms shot of OnTimedEvent when EnableStillPin is set; otherwise no timer
		/// is created. Without a SynchronizingObject, the handler runs on a thread-pool thread,
		/// unlike WindowTimer's.
		/// </summary>
		public void CameraTimer() {
			if (Properties.Settings.Default.EnableStillPin == true) {
				System.Timers.Timer mytimer = new System.Timers.Timer();
				mytimer.Elapsed += new System.Timers.ElapsedEventHandler(this.OnTimedEvent);
				mytimer.AutoReset = false;
				mytimer.Interval = 200;
				mytimer.Start();
			}
		}

		/// <summary>
		/// Same pattern as CameraTimer, with a 2000 ms delay and OnTimedEvent2 as the handler;
		/// again it is gated on EnableStillPin and runs off the UI thread.
		/// </summary>
		public void CameraTimer2() {
			if (Properties.Settings.Default.EnableStillPin == true) {
				System.Timers.Timer mytimer = new System.Timers.Timer();
				mytimer.Elapsed += new System.Timers.ElapsedEventHandler(this.OnTimedEvent2);
				mytimer.AutoReset = false;
				mytimer.Interval = 2000;
				mytimer.Start();
			}
		}
	}
}
