using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CommonLib.DataTransferObject;
using CommonWPFLib.ModelView.Controller;

namespace CommonWPFLib.ModelView.ViewModels
{
    /// <summary>
    /// A multiple-choice task: the chosen answers are sent for evaluation; the controller then shows the next task or the result.
    /// </summary>
    public class TestMeMultipleChoiceViewModel : TestMeTaskViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TestMeMultipleChoiceViewModel"/> class.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <param name="controller">The controller.</param>
        public TestMeMultipleChoiceViewModel(DTOTestTask task, IController controller)
            : base(task, controller)
        {
            this.Answers = task.Answers.Select(answer => new TestMeAnswerViewModel { Oid = answer.Oid, Text = answer.Text }).ToList();
        }

        /// <summary>
        /// Gets the answers to choose from.
        /// </summary>
        public List<TestMeAnswerViewModel> Answers { get; }

        /// <inheritdoc />
        protected override void Evaluate(Window view)
        {
            this.Controller.EvaluateTask(this.Oid, new DTOMultipleChoiceResult
            {
                AssignedTaskOid = this.Oid,
                SelectedAnswerOids = this.Answers.Where(answer => answer.IsChecked).Select(answer => answer.Oid).ToList()
            });
        }
    }
}
