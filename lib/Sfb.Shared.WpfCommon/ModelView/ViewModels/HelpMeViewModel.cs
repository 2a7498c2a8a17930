using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using CommonLib.DataTransferObject;
using CommonLib.Enums;
using CommonWPFLib.ModelView.Controller;
using CommonWPFLib.ModelView.Helper;
using Sfb.Shared.Communication;
using Sfb.Shared.Logging;

namespace CommonWPFLib.ModelView.ViewModels
{
    /// <summary>
    /// The HelpMe window: the course's help text, the log, a support request (helpdesk ticket with the log), reconnecting and a new virtual machine.
    /// </summary>
    public class HelpMeViewModel : BaseViewModel
    {
        private LogLevel logLevel;

        private DTOCustomer customer;

        private string title;

        private string text;

        private string ticketSubject;

        private string ticketMessage;

        private Visibility newVirtualMachineButtonVisibility;

        /// <summary>
        /// Initializes a new instance of the <see cref="HelpMeViewModel"/> class.
        /// </summary>
        /// <param name="helpMe">The help text; null until a course is entered.</param>
        /// <param name="controller">The controller.</param>
        public HelpMeViewModel(HelpMeMessage helpMe, IController controller)
            : base(controller)
        {
            // Log entries are added from any thread, under a lock on the collection itself.
            BindingOperations.EnableCollectionSynchronization(this.LogEntrys, this.LogEntrys);
            this.SetHelpMeData(helpMe);
        }

        /// <summary>
        /// Gets or sets the lowest level of the log lines sent with a support request.
        /// </summary>
        public LogLevel LogLevel
        {
            get => this.logLevel;
            set
            {
                this.logLevel = value;
                this.OnPropertyChanged(() => this.LogLevel);
            }
        }

        /// <summary>
        /// Gets the log entries shown.
        /// </summary>
        public ObservableCollection<LogEntry> LogEntrys { get; } = new ObservableCollection<LogEntry>();

        /// <summary>
        /// Gets or sets the logged-in customer.
        /// </summary>
        public DTOCustomer Customer
        {
            get => this.customer;
            set
            {
                this.customer = value;
                this.OnPropertyChanged(() => this.Customer);
            }
        }

        /// <summary>
        /// Gets the title of the help text.
        /// </summary>
        public string Title
        {
            get => this.title;
            private set
            {
                this.title = value;
                this.OnPropertyChanged(() => this.Title);
            }
        }

        /// <summary>
        /// Gets the help text.
        /// </summary>
        public string Text
        {
            get => this.text;
            private set
            {
                this.text = value;
                this.OnPropertyChanged(() => this.Text);
            }
        }

        /// <summary>
        /// Gets or sets the subject of the support request.
        /// </summary>
        public string TicketSubject
        {
            get => this.ticketSubject;
            set
            {
                this.ticketSubject = value;
                this.OnPropertyChanged(() => this.TicketSubject);
            }
        }

        /// <summary>
        /// Gets or sets the message of the support request.
        /// </summary>
        public string TicketMessage
        {
            get => this.ticketMessage;
            set
            {
                this.ticketMessage = value;
                this.OnPropertyChanged(() => this.TicketMessage);
            }
        }

        /// <summary>
        /// Gets or sets the visibility of the new virtual machine button.
        /// </summary>
        public Visibility NewVirtualMachineButtonVisibility
        {
            get => this.newVirtualMachineButtonVisibility;
            set
            {
                this.newVirtualMachineButtonVisibility = value;
                this.OnPropertyChanged(() => this.NewVirtualMachineButtonVisibility);
            }
        }

        /// <summary>
        /// Gets the command that sends the support request to the helpdesk.
        /// </summary>
        public ICommand SendTicketCommand => new DelegateCommand(this.SendTicket);

        /// <summary>
        /// Gets the command that hides the window given as parameter and reconnects the virtual machine.
        /// </summary>
        public ICommand ReconnectCommand => new DelegateCommand<object>(view =>
        {
            this.Close(view);
            this.Controller.Reconnect();
        });

        /// <summary>
        /// Gets the command that hides the window given as parameter and reconnects to a new virtual machine.
        /// </summary>
        public ICommand NewVirtualMachineCommand => new DelegateCommand<object>(view =>
        {
            this.Close(view);
            this.Controller.ForcedReconnect(true);
        });

        /// <summary>
        /// Shows a help text.
        /// </summary>
        /// <param name="data">The help text.</param>
        public void SetHelpMeData(HelpMeMessage data)
        {
            this.Title = data?.Title;
            this.Text = data?.Text;
        }

        /// <summary>
        /// Gets the last log entries at or above a level, one a line.
        /// </summary>
        /// <param name="count">The number of entries.</param>
        /// <param name="level">The lowest level.</param>
        /// <returns>The log text.</returns>
        public string GetLog(int count, LogLevel level)
        {
            lock (this.LogEntrys)
            {
                var entries = this.LogEntrys.Where(entry => entry.Level >= level).ToList();
                return string.Join(Environment.NewLine, entries.Skip(entries.Count - count));
            }
        }

        private void SendTicket()
        {
            var subject = this.TicketSubject;
            var message = this.TicketMessage;
            var level = this.LogLevel;
            new Thread(() =>
            {
                try
                {
                    if (this.Controller.SendHelpdeskTicket(level, subject, message, KayakoDepartment.Support) != null)
                    {
                        CallBack(() =>
                        {
                            this.TicketSubject = string.Empty;
                            this.TicketMessage = string.Empty;
                        });
                    }
                }
                catch (Exception e)
                {
                    CallBack(() => throw e);
                }
            })
            { IsBackground = true, Name = "SendHelpdeskTicketThread" }.Start();
        }
    }
}
