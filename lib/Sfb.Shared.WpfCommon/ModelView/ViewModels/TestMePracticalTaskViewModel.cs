using System.Windows;
using CommonLib.DataTransferObject;
using CommonWPFLib.ModelView.Controller;

namespace CommonWPFLib.ModelView.ViewModels
{
    /// <summary>
    /// A practical task, carried out on the virtual machine: the stage is unblocked while it runs; handing it in shows the next task, or the result after the last.
    /// </summary>
    public class TestMePracticalTaskViewModel : TestMeTaskViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TestMePracticalTaskViewModel"/> class.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <param name="controller">The controller.</param>
        public TestMePracticalTaskViewModel(DTOTestTask task, IController controller)
            : base(task, controller)
        {
        }

        /// <summary>
        /// Unblocks the stage, so the learner can work on the virtual machine, and shows the task.
        /// </summary>
        public override void StartContent()
        {
            this.Controller.StageUnblock();
            base.StartContent();
        }

        /// <summary>
        /// Hands in the task: the next task becomes the window's page and the controller shows it; after the last task the result is shown.
        /// </summary>
        /// <param name="view">The test window.</param>
        protected override void Evaluate(Window view)
        {
            view.DataContext = this.NextSibling;
            this.Controller.EvaluateTask(this.Oid, null);
            if (this.NextSibling == null)
            {
                this.Controller.TestResult();
            }
        }
    }
}
