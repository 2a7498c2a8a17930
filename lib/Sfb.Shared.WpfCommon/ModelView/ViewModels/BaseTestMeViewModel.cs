using System.Windows.Input;
using CommonWPFLib.ModelView.Controller;

namespace CommonWPFLib.ModelView.ViewModels
{
    /// <summary>
    /// A page of the test window: the start page, a task or the result.
    /// </summary>
    public abstract class BaseTestMeViewModel : BaseViewModel
    {
        private bool canNextTask;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseTestMeViewModel"/> class.
        /// </summary>
        /// <param name="controller">The controller.</param>
        protected BaseTestMeViewModel(IController controller)
            : base(controller)
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether the running test was aborted (its time ran out or the learner quit).
        /// </summary>
        public static bool TestAborted { get; set; }

        /// <summary>
        /// Gets the page after this one: the next task; null after the last.
        /// </summary>
        public BaseTestMeViewModel NextSibling { get; internal set; }

        /// <summary>
        /// Gets the oid: of the exam on the start page, of the assigned task on a task page.
        /// </summary>
        public int Oid { get; protected set; }

        /// <summary>
        /// Gets the title.
        /// </summary>
        public string ContentTitle { get; protected set; }

        /// <summary>
        /// Gets or sets a value indicating whether the learner can go on to the next task.
        /// </summary>
        public bool CanNextTask
        {
            get => this.canNextTask;
            set
            {
                this.canNextTask = value;
                this.OnPropertyChanged(() => this.CanNextTask);
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Starts the time of the page; only tasks have one.
        /// </summary>
        public virtual void TestTimeStart()
        {
        }

        /// <summary>
        /// Shows the page in the test window (again, after a reconnect) and starts its time.
        /// </summary>
        public virtual void StartContent()
        {
            this.Controller.DisplayNextTask();
        }
    }
}
