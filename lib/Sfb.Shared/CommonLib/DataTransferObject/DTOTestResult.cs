using System.Collections.Generic;

namespace CommonLib.DataTransferObject
{
    /// <summary>
    /// The result of a test.
    /// </summary>
    public class DTOTestResult
    {
        /// <summary>
        /// Gets or sets the result of the whole test.
        /// </summary>
        public DTOOverallResult DTOOverallResult { get; set; }

        /// <summary>
        /// Gets or sets the results per module.
        /// </summary>
        public List<DTOModuleResult> DTOModuleResults { get; set; } = new List<DTOModuleResult>();

        /// <summary>
        /// Gets or sets the results per task.
        /// </summary>
        public List<DTOTaskResult> DTOTaskResults { get; set; } = new List<DTOTaskResult>();
    }
}
