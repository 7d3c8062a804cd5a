/*
 * Checks the string extension methods for encryption and HMAC: a round trip for each symmetric
 * algorithm, a rejected wrong password, and one fixed HMAC-SHA256 result.
 */
using System;
using System.Security.Cryptography;
using TORDALOR.Security.Cryptography;
using Xunit;

namespace TORDALOR.Tests
{
    public class CryptographyTests
    {
        [Theory]
        [InlineData(AlgorithmType.AES)]
        [InlineData(AlgorithmType.TripleDES)]
        public void EncryptThenDecryptGivesBackTheText(AlgorithmType algorithm)
        {
            var secret = "client-key-0123456789";
            // Decrypt below gets the same password and the same third argument, and the round trip
            // depends on both matching.
            var encrypted = secret.Encrypt(algorithm, "password", 3);

            Assert.NotEqual(secret, encrypted);
            Assert.Equal(secret, encrypted.Decrypt(algorithm, "password", 3));
            // ThrowsAny also accepts types derived from CryptographicException, so a wrong
            // password must fail instead of returning some other text.
            Assert.ThrowsAny<CryptographicException>(() => encrypted.Decrypt(algorithm, "other password", 3));
            // The overloads without the third argument must also round-trip, including non-ASCII
            // characters.
            Assert.Equal("Café Zürich", "Café Zürich".Encrypt(algorithm, "password").Decrypt(algorithm, "password"));
        }

        [Fact]
        public void HmacMatchesTheRfc4231Vector()
        {
            // RFC 4231 test case 2, HMAC-SHA256
            var expected = Convert.ToBase64String(new byte[] {
                0x5b, 0xdc, 0xc1, 0x46, 0xbf, 0x60, 0x75, 0x4e, 0x6a, 0x04, 0x24, 0x26, 0x08, 0x95, 0x75, 0xc7,
                0x5a, 0x00, 0x3f, 0x08, 0x9d, 0x27, 0x39, 0x83, 0x9d, 0xec, 0x58, 0xb9, 0x64, 0xec, 0x38, 0x43 });
            // CreateHMAC is compared with a Base64 string, so it must return the digest
            // Base64-encoded, taking both the key and the message as text.
            Assert.Equal(expected, "what do ya want for nothing?".CreateHMAC("Jefe", HashType.SHA256));
        }
    }
}
