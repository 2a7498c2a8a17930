/*
 * Drives WebServiceHelper calls against the in-process platform host shared through
 * PlatformFixture, covering sign-in, account data, paid course content, exams, tickets, clock
 * skew, supervisor sign-in and error texts. The static PlatformConfig holds both the server
 * address and the credentials, so every call uses whatever the last SignIn or address change left
 * there. xUnit builds a new instance for each test, so the constructor points PlatformConfig back
 * at the shared host and signs in as the learner before each one. State changed on the host
 * itself, such as MarkPaid, stays for later tests because the fixture is shared by the class.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Security;
using CommonLib.DataTransferObject;
using CommonLib.Enums;
using Sfb.Client.Tests.Vnc;
using Sfb.Configuration.Ext;
using Sfb.Shared.Communication;
using Sfb.Shared.Communication.Helper;
using Sfb.Shared.DataTransferObject;
using Xunit;

namespace Sfb.Client.Tests.Platform
{
    /// <summary>
    /// The platform calls through WebServiceHelper against the stand-in. PlatformConfig is global, so every test that sets
    /// it is in this collection.
    /// </summary>
    [Collection("PlatformConfig")]
    public class PlatformServiceTests : IClassFixture<PlatformFixture>
    {
        private readonly PlatformFixture platform;

        public PlatformServiceTests(PlatformFixture platform)
        {
            this.platform = platform;
            // Reset on every construction because UnreachableServerGivesNoServerTime points the
            // global address at a port with no listener.
            PlatformConfig.CustomerService.ServerAddress = platform.Host.Address;
            SignIn("learner", "learner-pass");
        }

        [Fact]
        public void SignInReturnsTheCustomerAndRefusesAWrongPassword()
        {
            // Authenticate sends the credentials held in PlatformConfig; the learner set by the
            // constructor maps to customer 1.
            var customer = WebServiceHelper.Authenticate("learner");
            Assert.Equal(1, customer.Oid);
            Assert.Equal("Example Training Ltd", customer.CustomerGroup.Company);

            SignIn("learner", "wrong");
            // The refusal arrives as a MessageSecurityException, and the host's reason is only in
            // its inner exception.
            var refused = Assert.Throws<MessageSecurityException>(() => WebServiceHelper.Authenticate("learner"));
            Assert.Contains("wrong password", refused.InnerException.Message);
        }

        [Fact]
        public void AccountDataHasUnpaidTrainingsAndOneDefaultMediaServer()
        {
            var account = WebServiceHelper.GetAccountData(new AccountDataMessage { UserOid = 1 });

            Assert.Equal(new int?[] { 501, 502 }, account.Trainings.Select(t => t.TrainingOid));
            Assert.All(account.Trainings, t => Assert.Equal(PaymentStatus.Unpaid, t.PaymentStatus));
            Assert.Equal("Spreadsheet Basics", account.Trainings[0].CourseData.Title);
            Assert.Equal(FunctionStatus.Hidden, account.Trainings[0].QuizMe);
            Assert.Single(account.MediaServers, m => m.DefaultService);
            Assert.False(account.VtkData.IsValidLicensed);
        }

        [Fact]
        public void CourseContentNeedsPaymentAndComesWithTreeMediaServerAndLastStep()
        {
            SignIn("author", "author-pass");
            var request = new AccountDataMessage
            {
                MediaServers = { new MediaServiceDataMessage { ServerOid = 2 } },
                Trainings = { new TrainingDataMessage { TrainingOid = 503, CourseData = new CourseDataMessage { ContentOid = 100 } } }
            };
            // Training 503 is unpaid in the shipped data, so the content call fails with a
            // FaultException whose message starts with the payment notice.
            Assert.StartsWith("Payment pending", Assert.Throws<FaultException>(() => WebServiceHelper.GetCourseContent(request)).Message);

            // MarkPaid changes the shared host, so the same request now succeeds and any later
            // test reading 503 sees it as paid.
            this.platform.Host.MarkPaid(503);
            var course = WebServiceHelper.GetCourseContent(request);
            var lastStep = WebServiceHelper.GetLastStep(503);

            Assert.Equal("localhost:8735/media", course.MediaServerAddress);
            // Four levels down from the course root are the two steps 113 and 114.
            Assert.Equal(new[] { 113, 114 }, course.Children[0].Children[0].Children[0].Children.Select(s => s.ContentOid));
            Assert.Equal(new int?[] { 120, 121, 122, 123 }, new[] { lastStep.ModuleOid, lastStep.UnitOid, lastStep.ComponentOid, lastStep.StepOid });
            // An unknown training gives null instead of a fault.
            Assert.Null(WebServiceHelper.GetLastStep(-1));
        }

        [Fact]
        public void MultipleChoiceAnswersAreValidatedAndMakeTheExamResult()
        {
            Assert.False(WebServiceHelper.GetTestMeInfo(new TestMeInfoData { TrainingOid = 502 }).IsTestMeAllowed);
            Assert.True(WebServiceHelper.GetTestMeInfo(new TestMeInfoData { TrainingOid = 501 }).IsTestMeAllowed);
            var test = WebServiceHelper.GetTestMeContent(501, WebServiceHelper.Authenticate("learner"), -1, null);

            // Select is lazy, so the three validations only run when ToArray enumerates them
            // below, which has to happen before GetExamResult so the result counts them.
            var outcomes = new[] { new[] { 1 }, new[] { 4 }, new[] { 7 } }.Select((answers, i) => WebServiceHelper.ValidateMultipleChoiceResult(
                new DTOMultipleChoiceResult { AssignedTaskOid = test.Tasks[i].AssignedTaskOid, SelectedAnswerOids = answers.ToList() }));
            Assert.Equal(new[] { true, false, true }, outcomes.ToArray());

            var result = WebServiceHelper.GetExamResult(test.Oid);
            // Two of three tasks correct gives 66 percent, which the host still counts as passed.
            Assert.Equal(66, result.DTOOverallResult.Percentage);
            Assert.True(result.DTOOverallResult.Passed);
            Assert.Equal(new[] { "Workbooks 1/2", "Formulas 1/1" }, result.DTOModuleResults.Select(m => $"{m.ModuleTitle} {m.CorrectTasks}/{m.TotalTasks}"));
            Assert.Equal(new[] { true, false, true }, result.DTOTaskResults.Select(t => t.Correct));
        }

        [Fact]
        public void TicketsGetNumbers()
        {
            var first = WebServiceHelper.AddTicket(new DTOTicket { CustomerOid = 1, Subject = "Machine hangs", Body = "Log" });
            var second = WebServiceHelper.AddTicket(new DTOTicket { CustomerOid = 1, Subject = "Media", Body = "Log" });

            Assert.False(string.IsNullOrEmpty(first));
            Assert.NotEqual(first, second);
        }

        [Fact]
        public void ServerTimeOutOfSyncIsReportedAndRefusesCalls()
        {
            Assert.True(WebServiceHelper.GetServerTime().IsTimeInSync());
            // Shifts the host's clock by ten minutes, beyond the skew IsTimeInSync allows (six
            // minutes already fails in TimeSyncMessageTests).
            this.platform.Host.ClockOffset = TimeSpan.FromMinutes(10);
            try
            {
                Assert.False(WebServiceHelper.GetServerTime().IsTimeInSync());
                // With the clocks apart, message security refuses even correct credentials.
                Assert.Throws<MessageSecurityException>(() => WebServiceHelper.Authenticate("learner"));
            }
            finally
            {
                // Reset in finally because the host is shared by every test in the class.
                this.platform.Host.ClockOffset = TimeSpan.Zero;
            }
        }

        [Fact]
        public void UnreachableServerGivesNoServerTime()
        {
            // A fresh free port that nothing listens on: GetServerTime returns null rather than
            // throwing.
            PlatformConfig.CustomerService.ServerAddress = $"http://localhost:{XvncServer.FreePort()}/Platform";

            Assert.Null(WebServiceHelper.GetServerTime());
        }

        [Theory]
        [InlineData("supervisor", "supervisor-pass", true)]
        [InlineData("supervisor", "wrong", false)]
        [InlineData("author", "author-pass", false)]
        public void OnlyASupervisorWithTheRightPasswordIsAuthenticated(string supervisor, string password, bool success)
        {
            // author exists but is not a supervisor, so correct author credentials still fail.
            var result = WebServiceHelper.GetAuthSupervisor(supervisor, password, "learner");

            Assert.Equal(success, result.SupervisorAuthSuccess);
            // ErrorMessage is null exactly when authentication succeeds.
            Assert.Equal(success, result.ErrorMessage == null);
        }

        [Theory]
        [InlineData("System.TimeoutException", true)]
        [InlineData("System.InvalidOperationException", false)]
        public void ErrorTextsAreFoundByTypeNameBeforeSignIn(string exceptionName, bool exists)
        {
            // Clears the credentials, which shows the error-text lookup needs no sign-in.
            SignIn(null, null);

            Assert.Equal(exists, WebServiceHelper.GetExceptionMessage(new ExceptionMessage { ExceptionName = exceptionName }).Exists);
        }

        /// <summary>
        /// Only writes the global config; the next WebServiceHelper call picks it up.
        /// </summary>
        private static void SignIn(string username, string password)
        {
            PlatformConfig.Credentials.Username = username;
            PlatformConfig.Credentials.Password = password;
        }
    }
}
