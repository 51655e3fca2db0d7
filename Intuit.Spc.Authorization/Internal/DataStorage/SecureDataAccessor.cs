namespace Intuit.Spc.Authorization.Internal.DataStorage
{
    /// <summary>
    /// Hands a client's stored data to the transactions that work on it.
    /// </summary>
    internal class SecureDataAccessor
    {
        public SecureDataAccessor(SecureData secureData)
        {
            SecureData = secureData;
        }

        public SecureData SecureData { get; private set; }
    }
}
