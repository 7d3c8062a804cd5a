// Small working replacement for the payment gateway, for the routes the CardPresent library
// reaches: external transactions (insert, replace, capture/void patch, terminal reference),
// external batches (close, summary) and the bankcard void/capture patch. It keeps the records in
// memory, validates each body with the gateway models' own rules, and answers errors the way the
// gateway client parses them ({"errorCode", "errorDescription"}).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using TORDALOR.Gateway;
using TORDALOR.Gateway.Models.Bankcard;
using TORDALOR.Gateway.Models.Settlement;

namespace StandIns
{
    public class GatewayStandIn : LoopbackHttpServer
    {
        public class Record
        {
            public ExternalTransaction Transaction;
            /// <summary>open, void or settled</summary>
            public string State = "open";
        }

        public ConcurrentDictionary<string, Record> Records { get; } = new ConcurrentDictionary<string, Record>();
        readonly Func<string, bool> isIssuedToken;
        readonly object sync = new object();
        int nextReference = 1000, nextBatch = 1;

        /// <param name="isIssuedToken">Tells whether an access token was issued by the authentication service.</param>
        public GatewayStandIn(int port, Func<string, bool> isIssuedToken) : base(port)
        {
            this.isIssuedToken = isIssuedToken;
        }

        static Tuple<int, string> Error(int status, string code, string description) =>
            Tuple.Create(status, JsonConvert.SerializeObject(new Dictionary<string, string> { ["errorCode"] = code, ["errorDescription"] = description }));

        static Tuple<int, string> Json(object value) => Tuple.Create(200, JsonConvert.SerializeObject(value));

        static readonly Tuple<int, string> NoContent = Tuple.Create(204, (string)null);

        /// <summary>
        /// Reads and validates a body; a malformed or invalid one becomes the error to answer.
        /// </summary>
        static T Read<T>(string body, out Tuple<int, string> error) where T : class
        {
            error = null;
            T model = null;
            try { model = JsonConvert.DeserializeObject<T>(body); }
            catch (JsonException ex) { error = Error(400, "InvalidRequestData", ex.Message); return null; }
            if (model == null) { error = Error(400, "InvalidRequestData", "A request body is required"); return null; }

            var results = new List<ValidationResult>();
            Validator.TryValidateObject(model, new ValidationContext(model), results, true);
            var messages = results.Where(r => r != ValidationResult.Success).Select(r => r.ErrorMessage).ToList();
            if (messages.Count > 0) error = Error(400, "InvalidRequestData", string.Join("; ", messages));
            return error == null ? model : null;
        }

        static decimal Signed(ExternalTransaction t) =>
            (t.TransactionCode == TransactionCode.Credit || t.TransactionCode == TransactionCode.CreditByReference ? -1 : 1) * (t.Amounts.Total ?? 0);

        /// <summary>
        /// The open approved records that a batch close settles; authorizations wait for their capture.
        /// </summary>
        List<Record> OpenBatch() => Records.Values.Where(r => r.State == "open" && r.Transaction.Approved && r.Transaction.TransactionCode != TransactionCode.Authorization).ToList();

        protected override Tuple<int, string> Handle(string method, string path, string authorization, string body)
        {
            var token = authorization?.Split(new[] { ':' }, 2).Skip(1).FirstOrDefault();
            if (!isIssuedToken(token))
                return Error(401, "InvalidToken", "The access token is missing or was not issued by the authentication service");

            lock (sync)
            {
                if (Regex.IsMatch(path, "/Bankcard/Transactions/External$") && method == "POST")
                {
                    var transaction = Read<ExternalTransaction>(body, out var error);
                    if (error != null) return error;
                    var reference = "G" + nextReference++;
                    Records[reference] = new Record { Transaction = transaction };
                    return Json(new ExternalTransactionReference { Reference = reference });
                }
                if (Regex.IsMatch(path, "/Bankcard/Batches/External$"))
                {
                    var batch = OpenBatch();
                    if (method == "GET")
                        return Json(new SettlementProcessingData { Count = batch.Count, Net = batch.Sum(r => Signed(r.Transaction)) });
                    if (method != "POST") return Error(405, "MethodNotAllowed", method);
                    Read<ExternalBatchRequest>(body, out var error);
                    if (error != null) return error;
                    batch.ForEach(r => r.State = "settled");
                    return Json(new SettlementResult { BatchNumber = (nextBatch++).ToString(), Count = batch.Count, Volume = batch.Sum(r => Signed(r.Transaction)), Timestamp = DateTime.Now });
                }

                var match = Regex.Match(path, "/Bankcard/Transactions(/External)?/([^/]+)(/TerminalReference)?$");
                if (!match.Success)
                    return Error(404, "NotFound", "No such route: " + path);
                if (!Records.TryGetValue(match.Groups[2].Value, out var record))
                    return Error(404, "NotFound", "No transaction with reference " + match.Groups[2].Value);
                bool external = match.Groups[1].Success;

                if (match.Groups[3].Success && external && method == "GET")
                    return Json(new ExternalTransactionReference { Reference = record.Transaction.TerminalReference });
                if (match.Groups[3].Success)
                    return Error(404, "NotFound", "No such route: " + path);
                if (record.State != "open")
                    return Error(400, "InvalidTransactionState", $"The transaction is {record.State}");

                if (external && method == "PUT")
                {
                    var transaction = Read<ExternalTransaction>(body, out var error);
                    if (error != null) return error;
                    record.Transaction = transaction;
                    return NoContent;
                }
                if (method != "PATCH")
                    return Error(405, "MethodNotAllowed", method);

                TransactionCode? code;
                decimal? total;
                if (external)
                {
                    var update = Read<ExternalTransactionUpdateRequest>(body, out var error);
                    if (error != null) return error;
                    code = update.TransactionCode;
                    total = update.Amounts?.Total;
                    if (update.TerminalReference != null) record.Transaction.TerminalReference = update.TerminalReference;
                }
                else
                {
                    var update = Read<BankcardUpdateRequest>(body, out var error);
                    if (error != null) return error;
                    code = update.TransactionCode;
                    total = update.Amounts?.Total;
                }

                if (code == TransactionCode.Void)
                    record.State = "void";
                else
                {
                    if (record.Transaction.TransactionCode != TransactionCode.Authorization)
                        return Error(400, "InvalidTransactionState", "Only an authorization can be captured");
                    record.Transaction.TransactionCode = TransactionCode.Capture;
                    record.Transaction.Amounts.Total = total;
                    record.Transaction.Approved = true;
                }
                return NoContent;
            }
        }
    }
}
