using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using CommonLib.Helper;
using CommonWPFLib.Helper;
using CommonWPFLib.ModelView.Controller;
using CommonWPFLib.ModelView.Helper;
using CommonWPFLib.ModelView.ViewModels;
using CommonWPFLib.Windows;
using Sfb.Shared.Logging;
using Touchless.Vision.Camera;
using Touchless.Vision.Contracts;
using Touchless.Vision.Service;
using CameraService = Touchless.Vision.Camera.CameraService;

namespace InstructorApp.ViewModels
{
	public class WebCamAuthViewModel : UserAuthViewModel
	{
		private readonly Log Log = Log.GetLog<WebCamAuthViewModel>();
		private readonly TouchlessService touchlessService = new TouchlessService();
		private readonly StopWatch sw = new StopWatch();


		private bool referenceImageVisible;
		private bool cameraControlHidden;
		private bool webCamNotFound;
		private bool showWebcamErrorAgain = true;
		private Camera selectedCamera;
		private ObservableCollection<Camera> cameraList = new ObservableCollection<Camera>();
		private BitmapSource currentImage;
		private BitmapSource referenceImageSource;

		private const int CaptureHeight = 480;
		private const int CaptureWidth = 640;
		private Thread imageUpdateThread;
		private Thread imageCapturingThread;
		private bool newFrame;
		/// <summary>
		/// Guards LastFrame between the camera callback, the UI update and reference capture.
		/// </summary>
		private readonly object lastFrameLock = new object();
		private const int skipLimit = 150;

		#region Installer constants

		private const string vcProdCodeX86 = "{F0C3E5D1-1ADE-321E-8167-68EF0DE699A5}";
		private const string vcProdCodeX64 = "{1D8E6291-B0D5-35EC-8441-6616F567A0F7}";
		private const string vcProdTitle = @"Visual C++ 2010 SP1 Redistributable Package";

		private readonly Uri vcProdUrlX86 = new Uri(@"http://www.microsoft.com/downloads/details.aspx?FamilyID=C32F406A-F8FC-4164-B6EB-5328B8578F03");
		private readonly Uri vcDownloadUrlX86 = new Uri(@"https://download.microsoft.com/download/C/6/D/C6D0FD4E-9E53-4897-9B91-836EBA2AACD3/vcredist_x86.exe");

		private readonly Uri vcProdUrlX64 = new Uri(@"http://www.microsoft.com/downloads/details.aspx?FamilyID=C68CCBB6-75EF-4C9D-A326-879EAB4FCDF8");
		private readonly Uri vcDownloadUrlX64 = new Uri(@"https://download.microsoft.com/download/A/8/0/A80747C3-41BD-45DF-B505-E9710D2744E0/vcredist_x64.exe");

		/// <summary>
		/// Mirrors the Windows Installer state codes; ADVERTISED and REMOVED share the value 1.
		/// </summary>
		public enum INSTALLSTATE
		{
			INSTALLSTATE_NOTUSED = -7,  // component disabled
			INSTALLSTATE_BADCONFIG = -6,  // configuration data corrupt
			INSTALLSTATE_INCOMPLETE = -5,  // installation suspended or in progress
			INSTALLSTATE_SOURCEABSENT = -4,  // run from source, source is unavailable
			INSTALLSTATE_MOREDATA = -3,  // return buffer overflow
			INSTALLSTATE_INVALIDARG = -2,  // invalid function argument
			INSTALLSTATE_UNKNOWN = -1,  // unrecognized product or feature
			INSTALLSTATE_BROKEN = 0,  // broken
			INSTALLSTATE_ADVERTISED = 1,  // advertised feature
			INSTALLSTATE_REMOVED = 1,  // component being removed (action state, not settable)
			INSTALLSTATE_ABSENT = 2,  // uninstalled (or action state absent but clients remain)
			INSTALLSTATE_LOCAL = 3,  // installed on local drive
			INSTALLSTATE_SOURCE = 4,  // run from source, CD or net
			INSTALLSTATE_DEFAULT = 5,  // use default, local or source
		}
		#endregion

