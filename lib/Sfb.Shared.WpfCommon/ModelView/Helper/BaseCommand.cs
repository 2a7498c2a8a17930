using System;
using System.Windows.Input;

namespace CommonWPFLib.ModelView.Helper
{
    /// <summary>
    /// A command that always runs its action.
    /// </summary>
    public class BaseCommand : ICommand
    {
        private readonly Action execute;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseCommand"/> class.
        /// </summary>
        /// <param name="execute">The action.</param>
        public BaseCommand(Action execute)
        {
            this.execute = execute;
        }

        /// <inheritdoc />
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        /// <inheritdoc />
        public bool CanExecute(object parameter) => true;

        /// <inheritdoc />
        public void Execute(object parameter) => this.execute();
    }
}
