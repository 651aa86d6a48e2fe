/*
 * Batch command pairing a batch identifier with an Underpour flag that defaults to false.
 */
namespace MITEVEX.PaintScale.UserInterface
{
	public class UnderpourConfirmCommand : IBatchCommand
	{
		public UnderpourConfirmCommand(int batchId, bool underpour = false)
		{
			BatchId = batchId;
			Underpour = underpour;
		}

		public int BatchId { get; }

		public bool Underpour { get; }
	}
}
