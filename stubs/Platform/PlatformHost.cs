// STAND-IN: the platform's web services (IPlatformService): sign-in, accounts and orders, course content, last steps, HelpMe, TestMe, tickets, server time and error texts, served from the XML files of a data folder.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml.Serialization;
using CommonLib.DataTransferObject;
using CommonLib.Enums;
using Sfb.Shared.Communication;
using Sfb.Shared.Communication.Helper;
using Sfb.Shared.DataTransferObject;

namespace Sfb.Stubs.Platform
{
    /// <summary>
    /// Hosts the platform's web services on this machine from a data folder (Platform.xml, Users.xml, Courses.xml, Tests.xml).
    /// Billing answers unpaid and the VTK licence is always refused; tests, exams, images and tickets live in memory.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    public class PlatformHost : IPlatformService
    {
        private readonly object sync = new object();

        private readonly PlatformData platform;

        private readonly List<PlatformUser> users;

        private readonly List<CourseDataMessage> courses;

        private readonly List<PlatformTest> tests;

        private readonly HashSet<int> paidTrainings = new HashSet<int>();

        private readonly Dictionary<int, Exam> exams = new Dictionary<int, Exam>();

        private readonly Dictionary<int, AssignedTask> assignedTasks = new Dictionary<int, AssignedTask>();

        private readonly List<DTOTicket> tickets = new List<DTOTicket>();

        private ServiceHost host;

        private int lastOid = 1000;

        /// <summary>
        /// Initializes a new instance of the <see cref="PlatformHost"/> class.
        /// </summary>
        /// <param name="dataFolder">The data folder.</param>
        /// <param name="address">The address to host at; <c>null</c> for the address in Platform.xml.</param>
        public PlatformHost(string dataFolder, string address = null)
        {
            this.platform = Load<PlatformData>(dataFolder, "Platform.xml", "Platform");
            this.users = Load<List<PlatformUser>>(dataFolder, "Users.xml", "Users");
            this.courses = Load<List<CourseDataMessage>>(dataFolder, "Courses.xml", "Courses");
            this.tests = Load<List<PlatformTest>>(dataFolder, "Tests.xml", "Tests");
            this.Address = address ?? this.platform.Address;
        }

        /// <summary>
        /// Gets the address the services are hosted at.
        /// </summary>
        public string Address { get; }

        /// <summary>
        /// Gets or sets how far the platform's clock is ahead of this machine's.
        /// </summary>
        public TimeSpan ClockOffset { get; set; }

        private DateTime Now => DateTime.UtcNow + this.ClockOffset;

        /// <summary>
        /// Starts hosting the services.
        /// </summary>
        public void Start()
        {
            this.host = new ServiceHost(this, new Uri(this.Address));
            this.host.AddServiceEndpoint(typeof(IPlatformService), WebServiceHelper.CreateBinding(), string.Empty);
            this.host.Description.Behaviors.Add(new FaultPassing());
            this.host.Open();
        }

        /// <summary>
        /// Stops hosting the services.
        /// </summary>
        public void Stop()
        {
            this.host?.Close();
            this.host = null;
        }

        /// <summary>
        /// Marks a training paid. Billing answers unpaid: only a test's own call marks an order paid.
        /// </summary>
        /// <param name="trainingOid">The training oid.</param>
        public void MarkPaid(int trainingOid)
        {
            lock (this.sync)
            {
                this.paidTrainings.Add(trainingOid);
            }
        }

        /// <inheritdoc />
        public TimeSyncMessage GetServerTime()
        {
            return new TimeSyncMessage { ServerTime = this.Now };
        }

        /// <inheritdoc />
        public DTOCustomer Authenticate(string username)
        {
            var user = this.SignedIn();
            if (!string.Equals(user.Customer.Principal, username, StringComparison.OrdinalIgnoreCase))
            {
                throw Refused($"The credentials are not those of {username}.");
            }

            return user.Customer;
        }

        /// <inheritdoc />
        public AccountDataMessage GetAccountData(AccountDataMessage request)
        {
            this.SignedIn();
            var user = this.users.First(u => u.Customer.Oid == request.UserOid);
            return new AccountDataMessage
            {
                UserOid = user.Customer.Oid,
                Trainings = user.Trainings.Select(this.Order).ToList(),
                MediaServers = this.platform.MediaServers.Select(m => m.Service).ToList(),
                VtkData = new VtkDataMessage { IsValidLicensed = false, CheckLicenseMessage = "No VTK licence is registered for this account." }
            };
        }

        /// <inheritdoc />
        public CourseDataMessage GetCourseContent(AccountDataMessage request)
        {
            var training = this.Training(this.SignedIn(), request.Trainings[0].TrainingOid ?? -1);
            if (!this.IsPaid(training))
            {
                throw Failed($"Payment pending: the course of training {training.TrainingOid} is not available yet.");
            }

            var course = Clone(this.Course(training));
            course.MediaServerAddress = this.platform.MediaServers.First(m => m.Service.ServerOid == request.MediaServers[0].ServerOid).Address;
            return course;
        }

        /// <inheritdoc />
        public GuideMeLastStepMessage GetLastStep(int trainingOid)
        {
            var training = this.SignedIn().Trainings.FirstOrDefault(t => t.TrainingOid == trainingOid);
            if (training?.LastStepOid == null)
            {
                return null;
            }

            var none = new List<ContentDataMessage>();
            foreach (var module in this.Course(training).Children)
            {
                foreach (var unit in module.Children ?? none)
                {
                    foreach (var topic in unit.Children ?? none)
                    {
                        foreach (var step in (topic.Children ?? none).Where(s => s.ContentOid == training.LastStepOid))
                        {
                            return new GuideMeLastStepMessage { ModuleOid = module.ContentOid, UnitOid = unit.ContentOid, ComponentOid = topic.ContentOid, StepOid = step.ContentOid };
                        }
                    }
                }
            }

            return null;
        }

        /// <inheritdoc />
        public HelpMeMessage GetHelpMe()
        {
            this.SignedIn();
            return this.platform.HelpMe;
        }

        /// <inheritdoc />
        public TestMeInfoMessage GetTestMeInfo(TestMeInfoData data)
        {
            var user = this.SignedIn();
            var training = user.Trainings.FirstOrDefault(t => t.TrainingOid == data.TrainingOid);
            if (training == null)
            {
                return new TestMeInfoMessage { IsError = true, Exception = nameof(KeyNotFoundException), ErrorMessage = $"Training {data.TrainingOid} is not an order of {user.Customer.Principal}." };
            }

            var test = this.Test(training);
            if (test == null || training.TestMe != FunctionStatus.Enabled)
            {
                return new TestMeInfoMessage { IsTestMeAllowed = false, Title = "TestMe not available", Message = "This training has no test you can take." };
            }

            return new TestMeInfoMessage { IsTestMeAllowed = true, Title = test.Title, Message = $"The test has {test.Tasks.Count} tasks. Once started, it must be completed." };
        }

        /// <inheritdoc />
        public DTOTest GetTestMeContent(int trainingOid, DTOCustomer customer, int? supervisorOid, byte[] referenceImage)
        {
            var user = this.SignedIn();
            var test = this.Test(this.Training(user, trainingOid)) ?? throw Failed($"Training {trainingOid} has no test.");
            lock (this.sync)
            {
                var exam = new Exam { Test = test, ReferenceImage = referenceImage };
                var dto = new DTOTest { Oid = ++this.lastOid, Title = test.Title, Description = test.Description };
                this.exams.Add(dto.Oid, exam);
                foreach (var task in test.Tasks)
                {
                    var assigned = Clone(task.Task);
                    assigned.AssignedTaskOid = ++this.lastOid;
                    this.assignedTasks.Add(assigned.AssignedTaskOid, new AssignedTask { ExamOid = dto.Oid, Task = task });
                    dto.Tasks.Add(assigned);
                }

                return dto;
            }
        }

        /// <inheritdoc />
        public bool ValidateMultipleChoiceResult(DTOMultipleChoiceResult result)
        {
            this.SignedIn();
            lock (this.sync)
            {
                var assigned = this.assignedTasks[result.AssignedTaskOid];
                assigned.Correct = new HashSet<int>(result.SelectedAnswerOids).SetEquals(assigned.Task.RightAnswerOids);
                return assigned.Correct;
            }
        }

        /// <inheritdoc />
        public DTOTestResult GetExamResult(int examOid)
        {
            this.SignedIn();
            lock (this.sync)
            {
                if (!this.exams.TryGetValue(examOid, out var exam))
                {
                    return null;
                }

                var tasks = this.assignedTasks.Where(a => a.Value.ExamOid == examOid).OrderBy(a => a.Key).ToList();
                var correct = tasks.Count(a => a.Value.Correct);
                var percentage = correct * 100 / tasks.Count;
                return new DTOTestResult
                {
                    DTOOverallResult = new DTOOverallResult { ExamOid = examOid, CorrectTasks = correct, TotalTasks = tasks.Count, Percentage = percentage, Passed = percentage >= exam.Test.PassPercentage },
                    DTOModuleResults = tasks.GroupBy(a => a.Value.Task.Task.ModuleTitle)
                        .Select(g => new DTOModuleResult { ModuleTitle = g.Key, CorrectTasks = g.Count(a => a.Value.Correct), TotalTasks = g.Count() }).ToList(),
                    DTOTaskResults = tasks.Select(a => new DTOTaskResult { AssignedTaskOid = a.Key, Title = a.Value.Task.Task.Title, Correct = a.Value.Correct }).ToList()
                };
            }
        }

        /// <inheritdoc />
        public void AddAssignedTaskImages(int assignedTaskOid, byte[] firstImage, byte[] secondImage)
        {
            this.SignedIn();
            lock (this.sync)
            {
                this.assignedTasks[assignedTaskOid].Images.AddRange(new[] { firstImage, secondImage }.Where(image => image != null));
            }
        }

        /// <inheritdoc />
        public string AddTicket(DTOTicket ticket)
        {
            this.SignedIn();
            lock (this.sync)
            {
                this.tickets.Add(ticket);
                return this.tickets.Count.ToString("D6");
            }
        }

        /// <inheritdoc />
        public DTOCustomer GetAuthSupervisor(string supervisor, string password, string customerPrincipal)
        {
            this.SignedIn();
            var found = this.FindUser(supervisor);
            if (found == null || found.Password != password)
            {
                return new DTOCustomer { Principal = supervisor, ErrorMessage = "Unknown supervisor or wrong password." };
            }

            if (found.Customer.UserRole != "Supervisor" || found.Customer.CustomerGroup?.CompanyOid != this.FindUser(customerPrincipal)?.Customer.CustomerGroup?.CompanyOid)
            {
                return new DTOCustomer { Principal = supervisor, ErrorMessage = $"{supervisor} does not supervise {customerPrincipal}." };
            }

            var result = Clone(found.Customer);
            result.SupervisorAuthSuccess = true;
            return result;
        }

        /// <inheritdoc />
        public ExceptionMessage GetExceptionMessage(ExceptionMessage request)
        {
            return this.platform.ExceptionTexts.FirstOrDefault(text => text.ExceptionName == request.ExceptionName)
                   ?? new ExceptionMessage { ExceptionName = request.ExceptionName, Exists = false };
        }

        private static T Load<T>(string dataFolder, string file, string root)
        {
            using (var stream = File.OpenRead(Path.Combine(dataFolder, file)))
            {
                return (T)new XmlSerializer(typeof(T), new XmlRootAttribute(root)).Deserialize(stream);
            }
        }

        private static T Clone<T>(T value)
        {
            var serializer = new DataContractSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, value);
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }

