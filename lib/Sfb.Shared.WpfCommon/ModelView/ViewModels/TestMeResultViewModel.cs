using CommonLib.DataTransferObject;
using CommonWPFLib.ModelView.Controller;

namespace CommonWPFLib.ModelView.ViewModels
{
    /// <summary>
    /// The result page of a test: the whole test, each module and each task.
    /// </summary>
    public class TestMeResultViewModel : BaseTestMeViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TestMeResultViewModel"/> class.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="controller">The controller.</param>
        public TestMeResultViewModel(DTOTestResult result, IController controller)
            : base(controller)
        {
            this.Result = result;
            this.Oid = result.DTOOverallResult?.ExamOid ?? 0;
            this.ContentTitle = "Test result";
        }

        /// <summary>
        /// Gets or sets a value indicating whether this test was aborted.
        /// </summary>
        public new bool TestAborted { get; set; }

        /// <summary>
        /// Gets the result.
        /// </summary>
        public DTOTestResult Result { get; }
    }
}
