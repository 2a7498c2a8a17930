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
        /// The same state as <see cref="Open"/>.
        /// </summary>
        NotStarted = Open,

        /// <summary>
        /// Begun, not finished.
        /// </summary>
        InProgress,

        /// <summary>
        /// The same state as <see cref="InProgress"/>.
        /// </summary>
        Started = InProgress,

        /// <summary>
        /// Finished.
        /// </summary>
        Done,

        /// <summary>
        /// The same state as <see cref="Done"/>.
        /// </summary>
        Achieved = Done
    }
}
