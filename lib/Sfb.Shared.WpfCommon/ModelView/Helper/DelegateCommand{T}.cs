using System;
using System.Windows.Input;

namespace CommonWPFLib.ModelView.Helper
{
    /// <summary>
    /// A command that runs an action with the command parameter; whether it can run is asked again whenever WPF requeries commands.
    /// </summary>
    /// <typeparam name="T">The type of the command parameter.</typeparam>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> execute;

        private readonly Func<T, bool> canExecute;

        /// <summary>
        /// Initializes a new instance of the <see cref="DelegateCommand{T}"/> class that can always run.
        /// </summary>
        /// <param name="execute">The action.</param>
        public DelegateCommand(Action<T> execute) : this(execute, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DelegateCommand{T}"/> class.
        /// </summary>
        /// <param name="execute">The action.</param>
        /// <param name="canExecute">Tells whether the action can run for a parameter.</param>
        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute)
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
        public bool CanExecute(object parameter) => this.canExecute?.Invoke((T)parameter) ?? true;

        /// <inheritdoc />
        public void Execute(object parameter) => this.execute((T)parameter);
    }
}
