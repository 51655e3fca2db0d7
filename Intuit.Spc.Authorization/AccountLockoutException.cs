/*
 * Builds a lockout exception from a server authorization error. It reads the lockout length in
 * seconds from ServerErrorReasonDetail and turns it into a user message such as "2 hours and 5
 * minutes". It then copies the server error fields onto a new exception that wraps the original as
 * its inner exception, and keeps the parsed length in AccountLockoutDuration.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Intuit.Spc.Authorization
{
    [Serializable]
    public class AccountLockoutException : AuthorizationException
    {
        #region internal methods

        internal static AccountLockoutException CreateAccountLockoutException(AuthorizationException innerException)
        {
            // Stays MinValue when the detail is null or whitespace. Its hours and minutes are then
            // negative, so no duration text is built and the message falls back to "1 minute"
            // below, while AccountLockoutDuration still reports MinValue.
            TimeSpan lockoutDuration = TimeSpan.MinValue;
            if (!String.IsNullOrWhiteSpace(innerException.ServerErrorReasonDetail))
            {
                // Note: If the value from the server is not a Int64 representing seconds,
                //       then we instead assume 24 hours

                long lookoutDurationSecondsValueFromServer;
                if (Int64.TryParse(innerException.ServerErrorReasonDetail, out lookoutDurationSecondsValueFromServer))
                {
                    // Seconds outside TimeSpan's range make FromSeconds throw OverflowException,
                    // which leaves this method.
                    lockoutDuration = TimeSpan.FromSeconds(lookoutDurationSecondsValueFromServer);
                }
                else
                {
                    lockoutDuration = TimeSpan.FromHours(24);
                }
            }

            // The cast truncates toward zero. For example, 5400 seconds is 1.5 hours, giving 1,
            // and Minutes gives the remaining 30, so the text becomes "1 hour and 30 minutes".
            long lockoutHours = (long)lockoutDuration.TotalHours;

            String lockoutDurationUserMessageText = "";
            if (lockoutHours > 1)
            {
                lockoutDurationUserMessageText = lockoutHours + " hours";
            }
            else if (lockoutHours == 1)
            {
                lockoutDurationUserMessageText = "1 hour";
            }

            if (lockoutHours >= 1 && lockoutDuration.Minutes > 0)
            {
                lockoutDurationUserMessageText += " and ";
            }

            if (lockoutDuration.Minutes > 1)
            {
                lockoutDurationUserMessageText = lockoutDurationUserMessageText + lockoutDuration.Minutes + " minutes";
            }
            else if (lockoutDuration.Minutes == 1)
            {
                lockoutDurationUserMessageText += "1 minute";
            }

            // Reached when both hours and minutes are zero or negative, for example a 45-second
            // lockout, so the message never shows an empty duration.
            if (lockoutDurationUserMessageText == "")
            {
                lockoutDurationUserMessageText = "1 minute";
            }

            return new AccountLockoutException(String.Format("This account has been temporarily locked out. Please try again in {0}.", lockoutDurationUserMessageText), innerException)
            {
                AccountLockoutDuration = lockoutDuration,
                HttpStatusCode = innerException.HttpStatusCode,
                ServerError = innerException.ServerError,
                ServerErrorDescription = innerException.ServerErrorDescription,
                ServerErrorUri = innerException.ServerErrorUri,
                ServerErrorReason = innerException.ServerErrorReason,
                ServerErrorReasonDetail = innerException.ServerErrorReasonDetail
            };
        }

        #endregion

        #region Constructors

        public AccountLockoutException()
        {
        }

        public AccountLockoutException(String message) 
            : base(message)
        {
        }

        public AccountLockoutException(String message, Exception innerException) 
            : base(message, innerException)
        {
        }

        #endregion

        /// <summary>
        /// Adds nothing beyond what the base class writes.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        /// <summary>
        /// Set only by the factory; the public constructors leave it at default(TimeSpan), which is
        /// zero.
        /// </summary>
        public TimeSpan AccountLockoutDuration
        {
            get;
            private set;
        }
    }
}
