using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using DirectShowLib;
using EOSDigital.API;
using Fleck;

namespace MineMex
{
	public partial class FormImageFloatP
	{
		public FormImageFloatP()
		{
			InitializeComponent();
		}

		/// <summary>The patient that the host opened the window for.</summary>
		public long PatNum { get; set; }

		private System.ComponentModel.IContainer components = null;
		private Panel panel1;
		private PictureBox pictureBox1;
		private ComboBox comboBox1;
		private TextBox textBox1;
		private CheckBox checkBox1;
		private CheckBox checkBox2;
		private CheckBox checkBox3;
		private CheckBox checkBox4;
		private CheckBox checkBox5;
		private Button button1;
		private Button button2;
		private NewButton button3;
		private Button buttonBrowseFolder;
		private Button buttonCategory;
		private Button buttonCancel;
		private TrackBar trackBarSize;
		private ListBox listBox1;
		private FlowLayoutPanel flowLayoutPanelMain;
		private System.Windows.Forms.Timer airneffolderTimer;
		private System.Windows.Forms.Timer snowyfolderTimer;
		private System.Windows.Forms.Timer MD1070Timer;

		// DirectShow graph
		private IGraphBuilder graphBuilder;
		private IMediaControl mediaControl;
		private IVideoWindow videoWindow;
		private DsROTEntry m_rot;
		private IBaseFilter capFilter, theDevice, pRenderer, pColorSpaceConverter, pColorSpaceConverterDIAGNOCAM;
		private IVMRWindowlessControl9 windowlessCtrlVmr9;
		private IVMRWindowlessControl windowlessCtrlVmr7;
		private IAMVideoControl m_VidControl;
		private IPin m_pinStill;
		private IPin pCaptureOut, pRaw, pSmart, pSmartOut, pRenderIn, pRenderIn2, pSampleIn, pSample2In, pSample2Out, pSampleFakeIn, pSampleFakeOut;
		private IPin pYUVTransformIn, pYUVTransformOut, pYUVTransform2In, pYUVTransform2Out, pYUVTransform3In, pYUVTransform3Out;
		private IPin pRenderAVIIn, pRenderAVIOut, pRenderAVI2In, pRenderAVI2Out, pRenderMJPEGIn, pRenderMJPEGOut, pRenderMJPEG2In, pRenderMJPEG2Out;
		private IPin pColorSpaceConverterIn, pColorSpaceConverterOut, pColorSpaceConverterDIAGNOCAMIn, pColorSpaceConverterDIAGNOCAMOut;
		private AMMediaType pmt;
		private ISampleGrabber sampGrabber, sampGrabberFake;
		private ISampleGrabber2 sampGrabber2;
		private static Guid CLSID_YUVTransform = new Guid("B7C1E9A2-4D3F-4E8A-9C6B-2F1D0E5A7B34");

		// Frame sizes and the frames the grabbers copy
		private int VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE, VIDEOWIDTHSTILL, VIDEOHEIGHTSTILL, m_VIDEOWIDTH, m_VIDEOHEIGHT, m_stride;
		private int ButtonPressed, FileCopyNumber;
		private string MJPEG;
		private double widthRatio, heightRatio;
		private volatile bool m_WantOne, m_WantOne2;
		private IntPtr m_ip, m_ip2, m_ipBuffer, m_ipBuffer2;
		private ManualResetEvent m_PictureReady, m_PictureReady2;
		private Bitmap StillPinImage;

		// Wireless sources
		private bool iPhoneButtonPressed;
		private List<string> filenameArray = new List<string>();
		private WebSocketServer server;
		private List<IWebSocketConnection> allSockets;
		private Camera MainCamera;
		private CanonAPI APIHandler;
		private bool IsInit;

