/*
 * Batch command carrying an abort flag, false unless passed, and a nullable batch identifier; the
 * class is marked Obsolete.
 */
using System;

namespace MITEVEX.PaintScale.UserInterface
{
	[Obsolete("Goes away with batch abort, mix later, and tare weight event")]
	public class CloseBatchCommand : IBatchCommand
	{

		private readonly int? batchId;

		public CloseBatchCommand(bool aborted = false, int? batchId = null)
		{
			this.batchId = batchId;
			Aborted = aborted;
		}

		public int? BatchId
		{
			get { return batchId; }
		}

		public bool Aborted { get; }
	}
}
