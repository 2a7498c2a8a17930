/*
 * Drives a remote desktop session in one of two ways: directly from a given address, port and
 * password, or by asking a proxy web service to allocate a virtual machine and then connecting
 * through the gateway it returns. Service calls are asynchronous, and their completion handlers
 * pass results through ProcessAsyncResult, which logs failures and may raise ConnectionError
 * through CallBack. When allocation reports a machine still being provisioned, a background thread
 * polls its state every five seconds and repeats the allocation once it is ready. After a
 * successful allocation, a second thread sends keepalives every minute. userName, authToken and
 * the service channel are shared by these threads and handlers, and Dispose aborts both threads
 * and closes the channel.
 */
using System;
using System.Threading;
using System.Windows.Interop;
using System.Windows.Controls;
using CommonWPFLib.ModelView.Controller;
using CommonWPFLib.ModelView.ViewModels;
using CommonLib.Helper;
using Sfb.VCloud;
using Sfb.Configuration.Ext;
using Sfb.Shared.RfbUtil;
using Sfb.Shared.Logging;
using Sfb.Shared.VncProxy;
using System.Text;
using CommonWPFLib.ModelView.Helper;
using System.Windows.Input;
using System.Windows.Forms;
using Sfb.Shared.Common;
using Sfb.Shared.VesselTraining;

namespace Sfb.App.ViewModel
{
    [Obsolete("Has to be consolidated with VTK View Model")]
    public class MainViewModel : BaseViewModel, IFrameBufferViewModel
    {
        private readonly Log Log = Log.GetLog<MainViewModel>();

        /// <summary>
        /// userName, courseOid and reason are stored by the allocating Connect so the state poll
        /// can repeat exactly the same allocation once the machine is ready.
        /// </summary>
        private string userName;
        /// <summary>
        /// Taken from each allocation reply, including a still-provisioning one, and sent with
        /// every later service call; cleared when Disconnect releases the machine.
        /// </summary>
        private string authToken;
        private int courseOid;
        private VmAllocationReason reason;
        private VncHelper vncHelper;
        /// <summary>
        /// Each thread is started only while its field is null. The poll thread's field is reset to
        /// null when the machine turns Ready, so a later pending reply can start polling again.
        /// </summary>
        private Thread keepAliveThread;
        private Thread checkStateVMThread;

        /// <summary>
        /// Stored by Disconnect and invoked once the service's disconnect reply has been processed,
        /// or at once when no user is known.
        /// </summary>
        private Action disconnectCallback;
        private bool disconnectQuiet;

        /// <summary>
        /// Created lazily by RunClientAsync once a user name is set, and replaced there after it
        /// faults or closes.
        /// </summary>
        private Sfb.App.Client.VncProxy.VncProxyServiceClient client;
        public bool IsConnected
        {
            get
            {
                return vncHelper != null && vncHelper.IsConnected;
            }
        }

        public MainViewModel( IController controller, Image presenter )
            : base( controller )
        {
            FrameBufferPresenter = presenter;

            Log.Debug( "Create new VncHelper Instance" );
            vncHelper = new VncHelper { FrameBufferModel = this };
            vncHelper.Disconnected += vncHelper_Disconnected;
            vncHelper.Connected += vncHelper_Connected;
        }

        #region IDispose Events 
        public event EventHandler Connected;
        private void vncHelper_Connected( object sender, EventArgs e )
        {
            if ( Connected != null )
            {
                Connected( this, EventArgs.Empty );
            }
        }

        public event EventHandler Disconnected;
        private void vncHelper_Disconnected( object sender, EventArgs e )
        {
            Log.Debug( "Vnc Client was Disconnected" );
            if ( Disconnected != null )
            {
                Disconnected( this, EventArgs.Empty );
            }
        }

        public event EventHandler<GenericEventArgs<string>> ConnectionError;

        public virtual void OnConnectionError( string error )
        {
            if ( ConnectionError != null )
            {
                ConnectionError( this, new GenericEventArgs<string>( error ) );
            }
        }
        #endregion

