/*
 * Computes a keyed HMAC of a string and returns it as Base64. The key and data are encoded with
 * the same encoding, which defaults to UTF-8 here while CreateHash defaults to UTF-16.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace TORDALOR.Security.Cryptography
{
    public static class HmacExtensions
    {
        public static String CreateHMAC(this String data, String key, HashType hashType, Encoding encoding = default(Encoding))
        {
            encoding = encoding ?? Encoding.UTF8;

            using (HashAlgorithm hash = GetHMACAlgorithm(hashType, encoding.GetBytes(key)))
            {
                Byte[] buff = encoding.GetBytes(data);
                Byte[] result = hash.ComputeHash(buff);

                // For example, a 64-byte HMACSHA512 result becomes 88 Base64 characters.
                return Convert.ToBase64String(result);
            }
        }

        /// <summary>
        /// Reuses HashType to choose the HMAC variant, keyed with the encoded key bytes.
        /// </summary>
        private static HashAlgorithm GetHMACAlgorithm(HashType hashType, Byte[] key)
        {
            switch (hashType)
            {
                case HashType.SHA1: return new HMACSHA1(key);
                case HashType.SHA256: return new HMACSHA256(key);
                case HashType.SHA512: return new HMACSHA512(key);
                case HashType.MD5: return new HMACMD5(key);
                default: return null;
            }
        }
    }
}
