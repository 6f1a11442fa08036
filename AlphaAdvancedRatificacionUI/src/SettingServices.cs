/*
 * Reads and writes appSettings entries of the executable's configuration file. readSetting maps a
 * missing key to "", so callers test for "" rather than null.
 */
using System.Configuration;

namespace Alpha.Advanced.Ratificacion.UI
{
    internal class SettingServices
    {
        public string readSetting(string key)
        {
            try
            {
                return ConfigurationManager.AppSettings[key] ?? "";
            }
            catch (ConfigurationErrorsException ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Adds the key or overwrites its value, then saves only the modified parts. Refreshing the
        /// section makes later readSetting calls see the new value rather than the cached one.
        /// </summary>
        public void AddUpdateAppSettings(string key, string value)
        {
            try
            {
                var configFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var settings = configFile.AppSettings.Settings;
                if (settings[key] == null)
                {
                    settings.Add(key, value);
                }
                else
                {
                    settings[key].Value = value;
                }
                configFile.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection(configFile.AppSettings.SectionInformation.Name);
            }
            catch (ConfigurationErrorsException ex)
            {
                throw ex;
            }
        }
    }
}
