using TORDALOR.CardPresent.DataAnnotations;
using TORDALOR.Security.Cryptography;

namespace TORDALOR.CardPresent.Settings
{
    public class Credentials : ICredentials
	{
        /// <summary>
        /// Developer/Client identifier. Credentials will be provided by the TORDALOR Payment Systems Developer Center.
        /// </summary>
        [DictionaryKey( "Developer.Id" )]
		public string RawClientId { get; set; }

		/// <summary>
		/// Developer/Client key. Credentials will be provided by the TORDALOR Payment Systems Developer Center.
		/// </summary>
        [DictionaryKey("Developer.Key")]
		public string RawClientKey { get; set; }

		/// <summary>
		/// Gateway Identifier. Identifier is an account number provided by TORDALOR Payment Systems
		/// </summary>
        [DictionaryKey("Merchant.Id")]
		public string GatewayId { get; set; }

		/// <summary>
		/// Gateway Key. Key is a transaction code provide by TORDALOR Payment Systems for the given account number
		/// </summary>
        [DictionaryKey("Merchant.Key")]
		public string GatewayKey { get; set; }

        /// <summary>
        /// Encrypted Developer/Client identifier. Credentials will be provided by the TORDALOR Payment Systems Developer Center.
        /// </summary>
        [DictionaryKey("Developer.EncryptedId")]
        public string EncryptedClientId {get;set;}
        /// <summary>
        /// Encrypted Developer/Client key. Credentials will be provided by the TORDALOR Payment Systems Developer Center.
        /// </summary>
        [DictionaryKey("Developer.EncryptedKey")]
        public string EncryptedClientKey {get;set;}

        /// <summary>
        /// Developer/Client identifier. Credentials will be provided by the TORDALOR Payment Systems Developer Center.
        /// </summary>
        public string ClientId { 
            get {
                return this.RawClientId ?? this.Decrypt(this.EncryptedClientId);
            } 
            set {
                this.RawClientId = value;
            } 
        }

        /// <summary>
		/// Developer/Client key. Credentials will be provided by the TORDALOR Payment Systems Developer Center.
		/// </summary>
        public string ClientKey {
            get {
                return this.RawClientKey ?? this.Decrypt(this.EncryptedClientKey);
            }
            set {
                this.RawClientKey = value;
            }
        }

        #region Helper functions
        private string Decrypt(string value)
        {
            if (value == null) return value;

            var TORDALOR_SALT = "SALT_PLACEHOLDER";
            return value.Decrypt( AlgorithmType.AES, TORDALOR_SALT );
        }
        #endregion

        bool ICredentials.IsValid => !string.IsNullOrEmpty(this.ClientId) && !string.IsNullOrEmpty(this.ClientKey) && !string.IsNullOrEmpty(this.GatewayId) && !string.IsNullOrEmpty(this.GatewayKey);
        void ICredentials.Update(string clientId, string clientKey, string gatewayId, string gatewayKey)
        {
            this.ClientId = clientId;
            this.ClientKey = clientKey;
            this.GatewayId = gatewayId;
            this.GatewayKey = gatewayKey;
        }
    }
}
