/*
 * Extends DeviceState with two read-only snapshots that are rebuilt from the application cache on
 * every read: the current scale status and a fixed RebootComplete status. Both carry the cached
 * serial number (empty when there is no device state), the registration code and
 * CurrentWorkflowEvent.
 */
using System;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.UserInterface;

namespace MITEVEX.PaintScale.UIClient.Device
{
    public class UiDeviceState: DeviceState
    {
        private readonly IApplicationCache _applicationCache;

        [Obsolete("This needs replaced with a thread safe app state")]
        public UiDeviceState(IApplicationCache applicationCache)
        {
            _applicationCache = applicationCache;
        }

        public CurrentScaleStatus ScaleStatus
        {
            get { return new CurrentScaleStatus(_applicationCache.ScaleDeviceState?.SerialNumber ?? string.Empty,
                _applicationCache.RegistrationCode,
                string.IsNullOrWhiteSpace(_applicationCache.ScaleDeviceState?.SerialNumber) ? ScaleRegistrationStatus.NotRegistered.ToString() : _applicationCache.ScaleRegistrationStatus.ToString(),
                CurrentWorkflowEvent); }
        }

        public CurrentScaleStatus RebootComplete
        {
            get {return new CurrentScaleStatus(_applicationCache.ScaleDeviceState?.SerialNumber ?? string.Empty,
                _applicationCache.RegistrationCode,  "RebootComplete", CurrentWorkflowEvent); }
        }
    }
}
