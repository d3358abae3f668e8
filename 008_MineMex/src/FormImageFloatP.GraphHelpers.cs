/*
 * Builds and tears down the parts of a DirectShow capture graph for the form: it attaches a video
 * window to a control, sets sample grabbers to 24-bit RGB video with buffer callbacks, sets the
 * capture pin's size and bit depth, shows the pin's property page, and releases the COM objects.
 * SetConfigParms calls SetAndGetAllAvailableResolution, which sets the shared MJPEG field that
 * SetConfigParms then reads to switch the format. Each BufferCB copies one frame only while its
 * want flag is set, then clears the flag and signals its event. CloseInterfaces stops the graph
 * before it removes filters and releases references.
 */
using OpenDentBusiness; 
using Syncfusion.WinForms.Controls; 
using System; 
using System.Drawing; 
using System.Runtime.InteropServices; 
using System.Windows.Forms; 
using DirectShowLib; 
using AMMediaType = DirectShowLib.AMMediaType; 
using IMediaControl = DirectShowLib.IMediaControl; 
using ISampleGrabber = DirectShowLib.ISampleGrabber; 
using ISampleGrabber2 = DirectShowLib.ISampleGrabber2; 
using ISampleGrabber2CB = DirectShowLib.ISampleGrabber2CB; 
using IMediaSample = DirectShowLib.IMediaSample; 
 
namespace MineMex{ 
	public partial class FormImageFloatP:SfForm,DirectShowLib.ISampleGrabberCB,DirectShowLib.ISampleGrabber2CB{ 
		/// <summary>
		/// Gives videoWindow to the control as its owner, makes it visible and sends its window
		/// messages to the control before the handlers are attached.
		/// </summary>
		private void ConfigVideoWindow(Control hControl){ 
			DsError.ThrowExceptionForHR(videoWindow.put_Owner(hControl.Handle)); 
			//docs incorrectly prescribe WS_CHILD instead of its equivalent value 
			videoWindow.put_WindowStyle((WindowStyle)1174405120); 
			DsError.ThrowExceptionForHR(videoWindow.put_Visible(OABool.True)); 
			DsError.ThrowExceptionForHR(videoWindow.put_MessageDrain(hControl.Handle)); 
			AddHandlers(); 
			// Calls the resize handler directly, with no sender or arguments, so placement is
			// applied now rather than on the next resize or move.
			Form1_ResizeMove(null,null); 
		} 
 
		/// <summary>
		/// Gets the window interface by casting graphBuilder, parents it to the control, hides it
		/// and sizes it to the client area.
		/// </summary>
		private void HideVideoWindow(Control hControl){ 
			IVideoWindow pVW=graphBuilder as IVideoWindow; 
			DsError.ThrowExceptionForHR(pVW.put_Owner(hControl.Handle)); 
			// Docs incorrectly prescribe WS_CHILD instead of its equivalent value 
			DsError.ThrowExceptionForHR(pVW.put_WindowStyle(WindowStyle.Child |WindowStyle.ClipChildren | WindowStyle.ClipSiblings)); 
			DsError.ThrowExceptionForHR(pVW.put_Visible(OABool.False)); 
			Rectangle rc=hControl.ClientRectangle; 
			// ClientRectangle starts at (0,0), so Right and Bottom equal the width and height: a
			// 640x480 client area gives SetWindowPosition(0,0,640,480).
			DsError.ThrowExceptionForHR(pVW.SetWindowPosition(0,0,rc.Right,rc.Bottom)); 
		} //HideVideoWindow 
 
		private void ConfigureSampleGrabber(ISampleGrabber sampGrabber){ 
			AMMediaType media=new AMMediaType(); 
			media.majorType=MediaType.Video; 
			media.subType=MediaSubType.RGB24; 
			media.formatType=FormatType.VideoInfo; 
			DsError.ThrowExceptionForHR(sampGrabber.SetMediaType(media)); 
			DsUtils.FreeAMMediaType(media); 
			media=null; 
			// Passing this routes frames to the form's explicit ISampleGrabberCB.BufferCB below.
			DsError.ThrowExceptionForHR(sampGrabber.SetCallback(this,1)); //1=BufferCB 
		} //ConfigureSampleGrabber 
		 
