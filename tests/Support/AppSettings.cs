/*
 * Writes app settings into the test process's exe configuration file and refreshes the appSettings
 * section, so later reads through ConfigurationManager see them; Dispose empties the whole
 * section.
 */
using System;
using System.Configuration;

namespace MITEVEX.PaintScale.Tests.Support
{
    /// <summary>Sets app settings in the test process's configuration file for the length of a test.</summary>
    public sealed class AppSettings : IDisposable
    {
        private readonly System.Configuration.Configuration _config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

        public AppSettings Set(string key, string value)
        {
            // Removing before adding makes Set replace an existing key, and a null value only
            // removes it.
            _config.AppSettings.Settings.Remove(key);
            if (value != null) _config.AppSettings.Settings.Add(key, value);
            _config.Save();
            ConfigurationManager.RefreshSection("appSettings");
            return this;
        }

        public void Dispose()
        {
            // Clear removes every app setting in the file, not only those set through this object.
            _config.AppSettings.Settings.Clear();
            _config.Save();
            ConfigurationManager.RefreshSection("appSettings");
        }
    }
}
