/*
 * Encrypts a string to bytes and back with DES, using a key and IV held in static fields. Text is
 * encoded as UTF-8 before encryption and decoded as UTF-8 after, so Decrypt(Encrypt(s)) returns s
 * for any non-empty s. One provider instance is shared, and each call builds its own transform
 * from it.
 */
using System.Text;
using System.Security.Cryptography;
using System.Security;

namespace Utility
{
    public class Encryption
    {
        private static DESCryptoServiceProvider des = new DESCryptoServiceProvider();
        /// <summary>
        /// Both strings are converted with ASCII encoding, and DES needs an 8-byte key and IV, so
        /// each string must encode to exactly 8 bytes.
        /// </summary>
        private static string strKey = "<KEY-8B>";
        private static string strIV = "<IV--8B>";

        public static byte[] Encrypt(string text)
        {
            // Null and empty text both give null, so an empty string does not round-trip.
            if (string.IsNullOrEmpty(text))
                return null;
            ICryptoTransform e = des.CreateEncryptor(Encoding.ASCII.GetBytes(strKey), Encoding.ASCII.GetBytes(strIV));
            byte[] input = Encoding.UTF8.GetBytes(text);
            byte[] encryptText = e.TransformFinalBlock(input, 0, input.Length);
            return encryptText;
        }

        public static string Decrypt(byte[] input)
        {
            if (input == null)
                return null;
            ICryptoTransform d = des.CreateDecryptor(Encoding.ASCII.GetBytes(strKey), Encoding.ASCII.GetBytes(strIV));
            // Input that was not produced with the same key and IV, or is not a whole number of
            // 8-byte blocks, typically makes TransformFinalBlock throw a CryptographicException.
            byte[] decryptText = d.TransformFinalBlock(input, 0, input.Length);
            return Encoding.UTF8.GetString(decryptText);
        }
    }
}
