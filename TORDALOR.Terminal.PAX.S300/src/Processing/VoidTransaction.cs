using TORDALOR.Terminal.PAX.S300.Models;
using TORDALOR.CardPresent.Terminals.Logging;
using TORDALOR.CardPresent.Terminals;
using POSLink;
using TORDALOR.Terminal.PAX.S300.Extensions;

namespace TORDALOR.Terminal.PAX.S300.Processing
{
    /// <summary>
    /// Voids an earlier transaction by its reference number. Failures are reported through Status
    /// on the returned object, not by exceptions from this class.
    /// </summary>
    public class VoidTransaction
    {
        /// <summary>        
        /// Processes the void of an earlier transaction on the terminal
        /// </summary>        
        /// <param name="Reference">Reference number of the transaction being voided</param>        
        /// <param name="ECRRefNum">ECR reference number sent to the terminal</param>        
        /// <param name="LogService">Log service instance</param>        
        /// <param name="settings">Terminal settings</param>        
        /// <returns>Response object instance</returns>         
        public IVoidResponse Process(string Reference, string ECRRefNum, ILogService LogService, TerminalSettings settings)
        {
            PaymentRequest PaymentRequest = CreateRequest(Reference, ECRRefNum);
            using (PosLink posLink = new PosLink())
            {
                CommSetting CommSetting = new CommSetting();
                CommSetting.TimeOut = settings.Timeout;
                CommSetting.SerialPort = settings.SerialPort;
                CommSetting.CommType = Constants.CommType;
                CommSetting.BaudRate = settings.BaudRate;
                posLink.CommSetting = CommSetting;
                posLink.PaymentRequest = PaymentRequest;
                ProcessTransResult ProcessTransResult = posLink.ProcessTrans();
                PaymentResponse PaymentResponse = posLink.PaymentResponse;
                ResponseParser ResponseParser = new ResponseParser();
                // A null transport result or null response is mapped to Failed with code "999999"
                // or the transport code, so TransStatus is never null here.
                ValidationResult TransStatus = ResponseParser.GetTransactionStatus(ProcessTransResult, PaymentResponse);
                VoidResponse response = new VoidResponse();
                response.Code = TransStatus.Code;
                response.Message = TransStatus.Message;
                response.Reference = TransStatus.Reference;
                response.Status = TransStatus.Status;
                // Logging is skipped when the terminal returned no payment response.
                if (PaymentResponse != null)
                {
                    LoggerExtension.LogValuesFromTerminal(LogService, PaymentResponse);
                }
                return response;
            }
        }
        /// <summary>        
        /// Creates the request        
        /// </summary>        
        /// <param name="reference">Reference number of the transaction being voided</param>        
        /// <param name="ecrrefnum">ECR reference number</param>        
        /// <returns>Payment request object instance</returns>        
        private PaymentRequest CreateRequest(string reference, string ecrrefnum)
        {
            // No amount is sent; the terminal finds the original transaction from OrigRefNum
            // alone.
            PaymentRequest PaymentRequest = new PaymentRequest();
            PaymentRequest.TenderType = PaymentRequest.ParseTenderType("CREDIT");
            PaymentRequest.TransType = PaymentRequest.ParseTransType("VOID");
            PaymentRequest.ECRRefNum = ecrrefnum;
            PaymentRequest.OrigRefNum = reference;
            return PaymentRequest;
        }
    }
}
