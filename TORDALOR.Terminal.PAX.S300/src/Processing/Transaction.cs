/*
 * Runs one card transaction on the terminal. Process logs the request and builds a PaymentRequest
 * with CreateRequest, which uses ConvertTransactionType for the type name. It sends the request
 * over a serial PosLink connection and passes the result and reply to ResponseParser. A reply that
 * is not approved yields a minimal response. An approved reply is parsed in full and, if the reply
 * flags a signature, gets the signature through a second terminal exchange. Any exception is
 * logged and rethrown, wrapped with the type and amount.
 */
using TORDALOR.CardPresent.Terminals;
using POSLink;
using System;
using System.Linq;
using System.Text;
using TORDALOR.Terminal.PAX.S300.Models;
using TORDALOR.Terminal.PAX.S300.Extensions;
using System.Threading;
using TORDALOR.CardPresent.Terminals.Logging;

namespace TORDALOR.Terminal.PAX.S300.Processing
{
    /// <summary>
    /// Runs one sale, return, forced authorisation or authorization request against the terminal and maps
    /// the reply to a SemiIntegratedResponse.
    /// </summary>
    public class Transaction
    {
        private ILogService logService;
        /// <summary>
        /// Shared across calls, so its cached signature directory is worked out only once per
        /// Transaction.
        /// </summary>
        private Signature Signature = new Signature();
        
        public Transaction(ILogService logService)
        {
            this.logService = logService;
        }
        
        public SemiIntegratedResponse Process(ITransactionRequest Request, FullTransactionCode TransactionType, TerminalSettings terminalSettings)
        {
            try
            {
                LoggerExtension.LogRequest(logService, Request);
                // CreateRequest runs before any connection opens, so an unsupported type throws
                // here and is wrapped by the catch below.
                PaymentRequest PaymentRequest = CreateRequest(Request, TransactionType, terminalSettings);
                LoggerExtension.LogPAXRequest(logService, PaymentRequest);
                using (PosLink posLink = new PosLink())
                {
                    CommSetting CommSetting = new CommSetting();
                    CommSetting.BaudRate = terminalSettings.BaudRate;
                    CommSetting.CommType = Constants.CommType;
                    CommSetting.SerialPort = terminalSettings.SerialPort;
                    CommSetting.TimeOut = terminalSettings.Timeout;
                    posLink.CommSetting = CommSetting;
                    posLink.PaymentRequest = PaymentRequest;
                    ProcessTransResult ProcessTransResult = posLink.ProcessTrans();
                    PaymentResponse PaymentResponse = posLink.PaymentResponse;
                    ResponseParser ResponseParser = new ResponseParser();                    
                    // The status is worked out from both the transport result and the payment
                    // reply.
                    ValidationResult TransStatus = ResponseParser.GetTransactionStatus(ProcessTransResult, PaymentResponse);
                    SemiIntegratedResponse response = new SemiIntegratedResponse();
                    // Any status other than Approved returns early. It carries only the code,
                    // message, status, reference and the local time, with no amounts or card data.
                    if (TransStatus.Status != TransactionStatus.Approved)
                    {
                        response.Code = TransStatus.Code;
                        response.Message = TransStatus.Message;                      
                        response.Status = TransStatus.Status;
                        response.Reference = TransStatus.Reference;
                        response.Timestamp = DateTime.Now;
                        logService.LogError($"{response.Code} , {response.Message}, {response.Reference}");
                        return response;
                    }                    
                    // This replaces the object created above, so nothing set on the earlier
                    // instance carries over.
                    response = ResponseParser.GetResponseData(PaymentResponse);
                    response.SignatureFormat = null;
                    // The signature is fetched only when the reply's ExtData holds SignStatusNum
                    // equal to 1. It needs a separate GETSIGNATURE exchange after this payment
                    // exchange.
                    if (Signature.GetSignatureFlag(PaymentResponse))
                    {
                        response.Signature = Signature.GetSignature(logService, terminalSettings);
                        response.SignatureFormat = ImageType.JPG;
                    }
                    LoggerExtension.LogValuesFromTerminal(logService, PaymentResponse);
                    LoggerExtension.LogValuesToAPI(logService, response);
                    return response;
                }
            }
            catch(Exception ex)
            {
                // The "$" is a literal before the amount, giving text such as "... of Sale for
                // $12.50. ". The original exception is kept as the inner exception.
                string str = $"Exception during transaction processing of {TransactionType.ToString()} for ${Request.Amount}. ";
                logService.LogError(str + ex.ToString());
                throw new Exception(str, ex);
            }
            
        }
        
