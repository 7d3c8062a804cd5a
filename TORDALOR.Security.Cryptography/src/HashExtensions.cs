/*
 * Hashes a string with the chosen algorithm and returns the digest as Base64. The text is encoded
 * as UTF-16 (Encoding.Unicode) unless another encoding is given, so the same string hashed under
 * different encodings gives different digests.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace TORDALOR.Security.Cryptography
{
    public static class HashExtensions
    {
        public static String CreateHash(this String data, HashType hashType, Encoding encoding = default(Encoding))
        {
            encoding = encoding ?? Encoding.Unicode;

            // A new algorithm instance is created for each call and disposed when the call ends.
            using (HashAlgorithm hash = GetHashAlgorithm(hashType))
            {
                Byte[] buff = encoding.GetBytes(data);
                buff = hash.ComputeHash(buff);

                // For example, a 32-byte SHA256 digest becomes 44 Base64 characters.
                return Convert.ToBase64String(buff);
            }
        }

        private static HashAlgorithm GetHashAlgorithm(HashType hashType)
        {
            switch (hashType)
            {
                case HashType.SHA1: return new SHA1CryptoServiceProvider();
                case HashType.SHA256: return new SHA256CryptoServiceProvider();
                case HashType.SHA512: return new SHA512CryptoServiceProvider();
                case HashType.MD5: return new MD5CryptoServiceProvider();
                default: return null;
            }
        }
    }

    public enum HashType
    {
        SHA1,
        SHA256,
        SHA512,
        MD5
    }
}
