/*
 * Carries just one batch identifier, set once in the constructor and read-only afterwards.
 */
namespace MITEVEX.PaintScale.UserInterface
{
	public class TareWeightCommand : IBatchCommand
	{
		public TareWeightCommand(int batchId)
		{
			BatchId = batchId;
		}

		public int BatchId { get; }

	}
}