		// Thumbnail strip
		private delegate void DelegateAddImage(string imageFilename);
		private ThumbnailController m_Controller;
		private ImageDialog m_ImageDialog;
		private ImageViewer m_ActiveImageViewer;
		private DelegateAddImage m_AddImageDelegate;
		private event ThumbnailImageEventHandler OnImageSizeChanged;
		private int ImageSize => trackBarSize.Value;

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.panel1 = new System.Windows.Forms.Panel();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.comboBox1 = new System.Windows.Forms.ComboBox();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.button3 = new MineMex.NewButton();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.checkBox2 = new System.Windows.Forms.CheckBox();
			this.checkBox3 = new System.Windows.Forms.CheckBox();
			this.checkBox4 = new System.Windows.Forms.CheckBox();
			this.checkBox5 = new System.Windows.Forms.CheckBox();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.buttonBrowseFolder = new System.Windows.Forms.Button();
			this.buttonCategory = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.trackBarSize = new System.Windows.Forms.TrackBar();
			this.listBox1 = new System.Windows.Forms.ListBox();
			this.flowLayoutPanelMain = new System.Windows.Forms.FlowLayoutPanel();
			this.airneffolderTimer = new System.Windows.Forms.Timer(this.components);
			this.snowyfolderTimer = new System.Windows.Forms.Timer(this.components);
			this.MD1070Timer = new System.Windows.Forms.Timer(this.components);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.trackBarSize)).BeginInit();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.panel1.BackColor = System.Drawing.Color.Black;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(640, 480);
			this.panel1.TabIndex = 0;
			this.panel1.Click += new System.EventHandler(this.panel1_Click);
			// 
			// pictureBox1
			// 
			this.pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.pictureBox1.Location = new System.Drawing.Point(0, 0);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(640, 480);
			this.pictureBox1.TabIndex = 1;
			this.pictureBox1.TabStop = false;
			this.pictureBox1.Visible = false;
			// 
			// comboBox1
			// 
			this.comboBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox1.Location = new System.Drawing.Point(648, 8);
			this.comboBox1.Name = "comboBox1";
			this.comboBox1.Size = new System.Drawing.Size(141, 21);
			this.comboBox1.TabIndex = 2;
			this.comboBox1.SelectedIndexChanged += new System.EventHandler(this.comboBox1_SelectedIndexChanged);
			// 
			// button1
			// 
			this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.button1.Location = new System.Drawing.Point(648, 36);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(141, 24);
			this.button1.TabIndex = 3;
			this.button1.Text = "button1";
			// 
			// button2
			// 
			this.button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.button2.Location = new System.Drawing.Point(648, 64);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(141, 24);
			this.button2.TabIndex = 4;
			this.button2.Text = "Pause";
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// button3
			// 
			this.button3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.button3.Location = new System.Drawing.Point(648, 92);
			this.button3.Name = "button3";
			this.button3.Size = new System.Drawing.Size(141, 24);
			this.button3.TabIndex = 5;
			this.button3.Text = "Live";
			this.button3.Click += new System.EventHandler(this.button3_Click);
			// 
			// checkBox1
			// 
			this.checkBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.checkBox1.Location = new System.Drawing.Point(648, 122);
			this.checkBox1.Name = "checkBox1";
			this.checkBox1.Size = new System.Drawing.Size(141, 20);
			this.checkBox1.TabIndex = 6;
			this.checkBox1.Text = "Still Pin";
			this.checkBox1.Click += new System.EventHandler(this.checkBox1_Click);
			// 
			// checkBox2
			// 
			this.checkBox2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.checkBox2.Location = new System.Drawing.Point(648, 144);
			this.checkBox2.Name = "checkBox2";
			this.checkBox2.Size = new System.Drawing.Size(141, 20);
			this.checkBox2.TabIndex = 7;
			this.checkBox2.Text = "Trigger";
			this.checkBox2.Click += new System.EventHandler(this.checkBox2_Click);
			// 
			// checkBox3
			// 
			this.checkBox3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.checkBox3.Location = new System.Drawing.Point(648, 166);
			this.checkBox3.Name = "checkBox3";
			this.checkBox3.Size = new System.Drawing.Size(141, 20);
			this.checkBox3.TabIndex = 8;
			this.checkBox3.Text = "External Trigger";
			this.checkBox3.Click += new System.EventHandler(this.checkBox3_Click);
			// 
			// checkBox4
			// 
			this.checkBox4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.checkBox4.Location = new System.Drawing.Point(648, 188);
			this.checkBox4.Name = "checkBox4";
			this.checkBox4.Size = new System.Drawing.Size(141, 20);
			this.checkBox4.TabIndex = 9;
			this.checkBox4.Text = "One Click Capture";
			this.checkBox4.Click += new System.EventHandler(this.checkBox4_Click);
			// 
			// checkBox5
			// 
			this.checkBox5.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.checkBox5.Location = new System.Drawing.Point(648, 210);
			this.checkBox5.Name = "checkBox5";
			this.checkBox5.Size = new System.Drawing.Size(141, 20);
			this.checkBox5.TabIndex = 10;
			this.checkBox5.Text = "VMR9";
			this.checkBox5.Click += new System.EventHandler(this.checkBox5_Click);
			// 
			// textBox1
			// 
			this.textBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.textBox1.Location = new System.Drawing.Point(648, 236);
			this.textBox1.Name = "textBox1";
			this.textBox1.ReadOnly = true;
			this.textBox1.Size = new System.Drawing.Size(40, 20);
			this.textBox1.TabIndex = 11;
			this.textBox1.TabStop = false;
			this.textBox1.Text = "0";
			// 
			// buttonBrowseFolder
			// 
			this.buttonBrowseFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonBrowseFolder.Location = new System.Drawing.Point(648, 264);
			this.buttonBrowseFolder.Name = "buttonBrowseFolder";
			this.buttonBrowseFolder.Size = new System.Drawing.Size(141, 24);
			this.buttonBrowseFolder.TabIndex = 12;
			this.buttonBrowseFolder.Text = "Import Files...";
			this.buttonBrowseFolder.Click += new System.EventHandler(this.buttonBrowseFolder_Click);
			// 
			// buttonCategory
			// 
			this.buttonCategory.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCategory.Location = new System.Drawing.Point(648, 292);
			this.buttonCategory.Name = "buttonCategory";
			this.buttonCategory.Size = new System.Drawing.Size(141, 24);
			this.buttonCategory.TabIndex = 13;
			this.buttonCategory.Text = "Category...";
			this.buttonCategory.Click += new System.EventHandler(this.buttonCategory_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.Location = new System.Drawing.Point(648, 320);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(141, 24);
			this.buttonCancel.TabIndex = 14;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// trackBarSize
			// 
			this.trackBarSize.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.trackBarSize.Location = new System.Drawing.Point(648, 350);
			this.trackBarSize.Maximum = 256;
			this.trackBarSize.Minimum = 64;
			this.trackBarSize.Name = "trackBarSize";
			this.trackBarSize.Size = new System.Drawing.Size(141, 45);
			this.trackBarSize.SmallChange = 8;
			this.trackBarSize.LargeChange = 32;
			this.trackBarSize.TabIndex = 15;
			this.trackBarSize.TickFrequency = 32;
			this.trackBarSize.Value = 96;
			this.trackBarSize.ValueChanged += new System.EventHandler(this.trackBarSize_ValueChanged);
			// 
			// listBox1
			// 
			this.listBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.listBox1.Location = new System.Drawing.Point(648, 400);
			this.listBox1.Name = "listBox1";
			this.listBox1.Size = new System.Drawing.Size(141, 69);
			this.listBox1.TabIndex = 16;
			this.listBox1.SelectedIndexChanged += new System.EventHandler(this.listBox1_SelectedIndexChanged);
			// 
			// flowLayoutPanelMain
			// 
			this.flowLayoutPanelMain.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.flowLayoutPanelMain.AutoScroll = true;
			this.flowLayoutPanelMain.Location = new System.Drawing.Point(0, 484);
			this.flowLayoutPanelMain.Name = "flowLayoutPanelMain";
			this.flowLayoutPanelMain.Size = new System.Drawing.Size(797, 123);
			this.flowLayoutPanelMain.TabIndex = 17;
			// 
			// airneffolderTimer
			// 
			this.airneffolderTimer.Interval = 1000;
			this.airneffolderTimer.Tick += new System.EventHandler(this.airneffolderTimer_Tick_1);
			// 
			// snowyfolderTimer
			// 
			this.snowyfolderTimer.Interval = 1000;
			this.snowyfolderTimer.Tick += new System.EventHandler(this.snowyfolderTimer_Tick_1);
			// 
			// MD1070Timer
			// 
			this.MD1070Timer.Interval = 1000;
			this.MD1070Timer.Tick += new System.EventHandler(this.MD1070Timer_Tick_1);
			// 
			// FormImageFloatP
			// 
			this.ClientSize = new System.Drawing.Size(797, 607);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.comboBox1);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button3);
			this.Controls.Add(this.checkBox1);
			this.Controls.Add(this.checkBox2);
			this.Controls.Add(this.checkBox3);
			this.Controls.Add(this.checkBox4);
			this.Controls.Add(this.checkBox5);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.buttonBrowseFolder);
			this.Controls.Add(this.buttonCategory);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.trackBarSize);
			this.Controls.Add(this.listBox1);
			this.Controls.Add(this.flowLayoutPanelMain);
			this.MinimumSize = new System.Drawing.Size(813, 646);
			this.Name = "FormImageFloatP";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "LANRAREL Snapshot";
			this.Load += new System.EventHandler(this.Form1_FormLoad);
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form1_FormClosed);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.trackBarSize)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
