/*
 * Extension methods on ILogService that turn the objects at each stage of a terminal exchange into
 * multi-line info entries: the POS request, the request sent to the PAX terminal, the values
 * returned by the terminal, and the values handed back to the Card Present API. Each method builds
 * one string with a StringBuilder, one "label : value" line per field, and writes it with a single
 * LogInfo call, so a whole object appears as one log entry. The response-side methods catch
 * exceptions raised while building the entry and log them as errors instead of throwing. A private
 * helper cuts selected elements out of an ExtData XML fragment.
 */
using POSLink;
using TORDALOR.CardPresent.Terminals;
using TORDALOR.CardPresent.Terminals.Logging;
using TORDALOR.Terminal.PAX.S300.Extensions;
using TORDALOR.Terminal.PAX.S300.Models;
using System;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;

namespace TORDALOR.Terminal.PAX.S300
{
    public static class LoggerExtension
    {
        /// <summary>
        /// Logs the five POS-side request fields. There is no try/catch here, so an exception such
        /// as one from a null Request reaches the caller. The header has no line break and every
        /// field line ends with a space, CR and LF, so the first field shares the header's line,
        /// e.g. "Request from POS : Order Number : 1001".
        /// </summary>
        public static void LogRequest(this ILogService Logger, ITransactionRequest Request)
        {
            var log = new StringBuilder();
            // {0} is the label and {1} the value; AppendFormat formats a null value as an empty
            // string, so a missing field shows as the label followed by an empty value.
            var lineFormat = "{0} : {1} \r\n";

            log.Append("Request from POS : ");
            log.AppendFormat(lineFormat, "Order Number", Request.OrderNumber);
            log.AppendFormat(lineFormat, "Amount", Request.Amount);
            log.AppendFormat(lineFormat, "Reference", Request.Reference);
            log.AppendFormat(lineFormat, "TaxAmount", Request.TaxAmount);
            log.AppendFormat(lineFormat, "TipAmount", Request.TipAmount);
            Logger.LogInfo(log.ToString());
        }

        /// <summary>
        /// Logs the PaymentRequest as it is handed to POSLink, under the terminal's own field names
        /// (InvNum, TaxAmt, TipAmt); the values are written as they were set on the request, with
        /// no conversion.
        /// </summary>
        public static void LogPAXRequest(this ILogService Logger, PaymentRequest Request)
        {
            var log = new StringBuilder();
            var lineFormat = "{0} : {1} \r\n";

            log.Append("Request To PAX terminal : ");
            log.AppendFormat(lineFormat, "Invoice Number", Request.InvNum);
            log.AppendFormat(lineFormat, "Amount", Request.Amount);
            log.AppendFormat(lineFormat, "TaxAmt", Request.TaxAmt);
            log.AppendFormat(lineFormat, "TipAmt", Request.TipAmt);
            Logger.LogInfo(log.ToString());
        }

        /// <summary>
        /// Logs the capture result returned to the API. Any exception while building the entry, for
        /// instance from a null Response, is caught and logged as an error, so a logging failure
        /// does not propagate into the capture that called it.
        /// </summary>
        public static void LogValuesToAPI(this ILogService Logger, CaptureResponse Response)
        {
            try
            {
                var log = new StringBuilder();
                var lineFormat = "{0} : {1} \r\n";

                log.Append("Values to Card Present API : ");
                log.AppendFormat(lineFormat, "ApprovedAmount", Response.ApprovedAmount);
                log.AppendFormat(lineFormat, "Code", Response.Code);
                log.AppendFormat(lineFormat, "Message", Response.Message);
                log.AppendFormat(lineFormat, "Reference", Response.Reference);
                // The signature string itself is not written; only its length is, or a fixed note
                // when it is null or empty, so a 4,000-character image gives "Signature Length :
                // 4000".
                if (!string.IsNullOrEmpty(Response.Signature))
                {
                    log.AppendFormat(lineFormat, "Signature Length", Response.Signature.Length);
                }
                else
                {
                    log.AppendFormat(lineFormat, "Signature Length", "No Signature Image");
                }
                log.AppendFormat(lineFormat, "SignatureFormat", Response.SignatureFormat);
                log.AppendFormat(lineFormat, "Status", Response.Status);
                log.AppendFormat(lineFormat, "TipAmount", Response.TipAmount);
                Logger.LogInfo(log.ToString());

            }
            catch (Exception ex)
            {
                Logger.LogError("Error logging values to Card Present API : " + ex.Message);
            }
        }

