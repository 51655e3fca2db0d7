/*
 * Attribute that attaches a fixed string to an enum member, read by StringEnum for both conversion
 * directions.
 */
namespace Intuit.Dalvevik.Wte.TaxContainer
{
    using System;

    public class StringValueAttribute : System.Attribute
    {
        private string _value;

        public StringValueAttribute(string value)
        {
            _value = value;
        }

        public string Value
        {
            get { return _value; }
        }
    }
}
