using System.Collections.Generic;
using Newtonsoft.Json;

namespace Intuit.Dalvevik.Services.Authentication
{
    /// <summary>
    /// The partner sign-on request: the partner connection and the user's details as name/value
    /// attributes.
    /// </summary>
    internal class LifeYieldSSORequest
    {
        public string ConnectionId { get; set; }

        public Attributes Attributes { get; set; }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }
    }

    internal class Attributes
    {
        public List<NameValuePair> Attribute { get; set; }
    }

    internal class NameValuePair
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// The partner sign-on answer: the URL that opens the partner page signed on.
    /// </summary>
    internal class LifeYieldSSOResponse
    {
        public string URL { get; set; }
    }
}
