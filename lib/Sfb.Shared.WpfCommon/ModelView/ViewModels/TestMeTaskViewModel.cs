using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CommonLib.DataTransferObject;
using CommonWPFLib.ModelView.Controller;
using CommonWPFLib.ModelView.Helper;
using CommonWPFLib.ModelView.StatusDialog;

namespace CommonWPFLib.ModelView.ViewModels
{
    /// <summary>
    /// A task of the test with its time: when the time runs out, the test is aborted and its result shown.
    /// </summary>
    public abstract class TestMeTaskViewModel : BaseTestMeViewModel
    {
        private DispatcherTimer timer;

        private DateTime deadline;

        private TimeSpan timeLeft;

        /// <summary>
        /// Initializes a new instance of the <see cref="TestMeTaskViewModel"/> class.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <param name="controller">The controller.</param>
        protected TestMeTaskViewModel(DTOTestTask task, IController controller)
            : base(controller)
        {
            this.Task = task;
            this.Oid = task.AssignedTaskOid;
            this.ContentTitle = task.Title;
        }

        /// <summary>
        /// Gets the title of the module the task belongs to.
        /// </summary>
        public string ModuleTitle => this.Task.ModuleTitle;

        /// <summary>
        /// Gets the task text.
        /// </summary>
        public string Description => this.Task.Description;

        /// <summary>
        /// Gets the time left for the task, in whole seconds.
        /// </summary>
        public TimeSpan TimeLeft
        {
            get => this.timeLeft;
            private set
            {
                this.timeLeft = value;
                this.OnPropertyChanged(() => this.TimeLeft);
            }
        }

        /// <summary>
        /// Gets the command that hands in the task and goes on; its parameter is the test window.
        /// </summary>
        public ICommand NextCommand => new DelegateCommand<object>(this.Next, view => this.CanNextTask);

        /// <summary>
        /// Gets the task.
        /// </summary>
        protected DTOTestTask Task { get; }

        /// <summary>
        /// Starts the time of the task.
        /// </summary>
        public override void TestTimeStart()
        {
            this.StopTime();
            this.deadline = DateTime.UtcNow.AddSeconds(this.Task.DurationSeconds);
            this.timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            this.timer.Tick += (sender, e) => this.Tick();
            this.Tick();
            this.timer?.Start();
        }

        /// <summary>
        /// Hands in the task.
        /// </summary>
        /// <param name="view">The test window.</param>
        protected abstract void Evaluate(Window view);

        /// <summary>
        /// Quits the test when the learner agrees: the test is aborted, the window hidden and the result shown.
        /// </summary>
        /// <param name="param">The test window.</param>
        protected override void Close(object param)
        {
            if (CommonWPFLib.Windows.StatusDialog.ShowStatusDialog("Do you want to quit the test?\r\nThe test ends and its result is shown.", "Quit test", StatusBoxButtons.YesNo, StatusBoxIcons.Question) != true)
            {
                return;
            }

            this.StopTime();
            TestAborted = true;
            base.Close(param);
            this.Controller.TestResult(true);
        }

        private void Tick()
        {
            var left = this.deadline - DateTime.UtcNow;
            if (left > TimeSpan.Zero)
            {
                this.TimeLeft = TimeSpan.FromSeconds(Math.Ceiling(left.TotalSeconds));
                return;
            }

            this.TimeLeft = TimeSpan.Zero;
            this.StopTime();
            this.CanNextTask = false;
            TestAborted = true;
            this.Controller.TestResult(true);
        }

        private void Next(object view)
        {
            this.StopTime();
            this.CanNextTask = false;
            this.Evaluate((Window)view);
        }

        private void StopTime()
        {
            this.timer?.Stop();
            this.timer = null;
        }
    }
}
