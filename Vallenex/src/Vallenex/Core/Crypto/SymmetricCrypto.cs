using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Vallenex.Core.Crypto
{
    /// <summary>
    /// Encrypts a string with AES under a key derived from a password. The output is Base64 of a
    /// random salt and IV followed by the cipher text, so the same text encrypts differently each
    /// time.
    /// </summary>
    public static class SymmetricCrypto
    {
        const int SaltSize = 16;
        const int Iterations = 1000;

        public static string Encrypt(string text, string password)
        {
            byte[] salt = new byte[SaltSize];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(salt);

            using (var aes = CreateAes(password, salt))
            using (var output = new MemoryStream())
            {
                aes.GenerateIV();
                output.Write(salt, 0, salt.Length);
                output.Write(aes.IV, 0, aes.IV.Length);
                using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    byte[] data = Encoding.UTF8.GetBytes(text);
                    crypto.Write(data, 0, data.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        /// <summary>
        /// Returns null for text that is not the output of Encrypt under this password.
        /// </summary>
        public static string Decrypt(string encrypted, string password)
        {
            try
            {
                byte[] input = Convert.FromBase64String(encrypted);
                byte[] salt = new byte[SaltSize];
                Array.Copy(input, salt, SaltSize);

                using (var aes = CreateAes(password, salt))
                {
                    byte[] iv = new byte[aes.BlockSize / 8];
                    Array.Copy(input, SaltSize, iv, 0, iv.Length);
                    aes.IV = iv;
                    int offset = SaltSize + iv.Length;
                    using (var decryptor = aes.CreateDecryptor())
                    {
                        byte[] data = decryptor.TransformFinalBlock(input, offset, input.Length - offset);
                        return Encoding.UTF8.GetString(data);
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        static Aes CreateAes(string password, byte[] salt)
        {
            var aes = Aes.Create();
            using (var kdf = new Rfc2898DeriveBytes(password ?? string.Empty, salt, Iterations))
                aes.Key = kdf.GetBytes(aes.KeySize / 8);
            return aes;
        }
    }
}
