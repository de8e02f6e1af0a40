using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ralnoTia.Common
{
    /// <summary>
    /// Decrypts the values the program ships encrypted (the mysql connection string) and hashes
    /// passwords. An encrypted value is Base64 of IV(16) | AES-256-CBC ciphertext | the first 16
    /// bytes of its HMAC-SHA256; anything else is refused with an exception.
    /// </summary>
    public static class Encrypt
    {
        private static readonly byte[] Key = Convert.FromBase64String("pRsbNu2oQT4qKmrm2VFuVJVtRQ+1kIfa1z4oo9SF4Ss=");

        public static string StringDecrypt(string text)
        {
            byte[] data = Convert.FromBase64String(text);
            using (var mac = new HMACSHA256(Key))
            {
                if (data.Length < 48 || !mac.ComputeHash(data, 0, data.Length - 16).Take(16).SequenceEqual(data.Skip(data.Length - 16)))
                {
                    throw new CryptographicException("Not an encrypted value");
                }
            }
            using (var aes = Aes.Create())
            {
                aes.Key = Key;
                aes.IV = data.Take(16).ToArray();
                using (var decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 16, data.Length - 32));
                }
            }
        }

        /// <summary>
        /// A random salt, 24 Base64 characters (the salt columns are varchar(45)).
        /// </summary>
        public static string CreateSalt()
        {
            byte[] salt = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(salt);
            }
            return Convert.ToBase64String(salt);
        }

        /// <summary>
        /// SHA-256 of password and salt as lower-case hex; a null password hashes the salt alone.
        /// </summary>
        public static string EncryptPwd(string pwd, string salt)
        {
            using (var sha = SHA256.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(pwd + salt))).Replace("-", "").ToLower();
            }
        }
    }
}
