namespace Evrivik.RCTM.Data
{
    /// <summary>
    /// Holds the user's settings (UserSettingsData) for the whole game.
    /// </summary>
    public class Settings
    {
        private static Settings instance;

        public static Settings Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Settings();
                }
                return instance;
            }
        }

        /// <summary>
        /// Null until LoadSettings has run.
        /// </summary>
        public UserSettingsData UserSettingsData { get; private set; }

        private Settings()
        {
        }

        /// <summary>
        /// Reads the saved user settings.
        /// </summary>
        public void LoadSettings()
        {
            UserSettingsData settingsData = new UserSettingsData();
            settingsData.LoadSettings();
            UserSettingsData = settingsData;
        }
    }
}
