/*
 * Sets the scale's preset tare from a formatted weight string.
 */
namespace MITEVEX.PaintScale.Commands
{
    public interface ITareWeightSetter
    {
        void MustSetTareWeight(string weight);
    }
}
