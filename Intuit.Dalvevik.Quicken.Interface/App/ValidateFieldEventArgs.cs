using System;

namespace Intuit.Dalvevik.Quicken.Interface.App
{
    /// <summary>
    /// A value to check as the given field; the handler sets bStatus, bValid, ValidatedString and
    /// ErrorMsg.
    /// </summary>
    public class ValidateFieldEventArgs : EventArgs
    {
        public eValidateField FieldToCheck { get; set; }

        public string StrToCheck { get; set; }

        public string ValidatedString { get; set; }

        public string ErrorMsg { get; set; }

        public bool bStatus { get; set; }

        public bool bValid { get; set; }
    }
}
