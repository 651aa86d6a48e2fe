/*
 * Immutable batch command that carries only the identifier of the batch it refers to.
 */
namespace MITEVEX.PaintScale.UserInterface
{
	public class RequestAbortCommand : IBatchCommand
	{
		public RequestAbortCommand(int batchId)
		{
			BatchId = batchId;
		}

		public int BatchId { get; }

	}
}