		public WebCamAuthViewModel(UserAuthViewModel parent, IController controller)
			: base(controller)
		{
			this.parent = parent;
		}

		public bool ShowWebcamErrorAgain
		{
			get { return showWebcamErrorAgain; }
			set { showWebcamErrorAgain = value; OnPropertyChanged(() => ShowWebcamErrorAgain); }
		}

		public bool ReferenceImageVisible
		{
			get { return referenceImageVisible; }
			set
			{
				referenceImageVisible = value;
				OnPropertyChanged(() => ReferenceImageVisible);
			}
		}

		public bool CameraControlHidden
		{
			get { return cameraControlHidden; }
			set
			{
				cameraControlHidden = value;
				OnPropertyChanged(() => CameraControlHidden);
			}
		}

		public bool WebCamNotFound
		{
			get { return webCamNotFound; }
			set
			{
				webCamNotFound = value;
				OnPropertyChanged(() => WebCamNotFound);
			}
		}

		public Camera SelectedCamera
		{
			get { return selectedCamera; }
			set
			{
				selectedCamera = value;
				OnPropertyChanged(() => SelectedCamera);
			}
		}

		public ObservableCollection<Camera> CameraList
		{
			get { return cameraList; }
			set
			{
				cameraList = value;
				OnPropertyChanged(() => CameraList);
			}
		}

		public BitmapSource CurrentImage
		{
			get
			{
				return currentImage;
			}
			set
			{
				currentImage = value;
				// The value is always stored, but bindings are only notified while
				// CurrentImageVisible is true.
				if (CurrentImageVisible) OnPropertyChanged(() => CurrentImage);
			}
		}

		public BitmapSource ReferenceImageSource
		{
			get { return referenceImageSource; }
			private set
			{
				referenceImageSource = value;
				// A non-null image makes the reference visible; null does not hide it.
				if (value != null) ReferenceImageVisible = true;
				OnPropertyChanged(() => ReferenceImageSource);
			}
		}

		public event EventHandler AuthenticationAborted;

		public virtual void OnAuthenticationAborted()
		{
			if (AuthenticationAborted != null)
				AuthenticationAborted(this, EventArgs.Empty);
		}

		public ICommand TakeReferenceImageCommand
		{
			get { return new DelegateCommand(TakeReferenceImage); }
		}

		private void TakeReferenceImage()
		{
			if (LastFrame != null)
			{
				lock (lastFrameLock)
				{
					// Cloned so the reference survives LastFrame being disposed when the next
					// frame arrives.
					ReferenceImage = (Bitmap)LastFrame.Clone();
					ReferenceImageSource = ImageSourceHelper.BitmapToBitmapSource(LastFrame);
				}
			}
		}

		public ICommand BeginTestCommand
		{
			get { return new DelegateCommand(BeginTest, CanExecuteBeginTest); }
		}

		private void BeginTest()
		{
			OnUserAuthenticated(new UserAuthenticatedEventArgs() { AuthMode = AuthMode.WebCam });
			// Reset so the next test needs the details confirmed again.
			UserDetailsConfirmed = false;
		}

		private bool CanExecuteBeginTest()
		{
			// Enabled only with a reference image, confirmed details and a parent that reports
			// complete user data; a parent that is not a UserAuthViewModel disables it.
			var userAuthParent = parent as UserAuthViewModel;

			if (ReferenceImage != null && UserDetailsConfirmed)
			{
				if (userAuthParent != null && userAuthParent.CheckUserDataComplete())
					return true;
			}

			return false;
		}

		protected override void ChangeCamera()
		{
			Stop();
			Start();
		}

		public ICommand CameraOptionsCommand
		{
			get { return new DelegateCommand(CameraOptions); }
		}

		private void CameraOptions()
		{
			if (touchlessService != null && FrameSource != null)
				FrameSource.Camera.ShowPropertiesDialog();
		}

