/*
 * Reads one app setting from the program's configuration file.
 */
using MITEVEX.PaintScale.Interfaces;

namespace MITEVEX.PaintScale
{
    public class Configuration : IConfiguration
    {
        public string ReadValue(string key)
        {
            return System.Configuration.ConfigurationManager.AppSettings[key];
        }
    }
}
