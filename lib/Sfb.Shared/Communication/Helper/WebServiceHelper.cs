using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Security;
using System.Xml;
using CommonLib.DataTransferObject;
using Sfb.Configuration.Ext;
using Sfb.Shared.DataTransferObject;

namespace Sfb.Shared.Communication.Helper
{
    /// <summary>
    /// Calls the platform's web services (<see cref="IPlatformService"/>) over basicHttpBinding at
    /// <see cref="PlatformConfig.CustomerService"/>, read at each call. Every call carries <see cref="PlatformConfig.Credentials"/>
    /// and the computer's time in its message headers. A refused call throws <see cref="MessageSecurityException"/>
    /// with the platform's fault as inner exception; a timeout throws <see cref="TimeoutException"/>.
    /// </summary>
    public static class WebServiceHelper
    {
        /// <summary>
        /// The namespace of the credential and time headers.
        /// </summary>
        public const string HeaderNamespace = "urn:jalvino:platform:security";

        /// <summary>
        /// The name of the user name header.
        /// </summary>
        public const string UsernameHeader = "Username";

        /// <summary>
        /// The name of the password header.
        /// </summary>
        public const string PasswordHeader = "Password";

        /// <summary>
        /// The name of the header with the sender's time (UTC).
        /// </summary>
        public const string TimestampHeader = "Timestamp";

        /// <summary>
        /// The fault code the platform refuses a call's credentials or time with.
        /// </summary>
        public const string RefusedFaultCode = "InvalidSecurity";

        /// <summary>
        /// Creates the binding of the platform's services (the stand-in uses the same).
        /// </summary>
        /// <returns>The binding.</returns>
        public static Binding CreateBinding()
        {
            return new BasicHttpBinding
            {
                MaxReceivedMessageSize = int.MaxValue,
                ReaderQuotas = XmlDictionaryReaderQuotas.Max
            };
        }

        /// <summary>
        /// Gets the platform's clock.
        /// </summary>
        /// <returns>The platform's time, or <c>null</c> when the platform cannot be reached.</returns>
        public static TimeSyncMessage GetServerTime()
        {
            try
            {
                return Call(service => service.GetServerTime());
            }
            catch (CommunicationException)
            {
                return null;
            }
        }

        /// <summary>
        /// Signs the user of <see cref="PlatformConfig.Credentials"/> in.
        /// </summary>
        /// <param name="username">The user name.</param>
        /// <returns>The customer.</returns>
        public static DTOCustomer Authenticate(string username)
        {
            return Call(service => service.Authenticate(username));
        }

        /// <summary>
        /// Gets the trainings, the media servers and the VTK licence state of a customer.
        /// </summary>
        /// <param name="request">The request naming the customer.</param>
        /// <returns>The account data.</returns>
        public static AccountDataMessage GetAccountData(AccountDataMessage request)
        {
            return Call(service => service.GetAccountData(request));
        }

        /// <summary>
        /// Gets the content tree of a course.
        /// </summary>
        /// <param name="request">The request naming one training and one media server.</param>
        /// <returns>The course.</returns>
        public static CourseDataMessage GetCourseContent(AccountDataMessage request)
        {
            return Call(service => service.GetCourseContent(request));
        }

        /// <summary>
        /// Gets the step the learner last worked on in a training.
        /// </summary>
        /// <param name="trainingOid">The training oid.</param>
        /// <returns>The step, or <c>null</c>.</returns>
        public static GuideMeLastStepMessage GetLastStep(int trainingOid)
        {
            return Call(service => service.GetLastStep(trainingOid));
        }

        /// <summary>
        /// Gets the help text.
        /// </summary>
        /// <returns>The help text.</returns>
        public static HelpMeMessage GetHelpMe()
        {
            return Call(service => service.GetHelpMe());
        }

        /// <summary>
        /// Gets whether the learner may start the test of a training.
        /// </summary>
        /// <param name="data">The request naming the training.</param>
        /// <returns>The TestMe state, or <c>null</c> when the platform cannot be reached.</returns>
        public static TestMeInfoMessage GetTestMeInfo(TestMeInfoData data)
        {
            try
            {
                return Call(service => service.GetTestMeInfo(data));
            }
            catch (CommunicationException e) when (!(e is MessageSecurityException))
            {
                return null;
            }
        }

