/*
 * Contract for turning byte arrays into encrypted form and back.
 */
namespace Intuit.Dalvevik.Wte.TaxContainer
{
    public interface IEncryptionProvider
    {
        byte[] Encrypt(byte[] byteArry);

        byte[] Decrypt(byte[] byteArry);
    }
}