		public Bitmap ReferenceImage { get; private set; }
		public byte[] FirstControlImage { get; private set; }
		public byte[] SecondControlImage { get; private set; }

		CameraFrameSource FrameSource { get; set; }
		Bitmap LastFrame { get; set; }

		protected override int FPS
		{
			get { return base.FPS; }
			set
			{
				base.FPS = value;
				if ((FrameSource != null) && (FrameSource.Camera != null))
				{
					FrameSource.Camera.Fps = value;
				}
				// 1000 ms divided by FPS and rounded, e.g. 10 fps gives 100 ms and 3 fps gives 333
				// ms; FPS must be nonzero, or Convert.ToInt32 throws on the infinite result.
				TimeBetweenFrames = Convert.ToInt32(1000.0 / FPS);
			}
		}

		int TimeBetweenFrames { get; set; }

		protected override void Init()
		{
			// Any exception while listing cameras is treated as a missing VC++ runtime. With no
			// cameras the control is hidden; otherwise the first camera is selected and started.
			CameraList.Clear();
			WebCamNotFound = false;
			CameraControlHidden = false;
			ReferenceImageSource = null;

			try
			{
				foreach (Camera device in CameraService.AvailableCameras)
				{
					CameraList.Add(device);
				}
			}
			catch
			{
				HandleMissingRuntimeError();
			}

			if (CameraList.Count > 0)
			{
				SelectedCamera = CameraList[0];
				Start();
			}
			else
			{
				WebCamNotFound = true;
				CameraControlHidden = true;
			}
		}

		/// <summary>
		/// Order matters: the NewFrame handler is detached before processing stops and the camera
		/// is disposed, and the source is unregistered last. LastFrame is cleared so no stale frame
		/// can become the reference image. The capturing thread is not touched here;
		/// StopTestCapturing ends it.
		/// </summary>
		protected override void Stop()
		{
			if ((imageUpdateThread != null) && (imageUpdateThread.IsAlive))
			{
				Log.Debug("Stopping imageUpdateThread and abort Image Processing");
				imageUpdateThread.Abort();
				imageUpdateThread = null;
			}
			if (FrameSource != null)
			{
				Log.Debug("Free WebCam Source Resources and Handles");
				FrameSource.NewFrame -= frameSource_NewFrame;
				touchlessService.StopFrameProcessing();
				FrameSource.Camera.Dispose();
				Log.Debug("Unregister Frame Source");
				touchlessService.Unregister(FrameSource);
				FrameSource = null;
			}
			Log.Debug("Stopping StopWatch");
			if ((sw != null) && (sw.IsRunning))
			{
				sw.Stop();
			}
			LastFrame = null;
		}

