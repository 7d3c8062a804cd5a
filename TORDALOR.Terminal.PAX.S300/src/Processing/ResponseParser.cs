/*
 * Converts POSLink replies from the PAX terminal into two shapes: a ValidationResult that
 * classifies the outcome, and, for payments, a SemiIntegratedResponse with amounts, card details
 * and EMV tags. Each public GetTransactionStatus overload first calls a matching private
 * ValidateResponse. That check turns a missing transport result, a non-OK transport code or a
 * missing reply object into a Failed result, and only when it returns null does the overload
 * switch on the terminal's result code. GetResponseData works separately, reading the ExtData XML
 * through private helpers for CVM, entry mode, debit flag, card type and tip. The class has no
 * fields, so a new instance per call behaves the same as a shared one.
 */
using POSLink;
using System;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using TORDALOR.Terminal.PAX.S300.Extensions;
using TORDALOR.Terminal.PAX.S300.Models;
using TORDALOR.CardPresent.Terminals;
using System.Collections.Generic;

namespace TORDALOR.Terminal.PAX.S300.Processing
{
    /// <summary>
    /// Turns POSLink results into a ValidationResult status and a SemiIntegratedResponse. There are
    /// overloads for payment, manage and batch replies.
    /// </summary>
    public class ResponseParser
    {
        /// <summary>
        /// Returns null only when the transport result is OK and a response object exists. Callers
        /// treat null as "go on and read the result code".
        /// </summary>
        private ValidationResult ValidateResponse(ProcessTransResult ProcessTransresult, PaymentResponse PaymentResponse)
        {
            // The transport result is checked before its Code is read, because reading Code on a
            // null result would throw a NullReferenceException instead of producing a Failed
            // result.
            if (ProcessTransresult == null)
            {
                string str = "Null process trans response from terminal";
                return new ValidationResult { Code = Constants.TORDALORTerminalErr, Message = str, Status = TransactionStatus.Failed };
            }

            // Any transport code other than OK fails here, and the enum name becomes the result
            // Code; the PaymentResponse is not looked at in that case.
            if (ProcessTransresult.Code != ProcessTransResultCode.OK)
            {
                string str = "Process trans error from terminal: " + ProcessTransresult.Code.ToString() + "," + ProcessTransresult.Msg; 
                return new ValidationResult { Code = ProcessTransresult.Code.ToString(), Message = str, Status = TransactionStatus.Failed };
            }

            // This check is reached only after a successful transport call. A missing reply still
            // fails so that GetTransactionStatus can read PaymentResponse.ResultCode without its
            // own null check.
            if (PaymentResponse == null)
            {
                string str = "Null payment response from terminal";
                return new ValidationResult { Code = Constants.TORDALORTerminalErr, Message = str, Status = TransactionStatus.Failed };
            }
            return null;
        }
        
