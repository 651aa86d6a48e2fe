/*
 * Abstract outcome of probing for a scale: whether a device was found, its device state, and the
 * device itself.
 */
using MITEVEX.PaintScale.UserInterface;

namespace MITEVEX.PaintScale.Interfaces
{
    public abstract class ProbeResult
    {
        public bool ScaleDeviceFound { get; set; }

        public DeviceState DeviceState { get; set; }

        public IScaleDevice ScaleDevice { get; set; }
    }
}
