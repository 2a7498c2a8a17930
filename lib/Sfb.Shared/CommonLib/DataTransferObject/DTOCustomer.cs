namespace CommonLib.DataTransferObject
{
    /// <summary>
    /// A customer (learner, author or supervisor) of the platform.
    /// </summary>
    public class DTOCustomer
    {
        /// <summary>
        /// Gets or sets the oid.
        /// </summary>
        public int Oid { get; set; }

        /// <summary>
        /// Gets or sets the login name.
        /// </summary>
        public string Principal { get; set; }

        /// <summary>
        /// Gets or sets the first name.
        /// </summary>
        public string FirstName { get; set; }

        /// <summary>
        /// Gets or sets the surname.
        /// </summary>
        public string Surname { get; set; }

        /// <summary>
        /// Gets or sets the role.
        /// </summary>
        public string UserRole { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the customer is an author.
        /// </summary>
        public bool IsAuthor { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the customer is a test account.
        /// </summary>
        public bool IsTestAccount { get; set; }

        /// <summary>
        /// Gets or sets the customer group.
        /// </summary>
        public DTOCustomerGroup CustomerGroup { get; set; }

        /// <summary>
        /// Gets or sets the IP address the platform saw the customer at.
        /// </summary>
        public string RemoteIp { get; set; }

        /// <summary>
        /// Gets or sets the country of <see cref="RemoteIp"/>.
        /// </summary>
        public string RemoteCountry { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a supervisor sign-in succeeded.
        /// </summary>
        public bool SupervisorAuthSuccess { get; set; }

        /// <summary>
        /// Gets or sets the error message of a refused supervisor sign-in.
        /// </summary>
        public string ErrorMessage { get; set; }
    }
}