        private static FaultException Refused(string reason)
        {
            return new FaultException(new FaultReason(reason), new FaultCode(WebServiceHelper.RefusedFaultCode, WebServiceHelper.HeaderNamespace));
        }

        private static FaultException Failed(string reason)
        {
            return new FaultException(new FaultReason(reason), new FaultCode("Failed", WebServiceHelper.HeaderNamespace));
        }

        private PlatformUser SignedIn()
        {
            var headers = OperationContext.Current.IncomingMessageHeaders;
            var sent = headers.GetHeader<DateTime>(WebServiceHelper.TimestampHeader, WebServiceHelper.HeaderNamespace);
            if ((sent.ToUniversalTime() - this.Now).Duration() > TimeSyncMessage.MaxClockSkew)
            {
                throw Refused($"The time of the message differs from the server time by more than {TimeSyncMessage.MaxClockSkew.TotalMinutes:0} minutes.");
            }

            var user = this.FindUser(headers.GetHeader<string>(WebServiceHelper.UsernameHeader, WebServiceHelper.HeaderNamespace));
            if (user == null || user.Password != headers.GetHeader<string>(WebServiceHelper.PasswordHeader, WebServiceHelper.HeaderNamespace))
            {
                throw Refused("Unknown user name or wrong password.");
            }

            return user;
        }

