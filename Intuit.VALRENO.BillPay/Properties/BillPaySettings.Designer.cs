namespace Intuit.VALRENO.BillPay.Properties {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute()]
    internal sealed class BillPaySettings : global::System.Configuration.ApplicationSettingsBase {
        
        private static BillPaySettings defaultInstance = ((BillPaySettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new BillPaySettings())));
        
        public static BillPaySettings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://api.billpay-service.example/billpay/v1")]
        public string BillPayHostUrl {
            get {
                return ((string)(this["BillPayHostUrl"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/static/billers")]
        public string StaticBillerEndPoint {
            get {
                return ((string)(this["StaticBillerEndPoint"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/billers")]
        public string BillersEndPoint {
            get {
                return ((string)(this["BillersEndPoint"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/billerAccounts")]
        public string BillerAccountsEndPoint {
            get {
                return ((string)(this["BillerAccountsEndPoint"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/payments")]
        public string PaymentsEndPoint {
            get {
                return ((string)(this["PaymentsEndPoint"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/user")]
        public string UserEndPoint {
            get {
                return ((string)(this["UserEndPoint"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/prePayment")]
        public string PrePaymentEndPoint {
            get {
                return ((string)(this["PrePaymentEndPoint"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/paymentMethods")]
        public string PaymentMethodsEndPoint {
            get {
                return ((string)(this["PaymentMethodsEndPoint"]));
            }
        }
    }
}
