namespace QuickenInteropNS
{
    /// <summary>
    /// The user details the engine hands to FireValidateIntuitIDEvent: a NUL-terminated ANSI
    /// user name in a fixed buffer.
    /// </summary>
    public unsafe struct UpdateUserInfoDetails
    {
        public const int UsernameSize = 256;

        public fixed byte Username[UsernameSize];
    }
}
