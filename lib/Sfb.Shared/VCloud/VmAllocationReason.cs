namespace Sfb.VCloud
{
    /// <summary>
    /// Why a virtual machine is allocated.
    /// </summary>
    public enum VmAllocationReason
    {
        /// <summary>
        /// No specific reason.
        /// </summary>
        None,

        /// <summary>
        /// The learner's own machine.
        /// </summary>
        PrimaryStudent,

        /// <summary>
        /// An exam.
        /// </summary>
        Exam,

        /// <summary>
        /// Offline work.
        /// </summary>
        Offline,

        /// <summary>
        /// GuideMe mode.
        /// </summary>
        GuideMe,

        /// <summary>
        /// FreePlay mode.
        /// </summary>
        FreePlay,

        /// <summary>
        /// TestMe mode.
        /// </summary>
        TestMe
    }
}
