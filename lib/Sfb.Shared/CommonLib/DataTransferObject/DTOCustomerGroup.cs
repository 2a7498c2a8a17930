namespace CommonLib.DataTransferObject
{
    /// <summary>
    /// The company a customer belongs to.
    /// </summary>
    public class DTOCustomerGroup
    {
        /// <summary>
        /// Gets or sets the company name.
        /// </summary>
        public string Company { get; set; }

        /// <summary>
        /// Gets or sets the company oid.
        /// </summary>
        public int? CompanyOid { get; set; }
    }
}
