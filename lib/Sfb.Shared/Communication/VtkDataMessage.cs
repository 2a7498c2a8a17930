namespace Sfb.Shared.Communication
{
    /// <summary>
    /// The VTK licence state of an account.
    /// </summary>
    public class VtkDataMessage
    {
        /// <summary>
        /// Gets or sets a value indicating whether the VTK licence is valid.
        /// </summary>
        public bool IsValidLicensed { get; set; }

        /// <summary>
        /// Gets or sets the text explaining the licence state.
        /// </summary>
        public string CheckLicenseMessage { get; set; }
    }
}