        #region IDispose Members

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        /// <summary>
        /// Only the managed path tears down the threads, helper and channel; the finalizer path
        /// reaches just the forced collection at the end.
        /// </summary>
        protected virtual void Dispose( bool disposing )
        {
            if ( disposing )
            {
                keepAliveThread?.Abort();
                checkStateVMThread?.Abort();
                if ( vncHelper != null )
                {
                    vncHelper.Dispose();
                    vncHelper = null;
                }
                if ( client != null )
                {
                    try
                    {
                        // Close can throw, for instance on a faulted channel; Abort then drops it
                        // without a graceful shutdown so the field can still be cleared.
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
            GC.Collect();
        }

        ~MainViewModel()
        {
            Dispose( false );
        }

        #endregion

        /// <summary>
        /// Direct connection that bypasses the proxy service: no repeater is used, and neither
        /// keepalive nor state polling is started.
        /// </summary>
        public void Connect( string vmAddress, int vmPort, string vmPassword, bool vmCursorLocal )
        {
            Log.Trace( "Configuring Connection" );

            vncHelper.ConnectionProperties.ServerAddress = vmAddress;
            // Convert.ToUInt16 throws OverflowException for a port outside 0..65535, e.g. 70000,
            // before any connection attempt.
            vncHelper.ConnectionProperties.ServerPort = Convert.ToUInt16( vmPort );
            vncHelper.ConnectionProperties.ServerPassword = vmPassword;
            vncHelper.ConnectionProperties.IsUsingRepeater = false;
            vncHelper.ConnectionProperties.IsShared = true;
            vncHelper.ConnectionProperties.Encoding = 7;
            // The caller's local-cursor flag is inverted into the helper's remote-cursor setting.
            vncHelper.ConnectionProperties.UseCursorRemotely = !vmCursorLocal;

            Log.Debug( string.Format( "Connecting: {0}:{1}", vmAddress, vmPort ) );
            vncHelper.Connect();

        }

        /// <summary>
        /// The request values are stored first because RunClientAsync builds a channel only when
        /// userName is set, and the state poll reuses them.
        /// </summary>
        public void Connect( string userName, int courseOid, VmAllocationReason reason = VmAllocationReason.Offline )
        {
            this.userName = userName;
            this.courseOid = courseOid;
            this.reason = reason;

            // The reply is handled later in client_AllocateVirtualMachineCompleted. The token sent
            // here is whatever an earlier reply stored, which is null on first use.
            RunClientAsync( () => client.AllocateVirtualMachineAsync( new VncProxyServiceMessage
            {
                Username = userName,
                CourseOid = courseOid,
                AuthToken = authToken,
                AllocationReason = reason
            } )
                           );
        }

        /// <summary>
        /// Closes the VNC session at once, then asks the service to disconnect the machine, and
        /// release it if requested, when a user is known; with no user, the callback runs
        /// synchronously instead.
        /// </summary>
        public void Disconnect( bool release, Action asyncCallback, bool quiet )
        {
            this.disconnectCallback = asyncCallback;
            this.disconnectQuiet = quiet;

            vncHelper.Disconnect();

            if ( userName != null )
            {
                RunClientAsync( () => client.DisconnectVirtualMachineAsync( new VncProxyServiceMessage
                {
                    Username = userName,
                    AuthToken = authToken,
                    ReleaseVm = release
                } )
                               );
            }
            else if ( disconnectCallback != null )
            {
                disconnectCallback();
                disconnectCallback = null;
            }

            // RunClientAsync runs its callback synchronously, so the request above was already
            // built with the old user and token. Once both are null, the keepalive and poll loops
            // stop sending.
            if ( release )
            {
                userName = null;
                authToken = null;
            }
        }

        /// <summary>
        /// There are three outcomes. A failed reply whose status is not Error means the machine is
        /// still being provisioned, so the token is kept and polling starts. Any other failure
        /// becomes a connection error. Success configures the helper for the gateway and starts
        /// keepalive. The quiet flag is false here, so processing errors surface through
        /// ConnectionError.
        /// </summary>
        private void client_AllocateVirtualMachineCompleted( object sender, Sfb.App.Client.VncProxy.AllocateVirtualMachineCompletedEventArgs e )
        {
            ProcessAsyncResult( e, ( result ) =>
            {
                VncProxyServiceMessage res = result.Result;
                if ( !res.Success )
                {
                    // A missing status counts as Error, so a failed reply with VmStatus null
                    // reports an error instead of starting to poll.
                    if ( ( res.VmStatus ?? VmProvisioningStatus.Error ) != VmProvisioningStatus.Error )
                    {
                        authToken = res.AuthToken;
                        if ( checkStateVMThread == null )
                        {
                            StartCheckStateVM();
                        }
                        return;
                    }

                    var message = new StringBuilder();
                    message.AppendLine( "Allocation of Remote Desktop failed" );
                    message.AppendLine( "Reason: " );
                    message.AppendLine( res.Error );

                    CallBack( () => OnConnectionError( message.ToString() ) );

                    return;
                }

                Log.Trace( "Saving Auth Token reference for further Reconnectiong and KeepAlive" );
                authToken = res.AuthToken;

                Log.Trace( "VM Allocated, Configuring VncClient" );
                var vncProperties = vncHelper.ConnectionProperties;
                vncProperties.ServerAddress = res.VncHost;
                // As in the direct Connect, ports outside 0..65535 make Convert.ToUInt16 throw;
                // ProcessAsyncResult then reports that exception.
                vncProperties.ServerPort = Convert.ToUInt16( res.VncPort );
                vncProperties.ServerPassword = res.VncPass;
                vncProperties.AuthToken = res.AuthToken;
                vncProperties.GatewayHost = res.GatewayHost;
                vncProperties.GatewayPort = Convert.ToUInt16( res.GatewayPort );
                vncProperties.Encoding = Convert.ToInt32( res.Encoding );
                vncProperties.UseCursorRemotely = res.UseCursorRemotely;
                // Unlike the direct Connect, traffic goes through the repeater at the gateway host
                // and port.
                vncProperties.IsUsingRepeater = true;
                vncProperties.IsShared = true;

                Log.Debug( string.Format( "Connecting: {0}:{1}, over {2}:{3}, Encoding: {4}",
                    vncProperties.ServerAddress, vncProperties.ServerPort, vncProperties.GatewayHost, vncProperties.GatewayPort, res.Encoding ) );
                vncHelper.Connect();

                // Keepalive starts after the first successful allocation only; later reallocations
                // reuse the thread that is already running.
                if ( keepAliveThread == null )
                {
                    StartKeepAlive();
                }
            }, false
            );
        }

        /// <summary>
        /// The finally invokes the callback whether the reply succeeded, failed or threw. The same
        /// quiet flag decides whether ProcessAsyncResult raises ConnectionError.
        /// </summary>
        private void client_DisconnectVirtualMachineCompleted( object sender, Sfb.App.Client.VncProxy.DisconnectVirtualMachineCompletedEventArgs e )
        {
            ProcessAsyncResult( e, ( result ) =>
            {
                try
                {
                    // Throwing routes the service's message into ProcessAsyncResult's error path,
                    // which logs it.
                    if ( !result.Result.Success && !disconnectQuiet )
                    {
                        throw new Exception( result.Result.Message );
                    }
                }
                finally
                {
                    if ( disconnectCallback != null )
                    {
                        disconnectCallback();
                    }
                }
            }, disconnectQuiet );
        }

        /// <summary>
        /// Processed quietly: a failed keepalive is only logged and is never shown as a connection
        /// error.
        /// </summary>
        private void client_KeepaliveVirtualMachineCompleted( object sender, Sfb.App.Client.VncProxy.KeepaliveVirtualMachineCompletedEventArgs e )
        {
            ProcessAsyncResult( e, ( result ) =>
            {
                if ( !result.Result.Success )
                {
                    throw new Exception( result.Result.Message );
                }
            }, true
            );
        }

        /// <summary>
        /// When the service reports Ready, polling stops and the stored allocation is repeated. The
        /// null check means only the first Ready reply triggers a reconnect, even if several are
        /// already in flight.
        /// </summary>
        private void client_CheckVirtualMachineCompleted( object sender, Sfb.App.Client.VncProxy.CheckVirtualMachineCompletedEventArgs e )
        {
            ProcessAsyncResult( e, ( result ) =>
            {
                if ( result.Result.VmStatus == VmProvisioningStatus.Ready && checkStateVMThread != null )
                {
                    checkStateVMThread.Abort();
                    checkStateVMThread = null;
                    Connect( userName, courseOid, reason );
                }
            }, true
            );
        }

        #region Frame Buffer Members

        public Image FrameBufferPresenter { get; private set; }

        InteropBitmap frameBuffer;
        public InteropBitmap FrameBuffer
        {
            get
            {
                if ( frameBuffer != null )
                {
                    // As in the base view model, Invalidate refreshes the bitmap from its backing
                    // memory, and one non-null read in every 21 forces a collection.
                    frameBuffer.Invalidate();
                    gcCount++;
                    if ( gcCount > 20 )
                    {
                        gcCount = 0;
                        GC.Collect();
                    }
                    return frameBuffer;
                }
                return null;
            }
            set
            {
                frameBuffer = value;
                OnPropertyChanged( () => FrameBuffer, false );
            }
        }

        int gcCount = 0;
        public void OnFrameBufferChanged()
        {
            OnPropertyChanged( () => FrameBuffer, false );
        } 
        #endregion

        #region Client Helper

        /// <summary>
        /// Synchronized locks on this instance, so the UI thread, the keepalive thread and the poll
        /// thread never build or replace the channel at the same time.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
        public bool RunClientAsync( Action callback )
        {
            // Discards a faulted or closed channel and, if a user name is known, builds a fresh
            // one with the completion handlers attached. It returns whether a channel exists, so
            // without a user name no request is sent.
            Func<bool> ensureClient = ( ) =>
            {

                if ( client != null )
                {
                    if ( client.State == System.ServiceModel.CommunicationState.Faulted )
                    {
                        Log.Warn( "Service Channel is Faulted, closing service Channel" );

                        // After Abort the channel's state is Closed, so the next check detaches
                        // the handlers and drops this instance.
                        client.Abort();
                    }

                    if ( client.State == System.ServiceModel.CommunicationState.Closed ||
                        client.State == System.ServiceModel.CommunicationState.Closing )
                    {
                        Log.Debug( string.Format( "Service Channel is {0}, disconnect handler", client.State ) );

                        client.AllocateVirtualMachineCompleted -= client_AllocateVirtualMachineCompleted;
                        client.DisconnectVirtualMachineCompleted -= client_DisconnectVirtualMachineCompleted;
                        client.KeepaliveVirtualMachineCompleted -= client_KeepaliveVirtualMachineCompleted;
                        client = null;
                    }
                }

                if ( client == null && !string.IsNullOrEmpty( userName ) )
                {
                    Log.Debug( "Create new Service Channel for Web Communication" );

                    // The endpoint settings are looked up by this name in the application
                    // configuration, and the password comes from the platform configuration.
                    client = new Sfb.App.Client.VncProxy.VncProxyServiceClient( "ProxyServiceEndpointRelease" );
                    client.ClientCredentials.UserName.UserName = userName;
                    client.ClientCredentials.UserName.Password = PlatformConfig.Credentials.Password;

                    client.AllocateVirtualMachineCompleted += client_AllocateVirtualMachineCompleted;
                    client.DisconnectVirtualMachineCompleted += client_DisconnectVirtualMachineCompleted;
                    client.KeepaliveVirtualMachineCompleted += client_KeepaliveVirtualMachineCompleted;
                    client.CheckVirtualMachineCompleted += client_CheckVirtualMachineCompleted;
                }

                return client != null;
            };

            try
            {
                var res = ensureClient();
                if (res && callback != null)
                {
                    callback();
                }
                return res;
            }
            catch (Exception e)
            {
                // If building the channel or starting the call throws, the channel is checked
                // again and the call retried once; a second failure propagates to the caller.
                Log.Warn(string.Format("FirstChance Exception: {0}, Message: {1}", e.GetType().Name, e.Message));

                var res = ensureClient();
                if (res && callback != null)
                {
                    callback();
                }
                return res;
            }
        }

        /// <summary>
        /// Background thread, so it does not keep the process alive. It loops until it is aborted,
        /// either by Dispose or by the handler that sees the Ready reply.
        /// </summary>
        private void StartCheckStateVM()
        {
            if ( checkStateVMThread == null )
            {
                checkStateVMThread = new Thread( () =>
                {
                    while ( true )
                    {
                        try
                        {
                            // While the user or token is null, for example after a releasing
                            // Disconnect, the loop only sleeps.
                            if ( userName != null && authToken != null )
                            {
                                Log.Trace( string.Format( "Executing CheckStateVM for user: {0}", userName ) );

                                RunClientAsync( () => client.CheckVirtualMachineAsync( new VncProxyServiceMessage
                                {
                                    Username = userName,
                                    AuthToken = authToken
                                } )
                                               );
                            }
                            Thread.Sleep( 5 * 1000 );
                        }
                        catch ( ThreadAbortException )
                        {
                            Log.Debug( "Thread was terminated, exit checkstatevm" );
                            break;
                        }
                        catch ( Exception ex )
                        {
                            Log.Warn( "Error while CheckStateVM: " + ex.Message );
                        }
                    }
                } )
                {
                    Name = "MainViewModel_CheckStateVMThread",
                    IsBackground = true
                };

                checkStateVMThread.Start();
            }
        }

        /// <summary>
        /// Same loop shape as the poll thread, but it sends one request every 60 seconds and is
        /// stopped only by Dispose.
        /// </summary>
        private void StartKeepAlive()
        {
            if ( keepAliveThread == null )
            {
                keepAliveThread = new Thread( () =>
                {
                    while ( true )
                    {
                        try
                        {
                            if ( userName != null && authToken != null )
                            {
                                Log.Trace( string.Format( "Executing Keepalive for user: {0}", userName ) );

                                RunClientAsync( () => client.KeepaliveVirtualMachineAsync( new VncProxyServiceMessage
                                {
                                    Username = userName,
                                    AuthToken = authToken
                                } )
                                               );
                            }
                            Thread.Sleep( 60 * 1000 );
                        }
                        catch ( ThreadAbortException )
                        {
                            Log.Debug( "Thread was terminated, exit keepalive" );
                            break;
                        }
                        catch ( Exception ex )
                        {
                            Log.Warn( "Error while Keepalive: " + ex.Message );
                        }
                    }
                } )
                {
                    Name = "MainViewModel_KeepaliveThread",
                    IsBackground = true
                };

                keepAliveThread.Start();
            }
        }

        /// <summary>
        /// Runs a completion handler's logic and sends every exception down one error path. The
        /// error is logged, and unless quiet, CallBack raises ConnectionError with a null message
        /// and rethrows the exception there.
        /// </summary>
        private void ProcessAsyncResult<TResult>( TResult result, Action<TResult> process, bool quiet )
            where TResult : System.ComponentModel.AsyncCompletedEventArgs
        {
            Action<Exception> error = ex =>
            {
                Log.Error( "Error while Process Async Result", null, ex );
                if ( !quiet )
                {
                    CallBack( () => { OnConnectionError( null ); throw ex; } );
                }
            };

            try
            {
                // Reading Result on failed completion args throws TargetInvocationException, with
                // the call's failure kept in Error.
                process( result );
            }
            catch ( System.Reflection.TargetInvocationException ex )
            {
                // A typed service fault carries an error and message in its detail, which are
                // logged. The channel is aborted so the next RunClientAsync builds a new one.
                if ( result.Error != null && result.Error is System.ServiceModel.FaultException<VncProxyServiceMessage> )
                {
                    var soapEx = result.Error as System.ServiceModel.FaultException<VncProxyServiceMessage>;
                    Log.Error( string.Format( "{0}, {1}", soapEx.Detail.Error, soapEx.Detail.Message ), null, null );
                    client.Abort();
                    error( soapEx );
                }
                else
                {
                    error( ex );
                }
            }
            catch ( Exception ex )
            {
                error( ex );
            }
        }
        #endregion
      

        public ICommand SendKeyAltTabCommand
        {
            get
            {
                return new DelegateCommand( SendKeyAltTab );
            }
        }

        /// <summary>
        /// Presses System then Tab and releases them in reverse order, giving the Alt+Tab chord on
        /// the remote side; it does nothing when not connected.
        /// </summary>
        private void SendKeyAltTab()
        {
            if ( vncHelper != null && vncHelper.IsConnected )
            {

                vncHelper.SendKeyBoardEvent( true, System.Windows.Input.Key.System );
                vncHelper.SendKeyBoardEvent( true, System.Windows.Input.Key.Tab );
                vncHelper.SendKeyBoardEvent( false, System.Windows.Input.Key.Tab );
                vncHelper.SendKeyBoardEvent( false, System.Windows.Input.Key.System );
            }
        }

        public ICommand ReconnectCommand
        {
            get
            {
                return new DelegateCommand<Object>( Reconnect );
            }
        }

        /// <summary>
        /// Marks the machine as touched and forces a reconnect with false; ReplaceVirtualMachine
        /// differs only by passing true.
        /// </summary>
        private void Reconnect( object param )
        {
            if ( Controller != null )
            {
                Controller.VirtualMachineTouched = true;
                Controller.ForcedReconnect(false);
            }
        }

        public ICommand ReplaceVirtualMachineCommand
        {
            get
            {
                return new DelegateCommand<Object>( ReplaceVirtualMachine );
            }
        }

        private void ReplaceVirtualMachine( object param )
        {
            if ( Controller != null )
            {
                Controller.VirtualMachineTouched = true;
                Controller.ForcedReconnect(true);
            }
        }

        public string WindowTitle
        {
            get
            {
                // Falls back to the fixed title when there is no controller or its version is
                // blank.
                if (Controller != null && !string.IsNullOrWhiteSpace(Controller.SoftwareVersion))
                {
                    return "Jalvino Client - " + Controller.SoftwareVersion;
                }
                return "Jalvino Client";
            }
        }

        public void OnWindowTitleChanged()
        {
            OnPropertyChanged(() => WindowTitle, false);
        }
    }
}
