/*
 * Immutable batch command naming one batch by its integer identifier.
 */
namespace MITEVEX.PaintScale.UserInterface
{
	public class SelectBatchCommand : IBatchCommand
	{

		public SelectBatchCommand(int batchId)
		{
			BatchId = batchId;
		}

		public int BatchId { get; }
	}
}
