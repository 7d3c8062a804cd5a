/*
 * Closes the current batch on the PAX terminal through POSLink and turns the terminal's reply into
 * a TerminalBatchResponse. Process sends a single BATCHCLOSE request, lets ResponseParser decide
 * the status, and only for an approved close adds the batch totals: an item count and a net amount
 * summed over the seven tender categories the BatchResponse reports. The totals arrive as strings
 * and are parsed leniently, so an unreadable figure counts as zero. The logger given to the
 * constructor is kept for error and totals logging.
 */
using POSLink;
using TORDALOR.CardPresent.Terminals;
using TORDALOR.CardPresent.Terminals.Logging;
using TORDALOR.Terminal.PAX.S300.Models;
using System.Text;

namespace TORDALOR.Terminal.PAX.S300.Processing
{
    public class Batch
    {

        private ILogService LogService;

        public Batch(ILogService logService)
        {
            LogService = logService;
        }
        /// <summary>
        /// Runs one synchronous batch close; the PosLink instance lives only for this call and is
        /// disposed when the using block ends. BatchNumber is copied from the reply before the
        /// status check, so a declined or failed close still returns whatever batch number the
        /// terminal sent.
        /// </summary>
        public TerminalBatchResponse Process(TerminalSettings settings)
        {
            var BatchCloseRequest = new BatchRequest();
            BatchCloseRequest.TransType = BatchCloseRequest.ParseTransType("BATCHCLOSE");

            using (var poslink = new PosLink())
            {
                // The link settings are built from the caller's TerminalSettings on every call,
                // with the link type fixed by Constants.CommType.
                poslink.CommSetting = new CommSetting()
                {
                    BaudRate = settings.BaudRate,
                    CommType = Constants.CommType,
                    SerialPort = settings.SerialPort,
                    TimeOut = settings.Timeout
                };
                poslink.BatchRequest = BatchCloseRequest;

                var result = poslink.ProcessTrans();
                var batchresponse = poslink.BatchResponse;

                var responseparser = new ResponseParser();
                // Both the process result and the BatchResponse go to the parser, which derives
                // Code, Message, Status and Reference from them.
                var validation = responseparser.GetTransactionStatus(result, batchresponse);

                var Response = new TerminalBatchResponse()
                {
                    Code = validation.Code,
                    Message = validation.Message,
                    Status = validation.Status,
                    Reference = validation.Reference,
                    BatchNumber = batchresponse.BatchNum
                };
                // A close that is not approved is logged and returned without NetAmount or Count,
                // and the terminal's totals are not logged.
                if (validation.Status != TransactionStatus.Approved)
                {
                    LogService.LogError(Response.Message);
                    return Response;
                }

                // The category amounts are summed as whole numbers and divided by 100, so they are
                // read as cents; e.g. credit "1500" and debit "250" sum to 1750 and give a
                // NetAmount of 17.50.
                Response.NetAmount = CalculateNet(batchresponse)/100M;
                Response.Count = CalculateCount(batchresponse);
                LogBatchResponse(batchresponse);
                return Response;

            }
        }

