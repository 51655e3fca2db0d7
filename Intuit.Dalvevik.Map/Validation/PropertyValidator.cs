using System;
using System.Collections.Generic;
using System.Linq;

namespace Intuit.Dalvevik.Map.Validation
{
    /// <summary>
    /// The validation state of one property of a view model.
    /// </summary>
    public interface IPropertyValidator
    {
        string PropertyName { get; }

        bool IsValid { get; }

        string GetValidationError();
    }

    /// <summary>
    /// Validates one property of owner by running each validator on it: a validator returns an
    /// empty string when the value passes, else its message.
    /// </summary>
    public class PropertyValidator<T> : IPropertyValidator
    {
        private readonly T owner;
        private readonly List<Func<T, string>> validators;

        public PropertyValidator(T owner, string propertyName, List<Func<T, string>> validators, string displayName)
        {
            this.owner = owner;
            this.PropertyName = propertyName;
            this.validators = validators;
            this.DisplayName = displayName;
        }

        public string PropertyName { get; private set; }

        public string DisplayName { get; private set; }

        public bool IsValid
        {
            get { return string.IsNullOrEmpty(this.GetValidationError()); }
        }

        public string GetValidationError()
        {
            return string.Join(Environment.NewLine, this.validators.Select(v => v(this.owner)).Where(m => !string.IsNullOrEmpty(m)));
        }
    }
}
