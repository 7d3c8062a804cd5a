using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace TORDALOR.Gateway.Models.Bankcard
{
    /// <summary>
    /// Card processing response whose JSON layout is fixed by the Order values 10 through 37, so
    /// renumbering changes the field order clients receive. Members marked NullValueHandling.Ignore
    /// are omitted when null. Members without it, such as CvvResult or OrderNumber, are written as
    /// null. Value-typed members are always written, whatever their attributes say.
    /// </summary>
    public class BankcardResult : ProcessingResult
    {
        [JsonProperty(Order = 10)]
        public string CvvResult { get; set; }

        [JsonProperty(Order = 11)]
        public string AvsResult { get; set; }

        [JsonProperty(Order = 12)]
        public string RiskCode { get; set; }

        [JsonProperty(Order = 13)]
        public string NetworkId { get; set; }

        /// <summary>
        /// Omitted from JSON when null rather than written as an empty list.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, Order = 14)]
        public List<EmvTag> EmvTags { get; set; }

        [JsonProperty(Order = 15)]
        public bool IsPurchaseCard { get; set; }

        /// <summary>
        /// Null means the flag was not determined, and the field is then left out; true or false is
        /// written.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, Order = 16)]
        public bool? IsFSA { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, Order = 17)]
        public decimal? Balance { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, Order = 18)]
        public decimal? ApprovedAmount { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, Order = 19)]
        public List<ProcessingResultToken> ResponseTokens { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, Order = 20)]
        public VaultResponse VaultResponse { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, Order = 21)]
        public RecurringResponse RecurringResponse { get; set; }

        [JsonProperty(Order = 22)]
        public string OrderNumber { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, Order = 23)]
        public string TransactionId { get; set; }

        /// <summary>
        /// A non-nullable DateTime, so it is always serialized, as DateTime.MinValue if never set.
        /// </summary>
        [JsonProperty(Order = 24)]
        public DateTime Timestamp { get; set; }

        [JsonProperty(Order = 25)]
        public string MaskedNumber { get; set; }

        [JsonProperty(Order = 26)]
        public string Expiration { get; set; }

        [JsonProperty(Order = 27)]
        public string CardHolderName { get; set; }

        [JsonProperty(Order = 28)]
        public string Brand { get; set; }

        [JsonProperty(Order = 29)]
        public string IssuerCountry { get; set; }

        [JsonProperty(Order = 30)]
        public string TransactionCurrency { get; set; }

        [JsonProperty(Order = 31)]
        public string Language { get; set; }

        /// <summary>
        /// HasChip is a plain bool, so NullValueHandling has no effect and it is always written.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, Order = 32)]
        public bool HasChip { get; set; }

        /// <summary>
        /// StringEnumConverter writes the name, for example "Swipe", instead of the number 1.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, Order = 33)]
        public EntryMode? EntryMode { get; set; }

        [JsonProperty(Order = 34)]
        public string FallBackReason { get; set; }

        [JsonProperty(Order = 35)]
        public string FrontEndPrompt { get; set; }

        [JsonProperty(Order = 36)]
        public bool IsOfflineDecline { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, Order = 37)]
        public EMVError EmvError { get; set; }

        public BankcardResult()
        {
            // Starting with an empty list means ResponseTokens serializes as [] and callers can
            // Add without a null check.
            ResponseTokens = new List<ProcessingResultToken>();
        }
    }
}