        /// <summary>
        /// Only the signature length is logged, never the image itself.
        /// </summary>
        public static void LogValuesToAPI(this ILogService Logger, SemiIntegratedResponse Response)
        {
            // Same layout and error handling as the CaptureResponse overload, with the card, AVS,
            // cashback, currency, entry mode, debit/FSA and timestamp fields of a full transaction
            // response added.
            try
            {
                var log = new StringBuilder();
                var lineFormat = "{0} : {1} \r\n";

                log.Append("Values to Card Present API : ");
                log.AppendFormat(lineFormat, "ApprovedAmount", Response.ApprovedAmount);
                log.AppendFormat(lineFormat, "AvsMessage", Response.AvsMessage);
                log.AppendFormat(lineFormat, "CardNumber", Response.CardNumber);
                log.AppendFormat(lineFormat, "CardType", Response.CardType);
                log.AppendFormat(lineFormat, "CashbackAmount", Response.CashbackAmount);
                log.AppendFormat(lineFormat, "Code", Response.Code);
                log.AppendFormat(lineFormat, "CurrencyCode", Response.CurrencyCode);
                log.AppendFormat(lineFormat, "EntryMode", Response.EntryMode);
                log.AppendFormat(lineFormat, "IsDebit", Response.IsDebit);
                log.AppendFormat(lineFormat, "IsFSA", Response.IsFSA);
                log.AppendFormat(lineFormat, "Message", Response.Message);
                log.AppendFormat(lineFormat, "Reference", Response.Reference);
                if (!string.IsNullOrEmpty(Response.Signature))
                {
                    log.AppendFormat(lineFormat, "Signature Length", Response.Signature.Length);
                }
                else
                {
                    log.AppendFormat(lineFormat, "Signature Length", "No Signature Image");
                }
                log.AppendFormat(lineFormat, "SignatureFormat", Response.SignatureFormat);
                log.AppendFormat(lineFormat, "Status", Response.Status);
                log.AppendFormat(lineFormat, "Timestamp", Response.Timestamp);
                log.AppendFormat(lineFormat, "TipAmount", Response.TipAmount);
                Logger.LogInfo(log.ToString());
            }
            catch (Exception ex)
            {
                Logger.LogError("Error logging values to Card Present API : " + ex.Message);
            }
        }


