/*
 * Supplies display strings for the OS edition, the current user, and the computer vendor and
 * model, read lazily through WMI, UserPrincipal and Environment. Each property stores its first
 * result in a field, fallback text included, and later reads return that field without querying
 * again. Exceptions are logged to the trace source and replaced by "Unknown", which is stored too.
 * One shared instance is created by the static field initializer and reached through Instance.
 */
using Intuit.Spc.Authorization.Internal.Tracing;
using System;
using System.DirectoryServices.AccountManagement;
using System.Management;
using System.Net;

namespace Intuit.Spc.Authorization.Internal
{
    internal class EnvironmentInfo
    {
        /// <summary>
        /// Null means not yet computed. Each getter leaves a non-null string here on every path, so
        /// a later read returns the stored text.
        /// </summary>
        private String mWindowsDisplayName;
        private String mUserDisplayname;
        private String mComputerVendor;
        private String mComputerModelName;

        private EnvironmentInfo()
        {
        }

        public static EnvironmentInfo Instance
        {
            get { return sEnvironmentInfo; }
        }

        public String WindowsDisplayName
        {
            get
            {
                if (mWindowsDisplayName != null)
                {
                    return mWindowsDisplayName;
                }

                try
                {
                    if (WmiUtilities.DoesWmiClassExist("Win32_OperatingSystem"))
                    {
                        // If the query returns null, Trim throws and the catch below turns that
                        // into "Unknown".
                        mWindowsDisplayName = WmiUtilities.QueryWmiText("Win32_OperatingSystem", "Caption").Trim();
                    }

                    // Covers both a missing WMI class, which leaves the field null, and an empty
                    // caption.
                    if (String.IsNullOrEmpty(mWindowsDisplayName))
                    {
                        mWindowsDisplayName = "(Unknown OS Edition)";
                    }
                }
                catch (Exception ex)
                {
                    CustomTraceSource.Instance.Error(ex);
                    mWindowsDisplayName = "Unknown";
                }

                return mWindowsDisplayName;
            }
        }

        public String UserDisplayName
        {
            get
            {
                if (mUserDisplayname != null)
                {
                    return mUserDisplayname;
                }

                try
                {
                    // Tried first. An empty display name falls back to the logon name from
                    // Environment.UserName, then to a fixed placeholder, while an exception from
                    // this lookup skips both fallbacks and yields "Unknown".
                    mUserDisplayname = UserPrincipal.Current.DisplayName;

                    if(String.IsNullOrEmpty(mUserDisplayname))
                    {
                        mUserDisplayname = Environment.UserName;
                    }

                    if (String.IsNullOrEmpty(mUserDisplayname))
                    {
                        mUserDisplayname = "(Unknown User Name)";
                    }
                }
                catch (Exception ex)
                {
                    CustomTraceSource.Instance.Error(ex);
                    mUserDisplayname = "Unknown";
                }

                return mUserDisplayname;
            }
        }

        public String ComputerVendor
        {
            get
            {
                if (mComputerVendor != null)
                {
                    return mComputerVendor;
                }

                try
                {
                    if (WmiUtilities.DoesWmiClassExist("Win32_ComputerSystemProduct"))
                    {
                        // Unlike the OS caption, the vendor text is stored untrimmed.
                        mComputerVendor = WmiUtilities.QueryWmiText("Win32_ComputerSystemProduct", "Vendor");
                    }

                    if (String.IsNullOrEmpty(mComputerVendor))
                    {
                        mComputerVendor = "(Unknown Computer Vendor)";
                    }
                }
                catch (Exception ex)
                {
                    CustomTraceSource.Instance.Error(ex);
                    mComputerVendor = "Unknown";
                }

                return mComputerVendor;
            }
        }

        public String ComputerModelName
        {
            get
            {
                if (mComputerModelName != null)
                {
                    return mComputerModelName;
                }

                try
                {
                    if (WmiUtilities.DoesWmiClassExist("Win32_ComputerSystemProduct"))
                    {
                        // Queries the same WMI class as ComputerVendor but caches in a separate
                        // field, so each property runs its own query.
                        mComputerModelName = WmiUtilities.QueryWmiText("Win32_ComputerSystemProduct", "Name");
                    }

                    if (String.IsNullOrEmpty(mComputerModelName))
                    {
                        mComputerModelName = "(Unknown Computer Model Name)";
                    }
                }
                catch (Exception ex)
                {
                    CustomTraceSource.Instance.Error(ex);
                    mComputerModelName = "Unknown";
                }

                return mComputerModelName;
            }
        }

        /// <summary>
        /// Initialized with the type, so the private constructor runs once and every caller shares
        /// these cached fields.
        /// </summary>
        private static readonly EnvironmentInfo sEnvironmentInfo = new EnvironmentInfo();
   }
}