        /// <summary>
        /// Writes the terminal's batch reply as one info entry: the header fields one per line,
        /// then the per-category counts and amounts as strings, exactly as returned and before any
        /// parsing.
        /// </summary>
        private void LogBatchResponse(BatchResponse batchresponse)
        {

            var log = new StringBuilder();
            log.AppendFormat("AuthCode : {0} \r\n", batchresponse.AuthCode);
            log.AppendFormat("BatchNum : {0} \r\n", batchresponse.BatchNum);
            log.AppendFormat("HostCode : {0} \r\n", batchresponse.HostCode);
            log.AppendFormat("HostResponse : {0} \r\n", batchresponse.HostResponse);
            log.AppendFormat("HostTraceNum : {0} \r\n", batchresponse.HostTraceNum);
            log.AppendFormat("Message : {0} \r\n", batchresponse.Message);
            log.AppendFormat("ResultCode : {0} \r\n", batchresponse.ResultCode);
            log.AppendFormat("ResultTxt : {0} \r\n", batchresponse.ResultTxt);
            log.AppendFormat("Timestamp : {0} \r\n", batchresponse.Timestamp);
            // These lines hold format placeholders that are filled by the string.Format call
            // below, apart from the values added above, so a brace in those is kept as it is; the
            // message is handed to the log as an argument for the same reason.
            var totals = new StringBuilder();
            totals.Append("Cash count : {0} Cash Amount : {1} \r\n Check count : {2} Check Amount : {3} \r\n Credit count : {4} Credit Amount : {5} \r\n");
            totals.Append("Debit count : {6} Debit Amount : {7} \r\n EBT count : {8} EBT Amount : {9} \r\n Gift count : {10} Gift Amount : {11} \r\n Loyalty count : {12} Loyalty Amount : {13} \r\n");

            // The fourteen arguments fill {0} to {13} in pairs, count then amount, in the order
            // cash, check, credit, debit, EBT, gift, loyalty; adding a category needs a
            // placeholder pair and an argument pair kept in step.
            var message = log + string.Format(totals.ToString(),
                                           batchresponse.CashCount,
                                           batchresponse.CashAmount,
                                           batchresponse.CHECKCount,
                                            batchresponse.CHECKAmount,
                                            batchresponse.CreditCount,
                                            batchresponse.CreditAmount,
                                            batchresponse.DebitCount,
                                             batchresponse.DebitAmount,

                                            batchresponse.EBTCount,
                                             batchresponse.EBTAmount,
                                            batchresponse.GiftCount,
                                            batchresponse.GiftAmount,
                                            batchresponse.LoyaltyCount,
                                          batchresponse.LoyaltyAmount
                                           );

            LogService.LogInfo("{0}", message);
        }

        /// <summary>
        /// Sums the seven category counts. int.TryParse sets Temp to 0 whenever a string is null,
        /// empty, non-numeric or too large for an int, so such a category adds nothing instead of
        /// failing; e.g. "3", null and "2" give 5.
        /// </summary>
        private int CalculateCount(BatchResponse batchresponse)
        {
            var Count = 0;
            int.TryParse(batchresponse.CashCount, out int Temp);
            Count += Temp;
            int.TryParse(batchresponse.CHECKCount, out Temp);
            Count += Temp;
            int.TryParse(batchresponse.CreditCount, out Temp);
            Count += Temp;
            int.TryParse(batchresponse.DebitCount, out Temp);
            Count += Temp;
            int.TryParse(batchresponse.EBTCount, out Temp);
            Count += Temp;
            int.TryParse(batchresponse.GiftCount, out Temp);
            Count += Temp;
            int.TryParse(batchresponse.LoyaltyCount, out Temp);
            Count += Temp;
            return Count;

        }

        /// <summary>
        /// Same approach as CalculateCount but with decimal.TryParse, which reads the strings using
        /// the current culture's number format; the result is still in the terminal's units and the
        /// caller divides it by 100.
        /// </summary>
        private decimal CalculateNet(BatchResponse batchresponse)
        {
            var Value = 0.00M;
            decimal.TryParse(batchresponse.CashAmount, out decimal Temp);
            Value += Temp;
            decimal.TryParse(batchresponse.CHECKAmount, out Temp);
            Value += Temp;
            decimal.TryParse(batchresponse.CreditAmount, out Temp);
            Value += Temp;
            decimal.TryParse(batchresponse.DebitAmount, out Temp);
            Value += Temp;
            decimal.TryParse(batchresponse.EBTAmount, out Temp);
            Value += Temp;
            decimal.TryParse(batchresponse.GiftAmount, out Temp);
            Value += Temp;
            decimal.TryParse(batchresponse.LoyaltyAmount, out Temp);
            Value += Temp;
            return Value;
        }

    }
}
