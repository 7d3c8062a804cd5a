/*
 * Encrypts and decrypts strings with a symmetric cipher whose key and IV both come from a
 * password. Encrypt and Decrypt each build a PasswordDeriveBytes over the shared salt, SHA512 and
 * an iteration count, and then GetEncryptionData takes the key and IV from it. Decryption
 * therefore only succeeds when the password, algorithm and iteration count match those used to
 * encrypt. Plaintext is handled as UTF-8 bytes and ciphertext as Base64 text.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace TORDALOR.Security.Cryptography
{
    public static class EncryptionExtensions
    {
        public static String Encrypt(this String data, AlgorithmType algorithm, String password, Int32? iterationCount = default(Int32?))
        {
            // Null, zero or negative counts become 1, so iterationCount.Value below cannot throw;
            // for example, null or -5 both derive with a single iteration.
            iterationCount = (iterationCount ?? 0) < 1 ? 1 : iterationCount;

            Byte[] encrypted = null;

            PasswordDeriveBytes pdb = new PasswordDeriveBytes(password, _salt, "SHA512", iterationCount.Value);
            Tuple<SymmetricAlgorithm, Byte[], Byte[]> cryptoData = pdb.GetEncryptionData(algorithm);
            SymmetricAlgorithm crypt = cryptoData.Item1;
            Byte[] key = cryptoData.Item2;
            Byte[] initVec = cryptoData.Item3;

            ICryptoTransform transform = crypt.CreateEncryptor(key, initVec);

            using (MemoryStream outStream = new MemoryStream())
            {
                using (CryptoStream crypto = new CryptoStream(outStream, transform, CryptoStreamMode.Write))
                {
                    Byte[] buff = Encoding.UTF8.GetBytes(data);
                    crypto.Write(buff, 0, buff.Length);
                    // FlushFinalBlock pads and writes the last block into outStream, so it must
                    // run before ToArray or the final block would be missing from the result.
                    crypto.FlushFinalBlock();
                    encrypted = outStream.ToArray();
                    crypto.Close();
                }
                outStream.Close();
            }

            return Convert.ToBase64String(encrypted);
        }

        public static String Decrypt(this String data, AlgorithmType algorithm, String password, Int32? iterationCount = default(Int32?))
        {
            iterationCount = (iterationCount ?? 0) < 1 ? 1 : iterationCount;

            Byte[] decrypted = null;
            Int32 length = 0;

            PasswordDeriveBytes pdb = new PasswordDeriveBytes(password, _salt, "SHA512", iterationCount.Value);
            Tuple<SymmetricAlgorithm, Byte[], Byte[]> cryptoData = pdb.GetEncryptionData(algorithm);
            SymmetricAlgorithm crypt = cryptoData.Item1;
            Byte[] key = cryptoData.Item2;
            Byte[] initVec = cryptoData.Item3;

            ICryptoTransform transform = crypt.CreateDecryptor(key, initVec);
            // Input must be the Base64 text produced by Encrypt; other text makes
            // Convert.FromBase64String throw a FormatException.
            Byte[] inputData = Convert.FromBase64String(data);

            using (MemoryStream inputStream = new MemoryStream(inputData))
            {
                using (CryptoStream crypto = new CryptoStream(inputStream, transform, CryptoStreamMode.Read))
                {
                    // The plaintext of these padded block ciphers is no longer than the
                    // ciphertext, so the input length is enough room, and only the first length
                    // bytes that Read reports are decoded.
                    decrypted = new Byte[inputData.Length];
                    length = crypto.Read(decrypted, 0, decrypted.Length);
                    crypto.Close();
                }
                inputStream.Close();
            }

            return Encoding.UTF8.GetString(decrypted, 0, length);
        }

        /// <summary>
        /// The key is read from the derivation stream before the IV, in the same order for Encrypt
        /// and Decrypt, so equal inputs give equal key and IV. AES gets a 32-byte key and a 16-byte
        /// IV, and TripleDES gets a 24-byte key and an 8-byte IV, matching each cipher's block
        /// size.
        /// </summary>
        private static Tuple<SymmetricAlgorithm, Byte[], Byte[]> GetEncryptionData(this PasswordDeriveBytes pdb, AlgorithmType algorithm)
        {
            SymmetricAlgorithm algo = null;
            Byte[] key = null;
            Byte[] initVec = null;

            switch (algorithm)
            {
                case AlgorithmType.AES:
                    algo = new RijndaelManaged();
                    key = pdb.GetBytes(32);
                    initVec = pdb.GetBytes(16);
                    break;
                case AlgorithmType.TripleDES:
                    algo = new TripleDESCryptoServiceProvider();
                    key = pdb.GetBytes(24);
                    initVec = pdb.GetBytes(8);
                    break;
            }

            return new Tuple<SymmetricAlgorithm, Byte[], Byte[]>(algo, key, initVec);
        }

        // Placeholder salt; replace with the application's own value.
        private static Byte[] _salt = new Byte[] {
            0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07,
            0x08, 0x09, 0x0A, 0x0B, 0x0C, 0x0D, 0x0E, 0x0F
        };
    }

    /// <summary>
    /// Chooses the cipher and key sizes in GetEncryptionData.
    /// </summary>
    public enum AlgorithmType
    {
        AES,
        TripleDES,
        MD5
    }
}
