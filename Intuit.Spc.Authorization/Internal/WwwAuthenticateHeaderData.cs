/*
 * Holds the challenges parsed from a WWW-Authenticate header, kept in a Collection in the order
 * they are added.
 */
using System.Collections.ObjectModel;

namespace Intuit.Spc.Authorization.Internal
{
    internal class WwwAuthenticateHeaderData
    {
        public WwwAuthenticateHeaderData()
        {
            Challenges = new Collection<WwwAuthenticateChallenge>();
        }

        public Collection<WwwAuthenticateChallenge> Challenges
        {
            get;
            private set;
        }
    }
}