		/// <summary>
		/// Same setup as ConfigureSampleGrabber, but frames reach the ISampleGrabber2CB.BufferCB,
		/// which fills the second buffer.
		/// </summary>
		private void ConfigureSampleGrabber2(ISampleGrabber2 sampGrabber2){ 
			AMMediaType media=new AMMediaType(); 
			media.majorType=MediaType.Video; 
			media.subType=MediaSubType.RGB24; 
			media.formatType=FormatType.VideoInfo; 
			DsError.ThrowExceptionForHR(sampGrabber2.SetMediaType(media)); 
			DsUtils.FreeAMMediaType(media); 
			media=null; 
			DsError.ThrowExceptionForHR(sampGrabber2.SetCallback(this,1)); //1=BufferCB 
		} //ConfigureSampleGrabber2 
 
		/// <summary>Set the video size and bit depth</summary> 
		private void SetConfigParms(IPin pin,int iWidth,int iHeight,short iBPP){ 
			// Reads the pin's current format, changes width, height and bit depth only where the
			// argument is above zero, and writes it back. For example, (640,0,24) sets width 640
			// and 24 bits and keeps the current height.
			AMMediaType media=null; 
			VideoInfoHeader v; 
			IAMStreamConfig videoStreamConfig=pin as IAMStreamConfig; 
			// A pin without stream configuration is left unchanged.
			if(videoStreamConfig==null){ 
				return; 
			} 
			DsError.ThrowExceptionForHR(videoStreamConfig.GetFormat(out media)); 
			try{ 
				v=new VideoInfoHeader(); 
				Marshal.PtrToStructure(media.formatPtr,v); 
				if(iWidth>0){ 
					v.BmiHeader.Width=iWidth; 
				} 
				if(iHeight>0){ 
					v.BmiHeader.Height=iHeight; 
				} 
				if(iBPP>0){ 
					v.BmiHeader.BitCount=iBPP; 
				} 
				Marshal.StructureToPtr(v,media.formatPtr,false); 
				// Must run before the MJPEG check below, because it resets and recomputes that
				// field for this pin.
				SetAndGetAllAvailableResolution(pin); 
				// The header edited above stays, and only the subtype becomes MJPG.
				if(MJPEG=="YES"){ 
					media.majorType=MediaType.Video; 
					media.subType=MediaSubType.MJPG; 
					media.formatType=FormatType.VideoInfo; 
				} 
				videoStreamConfig.SetFormat(media); 
			} finally{ 
				// The format block is freed even when setting the format throws.
				DsUtils.FreeAMMediaType(media); 
				media=null; 
			} 
		} //SetConfigParms 
 
		/// <summary>
		/// Enumerates every capability of the pin. MJPEG tells whether any capability listed
		/// offers motion JPEG.
		/// </summary>
		public void SetAndGetAllAvailableResolution(IPin VideoOutPin){ 
			// A direct cast throws if the pin lacks IAMStreamConfig. SetConfigParms checks this
			// before calling.
			DirectShowLib.IAMStreamConfig videoStreamConfig=(DirectShowLib.IAMStreamConfig) VideoOutPin; 
			DirectShowLib.AMMediaType mediatype=new DirectShowLib.AMMediaType(); 
			DirectShowLib.AMMediaType mediatype1; 
			int iCount; 
			int iSize=0; 
			int hr; 
			hr=videoStreamConfig.GetNumberOfCapabilities(out iCount,out iSize); 
			// iSize is the size of one capability structure, and one buffer is reused for every
			// GetStreamCaps call.
			IntPtr TaskMemPointer=Marshal.AllocCoTaskMem(iSize); 
			MJPEG=""; 
			for(int iFormat=0;iFormat<iCount;iFormat++){ 
				hr=videoStreamConfig.GetStreamCaps(iFormat,out mediatype1,TaskMemPointer); 
				VideoInfoHeader v=new VideoInfoHeader(); 
				Marshal.PtrToStructure(mediatype1.formatPtr,v); 
				// One MJPG capability is enough, and later ones never clear it.
				if(mediatype1.subType==MediaSubType.MJPG) 
					MJPEG="YES"; 
				DsUtils.FreeAMMediaType(mediatype1); 
			} 
			Marshal.FreeCoTaskMem(TaskMemPointer); 
		} 
 
