namespace TACLibrary.Config
{
    public class ConfigService
    {
        #region Singleton

        private static readonly ConfigService _instance = new ConfigService();

        public static ConfigService Instance
        {
            get { return ConfigService._instance; }
        }

        private ConfigService()
        {
        }

        #endregion

        #region Values

        // Reads the host application's appSettings; the section is not used (callers pass null).
        // ConfigurationManager stays inside this body so that the type loads where it is absent.
        public bool GetConfigValueBool(string key, string section, bool defaultValue)
        {
            string text = System.Configuration.ConfigurationManager.AppSettings[key];
            bool value;
            if (bool.TryParse(text, out value))
            {
                return value;
            }
            return defaultValue;
        }

        #endregion
    }
}
