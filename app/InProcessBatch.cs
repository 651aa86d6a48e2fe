/*
 * Pairs a batch with a retry counter and a flag for whether it was recorded.
 */
using MITEVEX.PaintScale.Domain;

namespace MITEVEX.PaintScale
{
    public class InProcessBatch
    {
        public Batch Batch { get; set; }

        public int RetryCounter { get; set; }

        public bool SuccessfullyRecorded { get; set; }
    }
}
