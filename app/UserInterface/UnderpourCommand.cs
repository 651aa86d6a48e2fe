/*
 * Underpour reply for a batch with two independent flags, recalculate and advance, both false
 * unless given, so new UnderpourCommand(7) carries neither.
 */
namespace MITEVEX.PaintScale.UserInterface
{
	public class UnderpourCommand : IBatchCommand
	{
		public UnderpourCommand(int batchId, bool shouldRecalculate = false, bool shouldAdvance = false)
		{
			BatchId = batchId;
			ShouldRecalculate = shouldRecalculate;
			ShouldAdvance = shouldAdvance;
		}

		public int BatchId { get; }

		public bool ShouldRecalculate { get; }

		public bool ShouldAdvance { get; }
	}
}
