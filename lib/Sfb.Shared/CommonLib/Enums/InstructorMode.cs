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
        /// The same mode as <see cref="GuideMe"/>.
        /// </summary>
        Guide = GuideMe,

        /// <summary>
        /// Free work on the virtual machine.
        /// </summary>
        FreePlay,

        /// <summary>
        /// The same mode as <see cref="FreePlay"/>.
        /// </summary>
        Freeplay = FreePlay,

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
