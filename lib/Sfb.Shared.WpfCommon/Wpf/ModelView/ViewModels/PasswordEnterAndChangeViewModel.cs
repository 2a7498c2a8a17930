using CommonWPFLib.ModelView.ViewModels;

namespace Sfb.Shared.Wpf.ModelView.ViewModels
{
    /// <summary>
    /// The view model of the password dialog: enter a password, optionally with the user name, or change it.
    /// </summary>
    public class PasswordEnterAndChangeViewModel : BaseViewModel
    {
        private string description;

        private bool isPasswordChanging;

        private bool isCredentialsEntering;

        private string username;

        /// <summary>
        /// Gets or sets the text telling the user what to enter.
        /// </summary>
        public string Description
        {
            get => this.description;
            set
            {
                this.description = value;
                this.OnPropertyChanged(() => this.Description);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a new password is asked for besides the current one.
        /// </summary>
        public bool IsPasswordChanging
        {
            get => this.isPasswordChanging;
            set
            {
                this.isPasswordChanging = value;
                this.OnPropertyChanged(() => this.IsPasswordChanging);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the user name is asked for besides the password.
        /// </summary>
        public bool IsCredentialsEntering
        {
            get => this.isCredentialsEntering;
            set
            {
                this.isCredentialsEntering = value;
                this.OnPropertyChanged(() => this.IsCredentialsEntering);
            }
        }

        /// <summary>
        /// Gets or sets the user name entered.
        /// </summary>
        public string Username
        {
            get => this.username;
            set
            {
                this.username = value;
                this.OnPropertyChanged(() => this.Username);
            }
        }

        /// <summary>
        /// Gets or sets the (current) password entered.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the new password entered.
        /// </summary>
        public string PasswordNew { get; set; }
    }
}
