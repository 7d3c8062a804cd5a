/*
 * Reads terminal configuration from ISettings into typed properties and checks it as it goes. The
 * constructor throws on a malformed flag, on a missing Timeout, SerialPort, BaudRate or ECR
 * reference, or on a baud rate it does not allow, and then logs the accepted values. SetCashBack
 * is a separate call made on the built instance. It re-reads CashBackAmountOptions, converts each
 * decimal amount to a penny string through ToPennies, and sends the comma-joined list to the
 * terminal as a POSLink SETVAR request. A bad amount or a terminal code other than PaxOK is logged
 * and thrown.
 */
using TORDALOR.CardPresent.Terminals;
using TORDALOR.CardPresent.Terminals.Logging;
using TORDALOR.Terminal.PAX.S300.Extensions;
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace TORDALOR.Terminal.PAX.S300.Models
{
    public class TerminalSettings
    {
        public bool SignatureRequired { get; set; }

        public bool TipRequired { get; set; }

        public string UART { get; set; }

        public string Timeout { get; set; }

        public string Port { get; set; }

        public string ECRRefNum { get; set; }

        public string SerialPort { get; set; }
        public string BaudRate { get; set; } 

        //API to PAX S300 Technical Manual_v3.18.pdf
        //To set the cash back amount options, the ECR should
        //send the POSLink request DLL to the EDC, with TransType = SETVAR and
        //EDCType =DEBIT, with the following input parameters:
        //VarName = cashBack
        //VarValue = 1st Amount[, 2nd amount, 3rd amount, 4th amount, 5th amount]and return the following POSLink response DLL to the ECR with
        //the Result fields
        private ILogService LogService { get; set; }

        /// <summary>
        /// Settings are read and checked together, so any bad or missing value stops construction
        /// with an exception before the summary is logged. CashBackAmountOptions is read here only
        /// for that log line.
        /// </summary>
        public TerminalSettings(ISettings terminalSettings, ILogService logService)
        {
            LogService = logService;

            #region SignatureRequired

            var signatureRequired = terminalSettings.Get("SignatureRequired");

            // An unset SignatureRequired turns signatures on. Otherwise only the exact strings "1"
            // and "0" are accepted, so "true" or " 1" throws.
            if (string.IsNullOrEmpty(signatureRequired))
            {
                //default to true
                SignatureRequired = true;
            }
            else if (signatureRequired.Equals("1", StringComparison.Ordinal))
            {
                SignatureRequired = true;
            }
            else if (signatureRequired.Equals("0", StringComparison.Ordinal))
            {
                SignatureRequired = false;
            }
            else
            {
                throw new Exception("Invalid SignatureRequired parameter");
            }

            #endregion 

            #region TipRequired

            var tipRequired = terminalSettings.Get("TipRequired");

            // Unlike SignatureRequired, an unset TipRequired leaves the property at its default of
            // false instead of throwing.
            if (!string.IsNullOrEmpty(tipRequired))
            {
                if (tipRequired.Equals("1", StringComparison.Ordinal))
                {
                    TipRequired = true;
                }
                else if (tipRequired.Equals("0", StringComparison.Ordinal))
                {
                    TipRequired = false;
                }
                else
                {
                    throw new Exception("Invalid TipRequired parameter");
                }
            }

            #endregion

            Timeout = terminalSettings.Get("Timeout");

            SerialPort = terminalSettings.Get("SerialPort");
            BaudRate = terminalSettings.Get("BaudRate");

            ECRRefNum = terminalSettings.Get("ECRReferenceNum");

            var cashbackAmtOptions = terminalSettings.Get("CashBackAmountOptions");

            #region Setting Validation

            if (string.IsNullOrEmpty(Timeout))
            {
                throw new Exception("Timeout connect setting is null or empty");
            }

            if (string.IsNullOrEmpty(SerialPort))
            {
                throw new Exception("Serial Port connect setting is null or empty");
            }

            if (string.IsNullOrEmpty(BaudRate))
            {
                throw new Exception("Baud Rate connect setting is null or empty");
            }

            // Ordinal comparison needs an exact match, so "19200" or "9600 " with a trailing space
            // is rejected.
            if ((!BaudRate.Equals("9600", StringComparison.Ordinal))
                &&
                (!BaudRate.Equals("115200", StringComparison.Ordinal))
               )
            {
                throw new Exception("Baud Rate must be 9600 or 115200");
            }

            if (string.IsNullOrEmpty(ECRRefNum))
            {
                throw new Exception("ECR Reference Number connect setting is null or empty");
            }

            #endregion 

            var sb = new StringBuilder();
            var format = "{0} : {1} || ";

            sb.AppendFormat(format, "Timeout", Timeout);
            sb.AppendFormat(format, "SerialPort", SerialPort);
            sb.AppendFormat(format, "BaudRate", BaudRate);
            sb.AppendFormat(format, "ECRReferenceNum", ECRRefNum);
            sb.AppendFormat(format, "SignatureRequired", SignatureRequired);
            sb.AppendFormat(format, "CashBackAmountOptions", cashbackAmtOptions);

            LogService.LogInfo(string.Format("Terminal Settings : {0}", sb.ToString()));
        }

        /// <summary>
        /// Nothing is sent when the setting is empty, but the completion message is still logged.
        /// Parse errors and terminal failures throw out of this call before that log line is
        /// reached.
        /// </summary>
        public void SetCashBack(ISettings terminalSettings)
        {
            var cashBackAmountOptions = terminalSettings.Get("CashBackAmountOptions");

            if (!string.IsNullOrEmpty(cashBackAmountOptions))
            {
                //convert to PAX format
                var cashBackAmountOptionsPAXFormat = ConvertToPAXFormat(cashBackAmountOptions);

                SetCashBack(cashBackAmountOptionsPAXFormat);
            }

            LogService.LogInfo("Set cashback completed.");
        }

        private void SetCashBack(string cashBackAmountOptions)
        {
            // The PosLink instance is disposed when the block ends, whether the request succeeds
            // or throws.
            using (POSLink.PosLink link = new POSLink.PosLink())
            {
                POSLink.ManageRequest manageRequest = new POSLink.ManageRequest();
                manageRequest.TransType = manageRequest.ParseTransType("SETVAR");
                manageRequest.EDCType = manageRequest.ParseEDCType("DEBIT");
                manageRequest.VarName = "cashBack";

                manageRequest.VarValue = cashBackAmountOptions;

                link.ManageRequest = manageRequest;

                var result = link.ProcessTrans();
                var parser = new Processing.ResponseParser();

                // Only the parsed code decides success. Any value other than PaxOK is logged and
                // thrown, and the terminal's message is carried in the exception text.
                var validation = parser.GetTransactionStatus(result, link.ManageResponse);

                if (validation.Code != Constants.PaxOK)
                {
                    var message = string.Format(
                        "Unable to set the cashback amount options. Error from terminal. Code : {0}, Message : {1}",
                        validation.Code,
                        validation.Message
                        );

                    LogService.LogError(message);

                    throw new Exception(message);
                }
            }
        }

        /// <summary>
        /// Example: "10.00,20.50,5" splits into three entries and becomes "1000,2050,500".
        /// Fractions below a penny are cut off, not rounded, so "1.009" gives "100". The comma is
        /// the separator, so amounts cannot contain thousands separators.
        /// </summary>
        private string ConvertToPAXFormat(string cashBackSetting)
        {
            string[] arr = cashBackSetting.Split(',');

            try
            {
                for (int i = 0; i < arr.Length; i++)
                {
                    // The amounts are read with the invariant culture, whatever the machine's; an
                    // empty entry, as in "10.00,,20.00", fails here and throws.
                    arr[i] = Convert.ToDecimal(arr[i], CultureInfo.InvariantCulture).ToPennies();
                }
            }
            catch (Exception ex)
            {
                // The message quotes the whole setting string, and the original parse error is
                // kept as the inner exception.
                var message = string.Format("Invalid cashback setting {0}. Correct setting example : 10.00,20.00,30.00,50.00", cashBackSetting);

                LogService.LogError(message);

                throw new Exception(message, ex);
            }

            var cashBackSettingPAX = new StringBuilder();

            // Each amount is written with a comma in front of it, so the built string starts with
            // one extra separator.
            foreach (var arrItem in arr)
            {
                cashBackSettingPAX.AppendFormat(",{0}", arrItem);
            }

            // Split returns at least one entry, so the builder is never empty here, and this
            // removes the leading comma.
            if (cashBackSettingPAX.Length > 0)
            {
                cashBackSettingPAX.Remove(0, 1);
            }

            return cashBackSettingPAX.ToString();
        }
    }
}
