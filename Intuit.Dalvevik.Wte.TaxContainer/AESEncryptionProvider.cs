/*
 * Encrypts and decrypts whole byte arrays with AES in CBC mode with PKCS7 padding. The algorithm
 * is configured once in the constructor and reused for every call.
 */
namespace Intuit.Dalvevik.Wte.TaxContainer
{
    using System.Security.Cryptography;

    public class AESEncryptionProvider : IEncryptionProvider
    {
        private AesCryptoServiceProvider _aes = null;

        /// <summary>
        /// The IV must be 16 bytes to match the 128-bit block size, or assigning it throws.
        /// </summary>
        public AESEncryptionProvider(byte[] aesIV, byte[] aesKey)
        {
            _aes = new AesCryptoServiceProvider();
            _aes.BlockSize = 128;
            _aes.KeySize = 128;
            _aes.Mode = System.Security.Cryptography.CipherMode.CBC;
            _aes.Padding = PaddingMode.PKCS7;
            _aes.IV = aesIV;
            _aes.Key = aesKey;
        }

        /// <summary>
        /// Each call makes a fresh encryptor from the same key and IV. Output is padded up to the
        /// next multiple of 16 bytes, so 20 bytes become 32 and 16 bytes also become 32.
        /// </summary>
        public byte[] Encrypt(byte[] byteArry)
        {
            Logger.Instance().Info("FileIO.AESEncryptionProvider.Encrypt.Start");
            byte[] encyrptedContent = null;
            using (ICryptoTransform encryptor = _aes.CreateEncryptor())
            {
                Logger.Instance().Info("FileIO.AESEncryptionProvider.Encrypt.TransformingByteArray");
                encyrptedContent = encryptor.TransformFinalBlock(byteArry, 0, byteArry.Length);
            }
            Logger.Instance().Info("FileIO.AESEncryptionProvider.Encrypt.End");
            return encyrptedContent;
        }

        /// <summary>
        /// Expects ciphertext made with the same key and IV. A wrong key or damaged input usually
        /// fails the padding check and throws CryptographicException.
        /// </summary>
        public byte[] Decrypt(byte[] byteArry)
        {
            Logger.Instance().Info("FileIO.AESEncryptionProvider.Decrypt.Start");
            byte[] decyrptedContent = null;
            using (ICryptoTransform decryptor = _aes.CreateDecryptor())
            {
                Logger.Instance().Info("FileIO.AESEncryptionProvider.Decrypt.TransformingByteArray");
                decyrptedContent = decryptor.TransformFinalBlock(byteArry, 0, byteArry.Length);
            }
            Logger.Instance().Info("FileIO.AESEncryptionProvider.Decrypt.End");
            return decyrptedContent;
        }
    }
}
