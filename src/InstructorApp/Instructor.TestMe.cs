/*
 * Holds the controller's window plumbing, UI-thread marshalling and TestMe flow. Worker threads
 * reach the UI through CallBack, a synchronous dispatcher Invoke, and rethrow their exceptions
 * inside it so failures surface on the UI thread. A TestMe request passes through Authenticate,
 * which may start a server check or show the authentication view and cancel the switch. When
 * allowed, the test is fetched in ServiceCallThread and shown through SetDataContext. Each
 * answered task goes to EvaluateTask, which validates it in a retry loop, then moves to the next
 * sibling or to TestResult. ExitApplication shuts down with optional prompts and a fallback timer.
 */
using System;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.ServiceModel.Security;
using System.Text;
using System.Threading;
using System.Windows;
using CommonLib.DataTransferObject;
using CommonLib.Enums;
using CommonWpfLib.Positioning;
using CommonWPFLib.Components.CommonControls;
using CommonWPFLib.Components.SidebarControl;
using CommonWPFLib.Helper;
using CommonWPFLib.ModelView.StatusDialog;
using CommonWPFLib.ModelView.ViewModels;
using CommonWPFLib.Windows;
using Sfb.Shared.Communication;
using Sfb.Shared.Communication.Helper;
using Sfb.Shared.DataTransferObject;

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
        /// Stage Reset.
        /// resets the stage (used when a new test begins)
        /// </summary>
        public void StageReset()
        {
            this.mainWindow.Stage.StageReset();
        }

        /// <summary>
        /// Help function. called from nemu of gui
        /// </summary>
        public void Help()
        {
            // The new-virtual-machine button is offered only in FreePlay and TestMe; any other
            // mode collapses it.
            if (mainWindow.SidebarControl.ModeSwitcher.CurrentMode == InstructorMode.FreePlay || mainWindow.SidebarControl.ModeSwitcher.CurrentMode == InstructorMode.TestMe)
            {
                HelpMeViewModel.NewVirtualMachineButtonVisibility = Visibility.Visible;
            }
            else
            {
                //Reconnect Button for the guide me mode
                HelpMeViewModel.NewVirtualMachineButtonVisibility = Visibility.Collapsed;
            }

            if (mainWindow.IsVisible)
            {
                //enables the positioning because the window is on the main monitor
                SetDataContext(HelpMeView, HelpMeViewModel, Anchor.TopLeft, mainWindow, IntPtr.Zero);
            }
            else
            {
                //the window is on the desktop and enables positioning at the same monitor as the desktop window
                SetDataContext(HelpMeView, HelpMeViewModel, Anchor.TopLeft, null, WindowManagerHelper.WindowToHandle(CourseListView));
            }
        }

        /// <summary>
        /// Exits the application.
        /// </summary>
        /// <param name="force">if set to <c>true</c> [force].</param>
        /// <returns><c>true</c> if this was possible; otherwise <c>false</c>.</returns>
        public bool ExitApplication(bool force)
        {
            // Returns true only when shutdown has been started. It returns false when the user
            // declines or chooses to synchronise first.
            this.Log.TraceBeginMethod();

            // Shutdown first disconnects and releases the VM and closes the application from its
            // callback. Without a main view model it shuts down at once.
            Action shutdownAction = () =>
            {
                Timer backupTimer = null;
                this.Log.Trace("Shutdown Stage reached, clearing resources");
                if (this.mainViewModel != null)
                {
                    // Marks the drop as intentional so mainViewModel_Disconnected does not start
                    // an automatic reconnect during shutdown.
                    this.IsDisconnecting = true;
                    this.mainViewModel.Disconnect(true, () =>
                    {
                        if (backupTimer != null)
                        {
                            backupTimer.Dispose();
                        }

                        this.CallBack(() =>
                        {
                            Application.Current.Shutdown();
                        });
                    }, true);
                }
                else
                {
                    Application.Current.Shutdown();
                }

                // give services a chance to finish
                backupTimer = new Timer(state =>
                {
                    this.CallBack(() =>
                    {
                        Application.Current.Shutdown();
                    });
                }, null, 120 * 1000, Timeout.Infinite);
            };

            this.Log.Info($"Exit Application Requested, Begin Shutdown Application");
            if (force)
            {
                this.Log.Debug($"Forced Mode, Shutdown without User Promt");
                shutdownAction();
                this.Log.TraceEndMethod();
                return true;
            }
            this.Log.Debug($"Prompt User for Acknowledgement");
            var stringBuilder = new StringBuilder();
            // The sync reminder applies only in offline mode without USB mode and with a user
            // selected.
            if (this.LoginViewModel.IsOfflineMode && !this.LoginViewModel.IsOfflineUsbMode && this.LoginViewModel.SelectedUser != null)
            {
                // Either date older than seven days is enough. Example: LastSyncedAt eight days
                // ago plus seven days is still before now, so the prompt appears.
                if (
                    (this.LoginViewModel.SelectedUser.LastSyncedAt != null
                    && this.LoginViewModel.SelectedUser.LastSyncedAt.Value.AddDays(7) < DateTime.UtcNow)
                    || (this.LoginViewModel.SelectedUser.ImportedAt != null
                    && this.LoginViewModel.SelectedUser.ImportedAt.Value.AddDays(7) < DateTime.UtcNow)
                    )
                {
                    stringBuilder.AppendLine("The Client Application is going to shutdown");
                    stringBuilder.AppendLine();
                    stringBuilder.AppendLine("You have syncronized your Progress over 7 days ago");
                    stringBuilder.AppendLine("You should syncronize your progress with the Online Data Store");
                    stringBuilder.AppendLine("in order to ensure Data integrity and consistency");
                    stringBuilder.AppendLine();
                    stringBuilder.AppendLine("Do you want to do it now?");


                    if (StatusDialog.ShowStatusDialog(stringBuilder.ToString(), "Application Exit", StatusBoxButtons.YesNo, StatusBoxIcons.Information) == true)
                    {
                        this.Log.Debug($"User has Acknowledged data Sync, open ManWindow");
                        // Yes opens the offline user management dialog, owned by the main window
                        // only if visible, and cancels the exit.
                        this.DisplayOfflineUserManagementDialog(this.mainWindow.IsVisible ? this.mainWindow : null);
                        this.Log.TraceEndMethod();
                        return false;
                    }
                }
            }

            // Clearing prevents the sync reminder text from prefixing the plain exit confirmation.
            stringBuilder.Clear();
            stringBuilder.AppendLine("The Client Application is going to shutdown");
            stringBuilder.AppendLine();
            stringBuilder.AppendLine("Are you sure you want to exit the Jalvino training client?");

            if (StatusDialog.ShowStatusDialog(stringBuilder.ToString(), "Application Exit", StatusBoxButtons.YesNo, StatusBoxIcons.Information) == true)
            {
                this.Log.Debug($"User has Acknowledged, Shutdown");
                shutdownAction();
                this.Log.TraceEndMethod();
                return true;
            }

            this.Log.TraceEndMethod();
            return false;
        }

        /// <summary>
        /// Sends the assigned task images.
        /// </summary>
        /// <param name="oid">The oid.</param>
        private void SendAssignedTaskImages(int oid)
        {
            // Uploads on a background thread so the UI does not wait. SyncRoot serialises
            // concurrent uploads, so Rotate and the image reads for consecutive tasks never
            // overlap.
            this.Log.Trace("We are on Webcam AuthMode, Sending Images to the WebService");
            new Thread(() =>
            {
                lock (SyncRoot)
                {
                    try
                    {
                        byte[] firstControlImage;
                        byte[] secondControlImage = null;

                        // Rotate on the webcam view model runs inside the lock, before the control
                        // images are read.
                        this.WebCamAuthViewModel.Rotate();
                        this.Log.Trace($"Converting images for Task Oid: {oid}");
                        // Missing images are passed on as null; the service call receives whatever
                        // pair is present.
                        if (this.WebCamAuthViewModel.FirstControlImage != null)
                        {
                            firstControlImage = this.WebCamAuthViewModel.FirstControlImage;
                        }
                        else
                        {
                            firstControlImage = null;
                        }

                        if (this.WebCamAuthViewModel.SecondControlImage != null)
                        {
                            secondControlImage = this.WebCamAuthViewModel.SecondControlImage;
                        }

                        this.Log.Trace($"Sending images for Task Oid: {oid}");
                        WebServiceHelper.AddAssignedTaskImages(oid, firstControlImage, secondControlImage);
                        this.Log.Trace($"Complete sending for Task Oid: {oid}");
                    }
                    catch (TimeoutException)
                    {
                        this.Log.Warn($"Timeout while adding taskImages from Webcam");
                    }
                    catch (Exception e)
                    {
                        this.CallBack(() =>
                        {
                            throw e;
                        });
                    }
                }
            })
            { Name = "Sending WebcamImagestoDatabaseThread", IsBackground = true }.Start();
        }

        #region Window

        /// <summary>
        /// Sets the data context.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="viewModel">The view model.</param>
        /// <param name="anchor">The anchor.</param>
        /// <param name="showAfterSet">if set to <c>true</c> [show after set].</param>
        public void SetDataContext(BaseWindow view, BaseViewModel viewModel, Anchor anchor, bool showAfterSet = true)
        {
            // Convenience overload: the main window is the owner and no positioning handle is
            // given.
            this.SetDataContext(view, viewModel, anchor, this.mainWindow,IntPtr.Zero, showAfterSet);
        }

        /// <summary>
        /// Sets the data context.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="viewModel">The view model.</param>
        /// <param name="anchor">The anchor.</param>
        /// <param name="owner">The owner.</param>
        /// <param name="relativeTo">The relative To.</param>
        /// <param name="showAfterSet">if set to <c>true</c> [show after set].</param>
        public void SetDataContext(BaseWindow view, BaseViewModel viewModel, Anchor anchor, Window owner, IntPtr relativeTo, bool showAfterSet = true)
        {
            // isShown records that the layout handler managed to position the window. isRetry is
            // set by the backup timer so the next handler run shows it even without a size.
            bool isShown = false;
            bool isRetry = false;
            // Hidden first so the window never appears at its old position with the new content.
            view.Hide();
            view.DataContext = viewModel;

            EventHandler viewUpdateHandler = null;
            // The handler unsubscribes on its first run. It prefers ActualWidth and ActualHeight,
            // then falls back to an explicit Width and Height that are neither zero nor NaN, WPF's
            // Auto value. Example: an unmeasured auto-sized window has ActualWidth 0 and Width
            // NaN, so neither branch positions it.
            viewUpdateHandler = (sender, e) =>
            {
                isShown = true;
                view.LayoutUpdated -= viewUpdateHandler;
                if (view.ActualWidth != 0 && view.ActualHeight != 0)
                {
                    if (relativeTo != IntPtr.Zero)
                    {
                        // With a window handle the view is placed relative to that window,
                        // otherwise through the overload without a handle. Height is passed before
                        // width in both calls.
                        WindowHelper.Instance.SetWindowPosition(view, anchor, relativeTo,
                            (int)view.ActualHeight, (int)view.ActualWidth);
                    }
                    else
                    {
                        WindowHelper.Instance.SetWindowPosition(view, anchor, (int)view.ActualHeight, (int)view.ActualWidth);
                    }
                }
                else if (view.Width != 0 && view.Height != 0 && !double.IsNaN(view.Width) && !double.IsNaN(view.Height))
                {
                    if (relativeTo != IntPtr.Zero)
                    {
                        WindowHelper.Instance.SetWindowPosition(view, anchor, relativeTo,
                            (int)view.Height, (int)view.Width);
                    }
                    else
                    {
                        WindowHelper.Instance.SetWindowPosition(view, anchor, (int)view.Height, (int)view.Width);
                    }
                }
                else
                {
                    isShown = false;
                }

                // Shows only after positioning or on the retry pass, and only when showAfterSet is
                // true.
                if (isShown || isRetry)
                {
                    if (showAfterSet)
                    {
                        view.Show();
                    }
                }
            };

            // Removing before adding keeps a single subscription even if this handler was attached
            // earlier; removing an absent handler does nothing.
            view.LayoutUpdated -= viewUpdateHandler;
            view.LayoutUpdated += viewUpdateHandler;

            // A 100 ms fallback on a thread-pool timer, so its work is marshalled through
            // CallBack. If the window is still unpositioned, it shows it even when showAfterSet is
            // false, marks the retry and forces another layout pass.
            var backup = new System.Timers.Timer(100);
            backup.Elapsed += (sender, e) =>
            {
                this.CallBack(() =>
                {
                    if (isShown)
                    {
                        return;
                    }
                    view.Show();
                    isRetry = true;
                    view.LayoutUpdated -= viewUpdateHandler;
                    view.LayoutUpdated += viewUpdateHandler;
                    view.UpdateLayout();
                    this.DoEvents();
                });
                // The timer is disposed and cleared on its first tick, so the fallback effectively
                // runs once.
                if (backup != null)
                {
                    backup.Dispose();
                }

                backup = null;
            };
            backup.Start();

            // When the given owner is visible, the main window, not the passed owner, becomes the
            // view's Owner.
            if (owner != null && owner.IsVisible)
            {
                view.Owner = this.mainWindow;
            }
            // Forcing layout and pumping the dispatcher makes LayoutUpdated fire promptly, so
            // positioning usually finishes before the backup timer.
            view.UpdateLayout();
            this.DoEvents();
        }

        #endregion

        /// <summary>
        /// Calls back.
        /// </summary>
        /// <param name="param">The parameter.</param>
        public void CallBack(Action param)
        {
            // Blocks the calling thread until the action has run on the UI dispatcher. When
            // Application.Current or its dispatcher is gone, as late in shutdown, the action is
            // silently dropped.
            if (Application.Current != null && Application.Current.Dispatcher != null)
            {
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, param);
            }
        }

        /// <summary>
        /// Does the events.
        /// </summary>
        public void DoEvents()
        {
            // Pushes a nested dispatcher frame. ExitFrame is queued at Background priority, so it
            // runs only after pending higher-priority work such as layout and rendering, and then
            // ends the frame. It must be called on the thread that owns the dispatcher.
            var frame = new System.Windows.Threading.DispatcherFrame();
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Windows.Threading.DispatcherOperationCallback(ExitFrame), frame);
            System.Windows.Threading.Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Exits the frame.
        /// </summary>
        /// <param name="f">The f.</param>
        /// <returns>System.Object.</returns>
        public object ExitFrame(object f)
        {
            ((System.Windows.Threading.DispatcherFrame)f).Continue = false;
            // Null is returned because DispatcherOperationCallback must return an object.
            return null;
        }

        /// <summary>
        /// Executes a web service call on a background thread and reports its errors on the gui thread.
        /// </summary>
        /// <param name="action">The service call.</param>
        /// <param name="actionMessage">The description of the service call.</param>
        private void ServiceCallThread(Action action, string actionMessage)
        {
            // Runs the call on a background thread. A timeout triggers Reconnect on the UI thread
            // and rethrows a TimeoutException headed by actionMessage, such as "Loading Test
            // Failed.". Other exceptions are rethrown there unchanged, and the finally block hides
            // the status in every case.
            this.Log.Debug("Staring new Thread for Webservice communication");
            new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (TimeoutException e)
                {
                    this.CallBack(() =>
                    {
                        this.Reconnect();
                        throw new TimeoutException($"{actionMessage} Failed.{Environment.NewLine}There is an TimeOut occurred during connection", e);
                    });
                }
                catch (Exception e)
                {
                    this.CallBack(() =>
                    {
                        throw e;
                    });
                }
                finally
                {
                    this.CallBack(() =>
                    {
                        StatusDialog.HideStatus();
                    });
                }
            })
            { IsBackground = true, Name = "WebServiceCallThread" }.Start();
        }

        #region TestMe

        /// <summary>
        /// Gets or sets a value indicating whether [user authenticated].
        /// </summary>
        /// <value><c>true</c> if [user authenticated]; otherwise, <c>false</c>.</value>
        public bool UserAuthenticated { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [test me allowed].
        /// </summary>
        /// <value><c>true</c> if [test me allowed]; otherwise, <c>false</c>.</value>
        public bool TestMeAllowed { get; set; }

        /// <summary>
        /// Tests me.
        /// </summary>
        /// <param name="e">The <see cref="ModeSwitchControl.ModeSwitchingEventArgs"/> instance containing the event data.</param>
        private void TestMe(ModeSwitchControl.ModeSwitchingEventArgs e)
        {
            // In offline USB mode an external offline TestMe program is launched and the mode
            // switch is cancelled, even when that program is missing.
            if (LoginViewModel.IsOfflineUsbMode)
            {
                this.StartOfflineTestMeApp();
                e.Cancel = true;
                return;
            }

            // A false result cancels this switch. The authentication flow requests TestMe again
            // itself, from CheckTestMe or the UserAuthenticated handler.
            if (!this.Authenticate())
            {
                e.Cancel = true;
                return;
            }

            // A touched VM is replaced first. ModeBeforeReconnect makes the re-entered
            // ChangeInstructorMode treat the switch as a history restore, and the switch is not
            // cancelled.
            if (this.VirtualMachineTouched)
            {
                this.Log.Debug($"Virtual Machine was Touched, request new Virtual Machine");
                this.ModeBeforeReconnect = InstructorMode.TestMe;
                this.Reconnect(InstructorMode.TestMe, e.Argument);
                return;
            }
            this.Log.Trace($"Reset globals (UserAuthenticated, TestMeAllowed) to initial values");
            // Resetting both flags means the next TestMe request goes through authentication
            // again.
            this.UserAuthenticated = false;
            this.TestMeAllowed = false;
            var message = new StringBuilder();
            message.AppendLine("Please wait...");
            message.AppendLine("The server is generating your test");
            StatusDialog.ShowStatus(message.ToString(), "Loading test", StatusBoxIcons.Hourglass);

            this.Log.Debug($"If Webcam then get Reference Image from Webcam control");
            // The reference image is encoded on the UI thread before the worker starts, so the
            // worker only sends bytes.
            var refImage = GetRefImage();

            this.ServiceCallThread(() =>
                    {
                        DTOTest dtoTest;

                        this.Log.Trace($"Executing Web service Call to get the TestMe informations");

                        // Webcam mode sends the reference image and no supervisor. Otherwise the
                        // supervisor oid, or -1 when none is set, is sent without an image.
                        if (this.AuthMode == UserAuthViewModel.AuthMode.WebCam)
                        {
                            dtoTest = WebServiceHelper.GetTestMeContent(this.TrainingOid, this.UserAuthViewModel.Customer, null, refImage);
                        }
                        else
                        {
                            dtoTest = WebServiceHelper.GetTestMeContent(this.TrainingOid, this.UserAuthViewModel.Customer, WebSupervisor?.Oid ?? -1, null);
                        }

                        // With no test returned, the status is shown again and
                        // ChangeInstructorMode runs once more with NewMode set to the mode being
                        // left, so the switch is processed as a change back to it.
                        if (dtoTest == null)
                        {
                            this.Log.Warn($"TestMe DTO was empty, performing new Service Call");
                            this.CallBack(() =>
                            {
                                StatusDialog.HideStatus();
                                StatusDialog.ShowStatus(message.ToString(), "Loading test", StatusBoxIcons.Hourglass);
                                e.NewMode = e.CurrentMode;
                                this.ChangeInstructorMode(e);
                            });

                            return;
                        }

                        this.Log.Info($"Test was received Successfully, starting TestMe Mode");
                        this.CallBack(() =>
                        {
                            StatusDialog.HideStatus();
                            // In webcam mode the start view model also gets the webcam
                            // authentication view model, and test capturing begins before the view
                            // is shown.
                            this.TestMeStartViewModel = new TestMeStartViewModel(dtoTest, this);
                            if (this.AuthMode == UserAuthViewModel.AuthMode.WebCam)
                            {
                                this.TestMeStartViewModel.IsWebCamAuth = true;
                                this.TestMeStartViewModel.UserAuthViewModel = this.WebCamAuthViewModel;
                                this.WebCamAuthViewModel.StartTestCapturing();
                            }
                            this.SetDataContext(this.TestMeView, this.TestMeStartViewModel, Anchor.TopLeft, this.mainWindow, IntPtr.Zero);

                            this.CloseSideBar();
                        });
                    }, "Loading Test");
        }

        /// <summary>
        /// Authenticates this instance.
        /// </summary>
        /// <returns><c>true</c> if TestMe is allowed; otherwise <c>false</c>.</returns>
        private bool Authenticate()
        {
            // Only an author with neither flag set gets the skip question; Yes marks the user
            // authenticated, so this call returns true.
            if (this.IsAuthor && !this.TestMeAllowed && !this.UserAuthenticated)
            {
                //Wenn es ein Autor ist, dann kann er sich authentifizieren, er kann aber auch direkt auf "Test" klicken
                var message = new StringBuilder();
                message.AppendLine("Dear Author, now the client wil perform nesessary checks");
                message.AppendLine("On the Userdata in order to check whether the user is allowed");
                message.AppendLine("Enter the TestMe Mode.");
                message.AppendLine();
                message.AppendLine("You are allowd to skip theese checks an proceed with TestMe immediately");
                message.AppendLine();
                message.AppendLine("Do you want to skip the Authentication?");
                if (StatusDialog.ShowStatusDialog(message.ToString(), "Author Authentication", StatusBoxButtons.YesNo, StatusBoxIcons.Information) == true)
                {
                    this.TestMeAllowed = false;
                    this.UserAuthenticated = true;
                }
            }

            //Wenn der Benutzer nicht authentifiziert ist und er trotzdem auf "Test" klickt, dann muss die Management-Komponente entscheiden, in welchen Modus die Application wechselt
            if (!this.UserAuthenticated && !this.TestMeAllowed)
            {
                // Neither flag set: an asynchronous server check starts and this attempt fails.
                // Example: the first click runs the check, the second shows the authentication
                // view, and the third, after authentication, passes.
                this.CheckTestMe();
                return false;
            }

            // Allowed but not yet authenticated: the permission is consumed and the authentication
            // view is shown. Its handler sets UserAuthenticated and requests TestMe again.
            if (!this.UserAuthenticated)
            {
                this.TestMeAllowed = false;
                this.TestMeUserAuthView.Show();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks the test me.
        /// </summary>
        private void CheckTestMe()
        {
            // The same StringBuilder is reused later inside the UI callbacks to build the error
            // text.
            var message = new StringBuilder();
            message.AppendLine("Please wait...");
            message.AppendLine("The server is performing nesessary checks");
            message.AppendLine("before you can proceed with test");
            StatusDialog.ShowStatus(message.ToString(), "Performing status checks", StatusBoxIcons.Hourglass);
            this.Log.Debug($"Executing Service Call in order to get TestMe Status");
            this.ServiceCallThread(() =>
            {
                var info = WebServiceHelper.GetTestMeInfo(new TestMeInfoData { TrainingOid = this.TrainingOid});

                // A null reply shows an error dialog; the hourglass status is then hidden by
                // ServiceCallThread's finally block.
                if (info == null)
                {
                    this.CallBack(() => StatusDialog.ShowStatusDialog("Could not receive TestMe Status, please try again later", "TestMe Status failed", StatusBoxButtons.Ok, StatusBoxIcons.Error));
                    return;
                }

                this.CallBack(() =>
                {
                    StatusDialog.HideStatus();
                });
                // A server-side error is logged with its message and shown with the exception
                // text, or "unknown" and "empty message" when those are missing.
                if (info.IsError)
                {
                    this.Log.Error("Error occures on the WebService: " + info.ErrorMessage);
                    this.CallBack(() =>
                    {
                        message.Clear();
                        message.AppendLine("The execution of service call was not successful");
                        message.AppendLine("Service returned an error: " + (info.Exception?.ToString() ?? "unknown"));
                        message.AppendLine(info.ErrorMessage ?? "empty message");
                        message.AppendLine();
                        message.AppendLine("Please wait, and try again later");
                        StatusDialog.ShowStatusDialog(message.ToString(), "Error while service call", StatusBoxButtons.Ok, StatusBoxIcons.Error);
                    });
                    return;
                }

                this.CallBack(() =>
                {
                    this.Log.Trace($"TestMe Info aquired, begin analysing");
                    message.Clear();
                    // A null IsTestMeAllowed counts as not allowed. On success TestMeAllowed is
                    // set and TestMe requested again, so Authenticate moves on to the
                    // authentication view.
                    if (!(info.IsTestMeAllowed ?? false))
                    {
                        StatusDialog.ShowStatusDialog(info.GetMessage(), info.GetTitle(), StatusBoxButtons.Ok, StatusBoxIcons.Question);
                        this.TestMeAllowed = false;
                        return;
                    }
                    StatusDialog.ShowStatusDialog(info.GetMessage(), info.GetTitle(), StatusBoxButtons.Ok, StatusBoxIcons.Warning);
                    this.TestMeAllowed = true;

                    this.Log.Debug($"TestMe Info executed succesfully");
                    this.mainWindow.SideBarControl.ModeSwitcher.ChangeMode(InstructorMode.TestMe);
                });
            }, "Check TestMe Status");
        }

        /// <summary>
        /// Gets the reference image.
        /// </summary>
        /// <returns>byte[].</returns>
        private byte[] GetRefImage()
        {
            // Returns null unless webcam authentication is active; then ReferenceImage is encoded
            // as JPEG into a byte array.
            byte[] refImage = null;
            if (this.AuthMode == UserAuthViewModel.AuthMode.WebCam)
            {
                using (var ms = new MemoryStream())
                {
                    this.WebCamAuthViewModel.ReferenceImage.Save(ms, ImageFormat.Jpeg);
                    refImage = ms.ToArray();
                }
            }
            return refImage;
        }

        /// <summary>
        /// Handles the UserAuthenticated event of the UserAuthViewModel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="UserAuthViewModel.UserAuthenticatedEventArgs"/> instance containing the event data.</param>
        private void UserAuthViewModel_UserAuthenticated(object sender, UserAuthViewModel.UserAuthenticatedEventArgs e)
        {
            // Shared by the supervisor and webcam view models. The supervisor is cleared first so
            // a previous supervisor is not reused after a webcam authentication.
            this.UserAuthenticated = true;
            this.AuthMode = e.AuthMode;
            this.WebSupervisor = null;
            if (e.AuthMode == UserAuthViewModel.AuthMode.Supervisor)
            {
                this.WebSupervisor = e.WebSupervisor;
            }
            else if (e.AuthMode == UserAuthViewModel.AuthMode.WebCam)
            {
                // In webcam mode the test view's identification control is bound to the webcam
                // view model.
                this.TestMeView.IdentWebCamControl.DataContext = this.WebCamAuthViewModel;
            }

            this.TestMeUserAuthView.Hide();
            // The mode change re-enters the TestMe flow, where Authenticate now returns true.
            this.mainWindow.SideBarControl.ModeSwitcher.ChangeMode(InstructorMode.TestMe);
        }

        /// <summary>
        /// Evaluates the task.
        /// </summary>
        /// <param name="oid">The oid.</param>
        /// <param name="multipleChoiceResult">The multiple choice result.</param>
        public void EvaluateTask(int oid, DTOMultipleChoiceResult multipleChoiceResult)
        {
            // With a multiple-choice result, validation runs on a worker thread and the UI
            // continues afterwards. Without one, the next task is displayed directly and the
            // images are uploaded for the given oid.
            this.Log.TraceBeginMethod();
            this.Log.Debug($"Begin EvaluateTask: {oid}");
            if (multipleChoiceResult != null)
            {
                this.Log.Trace($"Sending multiple Choice Result to the Service for evaluating");
                //Send the DTO to the Webservice and wait for the result
                new Thread(() =>
                {
                    var result = false;
                    try
                    {
                        // Blocks this worker until the service accepts the call; see the retry
                        // loop in ValidateMultipleChoiceResult.
                        result = this.ValidateMultipleChoiceResult(multipleChoiceResult);

                        this.CallBack(() =>
                        {
                            this.Log.Debug($"End EvaluateTask '{multipleChoiceResult.AssignedTaskOid}', Begin Next Task");
                            this.Log.Info($"Task: '{multipleChoiceResult.AssignedTaskOid}' Completed with status '{result}'");
                            StatusDialog.HideStatus();
                            // The upload uses the result's AssignedTaskOid rather than the oid
                            // argument.
                            if (this.AuthMode == UserAuthViewModel.AuthMode.WebCam)
                            {
                                this.Log.Debug($"Sending Images to WebService for Webcam Auth");
                                this.SendAssignedTaskImages(multipleChoiceResult.AssignedTaskOid);
                            }

                            // If the test view holds no BaseTestMeViewModel, the flow stops here
                            // with the status already hidden.
                            var viewModel = this.TestMeView.DataContext as BaseTestMeViewModel;

                            if (viewModel == null)
                            {
                                return;
                            }

                            //Test is aborted if the abort flag is set in the model-view, or if no next was is there available
                            if (BaseTestMeViewModel.TestAborted || viewModel.NextSibling == null)
                            {
                                this.TestResult();
                            }
                            else
                            {
                                // Binds the next task without asking for it to be shown;
                                // StartContent then begins it.
                                this.SetDataContext(this.TestMeView, viewModel.NextSibling, Anchor.TopLeft, this.mainWindow, IntPtr.Zero, false);
                                viewModel.NextSibling.StartContent();
                            }
                        });
                    }
                    catch (Exception e)
                    {
                        this.CallBack(() =>
                        {
                            throw e;
                        });
                    }
                })
                { IsBackground = true, Name = "ValidateMCResultThread" }.Start();
            }
            else
            {
                // The next task is shown before the images of the finished one are queued for
                // upload.
                this.DisplayNextTask();

                if (this.AuthMode == UserAuthViewModel.AuthMode.WebCam)
                {
                    this.SendAssignedTaskImages(oid);
                }
            }
            this.Log.TraceEndMethod();
        }

        /// <summary>
        /// Displays the next task.
        /// </summary>
        public void DisplayNextTask()
        {
            // Unlocks the next-task action, reveals the test view and starts the task timer. A
            // missing view model only logs a warning.
            this.Log.Trace($"Sending evaluate command without xml Result");

            var viewModel = this.TestMeView.DataContext as BaseTestMeViewModel;
            if (viewModel != null)
            {
                this.Log.Trace($"Setting Up Task '{viewModel.ContentTitle}'");
                viewModel.CanNextTask = true;
                StatusDialog.HideStatus();
                this.TestMeView.Show();
                viewModel.TestTimeStart();
            }
            else
            {
                this.Log.Warn($"Ooops! there was no ViewModel for the Task! What do we have todo?!");
            }
        }

        /// <summary>
        /// Validates the multiple choice result.
        /// </summary>
        /// <param name="multipleChoiceResult">The multiple choice result.</param>
        /// <returns><c>true</c> if this result correct; otherwise, <c>false</c>.</returns>
        private bool ValidateMultipleChoiceResult(DTOMultipleChoiceResult multipleChoiceResult)
        {
            // Retries with no limit and no pause until validation returns. Each pass hides the
            // test view, blocks the HUD, which always happens since IsDebug is false, and shows a
            // status message. It then checks the server time and finally validates. A continue
            // inside a do-while jumps to the while (true) test, which starts the next pass.
            var message = new StringBuilder();
            var result = false;
            do
            {
                //Execute a connection to the webservice and wait for the result.
                try
                {
                    this.Log.Debug($"The LayerApp is on Evaluating Task now, begin Block Gui");
                    this.CallBack(() =>
                    {
                        this.TestMeView.Hide();
                        this.Log.Trace($"Get ViewModel of the Task");
                        var contextViewModel = this.TestMeView.DataContext as BaseTestMeViewModel;
                        if (contextViewModel != null)
                        {
                            this.Log.Trace($"Task Oid={contextViewModel.Oid}, {contextViewModel.ContentTitle}");
                        }
                        if (!this.IsDebug)
                        {
                            this.Log.Trace($"We're not in Debug Mode, Hide VM from user, Block HUD");
                            this.mainWindow.Stage.Hud.Block(true);
                        }
                        this.Log.Trace($"Show MessageBox with User Info");
                        message.Clear();
                        message.AppendLine("Please wait while the interactive layer");
                        message.AppendLine("evaluates your input.");
                        message.AppendLine();
                        message.AppendLine("In case the Evaluation of the Task can not be performed,");
                        message.AppendLine("Please ensure your computer time is correct. (Synchronize with a Time-Server)");
                        message.AppendLine("And use \"Reconnect Virtual Machine function\" within HelpMe Window");
                        this.Log.Trace($"{message.ToString()}");
                        StatusDialog.ShowStatus(message.ToString(), "Evaluating Task", StatusBoxIcons.Hourglass);
                    });

                    // An error reply, or no reply at all, only logs and goes on to validation;
                    // only a reported time out of sync forces a retry.
                    var time = WebServiceHelper.GetServerTime();
                    if (time != null && time.IsError)
                    {
                        this.Log.Error($"Server: {time.Exception}: {time.ErrorMessage}");
                    }
                    else if (time != null)
                    {
                        if (time.ServerTime != null && !time.IsTimeInSync())
                        {
                            this.CallBack(() =>
                            {
                                StatusDialog.HideStatus();

                                message.Clear();
                                message.AppendLine("Can not proceed with Task Validation because");
                                message.AppendLine(time.GetMessage());
                                message.AppendLine("Please Correct your computer time (Syncronize with Time Server)");
                                StatusDialog.ShowStatusDialog(message.ToString(), "Task Validation not Possible", StatusBoxButtons.Ok, StatusBoxIcons.Error);
                            });
                            //Time Is not in Sync, do it again
                            continue;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any exception from the time check shows a dialog and restarts the pass,
                    // including the UI blocking.
                    this.CallBack(() =>
                    {

                        message.Clear();
                        message.AppendLine("Could not Validate Time Syncronization state");
                        message.AppendLine("Error: " + e.GetType().Name);
                        message.AppendLine("Message: " + e.Message);
                        message.AppendLine("Validation is not possible untill error is resolved");
                        message.AppendLine("It is nesessary to complete task validation in order to be able to complete the Test");
                        message.AppendLine();
                        message.AppendLine("Click OK in order to retry time settings validation");
                        message.AppendLine("If the error persists, then please contact Jalvino Support");
                        message.AppendLine("After we have resolved the Error you normally can proceed with the Test");
                        StatusDialog.ShowStatusDialog(message.ToString(), "Error while Time Sync Validation", StatusBoxButtons.Ok);
                    });
                    //Time Sync state unknown, do it again
                    continue;
                }

                try
                {
                    // Only MessageSecurityException is retried here; other exceptions leave the
                    // loop and are rethrown on the UI thread by EvaluateTask.
                    result = WebServiceHelper.ValidateMultipleChoiceResult(multipleChoiceResult);
                }
                catch (MessageSecurityException e)
                {
                    message.Clear();
                    message.AppendLine("Could not validate Task Result because");
                    message.AppendLine(e.GetType().Name + " was thrown");
                    message.AppendLine("This indicates that your Computer Time is invalid");
                    message.AppendLine();
                    message.AppendLine("Validation is not possible untill error is resolved");
                    message.AppendLine("It is nesessary to complete task validation in order to be able to complete the Test");
                    message.AppendLine();
                    message.AppendLine("Please Correct your computer time (Syncronize with Time Server)");
                    message.AppendLine("And Try again");
                    message.AppendLine("If the error persists, then please contact Jalvino Support");
                    message.AppendLine("After we have resolved the Error you normally can proceed with the Test");

                    StatusDialog.ShowStatusDialog(message.ToString(), "Error while Task Result Validation", StatusBoxButtons.Ok);
                    continue;
                }
                // Reached only after the validation call returned, so the loop ends with the
                // service's result.
                break;
            } while (true);
            return result;
        }

        /// <summary>
        /// Starts the offline test me application.
        /// </summary>
        private void StartOfflineTestMeApp()
        {
            // Looks for the offline TestMe executable in the application base folder; a missing
            // file returns silently.
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sfb.Tools.OfflineTestMe.exe");
            if (!File.Exists(path))
            {
                return;
            }
            else
            {
                // Started through the shell with its own folder as working directory; the client
                // does not wait for it.
                var startInfo = new ProcessStartInfo
                {
                    FileName = path,
                    UseShellExecute = true,
                    WorkingDirectory = Path.GetDirectoryName(path)
                };

                System.Diagnostics.Process.Start(startInfo);
            }
        }

        #endregion
    }
}
