/*
 * Write result type, which the device's Write always marks successful.
 */
using MITEVEX.PaintScale.Interfaces;

namespace MITEVEX.PaintScale.Sartorius
{
    public class SartoriusScaleWriteResult : ScaleWriteResult
    {
    }
}
