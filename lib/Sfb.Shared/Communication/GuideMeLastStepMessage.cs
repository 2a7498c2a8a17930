namespace Sfb.Shared.Communication
{
    /// <summary>
    /// The step a learner last worked on, with its parents.
    /// </summary>
    public class GuideMeLastStepMessage
    {
        /// <summary>
        /// Gets or sets the module oid.
        /// </summary>
        public int? ModuleOid { get; set; }

        /// <summary>
        /// Gets or sets the unit oid.
        /// </summary>
        public int? UnitOid { get; set; }

        /// <summary>
        /// Gets or sets the topic oid.
        /// </summary>
        public int? ComponentOid { get; set; }

        /// <summary>
        /// Gets or sets the step oid.
        /// </summary>
        public int? StepOid { get; set; }
    }
}
