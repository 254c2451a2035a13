/*
 * Decrypts a base64 string back to UTF-8 text. The salt and IV are split off the front of the
 * decoded bytes, and the AES key is derived from the pass phrase and that salt.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace AutoOCRCSCL
{
    /// <summary>
    /// Reads a stored string: base64 of a 32-byte salt, a 16-byte IV and the AES-256-CBC
    /// ciphertext (PKCS7), with the key derived by Rfc2898DeriveBytes(passPhrase, salt, 1000).
    /// </summary>
    public static class StringCipher
    {
        private const int SaltSize = 32;
        private const int IvSize = 16;
        private const int KeySize = 32;
        private const int DerivationIterations = 1000;

        public static string Decrypt(string cipherText, string passPhrase)
        {
            byte[] all = Convert.FromBase64String(cipherText);
            // Take and Skip stop at the array's end instead of throwing; for example, a 40-byte
            // input yields the full 32-byte salt, an 8-byte IV and an empty ciphertext, and the
            // failure comes later when the key or decryptor is built.
            byte[] salt = all.Take(SaltSize).ToArray();
            byte[] iv = all.Skip(SaltSize).Take(IvSize).ToArray();
            byte[] cipher = all.Skip(SaltSize + IvSize).ToArray();

            using (var password = new Rfc2898DeriveBytes(passPhrase, salt, DerivationIterations))
            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                // The first 32 derived bytes form an AES-256 key. A wrong pass phrase or altered
                // data normally makes the PKCS7 padding check throw a CryptographicException
                // during ReadToEnd.
                using (var decryptor = aes.CreateDecryptor(password.GetBytes(KeySize), iv))
                using (var stream = new MemoryStream(cipher))
                using (var cryptoStream = new CryptoStream(stream, decryptor, CryptoStreamMode.Read))
                using (var reader = new StreamReader(cryptoStream, Encoding.UTF8))
                    return reader.ReadToEnd();
            }
        }
    }
}
