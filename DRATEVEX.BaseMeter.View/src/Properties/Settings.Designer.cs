namespace DRATEVEX.BaseMeter.View.Properties
{
    /// <summary>The user settings of the program.</summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default => defaultInstance;

        /// <summary>Gets or sets whether the settings of an earlier version are still to be taken over.</summary>
        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("True")]
        public bool CallUpgrade
        {
            get => (bool)this["CallUpgrade"];
            set => this["CallUpgrade"] = value;
        }
    }
}
