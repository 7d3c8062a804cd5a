/*
 * Holds developer and merchant credentials as DictionaryKey-mapped properties. The developer id
 * and key may be supplied plain or encrypted, and ClientId and ClientKey hide which form was used.
 */
using System;
using TORDALOR.Security.Cryptography;
using TORDALOR.CardPresent.DataAnnotations;

namespace TORDALOR.CardPresent.Settings
{
	public class Credentials : ICredentials
	{
        [DictionaryKey("Developer.Id")]
        public string RawClientId { get; set; }

        [DictionaryKey("Developer.Key")]
        public string RawClientKey { get; set; }

        [DictionaryKey("Merchant.Id", null, true)]
		public string GatewayId { get; set; }

        [DictionaryKey("Merchant.Key", null, true)]
        public string GatewayKey { get; set; }

        [DictionaryKey("Developer.EncryptedId")]
        public string EncryptedClientId { get; set; }

        [DictionaryKey("Developer.EncryptedKey")]
        public string EncryptedClientKey { get; set; }

		/// <summary>
		/// A non-null plain value wins even when it is empty. Only a null plain value falls back to
		/// decrypting the encrypted one, and if both are null the result is null.
		/// </summary>
		public string ClientId 
		{
			get { return RawClientId ?? Decrypt(EncryptedClientId); }
			// Writes only the plain property, so the encrypted value stays stored but is ignored
			// while the plain one is non-null.
			set { RawClientId = value; }
		}
		
		public string ClientKey
		{
			get { return RawClientKey ?? Decrypt(EncryptedClientKey); }
			set { RawClientKey = value; }
		}

        /// <summary>
        /// Checks only the developer pair; merchant values may be absent. An empty plain id fails
        /// here even when an encrypted id is set, because ?? does not skip empty strings.
        /// </summary>
        public void Validate()
        {
			if (string.IsNullOrEmpty(ClientId))
				throw new ArgumentException("Developer.Id is required");
			if (string.IsNullOrEmpty(ClientKey))
				throw new ArgumentException("Developer.Key is required");
        }

        private string Decrypt(string value)
        {
            // Returns null for a missing encrypted value instead of passing it to the decrypt
            // extension.
            if (value == null) return null;
            return value.Decrypt(AlgorithmType.Aes256, "ENCRYPTION_KEY_PLACEHOLDER");
        }
    }
}
