using System.Configuration;

namespace Intuit.Dalvevik.Services.Authentication
{
    /// <summary>
    /// Built-in settings of the authentication services: service addresses, paths, headers and ids.
    /// The URLs the BullseyeURLs.ini values name are taken from there first.
    /// </summary>
    internal sealed class AuthSettings : ApplicationSettingsBase
    {
        private static readonly AuthSettings defaultInstance = (AuthSettings)Synchronized(new AuthSettings());

        public static AuthSettings Default
        {
            get { return defaultInstance; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("https://oauth.example/")]
        public string AuthorizationServerBaseUrl
        {
            get { return (string)this["AuthorizationServerBaseUrl"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("qk-desktop-us")]
        public string AppToken_US
        {
            get { return (string)this["AppToken_US"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("https://accounts.example")]
        public string IUS_ServerBaseURL
        {
            get { return (string)this["IUS_ServerBaseURL"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("https://accounts.example/ui")]
        public string IUS_HostedUI_ServerBaseURL
        {
            get { return (string)this["IUS_HostedUI_ServerBaseURL"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("/v1/users")]
        public string IUS_PostSignUpURL
        {
            get { return (string)this["IUS_PostSignUpURL"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("context=registration")]
        public string IUS_PostUpdateUserInfoUrl
        {
            get { return (string)this["IUS_PostUpdateUserInfoUrl"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("/attributes")]
        public string IUS_AttributesAPI
        {
            get { return (string)this["IUS_AttributesAPI"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("/encrypted-attributes")]
        public string IUS_EncryptedAttributesAPI
        {
            get { return (string)this["IUS_EncryptedAttributesAPI"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("qk.desktop.us")]
        public string IUS_QuickenOfferingID_US
        {
            get { return (string)this["IUS_QuickenOfferingID_US"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("https://accounts.example/recover-username")]
        public string IUS_UsernameRecoveryURL
        {
            get { return (string)this["IUS_UsernameRecoveryURL"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("https://accounts.example/recover-password")]
        public string IUS_PasswordRecoveryURL
        {
            get { return (string)this["IUS_PasswordRecoveryURL"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("https://survey.example")]
        public string Survey_ServerBaseURL
        {
            get { return (string)this["Survey_ServerBaseURL"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("/v1/surveys/{0}")]
        public string Survey_GetDetailsUrl
        {
            get { return (string)this["Survey_GetDetailsUrl"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("/v1/surveys/{0}/responses")]
        public string Survey_UpdateDetailsUrl
        {
            get { return (string)this["Survey_UpdateDetailsUrl"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("qk-us-registration")]
        public string Survey_SurveyID_US
        {
            get { return (string)this["Survey_SurveyID_US"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("qk-desktop-us")]
        public string Survey_AppID_US
        {
            get { return (string)this["Survey_AppID_US"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Authorization")]
        public string HeadersKey_Authorization
        {
            get { return (string)this["HeadersKey_Authorization"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("ApiKey qk-desktop-us")]
        public string HeaderValue_Authorization_Survey_US
        {
            get { return (string)this["HeaderValue_Authorization_Survey_US"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("X-Traffic-Type")]
        public string HeadersKey_TrafficType
        {
            get { return (string)this["HeadersKey_TrafficType"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("test")]
        public string HeadersValue_TrafficType
        {
            get { return (string)this["HeadersValue_TrafficType"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("https://registration.example/ca")]
        public string CanadaRegistrationUrl
        {
            get { return (string)this["CanadaRegistrationUrl"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("https://logs.example/upload")]
        public string MintLogUploadAPIProductionURL
        {
            get { return (string)this["MintLogUploadAPIProductionURL"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("https://investing.example/auth?app={0}&version={1}&sku={2}&os={3}&country={4}&build={5}")]
        public string Investing_GetAuthTokenUrl
        {
            get { return (string)this["Investing_GetAuthTokenUrl"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("www.google.com")]
        public string ConnectivityProbeHost
        {
            get { return (string)this["ConnectivityProbeHost"]; }
        }
    }
}
