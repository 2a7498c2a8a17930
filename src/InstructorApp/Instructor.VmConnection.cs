using System;
using System.Linq;
using System.Text;
using CommonLib.Enums;
using CommonWPFLib.ModelView.StatusDialog;
using CommonWPFLib.Windows;
using Sfb.VCloud;

namespace InstructorApp
{
    /// <summary>
    /// The InstructorApp Controller providing everything for the used client application with this interface
    /// Implements the <see cref="CommonWPFLib.ModelView.Controller.IController" />
    /// </summary>
    /// <seealso cref="CommonWPFLib.ModelView.Controller.IController" />
    public partial class Instructor
    {
        /// <summary>
        /// The number of automatic reconnects after an unexpected disconnect
        /// </summary>
        private int mainViewModel_Disconnected_TryCount = 5;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is disconnecting.
        /// </summary>
        /// <value><c>true</c> if this instance is disconnecting; otherwise, <c>false</c>.</value>
        public bool IsDisconnecting { get; set; }

        /// <summary>
        /// Checks whether the main view model is available.
        /// </summary>
        /// <returns><c>true</c> if the main view model exists; otherwise <c>false</c>.</returns>
        private bool CheckMainViewModel()
        {
            if (this.mainViewModel == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the configured VNC options of the course.
        /// Each setting is "courseOid:enabled:address:port:password:cursorLocal", settings are separated by ";"
        /// </summary>
        /// <param name="courseOid">The course oid.</param>
        /// <returns>The VNC options or null if there is no configuration.</returns>
        private Tuple<int, bool, string, short, string, bool> GetVncOptions(int? courseOid)
        {
            if (!courseOid.HasValue)
            {
                return null;
            }

            var settings = this.Registry.EtcVncSettings.Split(";".ToArray(), StringSplitOptions.RemoveEmptyEntries);
            if (settings == null || settings.Count() < 1)
            {
                return null;
            }

            Tuple<int, bool, string, short, string, bool> options = null;
            foreach (var setting in settings)
            {
                var values = setting.Split(":".ToArray(), StringSplitOptions.None);
                if (values != null && values.Count() >= 6)
                {
                    var oid = Convert.ToInt32(values[0]);
                    if (oid == courseOid.Value)
                    {
                        var enabled = Convert.ToBoolean(values[1]);
                        var address = values[2];
                        var port = Convert.ToInt16(values[3]);
                        var password = values[4];
                        var cursorLocal = Convert.ToBoolean(values[5]);
                        options = new Tuple<int, bool, string, short, string, bool>(oid, enabled, address, port, password, cursorLocal);
                    }
                }
            }

            return options;
        }

        #region Connect

        /// <summary>
        /// Connects this instance to the Virtual Maschine
        /// </summary>
        public async System.Threading.Tasks.Task Connect()
        {
            if (!this.CheckMainViewModel())
            {
                return;
            }
            this.IsDisconnecting = false;

            #region connect to local VM

            if (this.LoginViewModel.UseLocalConnection)
            {
                this.Log.Debug("Use Local Connection to the VNC Server is activated");
                if (string.IsNullOrWhiteSpace(this.LoginViewModel.VmAddress) || this.LoginViewModel.VmPort == 0)
                {
                    throw new Exception("Local VM Connection is Configured, but Connection Data is Invalid");
                }

                this.Log.Info($"Connecting to VM for Course: {this.OrderListViewModel.CurrentlySelectedOrder.CourseOid}, addr: {this.LoginViewModel.VmAddress}, port: {this.LoginViewModel.VmPort}");
                this.mainViewModel.Connect(this.LoginViewModel.VmAddress, this.LoginViewModel.VmPort,  this.LoginViewModel.VmPassword, this.LoginViewModel.VmCursorLocal);
                return;
            }
            #endregion

            #region Use etc connection
            if (this.LoginViewModel.UseEtcLogo)
            {
                this.Log.Debug($"Etc Connection Mode is Active load VNC Options for Selected Course: " + this.OrderListViewModel.CurrentlySelectedOrder.CourseOid);
                var connectionOptions = this.GetVncOptions(this.OrderListViewModel.CurrentlySelectedOrder.CourseOid);
                if (connectionOptions == null)
                {
                    throw new NullReferenceException("Could not load Connection configuration");
                }
                if (connectionOptions.Item2 == true)
                {
                    this.Log.Info($"Connecting to VM for Course: {connectionOptions.Item1}, addr: {connectionOptions.Item3}, port: {connectionOptions.Item4}");
                    this.mainViewModel.Connect(connectionOptions.Item3, connectionOptions.Item4, connectionOptions.Item5, connectionOptions.Item6);
                    return;
                }
                else
                {
                    this.Log.Debug("Local Connection for ETC Course is disabled, use Online Mode instead");
                }
            }
            #endregion

            #region connect to hosted VM
            VmAllocationReason vmReason = VmAllocationReason.None;
            if (this.mainWindow.SidebarControl.ModeSwitcher.CurrentMode == InstructorMode.FreePlay)
            {
                vmReason = VmAllocationReason.FreePlay;
            }
            else if (this.mainWindow.SidebarControl.ModeSwitcher.CurrentMode == InstructorMode.TestMe)
            {
                vmReason = VmAllocationReason.TestMe;
            }
            else if (this.mainWindow.SidebarControl.ModeSwitcher.CurrentMode == InstructorMode.GuideMe)
            {
                vmReason = VmAllocationReason.GuideMe;
            }
            this.Log.Info($"Connection in Online Mode will be executed, with reason: {vmReason}");
            await this.mainViewModel.Connect(this.Customer.Principal, this.Course.ContentOid, this.SoftwarePrefix, this.PublisherPrefix, vmReason);
            #endregion
        }

        #endregion

        #region Disconnect

        /// <summary>
        /// Disconnects this instance from the VmSession or currently connected system.
        /// </summary>
        /// <param name="release">if set to <c>true</c> [release].</param>
        /// <param name="asyncCallback">An Action that will be executed asynchronously when disconnect has completed.</param>
        public void Disconnect(bool release, Action asyncCallback = null)
        {
            if (!this.CheckMainViewModel())
            {
                return;
            }
            this.IsDisconnecting = true;
            this.mainViewModel.Disconnect(release, asyncCallback, false);
        }

        #endregion


        /// <summary>
        /// Handles the Connected event of the mainViewModel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void mainViewModel_Connected(object sender, EventArgs e)
        {
            this.IsDisconnecting = false;
            this.mainViewModel_Disconnected_TryCount = 5;
        }

        /// <summary>
        /// Handles the Disconnected event of the mainViewModel control.
        /// </summary> 
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void mainViewModel_Disconnected(object sender, EventArgs e)
        {
            if (this.IsDisconnecting)
            {
                this.Log.Debug($"Client was Gracefully Disconnected, by Gui Action");
                this.IsDisconnecting = false;
                return;
            }

            this.Log.Debug($"Client was Disconnected ungracefully");
            if (this.mainViewModel_Disconnected_TryCount > 0)
            {
                this.Log.Trace($"mainViewModel_Disconnected_TryCount not reached, retry connection {this.mainViewModel_Disconnected_TryCount} tries left");
                this.mainViewModel_Disconnected_TryCount -= 1;
                this.ForcedReconnect(false);
                return;
            }
            this.Log.Warn($"mainViewModel_Disconnected_TryCount Exceeded, ask user for reconnect");
            this.mainViewModel_Disconnected_TryCount = 5;
            var message = new StringBuilder();
            message.AppendLine("The Remote Connection was unexpectedly closed")
                .AppendLine("This may caused by a Termination of the Internet Connection,")
                .AppendLine("or the virtual machine was powered off because of insufficient resources")
                .AppendLine("or the Remote Connection Service was faulted, or in error state")
                .AppendLine()
                .AppendLine("You can try to perform a reconnect of remote desktop connection")
                .AppendLine()
                .AppendLine("    Do you want perform a reconnect? (Yes)")
                .AppendLine("    or wait and try it again later? (No)")
                .AppendLine()
                .AppendLine("If the problem persists, please contact Jalvino Support Team")
                .AppendLine("support@jalvino.example");
            var mResult = StatusDialog.ShowStatusDialog(message.ToString(), "Remote Connection Closed unexpectedly", StatusBoxButtons.YesNo, StatusBoxIcons.Information);
            if (mResult != null && (bool)mResult)
            {
                this.Log.Debug($"User decided to reconnect, perform reconnect");
                this.ForcedReconnect(false);
                return;
            }
            else
            {
                this.Log.Debug($"User decided to abort, go back to guideme mode");
                this.mainWindow.SidebarControl.ModeSwitcher.ChangeMode(InstructorMode.GuideMe);
            }
        }
    }
}
