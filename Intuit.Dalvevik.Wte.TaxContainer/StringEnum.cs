/*
 * Maps enum members to and from the text in their StringValue attributes. This is how manifest
 * entity and relationship types are written to and read from XML.
 */
namespace Intuit.Dalvevik.Wte.TaxContainer
{
    using System;
    using System.Collections;
    using System.Reflection;

    public class StringEnum
    {
        /// <summary>
        /// Static cache shared across all enum types, keyed by boxed enum value and holding the
        /// attribute found for it.
        /// </summary>
        private static Hashtable _stringValues = new Hashtable();

        /// <summary>
        /// Returns null when the member has no StringValue attribute, and such results are not
        /// cached. A value that is not a defined member makes GetField return null and throws.
        /// </summary>
        public static string GetStringValue(Enum value)
        {
            string output = null;
            Type type = value.GetType();

            //Check first in our cached results...
            if (_stringValues.ContainsKey(value))
                output = (_stringValues[value] as StringValueAttribute).Value;
            else
            {
                //Look for our 'StringValueAttribute' 
                //in the field's custom attributes
                FieldInfo fi = type.GetField(value.ToString());
                StringValueAttribute[] attrs =
                   fi.GetCustomAttributes(typeof(StringValueAttribute),
                                           false) as StringValueAttribute[];
                if (attrs.Length > 0)
                {
                    _stringValues.Add(value, attrs[0]);
                    output = attrs[0].Value;
                }
            }

            return output;
        }

        #region Parse
        public static object Parse(Type type, string stringValue)
        {
            return Parse(type, stringValue, false);
        }

        /// <summary>
        /// Scans the type's public fields in order and returns the first member whose attribute
        /// text equals stringValue, boxed as the enum. Returns null when nothing matches, so
        /// callers casting the result to the enum throw on unknown text.
        /// </summary>
        public static object Parse(Type type, string stringValue, bool ignoreCase)
        {
            object output = null;
            string enumStringValue = null;

            //Look for our string value associated with fields in this enum
            foreach (FieldInfo fi in type.GetFields())
            {

                StringValueAttribute[] attrs = fi.GetCustomAttributes(
                        typeof(StringValueAttribute), false) as StringValueAttribute[];
                if (attrs.Length > 0)
                    enumStringValue = attrs[0].Value;

                //Check for equality then select actual enum value.
                if (string.Compare(enumStringValue, stringValue, ignoreCase)==0 )
                {
                    output = Enum.Parse(type, fi.Name);
                    break;
                }
            }

            return output;
        }
        #endregion
    }
}
