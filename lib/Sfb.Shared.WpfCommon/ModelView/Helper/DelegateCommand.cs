using System;
using System.Windows.Input;

namespace CommonWPFLib.ModelView.Helper
{
    /// <summary>
    /// A command that runs an action; whether it can run is asked again whenever WPF requeries commands.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action execute;

        private readonly Func<bool> canExecute;

        /// <summary>
        /// Initializes a new instance of the <see cref="DelegateCommand"/> class that can always run.
        /// </summary>
        /// <param name="execute">The action.</param>
        public DelegateCommand(Action execute) : this(execute, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DelegateCommand"/> class.
        /// </summary>
        /// <param name="execute">The action.</param>
        /// <param name="canExecute">Tells whether the action can run.</param>
        public DelegateCommand(Action execute, Func<bool> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        /// <inheritdoc />
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        /// <inheritdoc />
        public bool CanExecute(object parameter) => this.canExecute?.Invoke() ?? true;

        /// <inheritdoc />
        public void Execute(object parameter) => this.execute();
    }
}
