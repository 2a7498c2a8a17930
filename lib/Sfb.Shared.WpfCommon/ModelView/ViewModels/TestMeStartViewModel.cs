using System.Windows;
using System.Windows.Input;
using CommonLib.DataTransferObject;
using CommonWPFLib.ModelView.Controller;
using CommonWPFLib.ModelView.Helper;

namespace CommonWPFLib.ModelView.ViewModels
{
    /// <summary>
    /// The start page of a test; it makes the task pages: multiple choice for a task with answers, else a practical task on the virtual machine.
    /// </summary>
    public class TestMeStartViewModel : BaseTestMeViewModel
    {
        private bool isWebCamAuth;

        private UserAuthViewModel userAuthViewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="TestMeStartViewModel"/> class. A new test is not aborted.
        /// </summary>
        /// <param name="test">The test.</param>
        /// <param name="controller">The controller.</param>
        public TestMeStartViewModel(DTOTest test, IController controller)
            : base(controller)
        {
            TestAborted = false;
            this.Oid = test.Oid;
            this.ContentTitle = test.Title;
            this.Description = test.Description;
            this.TaskCount = test.Tasks.Count;
            BaseTestMeViewModel last = this;
            foreach (var task in test.Tasks)
            {
                last.NextSibling = task.Answers?.Count > 0
                    ? (BaseTestMeViewModel)new TestMeMultipleChoiceViewModel(task, controller)
                    : new TestMePracticalTaskViewModel(task, controller);
                last = last.NextSibling;
            }
        }

        /// <summary>
        /// Gets the description of the test.
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// Gets the number of tasks.
        /// </summary>
        public int TaskCount { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the webcam watches the test.
        /// </summary>
        public bool IsWebCamAuth
        {
            get => this.isWebCamAuth;
            set
            {
                this.isWebCamAuth = value;
                this.OnPropertyChanged(() => this.IsWebCamAuth);
            }
        }

        /// <summary>
        /// Gets or sets the authentication view model the test runs with (the webcam's).
        /// </summary>
        public UserAuthViewModel UserAuthViewModel
        {
            get => this.userAuthViewModel;
            set
            {
                this.userAuthViewModel = value;
                this.OnPropertyChanged(() => this.UserAuthViewModel);
            }
        }

        /// <summary>
        /// Gets the command that begins the test in the test window given as parameter: the stage is reset and the first task starts.
        /// </summary>
        public ICommand StartCommand => new DelegateCommand<object>(this.Start);

        private void Start(object view)
        {
            this.Controller.StageReset();
            ((Window)view).DataContext = this.NextSibling;
            this.NextSibling.StartContent();
        }
    }
}
