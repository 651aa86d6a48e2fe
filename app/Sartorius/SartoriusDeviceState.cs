/*
 * Holds what the connection opener found; the model is always Sartorius.
 */
using MITEVEX.PaintScale.Domain;
using MITEVEX.PaintScale.UserInterface;

namespace MITEVEX.PaintScale.Sartorius
{
    public class SartoriusDeviceState : DeviceState
    {
        public ScaleModel ScaleModel => ScaleModel.Sartorius;
        public string ComPort { get; set; }
    }
}