        /// <summary>
        /// Amounts go to the terminal in pennies. Tax is omitted for authorization requests and when it
        /// is zero or negative.
        /// </summary>
        private PaymentRequest CreateRequest(ITransactionRequest request,   FullTransactionCode type, TerminalSettings settings)
        {
            PaymentRequest PaymentRequest = new PaymentRequest();
            string TransactionType = ConvertTransactionType(type);
            PaymentRequest.TenderType = PaymentRequest.ParseTenderType("CREDIT");
            PaymentRequest.TransType = PaymentRequest.ParseTransType(TransactionType);
            PaymentRequest.Amount = request.Amount.ToPennies();
            // The ECR reference comes from the settings rather than from the request, so every
            // request made with the same settings sends the same value.
            PaymentRequest.ECRRefNum = settings.ECRRefNum;
            PaymentRequest.InvNum = request.OrderNumber;

            if (type != FullTransactionCode.Authorization && request.TaxAmount > 0)
            {
                PaymentRequest.TaxAmt = request.TaxAmount.ToPennies();
            }

           // ExtData is built as concatenated XML elements with no root element. It stays empty
           // when none of the conditions below apply.
           StringBuilder extdata = new StringBuilder();
            if (!string.IsNullOrEmpty(request.CustomerNumber))
            {
                extdata.AppendFormat("<CustomerCode>{0}</CustomerCode>", request.CustomerNumber);
            }
            // The SignatureCapture element is added for every transaction type whenever the
            // settings require a signature.
            if (settings.SignatureRequired)
            {
                extdata.Append("<SignatureCapture>1</SignatureCapture>");
            }

            // Authorization and return never carry a tip. For the other types a non-zero tip is sent as
            // an amount; otherwise, if TipRequired is set, the terminal is asked to prompt for
            // one.
            switch (type)
            {
                case FullTransactionCode.Authorization:
                case FullTransactionCode.Refund:
                    break;
                default:
                    // A null tip or a tip of 0 falls through to the prompt. For example, TipAmount
                    // 0 with TipRequired set adds TipRequest, while a TipAmount of 2.00 is sent as
                    // TipAmt instead.
                    if (request.TipAmount.HasValue && (request.TipAmount.Value != 0))
                    {
                        PaymentRequest.TipAmt = request.TipAmount.Value.ToPennies();
                    }
                    else if (settings.TipRequired)
                    {
                        extdata.Append("<TipRequest>1</TipRequest>");
                    }
                    break;
            }
            // A forced sale needs request.Force populated, because it supplies the card number,
            // expiry date and authorization code. If it is null, the dereference throws, and
            // Process wraps the exception.
            if (type == FullTransactionCode.Force)
            {
                extdata.AppendFormat("<Account>{0}</Account>", request.Force.CardNumber);
                extdata.AppendFormat("<ExpDate>{0}</ExpDate>", request.Force.ExpirationDate);
                PaymentRequest.AuthCode = request.Force.AuthorizationCode;
            }
            PaymentRequest.ExtData = extdata.ToString();
            return PaymentRequest;
        }
        
        /// <summary>
        /// Authorization is sent as an AUTH transaction. Any other type not listed, including void,
        /// throws.
        /// </summary>
        private string ConvertTransactionType(FullTransactionCode Type)
        {
            switch (Type)
            {
                case FullTransactionCode.Sale:
                    return "SALE";
                case FullTransactionCode.Refund:
                    return "RETURN";
                case FullTransactionCode.Force:
                    return "FORCEAUTH";
                case FullTransactionCode.Authorization:
                    return "AUTH";
                default:
                    throw new Exception($"Invalid transaction type : { Type.ToString()}");
            }
        }
    }
}
