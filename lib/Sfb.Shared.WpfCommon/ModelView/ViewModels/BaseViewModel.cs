using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Input;
using CommonWPFLib.ModelView.Controller;
using CommonWPFLib.ModelView.Helper;
using CommonWPFLib.ModelView.StatusDialog;
using Sfb.Configuration.Ext;

namespace CommonWPFLib.ModelView.ViewModels
{
    /// <summary>
    /// The base of all view models. The offline, USB and VC runtime states are shared by all view models, and a change of one is announced by each of them.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        private static readonly List<WeakReference<BaseViewModel>> Instances = new List<WeakReference<BaseViewModel>>();

        private static bool isOfflineMode;

        private static bool isOfflineUsbMode;

        private static bool isVcRuntimePresent;

        private bool useEtcLogo;

        private int progressValue;

        private int progressBarMaximumValue = 100;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseViewModel"/> class without a controller.
        /// </summary>
        public BaseViewModel()
        {
            lock (Instances)
            {
                Instances.Add(new WeakReference<BaseViewModel>(this));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseViewModel"/> class.
        /// </summary>
        /// <param name="controller">The controller.</param>
        public BaseViewModel(IController controller) : this()
        {
            this.Controller = controller;
        }

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the controller.
        /// </summary>
        public IController Controller { get; }

        /// <summary>
        /// Gets or sets the owner window of the dialogs this view model opens.
        /// </summary>
        public Window Owner { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the client works offline (shared by all view models).
        /// </summary>
        public virtual bool IsOfflineMode
        {
            get => isOfflineMode;
            set
            {
                isOfflineMode = value;
                OnSharedStateChanged(nameof(this.IsOfflineMode));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the client works offline from the USB stick (shared by all view models).
        /// </summary>
        public bool IsOfflineUsbMode
        {
            get => isOfflineUsbMode;
            set
            {
                isOfflineUsbMode = value;
                OnSharedStateChanged(nameof(this.IsOfflineUsbMode));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the VC++ runtime is present (shared by all view models).
        /// </summary>
        public bool IsVcRuntimePresent
        {
            get => isVcRuntimePresent;
            set
            {
                isVcRuntimePresent = value;
                OnSharedStateChanged(nameof(this.IsVcRuntimePresent));
            }
        }

        /// <summary>
        /// Gets a value indicating whether this is the VTK build.
        /// </summary>
        public bool IsVtkBuild => PlatformConfig.VtkBuild;

        /// <summary>
        /// Gets or sets a value indicating whether the ETC logo and connection mode are used.
        /// </summary>
        public bool UseEtcLogo
        {
            get => this.useEtcLogo;
            set
            {
                this.useEtcLogo = value;
                this.OnPropertyChanged(() => this.UseEtcLogo);
            }
        }

        /// <summary>
        /// Gets or sets the value of the progress bar.
        /// </summary>
        public int ProgressValue
        {
            get => this.progressValue;
            set
            {
                this.progressValue = value;
                this.OnPropertyChanged(() => this.ProgressValue);
            }
        }

        /// <summary>
        /// Gets or sets the maximum of the progress bar.
        /// </summary>
        public int ProgressBarMaximumValue
        {
            get => this.progressBarMaximumValue;
            set
            {
                this.progressBarMaximumValue = value;
                this.OnPropertyChanged(() => this.ProgressBarMaximumValue);
            }
        }

        /// <summary>
        /// Gets the command that closes the view given as parameter.
        /// </summary>
        public ICommand CloseCommand => new DelegateCommand<object>(this.Close);

        /// <summary>
        /// Gets the command that selects the course given as parameter.
        /// </summary>
        public ICommand SelectCourseCommand => new DelegateCommand<object>(this.SelectCourse);

        /// <summary>
        /// Runs the action synchronously on the UI thread. An exception thrown by the action is raised on the UI thread, not on the caller's.
        /// </summary>
        /// <param name="action">The action.</param>
        public static void CallBack(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null)
            {
                return;
            }

            dispatcher.Invoke(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    var error = ExceptionDispatchInfo.Capture(e);
                    dispatcher.BeginInvoke(new Action(error.Throw));
                }
            });
        }

        /// <summary>
        /// Shows the non-modal "please wait" box.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="title">The title.</param>
        public void ShowStatusBox(string message, string title)
        {
            CommonWPFLib.Windows.StatusDialog.ShowStatus(message, title, StatusBoxIcons.Hourglass);
        }

        /// <summary>
        /// Hides the "please wait" box.
        /// </summary>
        public void HideStatusBox()
        {
            CommonWPFLib.Windows.StatusDialog.HideStatus();
        }

        /// <summary>
        /// Raises <see cref="PropertyChanged"/> for the property named by the expression.
        /// </summary>
        /// <typeparam name="T">The type of the property.</typeparam>
        /// <param name="property">The property, as <c>() => Property</c>.</param>
        /// <param name="onUiThread">if set to <c>true</c> the event is raised on the UI thread; <c>false</c> raises it on the calling thread (frequent updates).</param>
        protected void OnPropertyChanged<T>(Expression<Func<T>> property, bool onUiThread = true)
        {
            this.RaisePropertyChanged(((MemberExpression)property.Body).Member.Name, onUiThread);
        }

        /// <summary>
        /// Announces the change of a state shared by all view models on every view model still alive.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        private static void OnSharedStateChanged(string propertyName)
        {
            List<BaseViewModel> viewModels;
            lock (Instances)
            {
                Instances.RemoveAll(reference => !reference.TryGetTarget(out _));
                viewModels = Instances.Select(reference => reference.TryGetTarget(out var viewModel) ? viewModel : null)
                    .Where(viewModel => viewModel != null)
                    .ToList();
            }

            foreach (var viewModel in viewModels)
            {
                viewModel.RaisePropertyChanged(propertyName, true);
            }
        }

        private void RaisePropertyChanged(string propertyName, bool onUiThread)
        {
            var handler = this.PropertyChanged;
            if (handler == null)
            {
                return;
            }

            var args = new PropertyChangedEventArgs(propertyName);
            var dispatcher = Application.Current?.Dispatcher;
            if (onUiThread && dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(() => handler(this, args)));
            }
            else
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// Closes the view: hides it when it is a window.
        /// </summary>
        /// <param name="param">The view.</param>
        protected virtual void Close(object param)
        {
            (param as Window)?.Hide();
        }

        /// <summary>
        /// Selects a course; the base does nothing.
        /// </summary>
        /// <param name="param">The course.</param>
        protected virtual void SelectCourse(object param)
        {
        }
    }
}
