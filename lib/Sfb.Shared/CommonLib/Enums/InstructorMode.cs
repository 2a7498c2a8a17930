namespace CommonLib.Enums
{
    /// <summary>
    /// The working modes of the instructor (the mode buttons of the sidebar).
    /// </summary>
    public enum InstructorMode
    {
        /// <summary>
        /// Guided course content.
        /// </summary>
        GuideMe,

        /// <summary>
        /// Free work on the virtual machine.
        /// </summary>
        FreePlay,

        /// <summary>
        /// The test.
        /// </summary>
        TestMe,

        /// <summary>
        /// The quiz.
        /// </summary>
        QuizMe,

        /// <summary>
        /// The help window.
        /// </summary>
        Help
    }
}