		/// <summary>
		/// Returns false when the pin has no property pages. Otherwise it opens a modal property
		/// frame owned by the form and titled with the pin's name.
		/// </summary>
		public bool DisplayPinPropertyPage(System.Windows.Forms.Form form,IPin pin){ 
			ISpecifyPropertyPages specificproppages=pin as ISpecifyPropertyPages; 
			if(specificproppages==null) 
				return false; 
			DsCAUUID cauuid; 
			DsError.ThrowExceptionForHR(pin.QueryPinInfo(out PinInfo pinInfo)); 
			DsError.ThrowExceptionForHR(specificproppages.GetPages(out cauuid)); 
			object pins=pin; 
			int hr=OleCreatePropertyFrame(form.Handle,0,0,pinInfo.name,1,ref pins,cauuid.cElems,cauuid.pElems,0,0,IntPtr.Zero); 
			Marshal.FreeCoTaskMem(cauuid.pElems); 
			// QueryPinInfo returns the owning filter with a reference that must be released here.
			Marshal.ReleaseComObject(pinInfo.filter); 
			// Checked after cleanup, so the page list and filter reference are freed even when
			// this throws.
			DsError.ThrowExceptionForHR(hr); 
			return true; 
		} 
		private void CloseInterfaces(){ 
			// Errors while stopping or emptying the graph are swallowed so the releases below
			// still run.
			try{ 
				if(this.graphBuilder!=null){ 
					if(m_rot!=null){ 
						m_rot.Dispose(); 
						m_rot=null; 
					} 
					IMediaControl mediaCtrl=graphBuilder as IMediaControl; 
					mediaCtrl.Pause(); 
					mediaCtrl.Stop(); 
					Utils.FilterGraphTools.DisconnectAllPins(graphBuilder); 
					Utils.FilterGraphTools.RemoveAllFilters(graphBuilder); 
					Utils.FilterGraphTools.DisconnectAllPins(graphBuilder); 
					Utils.FilterGraphTools.RemoveAllFilters(graphBuilder); 
					RemoveHandlers(); 
				} 
			} 
			catch(Exception) { } 
			// The VMR9 control and video window are cleared with the renderer so nothing uses them
			// after release.
			if(this.pRenderer!=null){ 
				Marshal.ReleaseComObject(this.pRenderer); 
				this.pRenderer=null; 
				this.windowlessCtrlVmr9=null; 
				this.videoWindow=null; 
			} 
			if(graphBuilder!=null){ 
				Marshal.ReleaseComObject(this.graphBuilder); 
				this.graphBuilder=null; 
				this.mediaControl=null; 
			} 
			if(m_VidControl!=null){ 
				Marshal.ReleaseComObject(this.m_VidControl); 
				this.m_VidControl=null; 
			} 
			if(m_pinStill!=null){ 
				Marshal.ReleaseComObject(this.m_pinStill); 
				this.m_pinStill=null; 
			} 
		} //CloseInterfaces 
		/// <summary>
		/// The callback mode chosen above does not select SampleCB. It releases the sample and
		/// returns 0.
		/// </summary>
		int DirectShowLib.ISampleGrabberCB.SampleCB(double SampleTime,IMediaSample pSample){ 
			Marshal.ReleaseComObject(pSample); 
			return 0; 
		} 
		int DirectShowLib.ISampleGrabberCB.BufferCB(double SampleTime,IntPtr pBuffer,int BufferLen){ 
			// One-shot request: the flag is cleared first, then BufferLen bytes are copied, so
			// m_ipBuffer must hold a whole frame. The event is set only after the copy ends.
			if(m_WantOne){ 
				m_WantOne=false; 
				CopyMemory(m_ipBuffer,pBuffer,BufferLen); 
				m_PictureReady.Set(); 
			} 
			return 0; 
		} 
		int DirectShowLib.ISampleGrabber2CB.SampleCB(double SampleTime,IMediaSample pSample){ 
			Marshal.ReleaseComObject(pSample); 
			return 0; 
		} 
		/// <summary>
		/// Mirrors the first BufferCB for the second grabber, using its own flag, buffer and event.
		/// </summary>
		int DirectShowLib.ISampleGrabber2CB.BufferCB(double SampleTime,IntPtr pBuffer,int BufferLen){ 
			if(m_WantOne2){ 
				m_WantOne2=false; 
				CopyMemory(m_ipBuffer2,pBuffer,BufferLen); 
				m_PictureReady2.Set(); 
			} 
			return 0; 
		} 
    }
}