        /// <summary>
        /// Classification has two stages: transport and null problems come back from
        /// ValidateResponse unchanged, and only a well-formed reply reaches the result-code switch.
        /// The returned object is never null.
        /// </summary>
        public ValidationResult GetTransactionStatus(ProcessTransResult ProcessTransresult, PaymentResponse PaymentResponse)
        {
            ValidationResult ValidationResult;

            ValidationResult = ValidateResponse(ProcessTransresult, PaymentResponse);

            if (ValidationResult != null)
            {
                // The result is returned as is, so the transport code or the fixed terminal error
                // code reaches the caller unchanged.
                return ValidationResult;
            }
            // Every branch below sets Message, Code, Reference and Status, so no field of the
            // result is left at its default.
            ValidationResult = new ValidationResult();

            // "000000" is approved, "000100" a soft decline and "100002" a hard decline. Every
            // other code is Failed. For declines, Code and Reference come from the host reply
            // rather than the terminal.
            switch (PaymentResponse.ResultCode)
            {
                case Constants.PaxOK:
                    // On approval the auth code is preferred as Code. An approval with no auth
                    // code falls back to the result code and text.
                    if (!string.IsNullOrEmpty(PaymentResponse.AuthCode))
                    {
                        // Message, not ResultTxt, is paired with the auth code; GetResponseData
                        // makes the same choice, so both views of an approval carry the same text.
                        ValidationResult.Message = PaymentResponse.Message;
                        ValidationResult.Code = PaymentResponse.AuthCode;
                    }
                    else
                    {
                        ValidationResult.Message = PaymentResponse.ResultTxt;
                        ValidationResult.Code = PaymentResponse.ResultCode;
                    }
                    // Reference is taken from RefNum whichever of the two Code sources was used
                    // above.
                    ValidationResult.Reference = PaymentResponse.RefNum;
                    ValidationResult.Status = TransactionStatus.Approved;
                    break;
                case Constants.PaxDecline:
                    ValidationResult.Message = PaymentResponse.Message;
                    ValidationResult.Code = PaymentResponse.HostResponse;
                    ValidationResult.Reference = PaymentResponse.HostCode;
                    ValidationResult.Status = TransactionStatus.Declined;
                    break;
                // The hard-decline code is mapped exactly like the soft decline, so Status is
                // Declined for both, and only the host fields in Code and Reference can tell them
                // apart.
                case Constants.PaxCancel:
                    ValidationResult.Message = PaymentResponse.Message;
                    ValidationResult.Code = PaymentResponse.HostResponse;
                    ValidationResult.Reference = PaymentResponse.HostCode;
                    ValidationResult.Status = TransactionStatus.Declined;
                    break;
                // Any other result code lands here, including a null one, since a switch on a null
                // string goes to default. Code then carries the terminal's own result code, so the
                // caller can still see which one it was.
                default:
                    ValidationResult.Message = PaymentResponse.ResultTxt;
                    ValidationResult.Code = PaymentResponse.ResultCode;
                    ValidationResult.Reference = PaymentResponse.RefNum;
                    ValidationResult.Status = TransactionStatus.Failed;
                    break;
            }
            return ValidationResult;
        }
        
        /// <summary>
        /// Manage replies reuse the single-argument transport check and then add only the
        /// null-reply check, giving the same three failure outcomes as the payment overload.
        /// </summary>
        private ValidationResult ValidateResponse(ProcessTransResult ProcessTransresult, ManageResponse manageResponse)
        {
            ValidationResult ValidationResult = ValidateResponse(ProcessTransresult);

            if (ValidationResult != null)
            {
                return ValidationResult;
            }

            if (manageResponse == null)
            {
                string str = "Null payment response from terminal";
                return new ValidationResult { Code = Constants.TORDALORTerminalErr, Message = str, Status = TransactionStatus.Failed };
            }
            return null;
        }
        /// <summary>
        /// This is the shared transport check with no reply object. A null result is checked first,
        /// then a non-OK code, and each produces Failed; a null return means the transport
        /// succeeded.
        /// </summary>
        private ValidationResult ValidateResponse(ProcessTransResult ProcessTransresult)
        {

            if (ProcessTransresult == null)
            {
                string str = "Null process trans response from terminal";
                return new ValidationResult { Code = Constants.TORDALORTerminalErr, Message = str, Status = TransactionStatus.Failed };
            }

            if (ProcessTransresult.Code != ProcessTransResultCode.OK)
            {
                string str = "Process trans error from terminal: " + ProcessTransresult.Code.ToString() + "," + ProcessTransresult.Msg;
                return new ValidationResult { Code = ProcessTransresult.Code.ToString(), Message = str, Status = TransactionStatus.Failed };
            }
            
            return null;
        }
        
