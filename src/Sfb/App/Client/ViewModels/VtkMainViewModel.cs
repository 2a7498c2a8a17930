using CommonLib.Extensions;
using CommonWPFLib.ModelView.Controller;
using Sfb.App.Client.VncProxy;
using Sfb.App.ViewModel;
using Sfb.Shared.Logging;
using Sfb.Shared.VesselTraining;
using Sfb.Shared.VncProxy;
using Sfb.VCloud;
using System;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Sfb.App.Client.ViewModels
{
    /// <summary>
    /// View model for a course session: it asks the service for a VM, shows its screen by VNC,
    /// keeps the allocation alive and releases it on disconnect.
    /// </summary>
    public class VtkMainViewModel : BaseMainViewModel, IMainViewModel
    {
        #region Private Members
        private readonly Log Log = Log.GetLog<VtkMainViewModel>();

        private Task _keepAlive;
        private string _vmSoftwarePrefix;
        private string _vmManufacturerPrefix;

        // Keep alive thread
        private CancellationTokenSource _tokenSource;
        private CancellationToken _cancellationToken;

        // Reference to the VtkApiClient
        private readonly IVtkApiClient _vtkApiClient;

        #endregion


        #region .ctor

        public VtkMainViewModel(IController controller, Image presenter, IVtkApiClient vtkApiClient) : base(controller, presenter)
        {
            _vtkApiClient = vtkApiClient;
            // Keep alive thread

            _tokenSource = new CancellationTokenSource();
            // The token is captured per loop, so the keepalive loop and Task.Run both watch the
            // source the loop was started with.
            _cancellationToken = _tokenSource.Token;

            _keepAlive = null;
        }
        #endregion

        #region Public Methods

        public void Connect(string vmAddress, int vmPort, string vmPassword, bool vmCursorLocal)
        {
            Log.Debug("Connecting Virtual Machine: Configuring Connection");

            vncHelper.ConnectionProperties.ServerAddress         = vmAddress;
            // Convert.ToUInt16 throws OverflowException for a port outside 0 to 65535, before any
            // connection is attempted.
            vncHelper.ConnectionProperties.ServerPort            = Convert.ToUInt16(vmPort);
            vncHelper.ConnectionProperties.ServerPassword        = vmPassword;
            vncHelper.ConnectionProperties.IsUsingRepeater       = false;
            vncHelper.ConnectionProperties.IsShared              = true;
            vncHelper.ConnectionProperties.Encoding              = EncodingType.Zlib;
            // The flag is inverted: a local cursor means the remote cursor is not used.
            vncHelper.ConnectionProperties.UseCursorRemotely     = !vmCursorLocal;

            Log.Debug($"Connecting Virtual Machine: {vmAddress}:{vmPort}");
            vncHelper.Connect();
        }


        /// <summary>
        /// Connect to the VM by first connecting to the the vncproxy service, if connection is 
        /// established request a VM and the connect with the communication data from
        /// the service
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="courseOid"></param>
        /// <param name="softwarePrefix"></param>
        /// <param name="publisherPrefix"></param>
        /// <param name="reason"></param>
        public async Task Connect(string userName, int courseOid, string softwarePrefix, string publisherPrefix, VmAllocationReason reason = VmAllocationReason.Exam)
        {
            // Connect VM
            Log.Debug("Initialize Connection to VM, call service for Connection data");
            // The tuple is read as address, port, password and local cursor flag, in that order,
            // by the call below.
            var result = await _vtkApiClient.RequestVmAsync(userName, courseOid, softwarePrefix, publisherPrefix);

            // The prefixes are stored only after the request returns, so a failed request leaves
            // any earlier values in place for Disconnect.
            _vmSoftwarePrefix = softwarePrefix;
            _vmManufacturerPrefix = publisherPrefix;

            Log.Debug($"Connection info received {result.Item1}:{result.Item2}, give vm chance to init");
            Connect(result.Item1, result.Item2, result.Item3, result.Item4);
            StartKeepAlive();
        }

        /// <summary>
        /// Disconnect the VM and jump back to the overview
        /// </summary>
        /// <param name="release"></param>
        /// <param name="asyncCallback"></param>
        public async void Disconnect(bool release, Action asyncCallback, bool quiet)
        {
            Log.Debug("Disconnecting VM");
            // Disconnect VM
            vncHelper.Disconnect();

            // A released VM is no longer kept alive; the next Connect starts the keepalive again.
            if (release && _keepAlive?.IsCompleted == false)
            {
                _tokenSource.Cancel();
            }

            // The service is told to disconnect or release only if both prefixes were set by the
            // course overload of Connect; the address-only overload never sets them.
            if (!_vmManufacturerPrefix.IsNullOrEmpty() && !_vmSoftwarePrefix.IsNullOrEmpty())
            {
                try
                {
                    await _vtkApiClient.DisconnectVirtualMachine(_vmSoftwarePrefix, _vmManufacturerPrefix, release);
                }
                catch (Exception ex)
                {
                    Log.Warn($"Error while Disconnect: {ex.Message}");
                }
            }


            // The callback runs only after the service call has finished or failed.
            if (asyncCallback != null)
            {
                asyncCallback();
            }
        }

        #endregion

        #region Keepalive

        public async void StartKeepAlive()
        {

            // Only one loop runs at a time; later calls await the same task. A loop that has ended or
            // was cancelled by a release is replaced by a new one with a new source.
            if (_keepAlive == null || _keepAlive.IsCompleted || _tokenSource.IsCancellationRequested)
            {
                if (_keepAlive != null)
                {
                    _tokenSource = new CancellationTokenSource();
                }
                var cancellationToken = _cancellationToken = _tokenSource.Token;
                _keepAlive = Task.Run(async () =>
                {

                    while (true)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        Log.Trace($"Executing Keepalive for Course: {Controller.SoftwarePrefix} {Controller.PublisherPrefix} User: {Controller.Customer.Principal}");
                        await _vtkApiClient.KeepaliveVirtualMachine(Controller.Customer.Principal, Controller.SoftwarePrefix, Controller.PublisherPrefix);

                        // The loop checks cancellation only between calls, so it can take up to
                        // ten seconds plus one service call to stop.
                        Thread.Sleep(10000);
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                    // ReSharper disable once FunctionNeverReturns
                }, cancellationToken);
            }

            var tokenSource = _tokenSource;
            try
            {
                await _keepAlive;
            }
            catch (OperationCanceledException ex)
            {
                Log.Debug($"Thread was terminated with message: {ex.Message}, exit keepalive ");
            }
            catch (Exception ex)
            {
                // Any error from the keepalive call ends the loop until the next start; it is
                // logged, not retried.
                Log.Warn($"Error while Keepalive: {ex.Message} {ex.StackTrace}");
            }
            finally
            {
                // The loop's source is disposed on every exit; a later start creates a new one.
                tokenSource.Dispose();
            }
        }

        #endregion

    }
}
