/*
 * An internal gateway result holding the amount, status, response code and EMV tag dictionary,
 * exposed through IGatewayResponse.
 */
using System.Collections.Generic;
using TORDALOR.CardPresent.Terminals;

namespace TORDALOR.CardPresent.Transactions
{
    internal class GatewayResponse : IGatewayResponse
    {
        public decimal Amount { get; set; }
        public Dictionary<string, string> EmvTags { get; set; }
        public TransactionStatus Status { get; set; }
        public string ResponseCode { get; set; }
    }
}
