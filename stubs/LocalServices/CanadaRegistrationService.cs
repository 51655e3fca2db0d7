// Stand-in for the Canadian product registration service: it keeps each registration form it is
// sent and answers with the registration's id, or with the first required field that is missing.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Security;
using System.Web;

namespace LocalServices
{
    public class CanadaRegistrationService : ILocalService
    {
        private static readonly string[] RequiredFields = { "userId", "email", "givenName", "surname", "address1", "city", "province", "postalCode", "prodFamily" };
        private readonly Dictionary<string, NameValueCollection> registrations = new Dictionary<string, NameValueCollection>();

        /// <summary>The forms kept, by registration id.</summary>
        public Dictionary<string, NameValueCollection> Registrations
        {
            get { return registrations; }
        }

        public void Map(LocalServer server)
        {
            server.Map("POST", null, "/v1/registrations/ca", Register);
        }

        private LocalResponse Register(LocalRequest request)
        {
            NameValueCollection form = HttpUtility.ParseQueryString(request.Body);
            string missing = RequiredFields.FirstOrDefault(field => string.IsNullOrEmpty(form[field]));
            if (missing != null)
            {
                return Reply(null, "Failure", "Missing field: " + missing);
            }
            lock (registrations)
            {
                string regId = (100001 + registrations.Count).ToString();
                registrations[regId] = form;
                return Reply(regId, "Success", null);
            }
        }

        private static LocalResponse Reply(string regId, string status, string errorDetail)
        {
            return new LocalResponse(200, "<response>" + (regId == null ? "" : "<reg-id>" + regId + "</reg-id>") + "<status><status-message>" + status
                + "</status-message><error-detail>" + SecurityElement.Escape(errorDetail ?? "") + "</error-detail></status></response>", "text/xml");
        }
    }
}
