/*
 * Batch query whose filter defaults to Unknown and an empty string rather than Queued and null.
 */
namespace MITEVEX.PaintScale.UserInterface
{
	public class RequestBatchesCommand: IBatchCommand
	{
		public FilterBy FilterBy { get; set; } = FilterBy.Unknown;
		
		public string FilterValue { get; set; } = string.Empty;
	}
}
