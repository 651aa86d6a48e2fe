/*
 * Holds settings and runtime state shared across the scale components. It reads values from app
 * settings and environment variables, finds the machine's Ethernet MAC address, and keeps
 * registration data, batches and device states. It also keeps a readiness map that listeners
 * report into. Environment variables take precedence over app settings for the service and update
 * URLs. Components report readiness through AmReady, and callers poll AreListenersReady to see
 * whether all of them are ready.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using MITEVEX.PaintScale.Domain;
using MITEVEX.PaintScale.Events;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.UserInterface;

namespace MITEVEX.PaintScale
{
    public class ApplicationCache : IApplicationCache
    {
        public ScaleRegistrationStatus ScaleRegistrationStatus { get; set; } = ScaleRegistrationStatus.Disabled;

        public ApplicationCache()
        {
            // The timeout is read once, when the object is built. Later changes to the setting
            // take effect only if SleepTimeout is assigned.
            SleepTimeout = TimeSpan.FromSeconds(SleepTimeoutFromConfig());
            _enableDiagnostics = true;
            ManualMode = false;
        }

        public string ComPort { get; set; }
        public ScaleModel ScaleModel { get; set; }
        public int MaxSecondaryDisplayLength { get; set; }
        public bool ManualMode { get; set; }

        public bool EnableDiagnostics
        {
            // Only the diagnostics flag is guarded by this lock. The other properties are plain
            // auto-properties.
            get { lock (_diagnosticsLock) { return _enableDiagnostics; } }
            set { lock (_diagnosticsLock) { _enableDiagnostics = value; } }
        }

        /// <summary>
        /// The environment variable wins whenever it is set. The app setting is used only when the
        /// variable returns null.
        /// </summary>
        public string BaseUrl=>System.Environment.GetEnvironmentVariable(SCALE_SERVICES_BASE_URL_ENV_VAR_NAME)??ConfigurationManager.AppSettings[SCALE_SERVICES_BASE_URL_SETTING_NAME];

        public string AutoUpdateUrl=> System.Environment.GetEnvironmentVariable(AUTO_UPDATE_URL_ENV_VAR_NAME) ?? ConfigurationManager.AppSettings[AUTO_UPDATE_URL_SETTING_NAME];

        public string BootConfigFile => ConfigurationManager.AppSettings["BootConfigFile"];

        public string MacAddress
        {
            get
            {
                // Takes the first Ethernet adapter whose description contains neither "VIRTUAL"
                // nor "BLUETOOTH". The check is case-insensitive because the description is
                // upper-cased. The first match follows the order GetAllNetworkInterfaces returns,
                // and the result is null when nothing matches.
                var macAddress = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(nic => nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet && !nic.Description.ToUpper().Contains("VIRTUAL") && !nic.Description.ToUpper().Contains("BLUETOOTH") )
                    .Select(nic => nic.GetPhysicalAddress().ToString())
                    .FirstOrDefault();
                // Strips any separators, so "00-1A-2B-3C-4D-5E" becomes "001A2B3C4D5E".
                if (macAddress != null)
                    macAddress = macAddress.Replace("-", "").Replace(":", "");
                return macAddress;
            }
        }

        public const string AUTO_UPDATE_URL_ENV_VAR_NAME = "MOSAIC_SCALE_AUTO_UPDATE_URL";
        public const string SCALE_SERVICES_BASE_URL_ENV_VAR_NAME = "MOSAIC_SCALE_SERVICES_BASE_URL";
        public const string SCALE_SERVICES_BASE_URL_SETTING_NAME = "MosaicWebServiceHost";
        public const string AUTO_UPDATE_URL_SETTING_NAME = "AutoUpdateUrl";

        private bool _enableDiagnostics;
        private System.Configuration.ApplicationSettingsBase _settings;
        private readonly object _diagnosticsLock = new object();
        private Dictionary<string, bool> _listenersStatus=new Dictionary<string, bool>();

        public void LoadSettings(System.Configuration.ApplicationSettingsBase settings)
        {
            _settings = settings;
        }

        public string RegistrationCode { get; set; }
        public string SerialNumber { get; set; }
        public TimeSpan SleepTimeout { get; set; }
        public IList<Batch> Batches { get; set; }

        /// <summary>
        /// Returns true when no listener has reported at all. A single listener reporting false
        /// makes it return false.
        /// </summary>
        public bool AreListenersReady()
        {
            foreach (var key in _listenersStatus.Keys)
            {
                if (!_listenersStatus[key])
                {
                    return false;
                }
            }
            return true;
        }

        private double SleepTimeoutFromConfig()
        {
            var configVal = System.Configuration.ConfigurationManager.AppSettings["SleepTimeoutInSeconds"];
            // A missing or empty setting falls back to 900 seconds. Invariant culture makes "1.5"
            // parse the same on any locale. A non-numeric value throws from the constructor.
            if (string.IsNullOrEmpty(configVal))
            {
                configVal = "900";
            }

            return double.Parse(configVal, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Adds or overwrites the entry, so repeated reports under one name keep only the latest
        /// status.
        /// </summary>
        public void AmReady(string name, bool status)
        {
            if (_listenersStatus.ContainsKey(name))
                _listenersStatus[name] = status;
            else
                _listenersStatus.Add(name,status);
        }

        public DeviceState UiDeviceState { get; set; }
        public DeviceState ScaleDeviceState { get; set; }
    }
}