        /// <summary>
        /// Status is Approved for the success code and stays at the enum default, Failed, for any
        /// other.
        /// </summary>
        public ValidationResult GetTransactionStatus(ProcessTransResult ProcessTransresult, ManageResponse manageResponse)
        {
            ValidationResult ValidationResult;

            ValidationResult = ValidateResponse(ProcessTransresult, manageResponse);

            if (ValidationResult != null)
            {
                return ValidationResult;
            }
            ValidationResult = new ValidationResult();
            // Message and Code come from ResultTxt and ResultCode in both branches; only Status
            // differs, and Reference is never set for manage replies.
            string ResultCode = manageResponse.ResultCode;
            switch (ResultCode)
            {
                case Constants.PaxOK:
                    {
                        ValidationResult.Message = manageResponse.ResultTxt;
                        ValidationResult.Code = manageResponse.ResultCode;
                        ValidationResult.Status = TransactionStatus.Approved;
                        break;
                    }
                default:
                    {
                        ValidationResult.Message = manageResponse.ResultTxt;
                        ValidationResult.Code = manageResponse.ResultCode;
                        break;
                    }
            }
            return ValidationResult;
        }
        /// <summary>
        /// These are the same three checks as the payment overload, written inline for batch
        /// replies: a null transport result, a non-OK transport code, then a null reply.
        /// </summary>
        private ValidationResult ValidateResponse(ProcessTransResult ProcessTransresult, BatchResponse Response)
        {

            if (ProcessTransresult == null)
            {
                string str = "Null process trans response from terminal";
                return new ValidationResult { Code = Constants.TORDALORTerminalErr, Message = str, Status = TransactionStatus.Failed };
            }
            if (ProcessTransresult.Code != ProcessTransResultCode.OK)
            {
                string str = "Process trans error from terminal: " + ProcessTransresult.Code.ToString() + "," + ProcessTransresult.Msg;
                return new ValidationResult { Code = ProcessTransresult.Code.ToString(), Message = str, Status = TransactionStatus.Failed };
            }
            if (Response == null)
            {
                string str = "Null payment response from terminal";
                return new ValidationResult { Code = Constants.TORDALORTerminalErr, Message = str, Status = TransactionStatus.Failed };
            }

            return null;
        }
        /// <summary>
        /// Batch replies have no hard-decline case; anything other than "000000" or "000100" is
        /// Failed. Reference is always the host code.
        /// </summary>
        public ValidationResult GetTransactionStatus(ProcessTransResult ProcessTransresult, BatchResponse Response)
        {
            ValidationResult ValidationResult;

            ValidationResult = ValidateResponse(ProcessTransresult, Response);
            if (ValidationResult != null)
            {
                return ValidationResult;
            }

            ValidationResult = new ValidationResult();

            // Unlike the payment overload, the OK branch always uses ResultCode and ResultTxt as
            // Code and Message, with no auth-code preference; a decline takes Code from
            // HostResponse.
            switch (Response.ResultCode)
            {
                case Constants.PaxOK:
                    ValidationResult.Message = Response.ResultTxt;
                    ValidationResult.Code = Response.ResultCode;
                    ValidationResult.Status = TransactionStatus.Approved;
                    ValidationResult.Reference = Response.HostCode;
                    break;
                case Constants.PaxDecline:
                    ValidationResult.Message = Response.Message;
                    ValidationResult.Code = Response.HostResponse;
                    ValidationResult.Status = TransactionStatus.Declined;
                    ValidationResult.Reference = Response.HostCode;
                    break;
                default:
                    ValidationResult.Message = Response.ResultTxt;
                    ValidationResult.Code = Response.ResultCode;
                    ValidationResult.Reference = Response.HostCode;
                    ValidationResult.Status = TransactionStatus.Failed;
                    break;
            }
            return ValidationResult;
        }
        
        /// <summary>
        /// Maps the terminal's CVM digit to a fixed six-character value stored under tag 9F34.
        /// Unknown or missing CVM gives an empty string.
        /// </summary>
        private string GetCVMTag(XElement El)
        {
            // The first CVM element anywhere below the wrapper is used, and its text is compared
            // as an exact string. Example: "2" gives "020000", while a padded " 2" falls to the
            // empty default.
            string CVM = El.XPathSelectElement("//CVM") != null ? El.XPathSelectElement("//CVM").Value : string.Empty;
            switch (CVM)
            {
                case "0":
                    return "000001";
                case "1":
                    return "010002";
                case "2":
                    return "020000";
                case "3":
                    return "030002";
                case "4":
                    return "040002";
                case "5":
                    return "050002";
                case "6":
                    return "1E0000";
                case "7":
                    return "1F0002";
                default:
                    return string.Empty;
            }
        }
        
