using System;
using System.Security.Cryptography;
using System.Text;

namespace velralix
{
    /// <summary>
    /// The save file's own encoding: AES-CBC of the UTF-8 text, keyed from the passphrase and salt
    /// (PBKDF2 with the given hash and iterations), written as base64.
    /// </summary>
    public static class RijndaelSimple
    {
        public static string Encrypt(string text, string passPhrase, string salt, string hashAlgorithm, int iterations, string initVector, int keySize)
        {
            return Convert.ToBase64String(_Transform(true, Encoding.UTF8.GetBytes(text), passPhrase, salt, hashAlgorithm, iterations, initVector, keySize));
        }

        /// Throws on text that Encrypt did not make with the same parameters.
        public static string Decrypt(string text, string passPhrase, string salt, string hashAlgorithm, int iterations, string initVector, int keySize)
        {
            return Encoding.UTF8.GetString(_Transform(false, Convert.FromBase64String(text), passPhrase, salt, hashAlgorithm, iterations, initVector, keySize));
        }

        private static byte[] _Transform(bool encrypt, byte[] data, string passPhrase, string salt, string hashAlgorithm, int iterations, string initVector, int keySize)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Rfc2898DeriveBytes.Pbkdf2(passPhrase, Encoding.UTF8.GetBytes(salt), iterations, new HashAlgorithmName(hashAlgorithm), keySize / 8);
                // The vector's characters are fitted to the 16-byte block, cut or padded with zeros.
                byte[] iv = Encoding.UTF8.GetBytes(initVector);
                Array.Resize(ref iv, aes.BlockSize / 8);
                return encrypt ? aes.EncryptCbc(data, iv) : aes.DecryptCbc(data, iv);
            }
        }
    }
}
