namespace Sfb.Shared.DataTransferObject
{
    /// <summary>
    /// The request for the TestMe state of a training.
    /// </summary>
    public class TestMeInfoData
    {
        /// <summary>
        /// Gets or sets the training oid.
        /// </summary>
        public int TrainingOid { get; set; }
    }
}
