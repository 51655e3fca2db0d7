using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Intuit.Dalvevik.Quicken.Interface.Helpers
{
    public static class PasswordHelper
    {
        /// <summary>Copies a secure string into a plain string; null gives null.</summary>
        public static string MarshallPasswordString(this SecureString password)
        {
            if (password == null)
            {
                return null;
            }
            IntPtr buffer = Marshal.SecureStringToBSTR(password);
            try
            {
                return Marshal.PtrToStringBSTR(buffer);
            }
            finally
            {
                Marshal.ZeroFreeBSTR(buffer);
            }
        }
    }
}
