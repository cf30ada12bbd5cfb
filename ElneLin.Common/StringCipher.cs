/*
 * Encrypts and decrypts strings with a passphrase: Encrypt turns UTF-8 text into Base64
 * ciphertext, and Decrypt reverses it. Both derive the same key from the passphrase with
 * Rfc2898DeriveBytes and use the same salt and initialization vector fields, so text only
 * round-trips when the passphrase and these fields are the same on both sides.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ElneLin.Common
{
    //This class encrypts and decrypts the password with a passphrase.
    public static class StringCipher
    {
        // This constant is used to determine the keysize of the encryption algorithm in bits.
        // We divide this by 8 within the code below to get the equivalent number of bytes.
        private const int Keysize = 256;

        public static string Encrypt(string plainText, string passPhrase)
        {
            byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
            Rfc2898DeriveBytes password = null;

            try
            {
                // The derived key depends only on the passphrase and the shared salt, so the same
                // passphrase always gives the same key.
                password = new Rfc2898DeriveBytes(passPhrase, InitSaltBytes);

                // Keysize / 8 is 256 / 8 = 32 key bytes.
                byte[] keyBytes = password.GetBytes(Keysize / 8);
                using (RijndaelManaged symmetricKey = new RijndaelManaged())
                {
                    symmetricKey.Mode = CipherMode.CBC;
                    // The initialization vector's length has to match the cipher's block size, or
                    // CreateEncryptor fails.
                    using (ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, InitVectorBytes))
                    {
                        using (MemoryStream memoryStream = new MemoryStream())
                        {
                            using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                            {
                                cryptoStream.Write(plainBytes, 0, plainBytes.Length);
                                // The final padded block has to be written before the buffer is
                                // read; without this step ToArray would miss the end of the
                                // ciphertext.
                                cryptoStream.FlushFinalBlock();

                                return Convert.ToBase64String(memoryStream.ToArray());
                            }
                        }
                    }
                }
            }
            finally
            {
                // The null check covers a derivation constructor that throws before the
                // assignment.
                password?.Dispose();
            }

        }

        public static string Decrypt(string cipherText, string passPhrase)
        {
            // Input that is not valid Base64 throws here, before any key is derived.
            byte[] encryptedBytes = Convert.FromBase64String(cipherText);
            Rfc2898DeriveBytes password = null;

            try
            {
                password = new Rfc2898DeriveBytes(passPhrase, InitSaltBytes);

                byte[] keyBytes = password.GetBytes(Keysize / 8);
                using (RijndaelManaged symmetricKey = new RijndaelManaged())
                {
                    symmetricKey.Mode = CipherMode.CBC;
                    using (ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, InitVectorBytes))
                    {
                        using (MemoryStream memoryStream = new MemoryStream(encryptedBytes))
                        {
                            using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                            using (MemoryStream plainStream = new MemoryStream())
                            {
                                // Reading through the CryptoStream removes the padding, so
                                // plainStream holds only the original UTF-8 bytes.
                                cryptoStream.CopyTo(plainStream);

                                return Encoding.UTF8.GetString(plainStream.ToArray());
                            }
                        }
                    }
                }

            }
            finally
            {
                password?.Dispose();
            }

        }

        /// <summary>
        /// These fields must stay the same for text encrypted earlier to keep decrypting.
        /// </summary>
        private static readonly byte[] InitVectorBytes = Encoding.ASCII.GetBytes("h8F9rGHl5kF9dl2f");
        private static readonly byte[] InitSaltBytes = Encoding.ASCII.GetBytes("u8RfgT6f2P8sJfna");

    }
}
