using System;
using System.Windows;
using CommonWPFLib.Components.CommonControls;
using Sfb.Shared.Wpf.ModelView.ViewModels;

namespace Sfb.Shared.Wpf.ModelView.Views
{
    /// <summary>
    /// The password dialog: OK hands the entered values to <see cref="ViewModel"/> and returns <c>true</c> from ShowDialog; Cancel returns <c>false</c>.
    /// </summary>
    public partial class PasswordEnterAndChangeView : BaseWindow, IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PasswordEnterAndChangeView"/> class.
        /// </summary>
        public PasswordEnterAndChangeView()
        {
            this.InitializeComponent();
            this.ViewModel = new PasswordEnterAndChangeViewModel();
            this.DataContext = this.ViewModel;
        }

        /// <summary>
        /// Gets the view model holding what the user entered.
        /// </summary>
        public PasswordEnterAndChangeViewModel ViewModel { get; }

        /// <summary>
        /// Clears the entered passwords from the dialog and its view model.
        /// </summary>
        public void Dispose()
        {
            this.password.Clear();
            this.passwordNew.Clear();
            this.ViewModel.Password = null;
            this.ViewModel.PasswordNew = null;
        }

        /// <summary>
        /// Hands the entered passwords to the view model and closes the dialog with <c>true</c>.
        /// </summary>
        /// <param name="sender">The OK button.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            this.ViewModel.Password = this.password.Password;
            this.ViewModel.PasswordNew = this.passwordNew.Password;
            this.DialogResult = true;
        }
    }
}
