/*
 * Retail card data with amounts, authorization code, device and EMV details. OnValidate makes the
 * request use exactly one card source: keyed CardData, TrackData or RawData. It also requires tax
 * whenever Level II or Level III data is present. ICustomMapper appends a recurring flag to the
 * outgoing parameter string.
 */
using TORDALOR.Gateway.DataAnnotations;
using TORDALOR.Gateway.Models.Attributes;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text;
using System;

namespace TORDALOR.Gateway.Models.Bankcard
{
    public class RetailProcessingData : BankcardProcessingData, ICardInfo, ICustomMapper
    {
        [Required]
        public RetailTransactionAmount Amounts { get; set; }

        /// <summary>
        /// Authorization codes are 1 to 6 characters; Force requests on Retail must supply one.
        /// </summary>
        [StringLength(6, MinimumLength = 1)]
        [ModuleKey("T_AUTH")]
        public string AuthorizationCode { get; set; }

        public TrackData TrackData { get; set; }

        [SimpleText]
        [ModuleKey("T_DEVICE_ID")]
        public string DeviceId { get; set; }

        [ModuleKey("T_CARD_PRESENT")]
        public bool? CardPresent { get; set; }

        public DebitTransaction Debit { get; set; }

        public EmvData Emv { get; set; }

        public string RawData { get; set; }
                
        public EntryMode? EntryMode { get; set; }

        [ModuleKey("DeviceType")]
        public string DeviceType { get; set; }

        /// <summary>
        /// Errors are collected into a list rather than yielded, and Success is added only when the
        /// list is empty.
        /// </summary>
        protected internal override IEnumerable<ValidationResult> OnValidate(ValidationContext validationContext)
        {
            var errors = new List<ValidationResult>();
            errors.AddRange(Amounts.ValidateRequired(nameof(Amounts.Total)));

            if (Level2 != null || Level3 != null)
            {
                // Tax.HasValue, not a positive value, satisfies this check, so a tax of 0 passes.
                if (Amounts == null || !Amounts.Tax.HasValue)
                {
                    errors.Add(new ValidationResult("Tax is required for Level II and Level III Transactions",
                                                    new[] { nameof(Amounts.Tax) }));
                }
            }

            // With neither track nor raw data, debit needs one of them, because CardData is not
            // accepted for it; non-debit falls back to requiring CardData.
            if (TrackData == null && string.IsNullOrWhiteSpace(RawData))
            {
                if (Debit != null)
                    errors.Add(new ValidationResult("TrackData or RawData is required for debit transactions.", 
                                                    new[] { nameof(TrackData), nameof(RawData) }));
                else
                    errors.AddRange(this.ValidateRequired(nameof(CardData)));
            }
            else
            {
                // TrackData and RawData are exclusive: supplying both is an error even if each is
                // valid on its own.
                if (!string.IsNullOrWhiteSpace(RawData) && TrackData != null)
                {
                    errors.Add(
                        new ValidationResult("TrackData is not valid if rawData was captured.", new[]
                        {
                            nameof(TrackData)
                        }));
                }

                // Raw device data needs EntryMode and DeviceType. For example, RawData "abc" with
                // EntryMode Swipe and no DeviceType gives one error, on DeviceType.
                if (!string.IsNullOrWhiteSpace(RawData))
                {
                    errors.AddRange(this.ValidateRequired(nameof(EntryMode)));
                    errors.AddRange(this.ValidateRequired(nameof(DeviceType)));
                }

                // Keyed CardData cannot be combined with track or raw input.
                if (CardData != null)
                {
                    errors.Add(
                        new ValidationResult("CardData is not valid if track data or rawData was captured.", new[]
                        {
                            nameof(CardData)
                        }));
                }
            }

            if (errors.Count == 0)
            {
                errors.Add(ValidationResult.Success);
            }

            return errors;
        }

        void ICustomMapper.Map(StringBuilder stringBuilder)
        {
            // Convert.ToInt32 on the bool yields 1 or 0, so a set RecurringSchedule appends
            // "&T_RECURRING=1" and none appends "&T_RECURRING=0".
            stringBuilder.AppendFormat("&T_RECURRING={0}", Convert.ToInt32(RecurringSchedule != null));
        }
    }
}
