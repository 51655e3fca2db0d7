/*
 * Extension methods that move text between String and SecureString. Copying out goes through an
 * unmanaged Unicode buffer that is zeroed and freed in finally, even when the copy throws. Copying
 * in appends characters one by one and returns a SecureString that the caller owns and can
 * dispose.
 */
using System;
using System.Security;
using System.Runtime.InteropServices;

namespace Intuit.Spc.Authorization
{
    public static class SecureStringUtility
    {
        internal static String ConvertToUnsecureString(this SecureString secureText)
        {
            if (secureText == null)
            {
                throw new ArgumentNullException("secureText");
            }

            IntPtr pointerToUnencryptedString = IntPtr.Zero;
            try
            {
                pointerToUnencryptedString = Marshal.SecureStringToGlobalAllocUnicode(secureText);
                return Marshal.PtrToStringUni(pointerToUnencryptedString);
            }
            finally
            {
                // Clears the unmanaged copy before freeing it; the managed String already returned
                // is an ordinary string and is not cleared.
                Marshal.ZeroFreeGlobalAllocUnicode(pointerToUnencryptedString);
            }
        }

        public static SecureString ConvertToSecureString(this String text)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }

            // An empty input gives an empty SecureString. The result is not made read-only, so
            // callers can still append to it.
            SecureString secureText = new SecureString();

            foreach (char c in text)
            {
                secureText.AppendChar(c);
            }

            return secureText;
        }
    }
}
