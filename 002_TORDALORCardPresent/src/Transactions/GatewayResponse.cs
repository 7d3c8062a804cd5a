/*
 * Internal holder for a gateway result: an amount, EMV tag pairs and a transaction status.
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
    }
}
