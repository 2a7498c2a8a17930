/*
 * Connects the client's VNC view to a virtual machine, either directly by address or by asking a
 * WCF VNC proxy service to allocate one for a user and course. RunClientAsync creates or rebuilds
 * the service client on demand and wires its completion events; each completion handler passes
 * through ProcessAsyncResult, which logs failures and, unless told to be quiet, reports them as
 * connection errors. A successful allocation stores the auth token, points vncHelper through the
 * gateway to the VM and starts a keepalive thread, while an allocation still provisioning starts a
 * state-check thread that polls until the VM is Ready and then allocates again. Both background
 * threads read the shared _userName and _authToken, which Disconnect clears when the VM is
 * released, and Dispose aborts the threads and closes the client.
 */
namespace Sfb.App.ViewModel
{
    using System;
    using System.ComponentModel;
    using System.Reflection;
    using System.ServiceModel;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using CommonWPFLib.ModelView.Controller;
    using CommonWPFLib.ModelView.Helper;
    using CommonWPFLib.ModelView.ViewModels;
    using Sfb.Configuration.Ext;
    using Sfb.Shared.Logging;
    using Sfb.Shared.RfbUtil;
    using Sfb.Shared.VncProxy;
    using Sfb.App.Client.VncProxy;
    using Sfb.VCloud;

    public class OnlineMainViewModel : BaseMainViewModel, IMainViewModel
    {
        private readonly Log Log = Log.GetLog<OnlineMainViewModel>();

        /// <summary>
        /// The user name of the allocated VM
        /// </summary>
        private string _userName;
        /// <summary>
        /// Token returned by the service on allocation and sent with every later request; the
        /// keepalive and state-check loops stay idle while it or _userName is null.
        /// </summary>
        private string _authToken;
        /// <summary>
        /// Course and reason are kept so the state-check handler can repeat the allocation with the
        /// same values once the VM is Ready.
        /// </summary>
        private int _courseOid;
        private VmAllocationReason _reason;

        /// <summary>
        /// Service client created lazily by RunClientAsync and replaced once it has become Faulted,
        /// Closed or Closing.
        /// </summary>
        private VncProxyServiceClient client;
        /// <summary>
        /// Each polling thread is created only while its field is null; the Ready handler resets
        /// checkStateVMThread after aborting it, so a later provisioning result can start a new
        /// one.
        /// </summary>
        private Thread keepAliveThread;
        private Thread checkStateVMThread;
        /// <summary>
        /// Set by Disconnect and read later by the disconnect completion handler; disconnectQuiet
        /// also suppresses error reporting for that request.
        /// </summary>
        private Action disconnectCallback;
        private bool disconnectQuiet;

        /// <summary>
        /// Creates a new Instance of the online main view model
        /// </summary>
        public OnlineMainViewModel(IController controller, Image presenter) : base(controller, presenter)
        {
            if(Log != null)
                Log.Debug("Create new VncHelper Instance");
        }

        #region IDisposable

        /// <summary>
        /// Indicates if this Object gets disposed
        /// </summary>
        public bool IsDisposed
        {
            get;
            private set;
        }

        /// <summary>
        /// Dispose the Object
        /// </summary>
        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes all Resources for this Turn
        /// </summary>
        /// <param name="disposing">
        /// True if the Dispose Method was called
        /// False if Finalize was called
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // The threads are aborted first because their loops call RunClientAsync, which would
            // build a new client while _userName is set; then the VNC helper and the service
            // client are released.
            if (disposing) //Disposing of managed Ressource
            {
                // Stop Keepalive and State Check
                keepAliveThread?.Abort();
                checkStateVMThread?.Abort();

                // Dispose VncHelper
                if (vncHelper != null)
                {
                    vncHelper.Dispose();
                    vncHelper = null;
                }

                // Close Service
                if (client != null)
                {
                    try
                    {
                        // Close can throw, for example on a faulted channel; Abort then tears the
                        // channel down without the closing exchange.
                        client.Close();
                    }
                    catch
                    {
                        client.Abort();
                    }
                    client = null;
                }

                IsDisposed = true;
            }

            // Force GarbageCollection
            GC.Collect();
        }

        /// <summary>
        /// Unmanaged Destructor
        /// </summary>
        ~OnlineMainViewModel()
        {
            // With disposing false the managed members are left alone and only the GC.Collect at
            // the end of Dispose runs.
            Dispose(false);
        }

        #endregion

        #region Commands

