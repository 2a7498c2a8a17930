namespace CommonLib.Enums
{
    /// <summary>
    /// The application whose settings a <c>Registry</c> keeps.
    /// </summary>
    public enum ApplicationType
    {
        /// <summary>
        /// The training client.
        /// </summary>
        Client,

        /// <summary>
        /// Settings shared by the Jalvino applications.
        /// </summary>
        Sfb
    }
}
