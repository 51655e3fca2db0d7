using System;
using System.Collections.Specialized;

namespace Intuit.Spc.Authorization.Internal
{
    internal class HttpUtilities
    {
        /// <summary>
        /// A leading '?' is trimmed from names. Pairs without '=' are skipped, and the value is
        /// everything after the first '=', so "a=b=c" gives "b=c". Repeated names are added
        /// as multiple values, and a null query throws.
        /// </summary>
        public static NameValueCollection ParseQueryString(String query)
        {
            NameValueCollection equalsSignSeperatedPairs = new NameValueCollection();

            foreach (String nameValuePair in query.Split('&'))
            {
                String[] parts = nameValuePair.Split(new[] { '=' }, 2);
                if (parts.Length >= 2)
                {
                    String name = parts[0].Trim(new[] { '?', ' ' });

                    String value = parts[1].Trim();
                    // Only the value is unescaped; '+' is left as is and is not turned into a
                    // space.
                    value = Uri.UnescapeDataString(value);

                    equalsSignSeperatedPairs.Add(name, value);
                }
            }

            return equalsSignSeperatedPairs;
        }
    }
}
