/*
 * Batch command for one batch; unlike its siblings, its BatchId stays settable after construction.
 */
namespace MITEVEX.PaintScale.UserInterface
{
	public class MixLaterBatchCommand : IBatchCommand
	{

		public MixLaterBatchCommand(int batchId)
		{
			BatchId = batchId;
		}

		public int BatchId { get; set; }
	}
}
