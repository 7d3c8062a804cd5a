/*
 * Settlement request. The type can be stated directly through SettlementType or, in the obsolete
 * form, implied by filling exactly one of Bankcard or PurchaseCard. The explicit
 * ISettlementRequest.SettlementType resolves which case applies, and Validate enforces the
 * matching rules. For logging, the request returns itself unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using TORDALOR.Gateway.DataAnnotations;

namespace TORDALOR.Gateway.Models.Settlement
{
    public class SettlementRequest : ISettlementRequest, IValidatableObject, ILoggableRequest
    {
        public SettlementType? SettlementType { get; set; }

        [ModuleKey("B_COUNT")]
        public int? Count { get; set; }

        [ModuleKey("B_NET", "0.00")]
        public decimal? Net { get; set; }

        [ModuleKey("B_TERMINAL_NUMBER")]
        [MaxLength(4)]
        public string TerminalNumber { get; set; }

        [Obsolete]
        public SettlementProcessingData Bankcard { get; set; }

        [Obsolete]
        public SettlementProcessingData PurchaseCard { get; set; }


        /// <summary>
        /// Resolution order: an explicit SettlementType wins, then a non-null Bankcard, then
        /// PurchaseCard.
        /// </summary>
        SettlementType ISettlementRequest.SettlementType
        {
            get
            {
                if (SettlementType.HasValue)
                {
                    return SettlementType.Value;
                }

                if (Bankcard != null)
                {
                    return Models.Settlement.SettlementType.Bankcard;
                }

                // Also reached when both obsolete objects are null.
                return Models.Settlement.SettlementType.PurchaseCard;
            }
        }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Count and Net are paired only in the explicit-type form. In the obsolete form their
            // own SettlementProcessingData validates them.
            if (SettlementType.HasValue)
            {
                if (Count.HasValue && !Net.HasValue)
                    yield return new ValidationResult("Net is required if Count is present",
                        new[] {nameof(Net)});

                if (Net.HasValue && !Count.HasValue)
                    yield return new ValidationResult("Count is required if Net is present",
                        new[] {nameof(Count)});
            }
            else
            {
                // The condition is false only when exactly one object is set. Bankcard set with
                // PurchaseCard null gives (true)&&(false), which is false, so no error. Both null,
                // or both set, makes it true and reports the error.
                if ((Bankcard != null || PurchaseCard == null) && (Bankcard == null || PurchaseCard != null))
                    yield return new ValidationResult(
                        "You must specify either a SettlementType or one and only one of the following: Bankcard, PurchaseCard",
                        new[] { "SettlementRequest" });
            }

            yield return ValidationResult.Success;
        }

        object ILoggableRequest.GetLogObject(bool isTestMode)
        {
            return this;
        }
    }
}
