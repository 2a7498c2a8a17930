namespace Sfb.Shared.Offline.User
{
    /// <summary>
    /// The user of an offline package.
    /// </summary>
    public class UserData
    {
        /// <summary>
        /// Gets or sets the oid of the user on the platform.
        /// </summary>
        public int? UserOid { get; set; }

        /// <summary>
        /// Gets or sets the user name.
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the first name.
        /// </summary>
        public string Firstname { get; set; }

        /// <summary>
        /// Gets or sets the surname.
        /// </summary>
        public string Surname { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user is a test account.
        /// </summary>
        public bool IsTestAccount { get; set; }

        /// <summary>
        /// Gets or sets the oid of the user's company.
        /// </summary>
        public int? CompanyOid { get; set; }

        /// <summary>
        /// Gets or sets the name of the user's company.
        /// </summary>
        public string Company { get; set; }
    }
}
