/*
 * Clears the PAX terminal through two POSLink manage requests, RESET followed by RESETMSR, each on
 * its own PosLink instance. CallSDKReset checks each stage of the exchange in turn and throws on
 * the first failure, so a failed RESET stops Process before RESETMSR is sent and the exception
 * reaches the caller. Every failure is logged before the throw with the request type in the
 * message, so the log shows which request failed and at which stage.
 */
using POSLink;
using TORDALOR.CardPresent.Terminals.Logging;
using TORDALOR.Terminal.PAX.S300.Models;
using System;

namespace TORDALOR.Terminal.PAX.S300.Processing
{
    public class ResetTransaction
    {
        private ILogService LogService;

        public ResetTransaction(ILogService logService)
        {
            LogService = logService;
        }

        /// <summary>
        /// Returns nothing; success means both requests completed without throwing.
        /// </summary>
        public void Process(TerminalSettings settings)
        {
           CallSDKReset("RESET", settings);
           CallSDKReset("RESETMSR", settings);
          
        }

        /// <summary>
        /// The checks run in a fixed order: a null process result, then an SDK result code other
        /// than OK, then a null ManageResponse, then a terminal ResultCode other than
        /// Constants.PaxOK. The "process" wording marks SDK-level failures and the "response"
        /// wording terminal replies, e.g. "RESETMSR failed. Terminal response code : X , Terminal
        /// response message : Y".
        /// </summary>
        private void CallSDKReset(string SDKTransactionType, TerminalSettings settings)
        {
            var MessageToReturn = string.Empty;
            var ProcessFailFormat = "{0} failed. Terminal process code : {1} , Terminal process message : {2}";
            var ResponseFailFormat = "{0} failed. Terminal response code : {1} , Terminal response message : {2}";

            using (var poslink = new PosLink())
            {
               
                //  Build Comm Settings
                poslink.CommSetting = new CommSetting()
                {
                    TimeOut = settings.Timeout,
                    BaudRate = settings.BaudRate,
                    CommType = Constants.CommType,
                    SerialPort = settings.SerialPort,
                };

                //  Build Request Parameters
                var Request = new POSLink.ManageRequest();
                Request.TransType = Request.ParseTransType(SDKTransactionType);
                poslink.ManageRequest = Request;

                //  Sent Request to Device
                var TerminalResult = poslink.ProcessTrans();
                if (TerminalResult == null)
                {
                    //  Process has failed, failure in SDK
                    MessageToReturn = string.Format("{0} failed. Null Reset process response from terminal", SDKTransactionType);
                    LogService.LogError(MessageToReturn);
                    throw new Exception(MessageToReturn);
                }

                // The ManageResponse is read only after the SDK reports OK, so a failed exchange
                // is reported with the SDK's own code and message rather than as a missing
                // response.
                if (TerminalResult.Code != ProcessTransResultCode.OK)
                {
                    //  Process has not succeeded, error with the terminal message queue
                    MessageToReturn = string.Format(ProcessFailFormat, SDKTransactionType, TerminalResult.Code.ToString(), TerminalResult.Msg);
                    LogService.LogError(MessageToReturn);
                    throw new Exception(MessageToReturn);
                }

                var Response = poslink.ManageResponse;
                if (Response == null)
                {
                    //  Null Response Object from POSLink 
                    MessageToReturn = string.Format("{0} failed. Null Reset response object from terminal", SDKTransactionType);
                    LogService.LogError(MessageToReturn);
                    throw new Exception(MessageToReturn);
                }

                if (Response.ResultCode != Constants.PaxOK)
                {
                    MessageToReturn = string.Format(ResponseFailFormat, SDKTransactionType, Response.ResultCode, Response.ResultTxt);
                    LogService.LogError(MessageToReturn);
                    throw new Exception(MessageToReturn);
                }

            }
        }
    }
}
