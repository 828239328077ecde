/*
 * Encrypts and decrypts UTF-8 text with AES and carries the cipher text as Base64. CreateAes
 * hashes the key string with SHA-256 into a 32-byte AES-256 key, and hashes the IV string with MD5
 * into 16 bytes, one AES block. Decrypting needs the same key and IV strings that were used to
 * encrypt.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Quavinix
{
    /// <summary>
    /// AES encryption of the texts the DataManager keeps on the device. The key and IV strings are hashed to the AES sizes.
    /// </summary>
    public static class Encryption
    {
        public static string EncryptString(string plainText, string key, string iv)
        {
            using (Aes aes = CreateAes(key, iv))
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
                byte[] cipherBytes = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);
                return Convert.ToBase64String(cipherBytes);
            }
        }

        public static string DecryptString(string cipherText, string key, string iv)
        {
            using (Aes aes = CreateAes(key, iv))
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
            {
                // Text that is not valid Base64 throws FormatException here.
                byte[] cipherBytes = Convert.FromBase64String(cipherText);
                // A wrong key usually makes the padding check in TransformFinalBlock throw a
                // CryptographicException.
                byte[] plainBytes = decryptor.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
                return Encoding.UTF8.GetString(plainBytes);
            }
        }

        static Aes CreateAes(string key, string iv)
        {
            Aes aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
            aes.IV = MD5.HashData(Encoding.UTF8.GetBytes(iv));
            return aes;
        }
    }
}
