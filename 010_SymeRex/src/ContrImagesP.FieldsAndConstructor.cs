/*
 * Holds the state of a capture form that builds DirectShow graphs for video input devices,
 * receives frames as an ISampleGrabberCB, shows thumbnails and keeps handles for a WebSocket
 * server and a camera API. The constructor loads the controls, records a crash flag, wires the
 * thumbnail controller, restores checkbox states from settings and lists the cameras. Choosing a
 * camera in comboBox1 raises its SelectedIndexChanged handler, so a graph is built inside the
 * constructor. PreCapture is called before that happens.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using DirectShowLib;
using EOSDigital.API;
using Fleck;

namespace SymeRex
{
    public delegate void DelegateAddImage(string imageFilename);

    public partial class ContrImagesP : Form, ISampleGrabberCB
    {
        /// <summary>The patient that the host opened the capture window for.</summary>
        public long PatNum;

        public event ThumbnailImageEventHandler OnImageSizeChanged;

        /// <summary>
        /// Pixel size of the thumbnails, taken from the trackbar.
        /// </summary>
        private int ImageSize
        {
            // The trackbar runs from 0 to 3, so this gives 64, 128, 192 or 256. The default value
            // of 1 gives 128.
            get { return 64 * (trackBarSize.Value + 1); }
        }

        #region Fields
        private int VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE, VIDEOWIDTHSTILL, VIDEOHEIGHTSTILL;
        private int m_VIDEOWIDTH, m_VIDEOHEIGHT, m_stride;
        private double widthRatio, heightRatio;
        private string MJPEG;

        private IGraphBuilder graphBuilder;
        private IMediaControl mediaControl;
        private DsROTEntry m_rot;
        private IBaseFilter theDevice, capFilter, pRenderer, m, pColorSpaceConverter, pColorSpaceConverterDIAGNOCAM;
        private IAMVideoControl m_VidControl;
        private IPin m_pinStill, pRaw, pSmart, pSmartOut, pCaptureOut, pSampleIn, pSample2In, pSample2Out;
        private IPin pRenderIn, pRenderIn2, pRenderAVIIn, pRenderAVIOut, pRenderAVI2In, pRenderAVI2Out;
        private IPin pRenderMJPEGIn, pRenderMJPEGOut, pRenderMJPEG2In, pRenderMJPEG2Out;
        private IPin pColorSpaceConverterIn, pColorSpaceConverterOut, pColorSpaceConverterDIAGNOCAMIn, pColorSpaceConverterDIAGNOCAMOut;
        private IPin pYUVTransformIn, pYUVTransformOut, pYUVTransform2In, pYUVTransform2Out, pYUVTransform3In, pYUVTransform3Out;
        private AMMediaType pmt;
        private ISampleGrabber sampGrabber, sampGrabberFake;
        private IVMRWindowlessControl windowlessCtrlVmr7;
        private IVMRWindowlessControl9 windowlessCtrlVmr9;
        private static readonly Guid CLSID_YUVTransform = new Guid("B7C1E9A2-4D3F-4E8A-9C6B-2F1D0E5A7B34");

        /// <summary>
        /// Marked volatile so that a write from one thread is seen by the other thread without a
        /// lock.
        /// </summary>
        private volatile bool m_WantOne;
        /// <summary>
        /// IntPtr.Zero means that no unmanaged buffer is held.
        /// </summary>
        private IntPtr m_ipBuffer = IntPtr.Zero;
        private IntPtr m_ip = IntPtr.Zero;
        /// <summary>
        /// A ManualResetEvent stays signalled until Reset is called, so every waiter is released by
        /// one Set.
        /// </summary>
        private ManualResetEvent m_PictureReady;
        private int ButtonPressed;
        private Bitmap StillPinImage;

        private ImageViewer m_ActiveImageViewer;
        private ImageDialog m_ImageDialog;
        private ThumbnailController m_Controller;
        private DelegateAddImage m_AddImageDelegate;

        private WebSocketServer server;
        private List<IWebSocketConnection> allSockets;
        private List<string> filenameArray = new List<string>();
        private int FileCopyNumber;

        private Camera MainCamera;
        private CanonAPI APIHandler;
        private bool IsInit;
        /// <summary>
        /// Serialises updates to ErrCount.
        /// </summary>
        private readonly object ErrLock = new object();
        private int ErrCount;
        #endregion

        #region Native methods
        /// <summary>
        /// Writes Key=Value under Section in an ini file. CharSet.Unicode selects the
        /// wide-character entry point.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern bool WritePrivateProfileString(string Section, string Key, string Value, string FilePath);

        /// <summary>
        /// RtlMoveMemory under the name CopyMemory; Length is marshalled as a 32-bit unsigned
        /// value.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "RtlMoveMemory")]
        private static extern void CopyMemory(IntPtr Destination, IntPtr Source, [MarshalAs(UnmanagedType.U4)] int Length);

        [DllImport("user32.dll")]
        private static extern bool UnregisterDeviceNotification(IntPtr handle);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern IntPtr GetDesktopWindow();
        #endregion

        public ContrImagesP()
        {
            InitializeComponent();

            // A run that did not close normally leaves DidCrash set: VMR9 is turned off for this one.
            if (Properties.Settings.Default.DidCrash)
            {
                Properties.Settings.Default.EnableVMR9 = false;
            }
            // Saved at once so the flag is already on disk if the process ends abruptly, and the
            // next run sees it above.
            Properties.Settings.Default.DidCrash = true;
            Properties.Settings.Default.Save();

            FileCopyNumber = 1;
            m_ImageDialog = new ImageDialog();
            m_AddImageDelegate = new DelegateAddImage(AddImage);
            m_Controller = new ThumbnailController();
            m_Controller.OnStart += new ThumbnailControllerEventHandler(m_Controller_OnStart);
            m_Controller.OnAdd += new ThumbnailControllerEventHandler(m_Controller_OnAdd);
            m_Controller.OnAddScrollToBottom += new ThumbnailControllerEventHandler(m_Controller_OnAddScrollToBottom);
            m_Controller.OnEnd += new ThumbnailControllerEventHandler(m_Controller_OnEnd);

            // The checkboxes take their saved states before any camera is chosen, so the graph is
            // built with these options.
            checkBox1.Checked = Properties.Settings.Default.EnableStillPin;
            checkBox4.Checked = Properties.Settings.Default.EnableOneClickCapture;
            checkBox5.Checked = Properties.Settings.Default.EnableVMR9;

            PreCapture();
            foreach (DsDevice device in DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice))
            {
                comboBox1.Items.Add(device.Name);
            }
            // Selecting a camera builds its graph (comboBox1_SelectedIndexChanged); the saved one
            // is taken when it is still there, else the first.
            if (comboBox1.Items.Count == 0)
            {
                button1.Enabled = false;
                button2.Enabled = false;
                checkBox1.Enabled = false;
                checkBox4.Enabled = false;
                checkBox5.Enabled = false;
                // A placeholder entry. Setting SelectedIndex still raises the selection handler,
                // so it also runs when there is no camera.
                comboBox1.Items.Add("Intraoral Camera not found!");
                comboBox1.SelectedIndex = 0;
            }
            else
            {
                // When the saved name is not in the list, or is null, the ComboBox leaves
                // SelectedItem null. The check below then falls back to index 0.
                comboBox1.SelectedItem = Properties.Settings.Default.CameraSelection;
                if (comboBox1.SelectedItem == null)
                {
                    comboBox1.SelectedIndex = 0;
                }
            }
        }
    }
}
