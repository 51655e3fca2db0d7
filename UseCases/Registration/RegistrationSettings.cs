namespace UseCases.Registration
{
    /// <summary>
    /// Settings of the registration wizard: the browser pages its links open. The defaults point
    /// at this machine; a config file gives the real pages.
    /// </summary>
    internal sealed class RegistrationSettings : global::System.Configuration.ApplicationSettingsBase
    {
        private static RegistrationSettings defaultInstance = ((RegistrationSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new RegistrationSettings())));

        public static RegistrationSettings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1/intuit-id")]
        public string IntuitIDUrl
        {
            get
            {
                return ((string)(this["IntuitIDUrl"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1/move-data-file")]
        public string MoveQuickenDataFile
        {
            get
            {
                return ((string)(this["MoveQuickenDataFile"]));
            }
        }
    }
}
