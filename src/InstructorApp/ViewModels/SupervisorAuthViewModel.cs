/*
 * Authenticates a supervisor through a web service call on behalf of a parent authentication view
 * model. The command takes the supervisor name from the bound property and the password from the
 * PasswordBox passed as the command parameter. It then shows the parent's status box and runs the
 * call on a background thread. Error text, dialogs and state changes after the call are all handed
 * to BaseViewModel.CallBack. On success the result is stored on the Instructor singleton, the
 * authenticated event is raised in supervisor mode, and the inputs are cleared.
 */
using System;
using System.Text;
using System.Windows.Controls;
using System.Windows.Input;

using CommonLib.DataTransferObject;
using CommonWPFLib.ModelView.Controller;
using CommonWPFLib.ModelView.ViewModels;
using CommonWPFLib.ModelView.Helper;
using CommonWPFLib.ModelView.StatusDialog;
using CommonWPFLib.Windows;
using Sfb.Shared.Communication.Helper;
using Sfb.Shared.Logging;

namespace InstructorApp.ViewModels
{
    public class SupervisorAuthViewModel : UserAuthViewModel
    {
        #region Log
        private readonly Log Log = Log.GetLog<SupervisorAuthViewModel>();
        #endregion
        /// <summary>
        /// Starts empty, so the command stays disabled until a name is entered.
        /// </summary>
        private String supervisor = String.Empty;

        public SupervisorAuthViewModel(UserAuthViewModel parent, IController controller)
            : base(controller)
        {
            this.parent = parent;
        }

        public String Supervisor
        {
            get
            {
                return this.supervisor;
            }
            set
            {
                this.supervisor = value;
                // Clearing the name after a successful login also goes through this setter, so
                // bound views refresh then too.
                this.OnPropertyChanged(() => this.Supervisor);
            }
        }

        public ICommand AuthenticateSupervisorCommand
        {
            get
            {
                // A new DelegateCommand is built on every read of this property, each wrapping the
                // same execute and can-execute methods.
                return new DelegateCommand<object>(this.AuthenticateSupervisor, this.CanExecuteAuthenticateSupervisor);
            }
        }

