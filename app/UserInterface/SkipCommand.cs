/*
 * Skip reply for one batch; the ShouldSkip flag must always be supplied explicitly.
 */
namespace MITEVEX.PaintScale.UserInterface
{
	public class SkipCommand : IBatchCommand
	{
		public SkipCommand(int batchId, bool shouldSkip)
		{
			BatchId = batchId;
			ShouldSkip = shouldSkip;
		}

		public int BatchId { get; }

		public bool ShouldSkip { get; }
	}
}
