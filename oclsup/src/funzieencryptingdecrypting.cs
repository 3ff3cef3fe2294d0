/*
 * Compresses and encrypts bytes or text under a passphrase, and reverses the process. Encrypt
 * gzips the input and encrypts it with 256-bit-block Rijndael in CBC mode, using a key derived
 * from the passphrase and a random salt. It returns the salt, the IV and the ciphertext joined in
 * that order, and Decrypt splits that layout apart, derives the same key and decompresses. The
 * string overloads add UTF-8 and Base64 on top, and the extension methods call them with the same
 * passphrase literal as the default. Any exception inside the byte overloads is written to the
 * console and turns into a null result.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Linq;
using System;

namespace ocl_sup
{
    public class StringEncryptionCompression
    {
        /// <summary>
        /// Sets the key length, the Rijndael block size and the salt and IV slice widths: 256 / 8 =
        /// 32 bytes each, so the header in front of the ciphertext is 64 bytes.
        /// </summary>
        private const int Keysize = 256;
        /// <summary>
        /// PBKDF2 iteration count; changing it changes the derived key, so data written earlier no
        /// longer decrypts.
        /// </summary>
        private const int DerivationIterations = 1000;
        private const string DefaultPassword = "fk";

        public static string Encrypt(string plainText, string passPhrase = DefaultPassword)
        {
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            byte[] cipher = Encrypt(plainTextBytes, passPhrase);

            return Convert.ToBase64String(cipher);
        }

        public static byte[] Encrypt(byte[] plainTextBytes, string passPhrase = DefaultPassword)
        {
            try
            {
                byte[] saltStringBytes = Generate256BitsOfRandomEntropy();
                // With a 256-bit block size the IV must be 32 bytes, the same size as the salt, so
                // one generator serves both.
                byte[] ivStringBytes = Generate256BitsOfRandomEntropy();

                using (var password = new Rfc2898DeriveBytes(passPhrase, saltStringBytes, DerivationIterations))
                {
                    var keyBytes = password.GetBytes(Keysize / 8);

                    using (var symmetricKey = new RijndaelManaged())
                    {
                        symmetricKey.BlockSize = Keysize;
                        symmetricKey.Mode = CipherMode.CBC;
                        symmetricKey.Padding = PaddingMode.PKCS7;
                        using (var encryptor = symmetricKey.CreateEncryptor(keyBytes, ivStringBytes))
                        using (var memoryStream = new System.IO.MemoryStream())
                        {
                            // The gzip stream sits above the crypto stream, so compression happens
                            // before encryption. Leaving these usings flushes the final gzip block
                            // and the PKCS7 padding into memoryStream, which is why ToArray is
                            // called only after them. ToArray still works even though disposing
                            // the crypto stream closed memoryStream.
                            using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                            using (var gzipStream = new GZipStream(cryptoStream, CompressionMode.Compress))
                            {
                                using (var sourceStream = new System.IO.MemoryStream(plainTextBytes))
                                {
                                    sourceStream.CopyTo(gzipStream);
                                }
                            }

                            // The output is 32 salt bytes, then 32 IV bytes, then ciphertext whose
                            // length is a multiple of 32 because PKCS7 adds 1 to 32 bytes. For
                            // example, a 40-byte gzip result pads to 64 bytes, giving 128 bytes in
                            // all.
                            var cipherTextBytes = saltStringBytes;
                            cipherTextBytes = cipherTextBytes.Concat(ivStringBytes).ToArray();
                            cipherTextBytes = cipherTextBytes.Concat(memoryStream.ToArray()).ToArray();

                            return cipherTextBytes;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            return null;
        }

        public static string Decrypt(string cipherText, string passPhrase = DefaultPassword)
        {
            // Invalid Base64 throws here, before the try block of the byte overload.
            var cipherTextBytesWithSaltAndIv = Convert.FromBase64String(cipherText);
            byte[] decripted = Decrypt(cipherTextBytesWithSaltAndIv, passPhrase);
            if (decripted == null)
            {
                return null;
            }
            return Encoding.UTF8.GetString(decripted, 0, decripted.Length);
        }

        public static byte[] Decrypt(byte[] cipherTextBytesWithSaltAndIv, string passPhrase = DefaultPassword)
        {
            try
            {
                var saltStringBytes = cipherTextBytesWithSaltAndIv.Take(Keysize / 8).ToArray();
                var ivStringBytes = cipherTextBytesWithSaltAndIv.Skip(Keysize / 8).Take(Keysize / 8).ToArray();
                // For input shorter than 64 bytes the count passed to Take is negative, and the
                // ciphertext slice comes out empty.
                var cipherTextBytes = cipherTextBytesWithSaltAndIv.Skip((Keysize / 8) * 2).Take(cipherTextBytesWithSaltAndIv.Length - ((Keysize / 8) * 2)).ToArray();

                using (var password = new Rfc2898DeriveBytes(passPhrase, saltStringBytes, DerivationIterations))
                {
                    var keyBytes = password.GetBytes(Keysize / 8);
                    using (var symmetricKey = new RijndaelManaged())
                    {
                        symmetricKey.BlockSize = Keysize;
                        symmetricKey.Mode = CipherMode.CBC;
                        symmetricKey.Padding = PaddingMode.PKCS7;
                        using (var decryptor = symmetricKey.CreateDecryptor(keyBytes, ivStringBytes))
                        using (var memoryStream = new System.IO.MemoryStream())
                        {
                            using (var sourceStream = new System.IO.MemoryStream(cipherTextBytes))
                            {
                                using (var cryptoStream = new CryptoStream(sourceStream, decryptor, CryptoStreamMode.Read))
                                using (var gzipStream = new GZipStream(cryptoStream, CompressionMode.Decompress))
                                {
                                    gzipStream.CopyTo(memoryStream);
                                    return memoryStream.ToArray();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            return null;
        }

        private static byte[] Generate256BitsOfRandomEntropy()
        {
            var randomBytes = new byte[32];
            using (var rngCsp = new RNGCryptoServiceProvider())
            {
                rngCsp.GetBytes(randomBytes);
            }
            return randomBytes;
        }
        private static void LogException(Exception ex)
        {
            Console.WriteLine(ex.Message);
            Console.WriteLine(ex.StackTrace);
        }
    }

    public static class extStringEcryptionCompression
    {
        public static string Encrypt(this string self)
        {
            return StringEncryptionCompression.Encrypt(self, "fk");
        }
        public static string Decrypt(this string self)
        {
            return StringEncryptionCompression.Decrypt(self, "fk");
        }
        public static byte[] Encrypt(this byte[] self)
        {
            return StringEncryptionCompression.Encrypt(self, "fk");
        }
        public static byte[] Decrypt(this byte[] self)
        {
            return StringEncryptionCompression.Decrypt(self, "fk");
        }
    }

}