        private void AuthenticateSupervisor(object param)
        {
            StringBuilder message = new StringBuilder();
            message.AppendLine("Please Wait while System");
            message.AppendLine("checks your Credentials");
            // The status box stays up while the worker runs and is hidden only in the final
            // callback.
            parent.ShowStatusBox(message.ToString(), "Checking Credentials of the Supervisor");
            PasswordBox password = param as PasswordBox;
            // The control belongs to the UI thread, so its value is read here for the worker.
            string passwordText = password.Password;
            // The same builder is reused: it is emptied here, then collects the error text from
            // whichever catch block runs, and the final dialog shows it.
            message.Clear();
            Log.Info("Begin Authentication of supervisor: "+Supervisor);


            System.Threading.Thread authenticateSupervisor =
                new System.Threading.Thread(() =>
                {
                    // Stays null when the service call throws, which makes the final callback take
                    // the error dialog path.
                    DTOCustomer WebSupervisor = null;
                    try
                    {
                        Log.Debug("Executing webservice call: GetSupervisorAuth");
                        // The call uses the principal of the instructor's current customer
                        // alongside the supervisor's credentials.
                        WebSupervisor = WebServiceHelper.GetAuthSupervisor(this.supervisor, passwordText, Instructor.Instance.Customer.Principal);
                    }
                    catch (System.ServiceModel.Security.MessageSecurityException e)
                    {
                        BaseViewModel.CallBack(() =>
                        {
                            Log.Error("Could not authenticate Supervisor",e.InnerException);
                            // Falls back to the outer exception's message when there is no inner
                            // exception.
                            message.AppendLine("Login Failed. \r\n" + (e.InnerException ?? e).Message);
                        });
                    }
                    catch (System.ServiceModel.Security.SecurityNegotiationException e)
                    {
                        BaseViewModel.CallBack(() =>
                        {
                            Log.Error("Could not authenticate Supervisor", e);
                            message.AppendLine("Login Failed. \r\nPlease check your Username and Password and try again.");
                        });
                    }
                    catch (System.TimeoutException e)
                    {
                        BaseViewModel.CallBack(() =>
                        {
                            Log.Error("Could not authenticate Supervisor", e);
                            message.AppendLine("Login Failed. \r\nThere is an TimeOut occured during connection");
                        });
                    }
                    catch (Exception e)
                    {
                        // Any other exception is rethrown inside the callback rather than on the
                        // worker thread.
                        BaseViewModel.CallBack(() =>
                        {
                         throw e;
                        });
                    }

                    BaseViewModel.CallBack(() =>
                    {
                        // hide waiting dialog
                        parent.HideStatusBox();
                        // A null result means the call threw, and message already holds that catch
                        // block's text.
                        if (WebSupervisor == null)
                        {
                            StatusDialog.ShowStatusDialog(
                                message.ToString(),
                                "Error while authentication Supervisor",
                                StatusBoxButtons.OK,
                                StatusBoxIcons.Error);

                            return;
                        }

                        // The service answered but refused the login, so its ErrorMessage is added
                        // to the dialog text.
                        if (!WebSupervisor.SupervisorAuthSuccess)
                        {
                            Log.Error("Supervisor Authentication not Successfull:\r\n"+ WebSupervisor.ErrorMessage);
                            message.AppendLine(WebSupervisor.ErrorMessage);
                            StatusDialog.ShowStatusDialog(
                                message.ToString(),
                                "Error while authentication Supervisor",
                                StatusBoxButtons.OK,
                                StatusBoxIcons.Error);
                        }
                        else
                        {
                            Log.Debug("Supervisor Successfully Authenticated");
                            message.AppendLine(WebSupervisor.ErrorMessage);
                            StatusDialog.ShowStatusDialog(
                                message.ToString(),
                                "Supervisor Authenticated",
                                StatusBoxButtons.OK,
                                StatusBoxIcons.Information);

                            // Stored on the singleton before the authenticated event is raised.
                            Instructor.Instance.WebSupervisor = WebSupervisor;

                            this.OnUserAuthenticated(
                                new UserAuthViewModel.UserAuthenticatedEventArgs()
                                {
                                    WebSupervisor = WebSupervisor,
                                    AuthMode = AuthMode.Supervisor,
                                });

                            // Clearing the name, the password box and the confirmation flag turns
                            // CanExecuteAuthenticateSupervisor false until new credentials are
                            // entered and confirmed.
                            this.Supervisor = String.Empty;
                            password.Password = String.Empty;
                            this.UserDetailsConfirmed = false;

                        }
                    });
                })
                {
                    // A background thread does not keep the process alive if the application exits
                    // mid-call.
                    IsBackground = true,
                    Name ="AuthenticateSupervisorThread"
                };

            authenticateSupervisor.Start();

            

        }

        /// <summary>
        /// Enables the command only when every input is present. For example, name "sup1" with an
        /// empty PasswordBox returns false. A confirmed name and password together with complete
        /// parent data returns true.
        /// </summary>
        private bool CanExecuteAuthenticateSupervisor(object param)
        {
            // The parent is checked for null here before CheckUserDataComplete is called on it.
            UserAuthViewModel parent = this.parent as UserAuthViewModel;
            PasswordBox password = param as PasswordBox;

            // check, ob der User was eingetragen hat und ob die Customerdaten schon angegeben wurden
            if (parent != null &&
                parent.CheckUserDataComplete() && 
                this.UserDetailsConfirmed &&
                this.Supervisor != null && this.Supervisor != String.Empty &&
                password != null && password.Password != null && password.Password != String.Empty)
                return true;

            return false;
        }

    }
}
