/*
 * Captures a previously authorized credit amount on the PAX terminal: CreateRequest builds a
 * POSTAUTH PaymentRequest that refers to the original authorization, and Process sends it through
 * POSLink and maps the reply to a CaptureResponse. ResponseParser decides the status; only an
 * approved reply is read further for approved amount, tip and signature, and only then are the
 * terminal values and API values logged. Customer code, signature capture and an on-terminal tip
 * prompt are requested as XML fragments in ExtData.
 */
using POSLink;
using TORDALOR.CardPresent.Terminals;
using TORDALOR.CardPresent.Terminals.Logging;
using TORDALOR.Terminal.PAX.S300.Extensions;
using TORDALOR.Terminal.PAX.S300.Models;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;

namespace TORDALOR.Terminal.PAX.S300.Processing
{
    public class Capture
    {

        /// <summary>
        /// The logger and settings are passed on each call rather than held in fields, so a Capture
        /// instance carries no state between calls.
        /// </summary>
        public CaptureResponse Process(ICaptureRequest request, ILogService logService, TerminalSettings settings)
        {

            var CaptureRequest = CreateRequest(request, settings);
            using (var poslink = new PosLink())
            {
                poslink.CommSetting = new CommSetting()
                {
                    BaudRate = settings.BaudRate,
                    CommType = Constants.CommType,
                    SerialPort = settings.SerialPort,
                    TimeOut = settings.Timeout
                };
                poslink.PaymentRequest = CaptureRequest;

                var result = poslink.ProcessTrans();

                var response = poslink.PaymentResponse;

                var responseparser = new ResponseParser();

                var validation = responseparser.GetTransactionStatus(result, response);

                var Response = new CaptureResponse()
                {
                    Code = validation.Code,
                    Message = validation.Message,
                    Status = validation.Status,
                    Reference = validation.Reference,
                };

                // A capture that is not approved is logged with code, message and reference and
                // returned with approved amount, tip and signature left unset.
                if (validation.Status != TransactionStatus.Approved)
                {
                    logService.LogError(string.Format("{0} , {1}, {2}", Response.Code, Response.Message, Response.Reference));
                    return Response;
                }


                // The approved amount is read as cents and a failed parse leaves 0, so "2599"
                // becomes 25.99 and an empty value becomes 0.
                decimal.TryParse(response.ApprovedAmount,out decimal amt);
                Response.ApprovedAmount = amt / 100M;


                // Wrapping ExtData in a root element lets several sibling elements, or none, parse
                // as one document; a null or empty ExtData gives "<root></root>". ExtData that is
                // not well-formed XML makes XElement.Parse throw, and that exception propagates to
                // the caller.
                var xml = XElement.Parse(string.Format("<root>{0}</root>", response.ExtData));

                // Without a TipAmount child of the root the string "0" is parsed, giving a tip of
                // 0; a value such as "300" becomes 3.00 after the division.
                decimal.TryParse(xml.XPathSelectElement("TipAmount") != null ? xml.XPathSelectElement("//TipAmount").Value : "0", out decimal tipamt);
                Response.TipAmount = tipamt / 100M;

                var sig = new Signature();
               

                // SignatureFormat is set only together with Signature, so a null format goes with
                // a response that carries no image.
                Response.SignatureFormat = null;

                if (sig.GetSignatureFlag(response))
                {
                    Response.Signature = sig.GetSignature(logService, settings);
                    Response.SignatureFormat = CardPresent.Terminals.ImageType.JPG;
                }


                //  Log Response From Terminal
                logService.LogValuesFromTerminal(response);
                logService.LogValuesToAPI(Response);

                return Response;
            }
        }

        /// <summary>
        /// Builds the POSTAUTH request: OrigRefNum ties it to the earlier authorization through the
        /// reference the caller holds, and ExtData carries the optional instructions as
        /// concatenated XML elements, empty when none apply.
        /// </summary>
        private PaymentRequest CreateRequest(ICaptureRequest request, TerminalSettings settings)
        {

            var CaptureRequest = new PaymentRequest();
            CaptureRequest.TenderType = CaptureRequest.ParseTenderType("CREDIT");
            CaptureRequest.TransType = CaptureRequest.ParseTransType("POSTAUTH");
            CaptureRequest.Amount = request.Amount.ToPennies();
            CaptureRequest.ECRRefNum = settings.ECRRefNum;
            CaptureRequest.TaxAmt = request.TaxAmount.ToPennies();
            CaptureRequest.OrigRefNum = request.Reference;
            var extdata = new StringBuilder();

            if (!string.IsNullOrEmpty(request.CustomerNumber))
            {
                extdata.AppendFormat("<CustomerCode>{0}</CustomerCode>", request.CustomerNumber);
            }
            if (settings.SignatureRequired)
            {
                extdata.Append("<SignatureCapture>1</SignatureCapture>");
            }
            // A tip given by the caller (non-null and non-zero) is sent directly and the terminal
            // is not asked for one; only when no tip is given and the settings require one is
            // TipRequest added, so the tip is entered on the terminal.
            if (request.TipAmount != null && request.TipAmount.Value != 0.00M)
            {
                CaptureRequest.TipAmt = request.TipAmount.Value.ToPennies();
            }
            else
            {//Asked for tip from terminal 
                if (settings.TipRequired)
                {
                    extdata.Append("<TipRequest>1</TipRequest>");
                }
            }

            CaptureRequest.ExtData = extdata.ToString();

            return CaptureRequest;
        }

    }
}
