/*
 * Turns terminal-side transaction data and request objects into gateway bankcard requests, maps
 * enum values between the terminal and gateway namespaces, and formats gateway and OAuth errors
 * for the log. The card-read CreateGatewayRequest uses AsDataString to flatten EMV tags, and
 * ToGatewayTransactionCode and ToGatewayFallback to translate codes. It then adds the EMV, level
 * 2, debit and vault sections only when their inputs are present. LogException escapes braces with
 * EncodeJsonResponse before passing text to the logger, because LogService treats every message as
 * a format string.
 */
using TORDALOR.CardPresent.Terminals.Logging;
using TORDALOR.CardPresent.Transactions;
using TORDALOR.Gateway;
using TORDALOR.Gateway.Client;
using TORDALOR.Gateway.Models;
using TORDALOR.Gateway.Models.Bankcard;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using OAuthException = TORDALOR.OAuth.Client.OAuthException;

namespace TORDALOR.CardPresent
{
    /// <summary>
    /// Extension methods for translating bewteen Gateway objects and Kiosk Client objects
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Writes each entry as key:value followed by a pipe, in the dictionary's enumeration
        /// order. For example, {a:1, b:2} gives "a:1|b:2|", with a trailing pipe. An empty
        /// dictionary gives an empty string.
        /// </summary>
        public static string AsDataString(this Dictionary<string, string> dictionary)
        {
            StringBuilder builder = new StringBuilder();
            foreach (string key in dictionary.Keys)
            {
                builder.Append(string.Join(":", key, dictionary[key]));
                builder.Append("|");
            }
            return builder.ToString();
        }

        /// <summary>
        /// Amounts come from two sources. Total comes from the terminal data, and Tax and Shipping
        /// come from the request. Tip comes from the terminal when it captured one, otherwise from
        /// the request. Track data is always sent and is tagged as IIN format.
        /// </summary>
        public static BankcardProcessingRequest CreateGatewayRequest(this Terminals.ITransactionData transactionData, TransactionRequest request, Terminals.TransactionCode transactionCode, string softwareId)
        {
            BankcardProcessingRequest result = new BankcardProcessingRequest
            {
                TransactionCode = transactionCode.ToGatewayTransactionCode(),
                TransactionId = request.TransactionId,
                Retail = new RetailProcessingData
                {
                    AuthorizationCode = request.AuthorizationCode,
                    DeviceId = softwareId,
                    CardPresent = true,
                    OrderNumber = request.OrderNumber,
                    Amounts = new RetailTransactionAmount
                    {
                        Total = transactionData.Amount,
                        Tax = request.TaxAmount,
                        Tip = transactionData.TipAmount.HasValue ? transactionData.TipAmount.Value : request.TipAmount,
                        Shipping = request.ShippingAmount
                    },
                    TrackData = new TrackData
                    {
                        Value = transactionData.TrackData,
                        Format = TrackDataFormat.IIN
                    }
                }
            };

            // Non-empty tag data marks a chip read, so the full EMV block is sent with the tags
            // flattened by AsDataString. The fallback reason is included only when one is set.
            if (transactionData.TagData != null && transactionData.TagData.Count > 0)
            {
                result.Retail.Emv = new EmvData
                {
                    KernelVersion = transactionData.KernelVersion,
                    SerialNumber = transactionData.SerialNumber,
                    Tags = transactionData.TagData.AsDataString(),
                    PIN = transactionData.EncryptedEmvPIN,
                    Fallback = transactionData.Fallback == null ? (FallbackReason?)null : transactionData.Fallback.Value.ToGatewayFallback()
                };
            }
            else if (transactionData.Fallback != null)
            {
                // This is an EMV transactions where the card was read as a magstripe
                result.Retail.Emv = new EmvData
                {
                    Fallback = transactionData.Fallback.Value.ToGatewayFallback()
                };
            }

            // Level 2 data is added only when a customer number is present; otherwise Level2 is
            // left unset.
            if (!string.IsNullOrEmpty(request.CustomerNumber))
            {
                result.Retail.Level2 = new Level2Transaction
                {
                    CustomerNumber = request.CustomerNumber
                };
            }

            // A debit PIN marks a debit sale and carries the cashback amount. IsDebit uses the
            // same test, so the two conditions must change together.
            if (!string.IsNullOrEmpty(transactionData.DebitPIN))
            {
                result.Retail.Debit = new DebitTransaction
                {
                    PIN = transactionData.DebitPIN,
                    Cashback = transactionData.CashbackAmount
                };
            }

            // Creating a token takes precedence: when CreateVaultToken is true, any VaultToken on
            // the request is ignored. When neither is set, no vault section is sent.
            if (request.CreateVaultToken)
            {
                result.Vault = new VaultRequest
                {
                    Operation = VaultOperation.Create
                };
            }
            else if (!string.IsNullOrEmpty(request.VaultToken))
            {
                result.Vault = new VaultRequest
                {
                    Operation = VaultOperation.Use,
                    Token = request.VaultToken
                };
            }

            return result;
        }

