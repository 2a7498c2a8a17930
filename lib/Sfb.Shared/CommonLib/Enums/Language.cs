namespace CommonLib.Enums
{
    /// <summary>
    /// The language of a training.
    /// </summary>
    public enum Language
    {
        /// <summary>
        /// British English.
        /// </summary>
        BritishEnglish
    }
}