        /// <summary>
        /// A missing EDCTYPE counts as credit. Any value other than DEBIT or CREDIT throws, and
        /// that aborts response parsing.
        /// </summary>
        private bool Isdebit(XElement El)
        {
            // Only the first EDCTYPE element in the fragment is considered, and the ordinal
            // comparison is case-sensitive, so a lower-case "debit" reaches the throw.
            XElement EDCType = El.XPathSelectElement("//EDCTYPE");
            if (EDCType != null)
            {
                if (EDCType.Value.Equals("DEBIT", StringComparison.Ordinal))
                {
                    return true;
                }
                else if (EDCType.Value.Equals("CREDIT", StringComparison.Ordinal))
                {
                    return false;
                }
                throw new Exception("Unsupported EDC Type : " + EDCType.Value);
            }
            return false;
        }
        
        /// <summary>
        /// Each EMV tag maps to the ExtData element of the same meaning, or to an empty string when
        /// that element is absent, so the dictionary always holds all nine keys.
        /// </summary>
        public SemiIntegratedResponse GetResponseData(PaymentResponse PaymentResponse)
        {
            // A null ExtData interpolates as nothing, giving an empty root, so every lookup below
            // misses: tags are empty strings, entry mode is null and IsDebit is false. Markup that
            // is not well-formed makes Parse throw before any field is read.
            XElement root = XElement.Parse($"<root>{PaymentResponse.ExtData}</root>");
            string CVM = GetCVMTag(root);
            EntryMode? Entrymode = GetEntryMode(root);
            // The helpers run before the dictionary is built, so an unsupported EDCTYPE throws
            // from Isdebit before any response object exists.
            bool isdebit = Isdebit(root);
            // Card type comes from the reply's CardType property, not from ExtData.
            CardType CardType = GetCardType(PaymentResponse.CardType);
            // Keys are EMV tag names written as hex strings. All nine are distinct, so none of the
            // Add calls can throw for a duplicate key.
            Dictionary<string, string> dict = new Dictionary<string, string>();
            // Tag 89 holds the auth code from the reply itself. Null becomes an empty string, so
            // together with the empty fallbacks below no dictionary value is null.
            dict.Add("89", PaymentResponse.AuthCode ?? "");
            dict.Add("98", root.XPathSelectElement("//TC") != null ? root.XPathSelectElement("//TC").Value : "");
            dict.Add("95", root.XPathSelectElement("//TVR") != null ? root.XPathSelectElement("//TVR").Value : "");
            dict.Add("4F", root.XPathSelectElement("//AID") != null ? root.XPathSelectElement("//AID").Value : "");
            dict.Add("9B", root.XPathSelectElement("//TSI") != null ? root.XPathSelectElement("//TSI").Value : "");
            dict.Add("9F36", root.XPathSelectElement("//ATC") != null ? root.XPathSelectElement("//ATC").Value : "");
            dict.Add("50", root.XPathSelectElement("//APPLAB") != null ? root.XPathSelectElement("//APPLAB").Value : "");
            dict.Add("9F12", root.XPathSelectElement("//APPPN") != null ? root.XPathSelectElement("//APPPN").Value : "");
            // 9F34 is the only tag filled from a derived value rather than copied element text.
            dict.Add("9F34", CVM);

            // Token becomes FrontEndToken; a missing element gives an empty string rather than
            // null.
            string Token = root.XPathSelectElement("//Token") != null ? root.XPathSelectElement("//Token").Value : "";
            // Amounts come back in pennies and are divided by 100 below. Example: "1250" becomes
            // 12.50. An unparsable value becomes 0.
            decimal.TryParse(PaymentResponse.ApprovedAmount, out decimal amount);
            // The existence check uses a child-only path, while the read uses a descendant path,
            // so the element is found only when it sits directly under the wrapper.
            decimal.TryParse(root.XPathSelectElement("CashBackAmout") != null ? root.XPathSelectElement("//CashBackAmout").Value : "0", out decimal cashbackAmount);
            
            decimal? tipAmount = GetTip(root);
            string code;
            string message;
            // This is the same auth-code preference as the approval branch of
            // GetTransactionStatus, so Code and Message here match what the status check returned
            // for an approved payment.
            if (!string.IsNullOrEmpty(PaymentResponse.AuthCode))
            {
                code = PaymentResponse.AuthCode;
                message = PaymentResponse.Message;
            }
            else
            {
                code = PaymentResponse.ResultCode;
                message = PaymentResponse.ResultTxt;
            }
            // CurrencyCode is always "840" and IsFSA always false, whatever the terminal returned.
            SemiIntegratedResponse response = new SemiIntegratedResponse
            {
                Code = code,
                FrontEndToken = Token,
                AvsMessage = PaymentResponse.AvsResponse,
                ApprovedAmount = amount / 100M,
                TipAmount = tipAmount,
                CardNumber = PaymentResponse.BogusAccountNum ?? "",
                CardType = CardType,
                Timestamp = DateTime.Now,
                Reference = PaymentResponse.RefNum ?? "",
                CurrencyCode = "840",
                Message = message,
                IsFSA = false,
                IsDebit = isdebit,
                EmvTags = dict,
                EntryMode = Entrymode,
                CardExpirationDate = root.XPathSelectElement("ExpDate") != null ? root.XPathSelectElement("//ExpDate").Value : "",
                CashbackAmount = cashbackAmount / 100M,
                Status = TransactionStatus.Approved
            };
            // Signature and SignatureFormat are not set here; Transaction.Process fills them
            // afterwards when the signature flag is set.
            return response;
        }

