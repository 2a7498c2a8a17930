using CommonLib.Enums;

namespace CommonLib.DataTransferObject
{
    /// <summary>
    /// A helpdesk ticket.
    /// </summary>
    public class DTOTicket
    {
        /// <summary>
        /// Gets or sets the oid of the course the ticket is about.
        /// </summary>
        public int CourseOid { get; set; }

        /// <summary>
        /// Gets or sets the oid of the customer sending it.
        /// </summary>
        public int CustomerOid { get; set; }

        /// <summary>
        /// Gets or sets the oid of the virtual machine in use.
        /// </summary>
        public int VirtualMachineOid { get; set; }

        /// <summary>
        /// Gets or sets the subject.
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// Gets or sets the body.
        /// </summary>
        public string Body { get; set; }

        /// <summary>
        /// Gets or sets the department.
        /// </summary>
        public KayakoDepartment KayakoDepartment { get; set; }
    }
}
