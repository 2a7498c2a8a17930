using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using CommonLib.DataTransferObject;
using CommonWPFLib.ModelView.Controller;
using CommonWPFLib.ModelView.Helper;

namespace CommonWPFLib.ModelView.ViewModels
{
    /// <summary>
    /// The authentication before a test: the learner confirms the customer data, then a supervisor signs in or the webcam takes a reference picture.
    /// The instance made for the customer is the parent of the supervisor and webcam view models, which do the authentication.
    /// </summary>
    public class UserAuthViewModel : BaseViewModel
    {
        /// <summary>
        /// The pictures a second the webcam view model is driven at; the camera is set to the same rate when capturing starts.
        /// </summary>
        private const int CameraFps = 10;

        /// <summary>
        /// The parent view model (null until the customer's view model exists).
        /// </summary>
        protected BaseViewModel parent;

        private readonly List<UserAuthViewModel> children = new List<UserAuthViewModel>();

        private bool userDetailsConfirmed;

        private bool currentImageVisible;

        private int fps = CameraFps;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserAuthViewModel"/> class for a customer.
        /// </summary>
        /// <param name="customer">The customer to authenticate.</param>
        /// <param name="controller">The controller.</param>
        public UserAuthViewModel(DTOCustomer customer, IController controller)
            : base(controller)
        {
            this.Customer = customer;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserAuthViewModel"/> class for an authentication way (supervisor or webcam).
        /// </summary>
        /// <param name="controller">The controller.</param>
        protected UserAuthViewModel(IController controller)
            : base(controller)
        {
        }

        /// <summary>
        /// Occurs when the user was authenticated.
        /// </summary>
        public event EventHandler<UserAuthenticatedEventArgs> UserAuthenticated;

        /// <summary>
        /// The way the user was authenticated.
        /// </summary>
        public enum AuthMode
        {
            /// <summary>
            /// A supervisor signed in.
            /// </summary>
            Supervisor,

            /// <summary>
            /// The webcam took a reference picture and watches the test.
            /// </summary>
            WebCam
        }

        /// <summary>
        /// Gets the customer whose data are confirmed.
        /// </summary>
        public DTOCustomer Customer { get; }

        /// <summary>
        /// Gets or sets the parent view model. Setting a <see cref="UserAuthViewModel"/> makes this one its child, cancelled with it.
        /// </summary>
        public BaseViewModel Parent
        {
            get => this.parent;
            set
            {
                this.parent = value;
                (value as UserAuthViewModel)?.children.Add(this);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the learner confirmed the customer data.
        /// </summary>
        public bool UserDetailsConfirmed
        {
            get => this.userDetailsConfirmed;
            set
            {
                this.userDetailsConfirmed = value;
                this.OnPropertyChanged(() => this.UserDetailsConfirmed);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the live webcam picture is shown.
        /// </summary>
        public bool CurrentImageVisible
        {
            get => this.currentImageVisible;
            set
            {
                this.currentImageVisible = value;
                this.OnPropertyChanged(() => this.CurrentImageVisible);
            }
        }

        /// <summary>
        /// Gets the command that starts the webcam.
        /// </summary>
        public ICommand StartWebCamCommand => new DelegateCommand(() =>
        {
            this.FPS = CameraFps;
            this.Init();
        });

        /// <summary>
        /// Gets the command that switches to the selected camera, at the same rate.
        /// </summary>
        public ICommand ChangeCameraCommand => new DelegateCommand(() =>
        {
            this.FPS = CameraFps;
            this.ChangeCamera();
        });

        /// <summary>
        /// Gets or sets the pictures a second the webcam is shown at.
        /// </summary>
        protected virtual int FPS
        {
            get => this.fps;
            set => this.fps = value;
        }

        /// <summary>
        /// Tells whether the customer data are complete: first name and surname are given.
        /// </summary>
        /// <returns><c>true</c> if the customer data are complete; otherwise, <c>false</c>.</returns>
        public bool CheckUserDataComplete()
        {
            return this.Customer != null && !string.IsNullOrWhiteSpace(this.Customer.FirstName) && !string.IsNullOrWhiteSpace(this.Customer.Surname);
        }

        /// <summary>
        /// Raises <see cref="UserAuthenticated"/>.
        /// </summary>
        /// <param name="e">The authentication.</param>
        protected virtual void OnUserAuthenticated(UserAuthenticatedEventArgs e)
        {
            this.UserAuthenticated?.Invoke(this, e);
        }

        /// <summary>
        /// Enumerates the cameras and starts the webcam; the base has none.
        /// </summary>
        protected virtual void Init()
        {
        }

        /// <summary>
        /// Stops the webcam; the base has none.
        /// </summary>
        protected virtual void Stop()
        {
        }

        /// <summary>
        /// Switches to the selected camera; the base has none.
        /// </summary>
        protected virtual void ChangeCamera()
        {
        }

        /// <summary>
        /// Cancels a running authentication: when the view is shown, the webcams of the children stop; the view is hidden.
        /// </summary>
        /// <param name="param">The view.</param>
        protected override void Close(object param)
        {
            if ((param as Window)?.IsVisible == true)
            {
                foreach (var child in this.children)
                {
                    child.CurrentImageVisible = false;
                    child.Stop();
                }
            }

            base.Close(param);
        }

        /// <summary>
        /// The data of <see cref="UserAuthenticated"/>.
        /// </summary>
        public class UserAuthenticatedEventArgs : EventArgs
        {
            /// <summary>
            /// Gets or sets the way the user was authenticated.
            /// </summary>
            public AuthMode AuthMode { get; set; }

            /// <summary>
            /// Gets or sets the supervisor who signed in.
            /// </summary>
            public DTOCustomer WebSupervisor { get; set; }
        }
    }
}
