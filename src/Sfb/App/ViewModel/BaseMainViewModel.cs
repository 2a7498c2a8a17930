/*
 * Base view model for a remote frame-buffer window. It creates a VncHelper that holds this
 * instance as its frame-buffer model, and re-raises that helper's connect and disconnect events
 * with itself as sender. Subclasses report failures through OnConnectionError. The bitmap assigned
 * to FrameBuffer is handed out invalidated on each read, and OnFrameBufferChanged raises the
 * change notification that prompts bindings to read it again. The window title follows the
 * controller's software version.
 */
using System;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Windows.Controls;
using System.Windows.Interop;
using CommonLib.Helper;
using CommonWPFLib.ModelView.Controller;
using CommonWPFLib.ModelView.Helper;
using CommonWPFLib.ModelView.ViewModels;
using Sfb.Shared.Logging;
using Sfb.Shared.RfbUtil;
using System.Windows.Forms;

namespace Sfb.App.ViewModel
{
    public class BaseMainViewModel : BaseViewModel, IFrameBufferViewModel
    {
        protected VncHelper vncHelper;
        private readonly Log Log = Log.GetLog<BaseMainViewModel>();

        public bool IsConnected
        {
            get
            {
                // Reports false when no helper exists instead of throwing.
                return vncHelper?.IsConnected ?? false;
            }
        }

        public BaseMainViewModel(IController controller, Image presenter) : base(controller)
        {
            FrameBufferPresenter = presenter;

            vncHelper = new VncHelper { FrameBufferModel = this };
            vncHelper.Disconnected += vncHelper_Disconnected;
            vncHelper.Connected += vncHelper_Connected;
        }

        #region Connection Events
        public event EventHandler Connected;
        private void vncHelper_Connected(object sender, EventArgs e)
        {
            Log.Debug("Vnc Client was Connected");
            // Listeners see this view model as sender and need no reference to the helper.
            Connected?.Invoke(this, EventArgs.Empty);
        }

       

        public event EventHandler Disconnected;
        private void vncHelper_Disconnected(object sender, EventArgs e)
        {
            Log.Debug("Vnc Client was Disconnected");
            Disconnected?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler<GenericEventArgs<string>> ConnectionError;

        public virtual void OnConnectionError(string error)
        {
            Log.Debug("Vnc Client has connection error");
            ConnectionError?.Invoke(this, new GenericEventArgs<string>(error));
        }
        #endregion

        #region IFrameBufferViewModel Members

        public Image FrameBufferPresenter { get; protected set; }

        private InteropBitmap frameBuffer;
        public InteropBitmap FrameBuffer
        {
            get
            {
                if (frameBuffer == null)
                {
                    return null;
                }
                // Invalidate makes the interop bitmap re-read its backing memory, so each read
                // after OnFrameBufferChanged shows the latest pixels.
                frameBuffer.Invalidate();
                // gcCount rises by one per non-null read, and the read that takes it to 21 resets
                // it to 0 and forces a collection, so one read in every 21 collects.
                gcCount++;
                if (gcCount > 20)
                {
                    gcCount = 0;
                    GC.Collect();
                }
                return frameBuffer;
            }
            set
            {
                frameBuffer = value;
                OnPropertyChanged(() => FrameBuffer, false);
            }
        }

        int gcCount = 0;

        public void OnFrameBufferChanged()
        {
            OnPropertyChanged(() => FrameBuffer, false);
        } 
        #endregion

        public string WindowTitle
        {
            get
            {
                // A missing controller is handled like an empty or blank version: only the fixed
                // title is returned.
                if (string.IsNullOrWhiteSpace(Controller?.SoftwareVersion))
                {
                    return "Jalvino Client";
                }
                return string.Format("Jalvino Client - {0}", Controller.SoftwareVersion);
            }
        }

        public void OnWindowTitleChanged()
        {
            OnPropertyChanged(() => WindowTitle, false);
        }
    }


}
