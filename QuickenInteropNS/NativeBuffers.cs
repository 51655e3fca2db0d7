namespace QuickenInteropNS
{
    /// <summary>
    /// Helpers for the native buffers the Fire methods read and write.
    /// </summary>
    internal static unsafe class NativeBuffers
    {
        /// <summary>
        /// Copies the NUL-terminated ANSI string at src into dst, which holds size bytes, the
        /// terminator included. Returns 0 on success. If the string does not fit, or src is null,
        /// dst gets "" and a non-zero code is returned; with no room at all nothing is written.
        /// </summary>
        internal static int strcpy_s(byte* dst, int size, byte* src)
        {
            if (dst == null || size <= 0)
            {
                return 22;
            }
            if (src == null)
            {
                dst[0] = 0;
                return 22;
            }
            for (int i = 0; i < size; i++)
            {
                dst[i] = src[i];
                if (src[i] == 0)
                {
                    return 0;
                }
            }
            dst[0] = 0;
            return 34;
        }

        /// <summary>
        /// True when there are no details or the user name is empty.
        /// </summary>
        internal static bool IsEmpty(UpdateUserInfoDetails* details)
        {
            return details == null || details->Username[0] == 0;
        }

        /// <summary>
        /// The NUL-terminated ANSI user name inside the details.
        /// </summary>
        internal static byte* GetUsername(UpdateUserInfoDetails* details)
        {
            return details->Username;
        }
    }
}
