namespace CommonLib.Enums
{
    /// <summary>
    /// The progress state of a content node or step.
    /// </summary>
    public enum Status
    {
        /// <summary>
        /// Not touched yet (the default).
        /// </summary>
        Open,

        /// <summary>
        /// Begun, not finished.
        /// </summary>
        InProgress,

        /// <summary>
        /// Finished.
        /// </summary>
        Done
    }
}