		/// <summary>
		/// Calls Stop first, so only one frame source and one update thread exist at a time. A
		/// registration failure is only reported; the update thread still starts, and with no
		/// SelectedCamera it runs without frames.
		/// </summary>
		public void Start()
		{
			Log.TraceBeginMethod();
			Stop();
			CurrentImageVisible = true;
			sw.Reset();
			sw.Start();

			if (SelectedCamera != null)
			{
				Log.Debug("Create new FrameSource from Selected WebCam: " + SelectedCamera.Name);
				FrameSource = new CameraFrameSource(SelectedCamera);
				FrameSource.Camera.CaptureHeight = CaptureHeight;
				FrameSource.Camera.CaptureWidth = CaptureWidth;
				// Camera rate is set directly here and does not go through the FPS property, so
				// TimeBetweenFrames is not recalculated.
				FrameSource.Camera.Fps = 10;
				// Rotate180FlipX equals RotateNoneFlipY, a vertical flip only.
				FrameSource.Camera.RotateFlip = System.Drawing.RotateFlipType.Rotate180FlipX;

				FrameSource.NewFrame += frameSource_NewFrame;

				try
				{
					Log.Debug("Registering FrameSource in the WebCam Service");
					touchlessService.Register(FrameSource);

					touchlessService.StartFrameProcessing();
				}
				catch (Exception e)
				{
					Log.Error("Error during Camera Registering", null, e);
					StatusDialog.ShowErrorDialog(e, "We are sorry, but it is unable to quire camera resource\r\nfor processing. Please check whether WebCam is accessible by the Client Application\r\nand try again.\r\nError: " + e.Message, "Could not Start Camera for Processing", CommonWPFLib.ModelView.StatusDialog.StatusBoxButtons.OK, Controller);
				}
			}

			Log.Debug("Creating new Image Processing Thread");
			imageUpdateThread = new Thread(() =>
													{
														while (true)
														{
															// Polling newFrame caps UI refreshes at one per
															// TimeBetweenFrames, however often the camera raises
															// NewFrame.
															Thread.Sleep(TimeBetweenFrames);

															if (newFrame)
															{
																// The flag is cleared before the UI update, so a
																// frame arriving meanwhile sets it again and is
																// picked up on the next pass.
																newFrame = false;
																try
																{
																	// Marshalling is skipped once dispatcher shutdown
																	// has begun, so the background loop does not try to
																	// Invoke into a closing application.
																	if (Application.Current != null &&
																		 Application.Current.Dispatcher != null &&
																		 !Application.Current.Dispatcher.HasShutdownStarted &&
																		 !Application.Current.Dispatcher.HasShutdownFinished)
																	{
																		Application.Current.Dispatcher.Invoke(() =>
																																{
																																	if (LastFrame != null)
																																	{
																																		// The lock is held for the whole JPEG encode so
																																		// frameSource_NewFrame cannot dispose LastFrame
																																		// while it is being saved.
																																		lock (lastFrameLock)
																																		{
																																			try
																																			{
																																				using (var ms = new MemoryStream())
																																				{
																																					// Round-trips through JPEG to turn the
																																					// System.Drawing bitmap into a WPF bitmap; OnLoad
																																					// reads the whole stream before the using block
																																					// disposes it.
																																					LastFrame.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
																																					ms.Seek(0, SeekOrigin.Begin);

																																					var bmpImage = new WriteableBitmap(BitmapDecoder.Create(ms,
																																																											  BitmapCreateOptions
																																																												  .PreservePixelFormat,
																																																											  BitmapCacheOption.OnLoad).Frames.Single());
																																					// Frozen so the bitmap can be used by bindings on
																																					// any thread and can no longer change.
																																					bmpImage.Freeze();

																																					CurrentImage = bmpImage;
																																				}
																																				return;
																																			}
																																			catch (Exception e)
																																			{
																																				Log.Warn(string.Format("Error while Image Update,\r\nMessage '{0}'", e.Message));
																																			}
																																		}
																																	}
																																}, System.Windows.Threading.DispatcherPriority.Background);
																	}
																}
																catch (ThreadAbortException)
																{
																	Log.Debug("Thread abort requested, exit thread");
																	break;
																}
																catch (Exception e)
																{
																	Log.Warn(string.Format("Error while Image Update, Message '{0}'", e.Message));
																}
															}
														}
													})
					   {
						   Name = "ImageUpdateThread",
						   IsBackground = true
					   };

			imageUpdateThread.Start();
			Log.TraceEndMethod();
		}

		void frameSource_NewFrame(IFrameSource frameSource, Frame frame, double fps)
		{
			try
			{
				// Runs on the camera's thread; the image is cloned so LastFrame stays valid
				// independently of the frame object. The very first frame is stored without
				// setting newFrame, so the display only refreshes from the second frame on.
				if (LastFrame != null)
				{
					lock (lastFrameLock)
					{
						newFrame = true;
						// The old frame is disposed and replaced under the lock, so readers that
						// take the lock never see a disposed bitmap.
						LastFrame.Dispose();
						LastFrame = (Bitmap)frame.Image.Clone();
						return;
					}
				}
				LastFrame = (Bitmap)frame.Image.Clone();
			}
			catch (Exception e)
			{
				Log.Warn("Could not clone CameraFrame into Temporary Store,\r\nMessage: " + e.Message);
			}
		}

