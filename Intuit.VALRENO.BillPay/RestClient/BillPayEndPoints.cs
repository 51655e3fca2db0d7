/*
 * Builds each bill pay service URL once, when the singleton is created during type initialization.
 * Each endpoint path from BillPaySettings is appended to a base URL. That base URL is an INI value
 * read through the resolved IAuth, or the BullEyeIniFileKey entry in BillPaySettings when the INI
 * value is blank. Private setters keep all values fixed after construction.
 */
using Intuit.VALRENO.BillPay.Properties;
using Intuit.VALRENO.BillPay.Resource;
using Intuit.Dalvevik.Quicken.Interface;
using Intuit.Dalvevik.Quicken.Interface.App;
using System;
using System.Linq;

namespace Intuit.VALRENO.BillPay.RestClient
{
    internal class BillPayEndPoints
    {
        private BillPayEndPoints()
        {
            //Read the url from the ini file for modifying the endpoint
            IAuth auth = IoC.Resolve<IAuth>("Intuit.Dalvevik.Quicken.Interface.Auth.IAuth");
            string bulleyeData = auth.GetINIValue(BillPayResource.BullsEyeIniFileName, BillPayResource.BillPayResourceString, BillPayResource.BullEyeIniFileKey);

            // Null, empty and whitespace-only INI values all fall back to the settings default.
            if (String.IsNullOrWhiteSpace(bulleyeData))
            {
                BillPayBaseUrl = BillPaySettings.Default[BillPayResource.BullEyeIniFileKey] as String;
            }
            else
            {
                BillPayBaseUrl = bulleyeData;
            }

            //Endpoint for static billers
            StaticBillerEndPoint = BillPayBaseUrl + BillPaySettings.Default["StaticBillerEndPoint"];

            //Endpoint for billers
            BillersEndPoint = BillPayBaseUrl + BillPaySettings.Default["BillersEndPoint"];

            //Endpoint for BillerAccounts
            BillerAccountsEndPoint = BillPayBaseUrl + BillPaySettings.Default["BillerAccountsEndPoint"];

            //Endpoint for Payments
            PaymentsEndPoint = BillPayBaseUrl + BillPaySettings.Default["PaymentsEndPoint"];

            UserEndPoint = BillPayBaseUrl + BillPaySettings.Default["UserEndPoint"];

            PrePaymentEndPoint = BillPayBaseUrl + BillPaySettings.Default["PrePaymentEndPoint"];

            PaymentMethodsEndPoint = BillPayBaseUrl + BillPaySettings.Default["PaymentMethodsEndPoint"];

        }

        /// <summary>
        /// Built during type initialization, so a failure resolving IAuth or reading settings
        /// surfaces as a TypeInitializationException on first use of the class.
        /// </summary>
        private static readonly BillPayEndPoints billPayEndPoints = new BillPayEndPoints();

        public static BillPayEndPoints Instance { get { return billPayEndPoints; } }

        public string BillPayBaseUrl { get; private set; }

        public string StaticBillerEndPoint { get; private set; }

        public string PaymentMethodsEndPoint { get; private set; }

        public string PrePaymentEndPoint { get; private set; }

        public string UserEndPoint { get; private set; }

        public string PaymentsEndPoint { get; private set; }

        public string BillerAccountsEndPoint { get; private set; }

        public string BillersEndPoint { get; private set; }
    }
}
