/*
 * Fixed strings named as the manifest's AES initialization vector and key.
 */
namespace Intuit.Dalvevik.Wte.TaxContainer
{
    public class AESEncryptionConstants
    {
        public const string Manifest_IV = "MANIFEST_IV_0000";
        public const string Manifest_Key = "MANIFEST_KEY_000";
    }
}
