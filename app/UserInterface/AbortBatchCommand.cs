/*
 * Abort command for one batch; ShouldAbort is false unless the caller explicitly passes true.
 */
namespace MITEVEX.PaintScale.UserInterface
{
	public class AbortBatchCommand : IBatchCommand
	{
		public AbortBatchCommand(int batchId, bool shouldAbort = false)
		{
			BatchId = batchId;
			ShouldAbort = shouldAbort;
		}

		public int BatchId { get; }

		public bool ShouldAbort { get; }
	}
}
