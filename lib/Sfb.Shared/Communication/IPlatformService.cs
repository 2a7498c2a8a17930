using System.ServiceModel;
using CommonLib.DataTransferObject;
using Sfb.Shared.DataTransferObject;

namespace Sfb.Shared.Communication
{
    /// <summary>
    /// The web services of the platform (customer service). Every call but <see cref="GetServerTime"/> and
    /// <see cref="GetExceptionMessage"/> is made in the name of the user whose credentials travel in the message headers.
    /// </summary>
    [ServiceContract]
    public interface IPlatformService
    {
        /// <summary>
        /// Gets the platform's clock.
        /// </summary>
        /// <returns>The platform's time.</returns>
        [OperationContract]
        TimeSyncMessage GetServerTime();

        /// <summary>
        /// Signs the user in.
        /// </summary>
        /// <param name="username">The user name.</param>
        /// <returns>The customer.</returns>
        [OperationContract]
        DTOCustomer Authenticate(string username);

        /// <summary>
        /// Gets the trainings, the media servers and the VTK licence state of a customer.
        /// </summary>
        /// <param name="request">The request naming the customer (<see cref="AccountDataMessage.UserOid"/>).</param>
        /// <returns>The account data.</returns>
        [OperationContract]
        AccountDataMessage GetAccountData(AccountDataMessage request);

        /// <summary>
        /// Gets the content tree of a course.
        /// </summary>
        /// <param name="request">The request naming one training (with its course) and one media server.</param>
        /// <returns>The course with its content tree and the address of the chosen media server.</returns>
        [OperationContract]
        CourseDataMessage GetCourseContent(AccountDataMessage request);

        /// <summary>
        /// Gets the step the learner last worked on in a training.
        /// </summary>
        /// <param name="trainingOid">The training oid.</param>
        /// <returns>The step with its parents, or <c>null</c> when there is none.</returns>
        [OperationContract]
        GuideMeLastStepMessage GetLastStep(int trainingOid);

        /// <summary>
        /// Gets the help text.
        /// </summary>
        /// <returns>The help text.</returns>
        [OperationContract]
        HelpMeMessage GetHelpMe();

        /// <summary>
        /// Gets whether the learner may start the test of a training.
        /// </summary>
        /// <param name="data">The request naming the training.</param>
        /// <returns>The TestMe state.</returns>
        [OperationContract]
        TestMeInfoMessage GetTestMeInfo(TestMeInfoData data);

        /// <summary>
        /// Generates a test for the learner.
        /// </summary>
        /// <param name="trainingOid">The training oid.</param>
        /// <param name="customer">The learner.</param>
        /// <param name="supervisorOid">The oid of the supervisor who authenticated the learner, or -1.</param>
        /// <param name="referenceImage">The webcam reference image, or <c>null</c>.</param>
        /// <returns>The test.</returns>
        [OperationContract]
        DTOTest GetTestMeContent(int trainingOid, DTOCustomer customer, int? supervisorOid, byte[] referenceImage);

        /// <summary>
        /// Validates the answers of a multiple-choice task and records the outcome.
        /// </summary>
        /// <param name="result">The chosen answers.</param>
        /// <returns><c>true</c> if the answers are right.</returns>
        [OperationContract]
        bool ValidateMultipleChoiceResult(DTOMultipleChoiceResult result);

        /// <summary>
        /// Gets the result of a test.
        /// </summary>
        /// <param name="examOid">The exam oid.</param>
        /// <returns>The result, or <c>null</c> when the exam is unknown.</returns>
        [OperationContract]
        DTOTestResult GetExamResult(int examOid);

        /// <summary>
        /// Stores the webcam control images taken during a task.
        /// </summary>
        /// <param name="assignedTaskOid">The oid of the assigned task.</param>
        /// <param name="firstImage">The first image, or <c>null</c>.</param>
        /// <param name="secondImage">The second image, or <c>null</c>.</param>
        [OperationContract]
        void AddAssignedTaskImages(int assignedTaskOid, byte[] firstImage, byte[] secondImage);

        /// <summary>
        /// Files a helpdesk ticket.
        /// </summary>
        /// <param name="ticket">The ticket.</param>
        /// <returns>The ticket number.</returns>
        [OperationContract]
        string AddTicket(DTOTicket ticket);

        /// <summary>
        /// Authenticates the supervisor of a learner's test.
        /// </summary>
        /// <param name="supervisor">The supervisor's user name.</param>
        /// <param name="password">The supervisor's password.</param>
        /// <param name="customerPrincipal">The learner's user name.</param>
        /// <returns>The supervisor, with <see cref="DTOCustomer.SupervisorAuthSuccess"/> and <see cref="DTOCustomer.ErrorMessage"/>.</returns>
        [OperationContract]
        DTOCustomer GetAuthSupervisor(string supervisor, string password, string customerPrincipal);

        /// <summary>
        /// Gets the platform's text for an error.
        /// </summary>
        /// <param name="request">The request naming the error type (<see cref="ExceptionMessage.ExceptionName"/>).</param>
        /// <returns>The text; <see cref="ExceptionMessage.Exists"/> tells whether there is one.</returns>
        [OperationContract]
        ExceptionMessage GetExceptionMessage(ExceptionMessage request);
    }
}