        /// <summary>
        /// Keyed-entry variant. Card number and expiry come from the request itself, and the
        /// gateway transaction code is used as passed, without conversion. No track, EMV, debit or
        /// vault data is added.
        /// </summary>
        public static BankcardProcessingRequest CreateGatewayRequest(this TransactionRequest request, TransactionCode transactionCode, string softwareId)
        {
            BankcardProcessingRequest result = new BankcardProcessingRequest
            {
                TransactionCode = transactionCode,
                TransactionId = request.TransactionId,
                Retail = new RetailProcessingData
                {
                    AuthorizationCode = request.AuthorizationCode,
                    DeviceId = softwareId,
                    CardPresent = true,
                    OrderNumber = request.OrderNumber,
                    Amounts = new RetailTransactionAmount
                    {
                        Total = request.Amount,
                        Tax = request.TaxAmount,
                        Tip = request.TipAmount,
                        Shipping = request.ShippingAmount
                    },
                    CardData = new BankcardData
                    {
                        Number = request.CardNumber,
                        Expiration = request.ExpirationDate
                    }
                }
            };
            if (!string.IsNullOrEmpty(request.CustomerNumber))
            {
                result.Retail.Level2 = new Level2Transaction
                {
                    CustomerNumber = request.CustomerNumber
                };
            }
            return result;
        }

        public static void Validate(this Terminals.ICaptureRequest request)
        {
            // Only a zero amount is rejected, so a negative amount passes this check. The amount
            // is checked before the reference, so a request missing both reports the amount.
            if (request.Amount == 0)
            {
                throw new System.ArgumentException("Amount is required");
            }
            if (string.IsNullOrEmpty(request.Reference))
            {
                throw new System.ArgumentException("Reference is required");
            }
        }

        /// <summary>
        /// Approved maps to Success and Captured to Captured. Declined, and any status not listed,
        /// falls through to Declined.
        /// </summary>
        public static Terminals.TransactionStatus ToCardPresentStatus(this TransactionStatus status)
        {
            switch (status)
            {
                case TransactionStatus.Approved:
                    return Terminals.TransactionStatus.Success;
                case TransactionStatus.Captured:
                    return Terminals.TransactionStatus.Captured;
                case TransactionStatus.Declined:
                default:
                    return Terminals.TransactionStatus.Declined;
            }
        }

        public static FallbackReason ToGatewayFallback(this Terminals.FallbackReason fallbackReason)
        {
            // Converts by underlying number, so each terminal fallback reason must have the same
            // numeric value as its gateway counterpart.
            return (FallbackReason)fallbackReason;
        }

        public static EmvRejectionCode ToGatewayRejectionCode(this Terminals.EmvRejectionCode rejectionCode)
        {
            // Same numeric cast as ToGatewayFallback, so the two rejection-code enums must keep
            // matching values.
            return (EmvRejectionCode)rejectionCode;
        }

        public static TransactionCode ToGatewayTransactionCode(this Terminals.TransactionCode transactionCode)
        {
            // Only Sale, Void and Refund convert. Any other code throws, so balance, capture or
            // pre-auth work must use the FullTransactionCode overload.
            switch (transactionCode)
            {
                case Terminals.TransactionCode.Sale:
                    return TransactionCode.Sale;
                case Terminals.TransactionCode.Void:
                    return TransactionCode.Void;
                case Terminals.TransactionCode.Refund:
                    return TransactionCode.Refund;
                default:
                    throw new System.Exception($"Unable to convert Transaction Type {transactionCode} to Transaction Code");
            }
        }

        public static TransactionCode ToGatewayTransactionCode(this Terminals.FullTransactionCode transactionCode)
        {
            // Covers the three basic codes plus Balance, Capture and PreAuth; any other value
            // throws.
            switch (transactionCode)
            {
                case Terminals.FullTransactionCode.Sale:
                    return TransactionCode.Sale;
                case Terminals.FullTransactionCode.Void:
                    return TransactionCode.Void;
                case Terminals.FullTransactionCode.Refund:
                    return TransactionCode.Refund;
                case Terminals.FullTransactionCode.Balance:
                    return TransactionCode.Balance;
                case Terminals.FullTransactionCode.Capture:
                    return TransactionCode.Capture;
                case Terminals.FullTransactionCode.PreAuth:
                    return TransactionCode.PreAuth;
                default:
                    throw new System.Exception($"Unable to convert Transaction Type {transactionCode} to Transaction Code");
            }
        }

        public static bool IsDebit(this Terminals.ITransactionData transactionData)
        {
            return !string.IsNullOrEmpty(transactionData.DebitPIN);
        }

        public static string LogException(this ILogService logger, OAuthException ex)
        {
            // The status code is written as its integer value. The returned text is not escaped,
            // so callers can show or rethrow it unchanged.
            string logMessage = string.Format("Status Code {0}; Error: {1}", (int)ex.StatusCode, ex.ToString());
            logger.LogError(logMessage.EncodeJsonResponse());
            return logMessage;
        }

        public static string LogException(this ILogService logger, GatewayException ex)
        {
            string logMessage = string.Format("Status Code {0}; Error: {1}", (int)ex.StatusCode, ex.ToString());
            logger.LogError(logMessage.EncodeJsonResponse());
            return logMessage;
        }

        public static string EncodeJsonResponse(this string value)
        {
            // Doubling braces lets text such as JSON pass through LogService's string.Format
            // unchanged. For example, "{a}" becomes "{{a}}", and the format step turns it back
            // into "{a}" instead of throwing FormatException.
            return value.Replace("{", "{{").Replace("}", "}}");
        }
    }

}
