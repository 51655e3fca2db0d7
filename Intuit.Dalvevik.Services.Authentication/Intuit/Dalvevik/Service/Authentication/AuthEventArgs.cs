using System;

namespace Intuit.Dalvevik.Service.Authentication
{
    /// <summary>
    /// Authentication event arguments class
    /// </summary>
    public class AuthEventArgs : EventArgs
    {
        #region enum
        /// <summary>
        /// Enum to track what is the target auth state i.e., SignUp Or SignIn
        /// </summary>
        public enum AuthState
        {
            /// <summary>
            /// GetSignUp is value 0, so a new instance targets sign-up until TargetAuthState is
            /// set.
            /// </summary>
            GetSignUp,
            GetSignIn
        }
        #endregion enum

        /// <summary>
        /// Member to track what is the target auth state i.e., SignUp Or SignIn
        /// </summary>
        public AuthState TargetAuthState {get; set;}

        /// <summary>
        /// Member to track, is this event trigger or directed request from managed code
        /// </summary>
        public bool IsRequestForManaged { get; set; }

        /// <summary>
        /// Member to track whether session information should be maintained in Authentication Service object or not
        /// </summary>
        public bool bMaintainSession { get; set; }

        /// <summary>
        /// Member to track the IntPtr variable which holds the reference to caller v_struct.
        /// if we need to use this event across modules, we need to make sure properly they are overidden in Managed wrapper
        /// to map this IntPtr to particular module structure pointer.
        /// </summary>
        public IntPtr CallerStruct { get; set; }

        /// <summary>
        /// Member to hold OpenVault flag
        /// </summary>
        public bool OpenVault { get; set; }

        /// <summary>
        /// Member to hold StorePasswordInVault flag
        /// </summary>
        public bool StorePasswordInVault { get; set; }

        /// <summary>
        /// AuthEventArgs class constructor
        /// </summary>
        public AuthEventArgs()
            : base()
        {
            // Requests are treated as managed by default; any other caller must clear this flag
            // explicitly.
            IsRequestForManaged = true;

            // Keeping the session and storing the password in the vault are both opt-in. OpenVault
            // is also false and CallerStruct is IntPtr.Zero until set.
            bMaintainSession = false;
            StorePasswordInVault = false;
        }
    }
}
