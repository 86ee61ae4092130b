using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DataDownloader.Helpers
{
    /// <summary>
    ///     encrypts the stored account with AES; the key is derived from a key string with a random
    ///     salt, and salt, IV and cipher text are kept together in Base64
    /// </summary>
    class EncryptionHelper
    {
        private const int SaltSize = 16;
        private const int Iterations = 10000;

        /// <summary>
        ///     Base64 of salt, IV and cipher text; always longer than 30 characters, even for ""
        ///     (null is encrypted as "")
        /// </summary>
        public string Encrypt(string text, string key)
        {
            byte[] salt = new byte[SaltSize];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }

            using (Aes aes = CreateAes(key, salt))
            using (MemoryStream output = new MemoryStream())
            {
                aes.GenerateIV();
                output.Write(salt, 0, salt.Length);
                output.Write(aes.IV, 0, aes.IV.Length);
                using (CryptoStream crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    byte[] data = Encoding.UTF8.GetBytes(text ?? "");
                    crypto.Write(data, 0, data.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        /// <summary>
        ///     the text that Encrypt was given with the same key
        /// </summary>
        public string Decrypt(string text, string key)
        {
            byte[] data = Convert.FromBase64String(text);
            byte[] salt = new byte[SaltSize];
            Array.Copy(data, salt, SaltSize);

            using (Aes aes = CreateAes(key, salt))
            {
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, SaltSize, iv, 0, iv.Length);
                aes.IV = iv;
                int start = SaltSize + iv.Length;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, start, data.Length - start));
                }
            }
        }

        private static Aes CreateAes(string key, byte[] salt)
        {
            Aes aes = Aes.Create();
            using (Rfc2898DeriveBytes derived = new Rfc2898DeriveBytes(key, salt, Iterations))
            {
                aes.Key = derived.GetBytes(32);
            }
            return aes;
        }
    }
}
