using System;
using System.Net;
using System.Text;

using Intuit.Dalvevik.Quicken.Interface.App;
using Intuit.Dalvevik.Quicken.Interface;

namespace Intuit.Dalvevik.Services.Authentication
{
    /// <summary>
    /// Canadian registration form. The constructor fills the product fields, the caller fills the
    /// user fields, and GetKeyValuePairRepresentation turns the whole object into a key=value body.
    /// </summary>
    public class CanadaRegistrationInfo
    {
        /// <summary>
        /// Intuit User identifier
        /// </summary>
        public string userId { get; set; }
        /// <summary>
        /// Username, which identifies the user
        /// </summary>
        public string username { get; set; }
        /// <summary>
        /// either an email address or a phone number for text messaging. And is an optional field.
        /// </summary>
        public string phoneSMS { get; set; }
        /// <summary>
        /// Email of the user
        /// </summary>
        public string email { get; set; }
        /// <summary>
        /// Salutation for the user
        /// </summary>
        public string salutation { get; set; }
        /// <summary>
        /// Given name of the user
        /// </summary>
        public string givenName { get; set; }
        /// <summary>
        /// Middle name of the user
        /// </summary>
        public string middleName { get; set; }
        /// <summary>
        /// Surname of the user
        /// </summary>
        public string surname { get; set; }
        /// <summary>
        /// The suffix to be added to user's name
        /// </summary>
        public string suffix { get; set; }
        /// <summary>
        /// Address for this user
        /// </summary>
        public string address1 { get; set; }
        /// <summary>
        /// Address for this user. Optional field for Canada Registration
        /// </summary>
        public string address2 { get; set; }
        /// <summary>
        /// City
        /// </summary>
        public string city { get; set; }
        /// <summary>
        /// Province
        /// </summary>
        public string province { get; set; }
        /// <summary>
        /// Zip code
        /// </summary>
        public string postalCode { get; set; }
        /// <summary>
        /// Country
        /// </summary>
        public string country { get; set; }
        /// <summary>
        /// Phone number of user
        /// </summary>
        public string phoneNumber { get; set; }
        /// <summary>
        /// The family of the product. Example: QK for Quicken, JG for Qbooks, etc
        /// </summary>
        public string prodFamily { get; set; }
        /// <summary>
        /// Country name of the product, If multiple countries are registered in ours 
        /// servers and validate the license key, else just use 'US'
        /// </summary>
        public string prodCountry { get; set; }
        /// <summary>
        /// Language of the product, if multiple languages are asscoiated with a Quicken License
        /// </summary>
        public string prodLanguage { get; set; }
        /// <summary>
        /// Product version. Example: '2013'
        /// </summary>
        public string prodYear { get; set; }
        /// <summary>
        /// Release number like { 1, 2, 3, ... etc }
        /// </summary>
        public string prodVersion { get; set; }
        /// <summary>
        /// Build version which is provided by quicken code
        /// </summary>
        public string prodBuildNumber { get; set; }

        /// <summary>
        /// CanadaRegistrationInfo constructor
        /// </summary>
        public CanadaRegistrationInfo()
        {
            // This is resolved on every construction, so IAuth must already be registered with IoC
            // before any instance is created.
            IAuth coreAuthInterface = IoC.Resolve<IAuth>("Intuit.Dalvevik.Quicken.Interface.Auth.IAuth");

            prodFamily = "QK";

            // Country and language are fixed to Canada and English whatever the running culture
            // is.
            prodCountry = "CA";
            prodLanguage = "EN";
            prodYear = coreAuthInterface.GetApplicationVersion(); // Return the product version

            // The array must hold at least four elements. Index 2 is the release and index 3 is
            // the build. For example, {_, _, 4, 120} gives prodVersion "R4" and prodBuildNumber
            // "120".
            int[] qwVersionArr = coreAuthInterface.GetQWVersion();

            prodVersion = "R" + qwVersionArr[2];

            prodBuildNumber = qwVersionArr[3].ToString();
        }

        /// <summary>
        /// Get the key value pair representation of the object
        /// </summary>
        /// <returns></returns>
        public string GetKeyValuePairRepresentation()
        {
            // Reflection emits every public property, including any added later. Field order
            // follows GetProperties, which does not guarantee declaration order.
            var info = this.GetType().GetProperties();

            StringBuilder sbRepresentation = new StringBuilder();

            foreach (var propInfo in info)
            {
                var propName = propInfo.Name;
                var valueStr = string.Empty;

                var propValue = propInfo.GetValue(this, null);

                if (propValue != null)
                {
                    valueStr = propValue.ToString();
                }

                // Null and empty values are left out entirely, so an optional field such as
                // address2 never appears as a bare "address2=". For example, username "a b" and
                // city "X" give "username=a+b&city=X", in property order.
                if (!string.IsNullOrEmpty(valueStr))
                {
                    sbRepresentation.Append(propName);
                    sbRepresentation.Append("=");
                    sbRepresentation.Append(WebUtility.UrlEncode(valueStr));
                    sbRepresentation.Append("&");
                }
            }

            // If the last character is &, remove it
            if(sbRepresentation[sbRepresentation.Length - 1] == '&')
            {
                sbRepresentation.Remove(sbRepresentation.Length - 1, 1);
            }

            return sbRepresentation.ToString();
        }
    }
}
