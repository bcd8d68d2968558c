/*
 * Encrypts and decrypts strings with Rijndael, deriving the key and IV from a password through
 * PBKDF2 with one static salt. Encrypt turns UTF-8 text into Base64 ciphertext, and Decrypt
 * reverses it. Both share GetAlgorithm and InMemoryCrypt, so equal passwords give equal key and
 * IV, and the same input always yields the same ciphertext.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Lormera.CryptoLibrary
{
    public static class Crypto
    {
        private static readonly byte[] salt = Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");
        private static readonly string defaultEncryptionPassword = "PASSWORD_PLACEHOLDER";

        public static string Encrypt(string textToEncrypt, string encryptionPassword)
        {
            try
            {
                var algorithm = GetAlgorithm(encryptionPassword);
                byte[] encryptedBinaryData;
                using (var transform = algorithm.CreateEncryptor(algorithm.Key, algorithm.IV))
                    encryptedBinaryData = InMemoryCrypt(Encoding.UTF8.GetBytes(textToEncrypt), transform);

                return Convert.ToBase64String(encryptedBinaryData);
            }
            catch (Exception)
            {
                // Any failure is rethrown as ApplicationException without the original exception
                // attached.
                throw new ApplicationException("Unable to encrypt data");
            }
        }

        public static string Decrypt(string encryptedText, string encryptionPassword)
        {
            try
            {
                var algorithm = GetAlgorithm(encryptionPassword);
                byte[] unencryptedData;
                using (var transform = algorithm.CreateDecryptor(algorithm.Key, algorithm.IV))
                    unencryptedData = InMemoryCrypt(Convert.FromBase64String(encryptedText), transform);

                return Encoding.UTF8.GetString(unencryptedData);
            }
            catch (Exception)
            {
                // Bad Base64 or a padding failure from a wrong password ends up here.
                throw new ApplicationException("Unable to decrypt data");
            }
        }

        private static byte[] InMemoryCrypt(byte[] data, ICryptoTransform transform)
        {
            var memory = new MemoryStream();
            // Disposing the CryptoStream flushes the final padded block, so ToArray must run after
            // the using block.
            using (Stream stream = new CryptoStream(memory, transform, CryptoStreamMode.Write))
                stream.Write(data, 0, data.Length);

            return memory.ToArray();
        }

        private static RijndaelManaged GetAlgorithm(string encryptionPassword)
        {
            // Null and empty passwords both map to the default, so either one decrypts data
            // encrypted with the other.
            if (string.IsNullOrEmpty(encryptionPassword))
                encryptionPassword = defaultEncryptionPassword;

            var key = new Rfc2898DeriveBytes(encryptionPassword, salt);

            var algorithm = new RijndaelManaged();

            // With RijndaelManaged defaults this is 256/8 = 32 key bytes and 128/8 = 16 IV bytes.
            int bytesForKey = algorithm.KeySize / 8;
            int bytesForIV = algorithm.BlockSize / 8;

            // Key and IV are consecutive reads from one derived stream, so swapping these two
            // lines changes both values.
            algorithm.Key = key.GetBytes(bytesForKey);
            algorithm.IV = key.GetBytes(bytesForIV);

            return algorithm;
        }
    }
}