        public ICommand SendKeyAltTabCommand
        {
            get { return new DelegateCommand(SendKeyAltTab); }
        }
        /// <summary>
        /// Presses Key.System, taps Tab, then releases Key.System, in that order, so the remote
        /// side sees Tab while the modifier is held; nothing is sent without a connected helper.
        /// </summary>
        private void SendKeyAltTab()
        {
            if (vncHelper == null || !vncHelper.IsConnected)
                return;
            vncHelper.SendKeyBoardEvent(true, Key.System);
            vncHelper.SendKeyBoardEvent(true, Key.Tab);
            vncHelper.SendKeyBoardEvent(false, Key.Tab);
            vncHelper.SendKeyBoardEvent(false, Key.System);
        }

        public ICommand ReconnectCommand
        {
            get { return new DelegateCommand<object>(Reconnect); }
        }
        /// <summary>
        /// Reconnect and ReplaceVirtualMachine differ only in the flag passed to ForcedReconnect,
        /// false here and true for replacement; both mark the VM as touched first and do nothing
        /// without a controller.
        /// </summary>
        private void Reconnect(object param)
        {
            if (Controller == null)
                return;
            Controller.VirtualMachineTouched = true;
            Controller.ForcedReconnect(false);
            
        }
        public ICommand ReplaceVirtualMachineCommand
        {
            get { return new DelegateCommand<object>(ReplaceVirtualMachine); }
        }
        private void ReplaceVirtualMachine(object param)
        {
            if (Controller == null)
                return;
            Controller.VirtualMachineTouched = true;
            Controller.ForcedReconnect(true);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Connects directly to a VM at the given Address an Port
        /// </summary>
        /// <param name="vmAddress">VM IP or DNS Name</param>
        /// <param name="vmPort">VM Port</param>
        /// <param name="vmPassword">VNC Password</param>
        /// <param name="vmCursorLocal">True to draw the cursor locally</param>
        public void Connect(string vmAddress, int vmPort, string vmPassword, bool vmCursorLocal)
        {
            Log.Trace("Configuring Connection");
            vncHelper.ConnectionProperties.ServerAddress = vmAddress;
            // Convert.ToUInt16 throws OverflowException for a port outside 0 to 65535, for example
            // 70000, before any connection is attempted.
            vncHelper.ConnectionProperties.ServerPort = Convert.ToUInt16(vmPort);
            vncHelper.ConnectionProperties.ServerPassword = vmPassword;

            // A direct connection bypasses the repeater, unlike the proxy path in the allocation
            // handler, and uses the fixed encoding 7.
            vncHelper.ConnectionProperties.IsUsingRepeater = false;
            vncHelper.ConnectionProperties.IsShared = true;
            vncHelper.ConnectionProperties.Encoding = 7;
            // UseCursorRemotely is the inverse of the vmCursorLocal argument.
            vncHelper.ConnectionProperties.UseCursorRemotely = !vmCursorLocal;

            Log.Debug(string.Format("Connecting: {0}:{1}",
                vmAddress,
                vmPort));

            vncHelper.Connect();
        }

        /// <summary>
        /// Connects to a VM wit the given VM Config Parameter
        /// </summary>
        /// <param name="userName">Username from Identity Service</param>
        /// <param name="courseOid">Identification Number for the VM Type</param>
        /// <param name="softwarePrefix">The Prefix for the Virtuall Software Config</param>
        /// <param name="publisherPrefix">The Prefix for the Virtual Publisher Config</param>
        /// <param name="reason">The Reason for the Allocation</param>
        public Task Connect(string userName, int courseOid, string softwarePrefix,
            string publisherPrefix, VmAllocationReason reason = VmAllocationReason.None)
        {
            // The request values are stored first: RunClientAsync only builds a client when
            // _userName is set, and the Ready handler reuses these values to allocate again.
            _userName = userName;
            _courseOid = courseOid;
            _reason = reason;

            // The request is only started here; its result arrives in
            // client_AllocateVirtualMachineCompleted, so the returned task is already complete and
            // says nothing about whether allocation succeeded. On the first call _authToken is
            // still null.
            RunClientAsync(() =>
                client.AllocateVirtualMachineAsync(new VncProxyServiceMessage()
                {
                    Username = userName,
                    CourseOid = courseOid,
                    AuthToken = _authToken,
                    AllocationReason = reason
                })
            );
            return Task.CompletedTask;
        }

        /// <summary>
        /// Disconnects from the running VM
        /// </summary>
        public void Disconnect(bool release, Action asyncCallback, bool quiet)
        {
            // The callback and the quiet flag are kept in fields because the disconnect completion
            // handler reads them later.
            disconnectCallback = asyncCallback;
            disconnectQuiet = quiet;

            vncHelper.Disconnect();
            // A service disconnect is requested only when a user name is set from a proxy Connect;
            // otherwise the callback runs at once and is cleared.
            if (_userName != null)
            {
                RunClientAsync(() => client.DisconnectVirtualMachineAsync(new VncProxyServiceMessage()
                {
                    Username = _userName,
                    AuthToken = _authToken,
                    ReleaseVm = release
                }));
            }
            else //there is nothing to disconnect so call the callback directly
            {
                if(disconnectCallback != null)
                {
                    disconnectCallback();
                    disconnectCallback = null;
                }
            }

            // The request message was already built synchronously inside RunClientAsync, so
            // clearing the user and token here does not change it; it also leaves both polling
            // loops idle until the next allocation.
            if(release) // AuthToken gets released with VM
            {
                _userName = null;
                _authToken = null;
            }
        }

        #endregion

        #region Privat Methods

        /// <summary>
        /// Creates a new VNC Communication Service if there is not one currently running, and
        /// runs the Async Callback, one caller at a time.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public bool RunClientAsync(Action callback)
        {
            // MethodImplOptions.Synchronized locks every call on this instance, so the UI thread
            // and both polling threads never rebuild the client or start a request at the same
            // time. ensureClient aborts a Faulted channel, which moves it to Closed, so the next
            // check removes the allocate, disconnect and keepalive handlers and drops it; a new
            // client is built only if a user name is known. The return value tells whether a
            // client exists, and the callback is skipped when it does not.
            Func<bool> ensureClient = () =>
            {
                if (client != null)
                {
                    if (client.State == CommunicationState.Faulted)
                    {
                        Log.Warn("Service Channel is Faulted, closing service Channel");
                        client.Abort();
                    }

                    if (client.State == CommunicationState.Closed ||
                        client.State == CommunicationState.Closing)
                    {
                        Log.Debug(string.Format("Service Channel is {0}, disconnect handler",client.State));
                        client.AllocateVirtualMachineCompleted -=
                            client_AllocateVirtualMachineCompleted;
                        client.DisconnectVirtualMachineCompleted -=
                            client_DisconnectVirtualMachineCompleted;
                        client.KeepaliveVirtualMachineCompleted -=
                            client_KeepaliveVirtualMachineCompleted;
                        client = null;
                    }
                }

                // Create new Service Channel
                if (client == null && !string.IsNullOrEmpty(_userName))
                {
                    Log.Debug("Create new Service Channel for Web Communication");

                    // The endpoint is looked up in configuration by the name
                    // ProxyServiceEndpointRelease, and the credentials are the stored user name
                    // with the platform password.
                    client = new VncProxyServiceClient("ProxyServiceEndpointRelease");
                    client.ClientCredentials.UserName.UserName = _userName;
                    client.ClientCredentials.UserName.Password = PlatformConfig.Credentials.Password;

                    client.AllocateVirtualMachineCompleted +=
                        client_AllocateVirtualMachineCompleted;
                    client.DisconnectVirtualMachineCompleted +=
                        client_DisconnectVirtualMachineCompleted;
                    client.KeepaliveVirtualMachineCompleted +=
                        client_KeepaliveVirtualMachineCompleted;
                    client.CheckVirtualMachineCompleted +=
                        client_CheckVirtualMachineCompleted;
                }

                return client != null;
            };

            try
            {
                var result = ensureClient();
                if (result && callback != null)
                    callback(); //run async callback
                return result;
            }
            catch(Exception ex)
            {
                Log.Warn(string.Format("FirstChance Exception: {0}, Message: {1}",
                    ex.GetType().Name, ex.Message));
                // Any exception from the first attempt leads to one more check of the client and a
                // second run of the callback; an exception from this retry reaches the caller.
                var result = ensureClient();  //retry once
                if (result && callback != null)
                    callback(); //run async callback
                return result;
            }
        }
        /// <summary>
        /// Runs a completion handler's logic. Reading Result on an AsyncCompletedEventArgs whose
        /// Error is set throws TargetInvocationException, so that case checks Error for a proxy
        /// fault, logs its detail, aborts the client and reports the fault itself. Every error is
        /// logged; unless quiet, OnConnectionError runs through BaseViewModel.CallBack and the
        /// exception is thrown again inside that callback.
        /// </summary>
        private void ProcessAsyncResult<TResult>(TResult result,
            Action<TResult> process, bool quiet) where TResult : AsyncCompletedEventArgs
        {
            
            Action<Exception> errorHandler = (ex) =>
                                {
                                    Log.Error("Error while Process Async Result", null, ex);
                                    if (!quiet)
                                    {
                                        BaseViewModel.CallBack(() =>
                                        {
                                            OnConnectionError(null);
                                            throw ex;
                                        });
                                    }
                                };

            try
            {
                process(result);
            }
            catch (TargetInvocationException ex)
            {
                if (result.Error is FaultException<VncProxyServiceMessage>)
                {
                    // Aborting moves the client to Closed, so the next RunClientAsync call drops
                    // it and builds a new one.
                    var fex = result.Error as FaultException<VncProxyServiceMessage>;
                    Log.Error(string.Format("{0}, {1}", fex.Detail.Error, fex.Detail.Message));

                    // Abort faulty Service Client
                    client.Abort();

                    errorHandler(fex);
                }
                else
                    errorHandler(ex);
            }
            catch (Exception ex)
            {
                errorHandler(ex);
            }
        }

        #endregion

        #region Thred Handlers

        /// <summary>
        /// Check State Thread. Regularly checks the state
        /// of the allocated VM
        /// </summary>
        private void StartCheckStateVm()
        {
            // Only one state-check thread runs at a time; the Ready handler aborts it and clears
            // the field.
            if (checkStateVMThread == null)
            {
                // Starts a request every 5 seconds while user and token are both set; the loop
                // ends only on ThreadAbortException, other errors are logged and polling
                // continues, and IsBackground lets the process exit without waiting for it.
                checkStateVMThread = new Thread(() =>
                {
                    while (true)
                    {
                        try
                        {
                            if (_userName != null && _authToken != null)
                            {
                                Log.Trace(string.Format(
                                    "Executing CheckStateVM for user: {0}",
                                    _userName));
                                RunClientAsync(() =>
                                              client.CheckVirtualMachineAsync(
                                                  new VncProxyServiceMessage()
                                                  {
                                                      Username = _userName,
                                                      AuthToken = _authToken
                                                  }
                                            ));
                            }
                            Thread.Sleep(5000);
                        }
                        catch (ThreadAbortException)
                        {
                            Log.Debug("Thread was terminated, exit checkstatevm");
                            break;
                        }
                        catch (Exception ex)
                        {
                            Log.Warn("Error while CheckStateVM: "+ex.Message);
                        }
                    }
                })
                {
                    Name = "MainViewModel_CheckStateVMThread",
                    IsBackground = true
                };
                checkStateVMThread.Start();
            }
        }

        /// <summary>
        /// KeepAlive Thread. Keeps the VM session alive by constantly checking
        /// the last access time of the VM
        /// </summary>
        public void StartKeepAlive()
        {
            if (keepAliveThread == null)
            {
                keepAliveThread = new Thread(() =>
                {
                    while (true)
                    {
                        try
                        {
                            if (_userName != null && _authToken != null)
                            {
                                Log.Trace(string.Format(
                                    "Executing Keepalive for user: {0}",
                                    _userName));
                                RunClientAsync(() =>
                                              client.KeepaliveVirtualMachineAsync(
                                                  new VncProxyServiceMessage()
                                                  {
                                                      Username = _userName,
                                                      AuthToken = _authToken
                                                  }
                                            ));
                            }
                            // Keepalive requests go out every 6000 ms; each only starts the call,
                            // and the outcome arrives in client_KeepaliveVirtualMachineCompleted.
                            // As with the state check, only an abort ends the loop.
                            Thread.Sleep(6000);
                        }
                        catch (ThreadAbortException)
                        {
                            Log.Debug("Thread was terminated, exit keepalive");
                            break;
                        }
                        catch (Exception ex)
                        {
                            Log.Warn("Error while Keepalive: "+ex.Message);
                        }
                    }
                })
                {
                    Name = "OnlineMainViewModel_KeepaliveThread",
                    IsBackground = true
                };
                keepAliveThread.Start();
            }
        }

        #endregion

        #region WCF Events

        /// <summary>
        /// A new VM is allocated
        /// </summary>
        private void client_AllocateVirtualMachineCompleted(object sender,
            AllocateVirtualMachineCompletedEventArgs e)
        {
            // A failed result with a status other than None or Error means the VM is still being
            // provisioned: the token is kept and the state-check thread polls until it is Ready.
            // None or Error shows an allocation failure on the UI side. Success stores the token,
            // points vncHelper through the gateway to the VM, connects and starts the keepalive;
            // errors here are reported, as quiet is false.
            ProcessAsyncResult(e, (result) =>
                                  {
                                      var res = result.Result;
                                      if (!res.Success)
                                      {
                                          // A missing VmStatus counts as None and is treated as a
                                          // failed allocation.
                                          var vmProvisioningStatus = res.VmStatus ?? VmProvisioningStatus.None;
                                          if (vmProvisioningStatus != VmProvisioningStatus.None && vmProvisioningStatus != VmProvisioningStatus.Error)
                                          {
                                              _authToken = res.AuthToken;
                                              if (checkStateVMThread == null)
                                                  StartCheckStateVm();
                                          }
                                          else
                                          {
                                              var message = new StringBuilder();
                                              message.AppendLine("Allocation of Remote Desktop failed");
                                              message.AppendLine("Reason: ");
                                              message.AppendLine(res.Error);
                                              message.Append("Please try again later");
                                              BaseViewModel.CallBack(() => OnConnectionError(message.ToString()));
                                          }
                                      }
                                      else
                                          {
                                          Log.Trace("Saving Auth Token reference for further Reconnectiong " +
                                                    "and KeepAlive");
                                          _authToken = res.AuthToken; 

                                          Log.Trace("VM Allocated, Configuring VncClient");
                                          var connProps = vncHelper.ConnectionProperties;
                                          connProps.ServerAddress = res.VncHost;
                                          // The ports are converted to UInt16, so a value outside
                                          // 0 to 65535 throws inside ProcessAsyncResult and is
                                          // reported as a connection error before connecting.
                                          connProps.ServerPort = Convert.ToUInt16(res.VncPort);
                                          connProps.ServerPassword = res.VncPass;
                                          
                                          connProps.AuthToken = res.AuthToken;
                                          connProps.GatewayHost = res.GatewayHost;
                                          connProps.GatewayPort = Convert.ToUInt16(res.GatewayPort);
                                          connProps.Encoding = Convert.ToInt32(res.Encoding);
                                          connProps.UseCursorRemotely = res.UseCursorRemotely;

                                          // Unlike the direct Connect, this path goes through the
                                          // repeater using the gateway host and port set above.
                                          connProps.IsUsingRepeater = true;
                                          connProps.IsShared = true;

                                          Log.Debug(
                                              string.Format("Connecting: {0}:{1}, " +
                                                            "over {2}:{3}, " +
                                                            "Encoding: {4}",
                                              connProps.ServerAddress,
                                              connProps.ServerPort,
                                              connProps.GatewayHost,
                                              connProps.GatewayPort,
                                              res.Encoding));

                                          vncHelper.Connect();

                                          // The keepalive thread starts once; later allocations
                                          // reuse the running thread.
                                          if(keepAliveThread == null)
                                              StartKeepAlive(); //Start Keepalive for VM Session timeout
                                      }
                                  }, false);
        }

        /// <summary>
        /// Asynced VM disconnect
        /// </summary>
        private void client_DisconnectVirtualMachineCompleted(object sender,
            DisconnectVirtualMachineCompletedEventArgs e)
        {
            // The callback runs in finally, so it is called whether or not the service reported
            // success; an unsuccessful result throws only when not quiet, and ProcessAsyncResult
            // then reports it.
            ProcessAsyncResult(e, (result) =>
                                  {
                                      try
                                      {
                                          if (!result.Result.Success && !disconnectQuiet)
                                              throw new Exception(result.Result.Message);
                                      }
                                      finally
                                      {
                                          if(disconnectCallback != null)
                                              disconnectCallback();
                                      }
                                  }, disconnectQuiet);
        }

        /// <summary>
        /// Check comminication against the service
        /// closes the communication if there was a
        /// error
        /// </summary>
        private void client_KeepaliveVirtualMachineCompleted(object sender,
            KeepaliveVirtualMachineCompletedEventArgs e)
        {
            // A failed keepalive throws into ProcessAsyncResult with quiet set, so it is only
            // logged and never raises a connection error.
            ProcessAsyncResult(e, (result) =>
            {
                if (!result.Result.Success)
                    throw new Exception(result.Result.Message);
            }, true);
        }

        /// <summary>
        /// Processes the result of the VM state check
        /// </summary>
        private void client_CheckVirtualMachineCompleted(object sender,
           CheckVirtualMachineCompletedEventArgs e)
        {
            // Once the VM reports Ready, the polling thread is aborted and cleared, then Connect
            // repeats the allocation with the stored user, course and reason; the null check on
            // checkStateVMThread makes this happen once per polling run, and errors are only
            // logged.
            ProcessAsyncResult(e, (result) =>
            {
                if (result.Result.VmStatus == VmProvisioningStatus.Ready && checkStateVMThread != null)
                {
                    // VM is ready now, stop checking and connect it
                    checkStateVMThread.Abort();
                    checkStateVMThread = null;
                    Connect(_userName, _courseOid, null, null, _reason);
                }
            }, true);
        }
        #endregion
    }
}
