/*
 * Returns a stable weight reading from the scale as a decimal.
 */
namespace MITEVEX.PaintScale.Commands
{
    public interface IWeightRetriever
    {
        decimal MustGetStableWeight();
    }
}
