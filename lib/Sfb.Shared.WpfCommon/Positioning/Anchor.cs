namespace CommonWpfLib.Positioning
{
    /// <summary>
    /// The point of a monitor a window is placed at.
    /// </summary>
    public enum Anchor
    {
        /// <summary>
        /// The window's top left corner at the monitor's top left corner.
        /// </summary>
        TopLeft
    }
}
