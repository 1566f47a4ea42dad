/*
 * Encrypts a string to Base64 and decrypts it back with Rijndael in CBC mode. The 256-bit key is
 * derived from the given password with PBKDF2 over a fixed salt, and the IV is fixed in the class.
 * Encrypt pads with zero bytes, while Decrypt reads without padding and then trims trailing NUL
 * characters, so text from Encrypt comes back intact when the same password is passed.
 */
using System;
using System.Security.Cryptography;
using System.IO;

using System.Text;

namespace Brimerel.Adapt.Util
{
    public class Cryptor
    {
        private static readonly string SaltKey = "<salt-placeholder>";
        /// <summary>
        /// Its ASCII bytes are used directly as the IV, so they must match the block size: 16 bytes
        /// with the default 128-bit Rijndael block.
        /// </summary>
        private static readonly string VIKey = "<iv-placeholder>";

        public static string Encrypt(string plainText, string passwordHash)
        {           
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            // PBKDF2 uses the library's default iteration count, and 256 / 8 asks for 32 bytes, a
            // 256-bit key.
            var keyBytes = new Rfc2898DeriveBytes(passwordHash, Encoding.ASCII.GetBytes(SaltKey)).GetBytes(256 / 8);
            // Zero padding fills the last block: 20 UTF-8 bytes become 32 bytes of ciphertext,
            // which is 44 Base64 characters.
            var symmetricKey = new RijndaelManaged() { Mode = CipherMode.CBC, Padding = PaddingMode.Zeros };
            var encryptor = symmetricKey.CreateEncryptor(keyBytes, Encoding.ASCII.GetBytes(VIKey));

            byte[] cipherTextBytes;

            using (var memoryStream = new MemoryStream())
            {
                using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                {
                    cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                    cryptoStream.FlushFinalBlock();
                    // This must come after FlushFinalBlock, which writes the padded final block;
                    // read earlier, the last block would be missing.
                    cipherTextBytes = memoryStream.ToArray();
                    cryptoStream.Close();
                }
                memoryStream.Close();
            }
            return Convert.ToBase64String(cipherTextBytes);
        }

        public static string Decrypt(string encryptedText, string passwordHash)
        {
            var cipherTextBytes = Convert.FromBase64String(encryptedText);
            var keyBytes = new Rfc2898DeriveBytes(passwordHash, Encoding.ASCII.GetBytes(SaltKey)).GetBytes(256 / 8);
            var symmetricKey = new RijndaelManaged() { Mode = CipherMode.CBC, Padding = PaddingMode.None };
            var decryptor = symmetricKey.CreateDecryptor(keyBytes, Encoding.ASCII.GetBytes(VIKey));
            var memoryStream = new MemoryStream(cipherTextBytes);
            var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);
            // With no padding, the plaintext is exactly as long as the ciphertext, so a buffer of
            // that size holds it.
            var plainTextBytes = new byte[cipherTextBytes.Length];

            var decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
            memoryStream.Close();
            cryptoStream.Close();
            return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount).TrimEnd("\0".ToCharArray());
        }
    }
}