		/// <summary>
		/// Both control images start as the same frame. Afterwards Rotate runs every 30,000 to
		/// 59,999 ms (the upper bound of Next is exclusive) until StopTestCapturing aborts the
		/// thread.
		/// </summary>
		public void StartTestCapturing()
		{
			Log.TraceBeginMethod();

			Log.Info("Begin capturing of webcam Images for Auth");
			//hide controls
			Log.Trace("Hide Webcam control at test Start");
			CameraControlHidden = true;
			ReferenceImageVisible = false;

			Log.Trace("Take Test Start References");
			FirstControlImage = BitmapSourceToArray(CurrentImage);
			SecondControlImage = BitmapSourceToArray(CurrentImage);

			Log.Trace("Initialize Capturing thread");
			imageCapturingThread = new Thread(() =>
														 {
															 Random r = new Random();
															 while (true)
															 {
																 try
																 {
																	 Rotate();
																	 Thread.Sleep(r.Next(30000, 60000));
																 }
																 catch (ThreadAbortException)
																 {
																	 Log.Debug("Thread abort requested, exit thread");
																	 break;
																 }
																 catch (Exception e)
																 {
																	 Log.Error("Could not rotate Image", null, e);
																 }
															 }
														 })
				 {
					 Name = "imageCapturingThread",
					 IsBackground = true
				 };

			Log.Debug("Start Capturing thread");
			imageCapturingThread.Start();

			Log.TraceEndMethod();
		}

		public void Rotate()
		{
			if (CurrentImage != null)
				CallBack(() =>
							{
								// Shifts the pair so it always holds the two most recent samples,
								// oldest first.
								FirstControlImage = SecondControlImage;
								SecondControlImage = BitmapSourceToArray(CurrentImage);
							});
		}

		/// <summary>
		/// Encodes at JPEG quality 100. A null source shows the incompatible-webcam dialog and
		/// returns null, so the control images may be null.
		/// </summary>
		byte[] BitmapSourceToArray(BitmapSource source)
		{
			if (source != null)
			{
				JpegBitmapEncoder jpgEncoder = new JpegBitmapEncoder();
				jpgEncoder.Frames.Add(BitmapFrame.Create(source));
				jpgEncoder.QualityLevel = 100;

				Byte[] data = new Byte[0];

				using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
				{
					jpgEncoder.Save(ms);
					data = ms.ToArray();
					ms.Close();
				}

				return data;
			}

			HandleMissingWebcamPicture();
			return null;
		}

		private void HandleMissingWebcamPicture()
		{
			// Answering No sets the field directly, so the dialog stays suppressed for this
			// instance and no change notification is raised.
			if (showWebcamErrorAgain)
			{
				var message = new StringBuilder();
				message.AppendLine("Please note that your webcam seems to be incompatible with the Jalvino Client.");
				message.AppendLine("We strongly recommend to use another webcam in order to undergo the exam.");
				message.AppendLine("If you do so, it will be necessary to start another test.");
				message.AppendLine("Please bear in mind that your test authentication might lead to a negative result,");
				message.AppendLine("if you proceed with the current webcam.");
				message.AppendLine();
				message.AppendLine("Kindly contact our Support Team if you want to receive more information about this issue.");
				message.AppendLine();
				message.AppendLine("Do you want to see this errormessage again, if the same error occurs?");

				var showagain = StatusDialog.ShowStatusDialog(message.ToString(), "Important Notification: ",
				                                              CommonWPFLib.ModelView.StatusDialog.StatusBoxButtons.YesNo, CommonWPFLib.ModelView.StatusDialog.StatusBoxIcons.Information);
				if (showagain == false)
				{
					showWebcamErrorAgain = false;
				}
			}
		}

		public void StopTestCapturing()
		{
			CameraControlHidden = false;
			ReferenceImageVisible = true;
			if (imageCapturingThread != null)
			{
				imageCapturingThread.Abort();
				imageCapturingThread = null;
			}
		}