        /// <summary>
        /// Generates a test for the learner.
        /// </summary>
        /// <param name="trainingOid">The training oid.</param>
        /// <param name="customer">The learner.</param>
        /// <param name="supervisorOid">The supervisor's oid, or -1.</param>
        /// <param name="referenceImage">The webcam reference image, or <c>null</c>.</param>
        /// <returns>The test.</returns>
        public static DTOTest GetTestMeContent(int trainingOid, DTOCustomer customer, int? supervisorOid, byte[] referenceImage)
        {
            return Call(service => service.GetTestMeContent(trainingOid, customer, supervisorOid, referenceImage));
        }

        /// <summary>
        /// Validates the answers of a multiple-choice task.
        /// </summary>
        /// <param name="result">The chosen answers.</param>
        /// <returns><c>true</c> if the answers are right.</returns>
        public static bool ValidateMultipleChoiceResult(DTOMultipleChoiceResult result)
        {
            return Call(service => service.ValidateMultipleChoiceResult(result));
        }

        /// <summary>
        /// Gets the result of a test.
        /// </summary>
        /// <param name="examOid">The exam oid.</param>
        /// <returns>The result, or <c>null</c> when the exam is unknown.</returns>
        public static DTOTestResult GetExamResult(int examOid)
        {
            return Call(service => service.GetExamResult(examOid));
        }

        /// <summary>
        /// Stores the webcam control images taken during a task.
        /// </summary>
        /// <param name="assignedTaskOid">The oid of the assigned task.</param>
        /// <param name="firstImage">The first image, or <c>null</c>.</param>
        /// <param name="secondImage">The second image, or <c>null</c>.</param>
        public static void AddAssignedTaskImages(int assignedTaskOid, byte[] firstImage, byte[] secondImage)
        {
            Call(service =>
            {
                service.AddAssignedTaskImages(assignedTaskOid, firstImage, secondImage);
                return true;
            });
        }

        /// <summary>
        /// Files a helpdesk ticket.
        /// </summary>
        /// <param name="ticket">The ticket.</param>
        /// <returns>The ticket number.</returns>
        public static string AddTicket(DTOTicket ticket)
        {
            return Call(service => service.AddTicket(ticket));
        }

        /// <summary>
        /// Authenticates the supervisor of a learner's test.
        /// </summary>
        /// <param name="supervisor">The supervisor's user name.</param>
        /// <param name="password">The supervisor's password.</param>
        /// <param name="customerPrincipal">The learner's user name.</param>
        /// <returns>The supervisor with the outcome.</returns>
        public static DTOCustomer GetAuthSupervisor(string supervisor, string password, string customerPrincipal)
        {
            return Call(service => service.GetAuthSupervisor(supervisor, password, customerPrincipal));
        }

        /// <summary>
        /// Gets the platform's text for an error.
        /// </summary>
        /// <param name="request">The request naming the error type.</param>
        /// <returns>The text.</returns>
        public static ExceptionMessage GetExceptionMessage(ExceptionMessage request)
        {
            return Call(service => service.GetExceptionMessage(request));
        }

        private static T Call<T>(Func<IPlatformService, T> call)
        {
            var factory = new ChannelFactory<IPlatformService>(CreateBinding(), new EndpointAddress(PlatformConfig.CustomerService.ServerAddress));
            var channel = factory.CreateChannel();
            try
            {
                using (new OperationContextScope((IContextChannel)channel))
                {
                    // Before sign-in the credentials are unset; they travel empty (Mono cannot write a null header).
                    var headers = OperationContext.Current.OutgoingMessageHeaders;
                    headers.Add(MessageHeader.CreateHeader(UsernameHeader, HeaderNamespace, PlatformConfig.Credentials.Username ?? string.Empty));
                    headers.Add(MessageHeader.CreateHeader(PasswordHeader, HeaderNamespace, PlatformConfig.Credentials.Password ?? string.Empty));
                    headers.Add(MessageHeader.CreateHeader(TimestampHeader, HeaderNamespace, DateTime.UtcNow));
                    var result = call(channel);
                    ((IClientChannel)channel).Close();
                    return result;
                }
            }
            catch (FaultException fault) when (fault.Code.Name == RefusedFaultCode)
            {
                throw new MessageSecurityException(fault.Message, fault);
            }
            finally
            {
                ((IClientChannel)channel).Abort();
                factory.Abort();
            }
        }
    }
}