        /// <summary>
        /// Logs the PaymentResponse as POSLink returned it, before any parsing, so it can be
        /// compared with what LogValuesToAPI later reports. Several fields are logged under labels
        /// that differ from their property names: Message as HostMsg, ResultCode as TerminalCode,
        /// ResultTxt as TerminalMsg and RefNum as TerminalRefNum.
        /// </summary>
        public static void LogValuesFromTerminal(this ILogService Logger, PaymentResponse PaymentResponse)
        {
            try
            {
                var log = new StringBuilder();
                var lineFormat = "{0} : {1} \r\n";

                log.Append("Values from terminal : ");
                // Each value falls back to the literal text "null", so an absent field can be told
                // apart from an empty string, which would otherwise print as nothing.
                log.AppendFormat(lineFormat, "HostResponse", PaymentResponse.HostResponse ?? "null");
                log.AppendFormat(lineFormat, "HostMsg", PaymentResponse.Message ?? "null");
                log.AppendFormat(lineFormat, "TerminalCode", PaymentResponse.ResultCode ?? "null");
                log.AppendFormat(lineFormat, "TerminalMsg", PaymentResponse.ResultTxt ?? "null");
                log.AppendFormat(lineFormat, "ApprovedAmount", PaymentResponse.ApprovedAmount ?? "null");
                log.AppendFormat(lineFormat, "AvsResponse", PaymentResponse.AvsResponse ?? "null");
                log.AppendFormat(lineFormat, "BogusAccountNum", PaymentResponse.BogusAccountNum ?? "null");
                log.AppendFormat(lineFormat, "CardType", PaymentResponse.CardType ?? "null");
                log.AppendFormat(lineFormat, "CvResponse", PaymentResponse.CvResponse ?? "null");
                log.AppendFormat(lineFormat, "TerminalRefNum", PaymentResponse.RefNum ?? "null");
                log.AppendFormat(lineFormat, "RequestedAmount", PaymentResponse.RequestedAmount ?? "null");
                log.AppendFormat(lineFormat, "Timestamp", PaymentResponse.Timestamp ?? "null");
                log.AppendFormat(lineFormat, "HostCode", PaymentResponse.HostCode ?? "null");
                log.AppendFormat(lineFormat, "AuthCode", PaymentResponse.AuthCode ?? "null");
                Logger.LogInfo(log.ToString());
            }
            catch (Exception ex)
            {
                Logger.LogError("Error logging  values from terminal : " + ex.Message);
            }
        }

        /// <summary>
        /// Returns extData with one Token, PhoneNum, Birth, PLNameOnCard and PLZip element each cut
        /// out, from opening tag through closing tag. For each tag it finds the first opening and
        /// first closing tag and removes the span between them; e.g. in
        /// "&lt;A&gt;1&lt;/A&gt;&lt;Token&gt;x&lt;/Token&gt;" the start is 8 and the end is 16 + 8
        /// = 24, so Remove(8, 16) leaves "&lt;A&gt;1&lt;/A&gt;". An exception, for instance from a
        /// null extData, is logged and yields an empty string.
        /// </summary>
        private static string FilterExtData(string extData, ILogService Logger)
        {
            try
            {
                // Ordinal comparison matches the tag text exactly and case-sensitively, so
                // "<token>" would not be found.
                var startindex = extData.IndexOf("<Token>", StringComparison.Ordinal);
                var endindex = extData.IndexOf("</Token>", StringComparison.Ordinal) + "</Token>".Length;
                if (startindex > 0)
                {
                    extData = extData.Remove(startindex, endindex - startindex);
                }

                // Each search runs on the string already shortened by the previous removal, so
                // indexes are always taken from the current text.
                startindex = extData.IndexOf("<PhoneNum>", StringComparison.Ordinal);
                endindex = extData.IndexOf("</PhoneNum>", StringComparison.Ordinal) + "</PhoneNum>".Length;
                if (startindex > 0)
                {
                    extData = extData.Remove(startindex, endindex - startindex);
                }


                startindex = extData.IndexOf("<Birth>", StringComparison.Ordinal);
                endindex = extData.IndexOf("</Birth>", StringComparison.Ordinal) + "</Birth>".Length;
                if (startindex > 0)
                {
                    extData = extData.Remove(startindex, endindex - startindex);
                }

                startindex = extData.IndexOf("<PLNameOnCard>", StringComparison.Ordinal);
                endindex = extData.IndexOf("</PLNameOnCard>", StringComparison.Ordinal) + "</PLNameOnCard>".Length;
                if (startindex > 0)
                {
                    extData = extData.Remove(startindex, endindex - startindex);
                }

                startindex = extData.IndexOf("<PLZip>", StringComparison.Ordinal);
                endindex = extData.IndexOf("</PLZip>", StringComparison.Ordinal) + "</PLZip>".Length;
                if (startindex > 0)
                {
                    extData = extData.Remove(startindex, endindex - startindex);
                }


            }
            catch (Exception ex)
            {
                Logger.LogError("Error filtering extdata : " + ex.Message);
                // An empty string rather than the partly filtered text is returned, so a failure
                // passes on none of the elements that might still be present.
                return string.Empty;
            }

            return extData;

        }

    }
}