		private void HandleMissingRuntimeError()
		{
			string vcProdCode = null;
			Uri vcProdUrl = null;
			Uri vcDownUrl = null;

			// A 4-byte pointer means a 32-bit process, which needs the x86 runtime; otherwise the
			// x64 product code and links are used.
			if (IntPtr.Size == 4)
			{
				vcProdCode = vcProdCodeX86;
				vcProdUrl = vcProdUrlX86;
				vcDownUrl = vcDownloadUrlX86;
			}
			else
			{
				vcProdCode = vcProdCodeX64;
				vcProdUrl = vcProdUrlX64;
				vcDownUrl = vcDownloadUrlX64;

			}
			var state = MsiQueryProductState(vcProdCode);
			// Only INSTALLSTATE_DEFAULT counts as installed; every other result, such as UNKNOWN
			// for an absent product, leads to the prompt.
			if (state != INSTALLSTATE.INSTALLSTATE_DEFAULT)
			{
				HandleMissingVcRuntime(vcProdUrl, vcDownUrl);
			}
		}

		private void HandleMissingVcRuntime(Uri prodUrl, Uri downUrl)
		{
			var error = new StringBuilder();
			error.AppendLine("Visual C++ 2010 SP1 Redistributable Package is needed in order");
			error.AppendLine("to use Webcam Authentication");
			error.AppendLine();
			error.AppendLine("Please download and install");
			error.AppendLine("Visual C++ 2010 SP1 Redistributable Package from");
			error.AppendLine(prodUrl.ToString());
			error.AppendLine();
			error.AppendLine("or press YES to install now.");
			error.AppendLine("(en-US package only)");
			error.AppendLine("(Administrator privileges for installation needed,");
			error.AppendLine("(the client will be closed for installation)");
			error.AppendLine("");
			error.AppendLine("press NO to proceed without webcam authentication");

			bool? retVal = StatusDialog.ShowStatusDialog(error.ToString(), "Missing required component ",
																		CommonWPFLib.ModelView.StatusDialog.StatusBoxButtons.YesNo, CommonWPFLib.ModelView.StatusDialog.StatusBoxIcons.Warning);

			// A dialog closed without an answer yields null and counts as No, which aborts
			// authentication.
			if (retVal.GetValueOrDefault(false))
			{
				StatusDialog.ShowStatus("", "Downloading", CommonWPFLib.ModelView.StatusDialog.StatusBoxIcons.Warning);
				WebClient webClient = new WebClient();
				webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(wc_DownloadProgressChanged);
				webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(wc_DownloadFileCompleted);
				// Always downloads to the same temp file name, replacing any earlier download.
				webClient.DownloadFileAsync(downUrl, Path.Combine(Path.GetTempPath(), "vcRedist.exe"));
			}
			else
			{
				OnAuthenticationAborted();
			}
		}

		/// <summary>
		/// A download error is rethrown only to reach the message box. On success the installer is
		/// launched and the application is asked to exit. AuthenticationAborted is raised in every
		/// case.
		/// </summary>
		private void wc_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			StatusDialog.HideStatus();
			try
			{
				if (e.Error != null)
					throw e.Error;
				Process.Start(Path.Combine(Path.GetTempPath(), "vcRedist.exe"));
				if (Controller != null)
					Controller.ExitApplication(true);
			}
			catch (Exception ex)
			{
				System.Windows.MessageBox.Show(ex.GetType() + Environment.NewLine + ex.Message);
			}

			OnAuthenticationAborted();
		}

		private void wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			StatusDialog.SetStatusProgress(e.ProgressPercentage);
		}

		/// <summary>
		/// Without a CharSet the string is marshalled as ANSI and the ANSI entry point of msi.dll
		/// is bound.
		/// </summary>
		[DllImport("msi.dll", SetLastError = true)]
		static extern INSTALLSTATE MsiQueryProductState(string product);

	}
}
