/*
 * ACH check payment request. It always reports ProcessingType.ACH, and tagged properties hold the
 * transaction, account, customer and address data, with billing under a C_ prefix and shipping
 * under C_SHIP_. Validate checks the transaction code, account presence, SEC code and WEB-only
 * customer details, and it copies the obsolete TransactionClass into SecCode, so it should run
 * before Map, which writes the customer type. GetLogObject strips the bank account from outside
 * test mode.
 */
using Newtonsoft.Json;
using TORDALOR.Gateway.DataAnnotations;
using TORDALOR.Gateway.Models.Attributes;
using TORDALOR.Gateway.Models.Recurrence;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text;

namespace TORDALOR.Gateway.Models.VirtualCheck
{
    public class VirtualCheckProcessingRequest : IProcessingRequest, ICustomMapper, IValidatableObject, ILoggableRequest
    {
        ProcessingType? IProcessingRequest.ProcessingType => ProcessingType.ACH;

        /// <summary>
        /// Set to true by the constructor. JsonIgnore keeps JSON input from overriding it, so
        /// deserialized instances, including the log clone, also get true.
        /// </summary>
        [ModuleKey("IsCallFromNewEndPoint")]
        [JsonIgnore]
        public Boolean IsCallFromNewEndPoint { get; set; }

        [ModuleKey("T_DEVICE_ID")]
        [SimpleText]
        public String DeviceId { get; set; }

        [Required]
        [ModuleKey("T_CODE", "00")]
        public TransactionCode? TransactionCode { get; set; }

        [ModuleIgnore]
        [Obsolete]
        public VirtualCheckClass? TransactionClass { get; set; }

        /// <summary>
        /// SecCode is sent by Map as C_CUSTOMER_TYPE rather than through a ModuleKey, hence
        /// ModuleIgnore.
        /// </summary>
        [ModuleIgnore]
        public VirtualCheckClass? SecCode { get; set; }

        [ModuleKey("C_ORIGINATOR_ID")]
        [SimpleText]
        public String OriginatorId { get; set; }

        [Required]
        public TransactionAmount Amounts { get; set; }

        public BankAccountInfo Account { get; set; }

        [ModuleKey("C_CHECK_NUMBER")]
        public int? CheckNumber { get; set; }

        public VirtualCheckCustomer Customer { get; set; }

        [Required]
        [ModuleKeyPrepend("C_")]
        public VirtualCheckAddress Billing { get; set; }

        [ModuleKeyPrepend("C_SHIP_")]
        public AddressInfo Shipping { get; set; }

        [ModuleKey("T_ORDERNUM")]
        [ExtendedText]
        public String OrderNumber { get; set; }

        [ModuleKey("T_ADDENDA")]
        [SimpleText]
        public String Addenda { get; set; }

        [ModuleKey("T_RECURRING_PAYMENT")]
        public Boolean? IsRecurring { get; set; }

        public RecurrenceSchedule RecurringSchedule { get; set; }

        public VaultRequest Vault { get; set; }

        [ModuleKey("T_MEMO")]
        [ExtendedText]
        public string Memo { get; set; }

        /// <summary>
        /// Holds the only codes this request accepts, Authorization, Sale and Credit, which
        /// Validate checks against.
        /// </summary>
        private readonly TransactionCode[] VALID_CODES = new[] { Gateway.TransactionCode.Authorization, Gateway.TransactionCode.Sale, Gateway.TransactionCode.Credit };

        public VirtualCheckProcessingRequest()
        {
            IsCallFromNewEndPoint = true;
        }

        void ICustomMapper.Map(StringBuilder stringBuilder)
        {
            stringBuilder.Append("&C_CUSTOMER_TYPE=");
            // SecCode takes precedence over the obsolete TransactionClass, and its enum name is
            // written as the customer type.
            stringBuilder.Append(SecCode.HasValue ? SecCode.ToString() : TransactionClass.ToString());
            // Sends 1 when a schedule object is present and 0 otherwise, independent of
            // IsRecurring.
            stringBuilder.AppendFormat("&T_RECURRING={0}", Convert.ToInt32(RecurringSchedule != null));
        }

        IEnumerable<ValidationResult> IValidatableObject.Validate(ValidationContext validationContext)
        {
            // Rejects any code outside VALID_CODES, for example a Void.
            if (!VALID_CODES.Contains(TransactionCode.Value))
                yield return new ValidationResult(
                    "This route can be used only for Authorization, Sale, or Credit",
                    new[] { nameof(TransactionCode) });

            if (Account == null)
            {
                // The account may be omitted only when the vault operation is Read.
                if(Vault == null || Vault.Operation.Value != VaultOperation.Read)
                    yield return new ValidationResult("Account is required", new[] { "Account" });
            }

            // Falls back to the obsolete TransactionClass and stores it in SecCode, a side effect
            // that Map relies on later.
            if (!SecCode.HasValue)
            {
                if (TransactionClass.HasValue)
                {
                    SecCode = TransactionClass;
                }
                else
                {
                    yield return new ValidationResult("SecCode is required", new[] { nameof(SecCode) });
                }
            }

            if (SecCode.HasValue)
            {
                // WEB transactions need a customer object, and once it exists they also need
                // telephone, date of birth, license and SSN.
                if (SecCode.Value == VirtualCheckClass.WEB && Customer == null)
                    yield return new ValidationResult("Customer is required", new[] { nameof(Customer) });

                if (SecCode.Value == VirtualCheckClass.WEB && Customer != null)
                {
                    if (String.IsNullOrEmpty(Customer.Telephone))
                        yield return new ValidationResult("Telephone is required", new[] { nameof(Customer.Telephone) });

                    if (!Customer.DateOfBirth.HasValue)
                        yield return new ValidationResult("DateOfBirth is required", new[] { nameof(Customer.DateOfBirth) });

                    if (Customer.License == null)
                        yield return new ValidationResult("License is required", new[] { nameof(Customer.License) });

                    if (String.IsNullOrEmpty(Customer.SSN))
                        yield return new ValidationResult("SSN is required", new[] { nameof(Customer.SSN) });
                }

                // Total is checked here only when a SecCode was resolved and Amounts exists; a
                // missing Amounts is left to its Required attribute.
                if (Amounts != null)
                {
                    if (!Amounts.Total.HasValue)
                        yield return new ValidationResult("Total is required", new[] { nameof(Amounts.Total) });
                }
            }
        }

        object ILoggableRequest.GetLogObject(bool isTestMode)
        {
            if (isTestMode)
            {
                return this;
            }
            else
            {
                // The JSON round trip creates a separate object, so clearing Account below does
                // not touch the live request and keeps bank details out of logs.
                var clone = JsonConvert.DeserializeObject<VirtualCheckProcessingRequest>(JsonConvert.SerializeObject(this));
                clone.Account = null;

                return clone;
            }
        }
    }
}
