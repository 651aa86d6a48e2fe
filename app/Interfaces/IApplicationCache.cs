/*
 * Shared application state. It holds service URLs and registration data, settings promoted from
 * local configuration, runtime flags such as manual mode and diagnostics, and readiness tracking
 * for listeners and devices. LoadSettings fills the configuration-backed values from a settings
 * object. Listeners report their readiness by name, and the cache answers whether they are ready
 * overall.
 */
using System;
using System.Collections.Generic;
using System.Configuration;

using MITEVEX.PaintScale.Domain;
using MITEVEX.PaintScale.UserInterface;

namespace MITEVEX.PaintScale.Interfaces
{
    public interface IApplicationCache
    {
        //----------------------------------- Props shared to interact w/service

        string BaseUrl { get; }

        string AutoUpdateUrl { get; }

        string BootConfigFile { get; }

        IList<Batch> Batches { get; set; }

        string RegistrationCode { get; set; }

        ScaleRegistrationStatus ScaleRegistrationStatus { get; set; }

        //----------------------------------- Promoted from local config

        string MacAddress { get; }

        string SerialNumber { get; set; }

        string ComPort { get; set; }

        TimeSpan SleepTimeout { get; set; }

        ScaleModel ScaleModel { get; set; }

        int MaxSecondaryDisplayLength { get; set; }

        //----------------------------------- Runtime properties

        bool ManualMode { get; set; }

        bool EnableDiagnostics { get; set; }

        /// <summary>
        /// Reads values from a framework ApplicationSettingsBase instance into the cache.
        /// </summary>
        void LoadSettings(ApplicationSettingsBase settings);

        //----------------------------------- For readiness check tracking of listeners and device states

        bool AreListenersReady();

        /// <summary>
        /// Records one named listener's readiness status; AreListenersReady answers from these
        /// reports.
        /// </summary>
        void AmReady(string name, bool status);

        DeviceState UiDeviceState { get; set; }

        DeviceState ScaleDeviceState { get; set; }
    }
}
