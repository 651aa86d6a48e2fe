/*
 * Overpour reply for a batch; ShouldRecalculate has no default, so every caller must choose it.
 */
namespace MITEVEX.PaintScale.UserInterface
{
	public class OverpourCommand : IBatchCommand
	{
		public OverpourCommand(int batchId, bool shouldRecalculate)
		{
			BatchId = batchId;
			ShouldRecalculate = shouldRecalculate;
		}

		public int BatchId { get; }

		public bool ShouldRecalculate { get; }
	}
}