        private PlatformUser FindUser(string principal)
        {
            return this.users.FirstOrDefault(u => string.Equals(u.Customer.Principal, principal, StringComparison.OrdinalIgnoreCase));
        }

        private TrainingDataMessage Training(PlatformUser user, int trainingOid)
        {
            return user.Trainings.FirstOrDefault(t => t.TrainingOid == trainingOid)
                   ?? throw Failed($"Training {trainingOid} is not an order of {user.Customer.Principal}.");
        }

        private CourseDataMessage Course(TrainingDataMessage training)
        {
            return this.courses.First(c => c.ContentOid == training.CourseData.ContentOid);
        }

        private PlatformTest Test(TrainingDataMessage training)
        {
            return this.tests.FirstOrDefault(t => t.CourseOid == training.CourseData.ContentOid);
        }

        private bool IsPaid(TrainingDataMessage training)
        {
            lock (this.sync)
            {
                return this.paidTrainings.Contains(training.TrainingOid ?? -1);
            }
        }

        private TrainingDataMessage Order(TrainingDataMessage training)
        {
            var order = Clone(training);
            order.PaymentStatus = this.IsPaid(training) ? PaymentStatus.Paid : PaymentStatus.Unpaid;
            order.CourseData = Clone(this.Course(training));
            order.CourseData.Children = null;
            return order;
        }

        /// <summary>
        /// Sends a thrown <see cref="FaultException"/> as it is (Mono's host would turn it into an internal service fault).
        /// </summary>
        private class FaultPassing : IServiceBehavior, IErrorHandler
        {
            public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
            {
            }

            public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
            {
                foreach (ChannelDispatcher dispatcher in serviceHostBase.ChannelDispatchers)
                {
                    dispatcher.ErrorHandlers.Add(this);
                }
            }

            public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
            {
            }

            public bool HandleError(Exception error)
            {
                return error is FaultException;
            }

            public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
            {
                if (error is FaultException faultException)
                {
                    fault = Message.CreateMessage(version, faultException.CreateMessageFault(), faultException.Action);
                }
            }
        }

        private class Exam
        {
            public PlatformTest Test { get; set; }

            public byte[] ReferenceImage { get; set; }
        }

        private class AssignedTask
        {
            public int ExamOid { get; set; }

            public PlatformTask Task { get; set; }

            public bool Correct { get; set; }

            public List<byte[]> Images { get; } = new List<byte[]>();
        }
    }
}
