namespace Renlerio.MPC.Common.Integration
{
    /// <summary>
    /// Names the configured line being saved and its series ("publishSetId:seriesId").
    /// </summary>
    public class SaveContext
    {
        public int LineItemId { get; set; }

        public string SeriesId { get; set; }
    }
}