        private CardType GetCardType(string cardType)
        {
            // Matching is exact and case-sensitive; a null or lower-case value such as "visa" maps
            // to Other.
            switch (cardType)
            {
                case "VISA":
                    return CardType.Visa;
                case "MASTERCARD":
                    return CardType.MasterCard;
                case "DISCOVER":
                    return CardType.Discover;
                case "AMEX":
                    return CardType.Amex;
                default:
                    return CardType.Other;
            }
        }
        /// <summary>
        /// Returns null when there is no TipAmount child, which differs from a tip of zero.
        /// Example: "300" becomes 3.00.
        /// </summary>
        private decimal? GetTip(XElement el)
        {
            if (el.XPathSelectElement("TipAmount") == null)
                return null;
            decimal.TryParse(el.XPathSelectElement("//TipAmount").Value, out decimal amount);
            // An unparsable value leaves amount at 0, so the result is 0.00 rather than null.
            return amount / 100M;
        }
        /// <summary>
        /// Unlisted codes, including "3", and a missing element give a null entry mode.
        /// </summary>
        private EntryMode? GetEntryMode(XElement El)
        {
            EntryMode? result = null;
            string Emode = El.XPathSelectElement("//PLEntryMode") != null
                ? El.XPathSelectElement("//PLEntryMode").Value : "";
            // The comparison is on the exact text. Example: "2" gives Chip, but "02" matches no
            // case and leaves the result null.
            switch (Emode)
            {
                case "0":
                    result = CardPresent.Terminals.EntryMode.FallbackSwipe;
                    break;
                case "1":
                    result = CardPresent.Terminals.EntryMode.Contactless;
                    break;
                case "2":
                    result = CardPresent.Terminals.EntryMode.Chip;
                    break;
                case "4":
                    result = CardPresent.Terminals.EntryMode.Swipe;
                    break;
                case "5":
                    result = CardPresent.Terminals.EntryMode.Manual;
                    break;
            }
            return result;
        }
    }
}
