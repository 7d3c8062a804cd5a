// Stand-in for the PAX S300 device behind the POSLink stand-in: no serial port, no host. Every
// answer is computed from the request and from the transactions this device has approved, which
// it keeps in S300Device.txt beside POSLink.dll so that later commands (void, capture, batch
// close) find them, as the real device keeps its own batch.
// Rules: a sale, return, authorization or force is approved for the requested amount with a new
// reference number, an auth code and a test card (a force uses the card it was given); an amount
// ending in .51 is a soft decline (host code 51) and one ending in .05 a hard decline (host code
// 05); a void or capture must name a reference this device approved and has not voided (or, for a
// capture, captured); signature capture marks the answer with SignStatusNum 1 and GETSIGNATURE then
// writes that signature as strokes into SigSavePath; BATCHCLOSE reports the count and net of the
// approved transactions since the last close and starts a new batch.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace POSLink
{
    internal static class S300Device
    {
        const string TestCard = "4111111111111111", TestExpiry = "1230";
        static readonly object sync = new object();

        class Record
        {
            public int Ref, Pennies;
            public string Type, State, Card, Expiry;
            public override string ToString() => string.Join("|", Ref, Type, Pennies, State, Card, Expiry);
        }

        class State
        {
            public int NextRef = 1, Batch = 1, PendingSignature;
            public string CashBack = "";
            public List<Record> Records = new List<Record>();
        }

        static string FilePath => Path.Combine(Path.GetDirectoryName(typeof(S300Device).Assembly.Location), "S300Device.txt");

        static State Load()
        {
            var state = new State();
            if (!File.Exists(FilePath)) return state;
            foreach (var line in File.ReadAllLines(FilePath))
            {
                var p = line.Split('|');
                if (p[0] == "#")
                {
                    state.NextRef = int.Parse(p[1]); state.Batch = int.Parse(p[2]); state.PendingSignature = int.Parse(p[3]); state.CashBack = p[4];
                }
                else
                    state.Records.Add(new Record { Ref = int.Parse(p[0]), Type = p[1], Pennies = int.Parse(p[2]), State = p[3], Card = p[4], Expiry = p[5] });
            }
            return state;
        }

        static void Save(State state)
        {
            var lines = new List<string> { string.Join("|", "#", state.NextRef, state.Batch, state.PendingSignature, state.CashBack) };
            lines.AddRange(state.Records.Select(r => r.ToString()));
            File.WriteAllLines(FilePath, lines);
        }

        static string Type(int index, string[] names)
        {
            if (index < 0 || index >= names.Length) throw new ArgumentException("Unsupported transaction type");
            return names[index];
        }

        static int Pennies(string amount)
        {
            if (!int.TryParse(amount, NumberStyles.None, CultureInfo.InvariantCulture, out int pennies) || pennies <= 0)
                throw new ArgumentException("Invalid amount: " + amount);
            return pennies;
        }

        static string Masked(string card) => new string('*', card.Length - 4) + card.Substring(card.Length - 4);

        internal static PaymentResponse Payment(PaymentRequest request)
        {
            var type = Type(request.TransType, Names.PaymentTypes);
            Type(request.TenderType, Names.TenderTypes);
            var ext = XElement.Parse("<ext>" + request.ExtData + "</ext>");
            var response = new PaymentResponse { RequestedAmount = request.Amount, Timestamp = DateTime.Now.ToString("yyyyMMddHHmmss") };

            lock (sync)
            {
                var state = Load();
                var record = new Record { Type = type, State = "approved", Card = TestCard, Expiry = TestExpiry };
                if (type == "VOID" || type == "POSTAUTH")
                {
                    var original = state.Records.FirstOrDefault(r => r.Ref.ToString() == request.OrigRefNum && r.State == "approved"
                        && (type == "VOID" ? r.Type != "VOID" : r.Type == "AUTH"));
                    if (original == null)
                    {
                        response.ResultCode = "100023";
                        response.ResultTxt = "ORIGINAL TRANSACTION NOT FOUND";
                        return response;
                    }
                    original.State = type == "VOID" ? "voided" : "captured";
                    record.Pennies = type == "VOID" ? original.Pennies : Pennies(request.Amount);
                    record.Card = original.Card;
                    record.Expiry = original.Expiry;
                }
                else
                {
                    record.Pennies = Pennies(request.Amount);
                    if (type == "FORCEAUTH")
                    {
                        record.Card = (string)ext.Element("Account") ?? throw new ArgumentException("Account is required for FORCEAUTH");
                        record.Expiry = (string)ext.Element("ExpDate");
                    }
                    // A real terminal gets the decline from the host. Here the last two digits of
                    // the pennies decide it: 1251 ends in 51, so it is a soft decline, 1205 ends
                    // in 05, so it is a hard decline, and 1250 is approved.
                    var host = record.Pennies % 100 == 51 ? "51" : record.Pennies % 100 == 5 ? "05" : null;
                    if (host != null)
                    {
                        response.ResultCode = host == "51" ? "000100" : "100002";
                        response.ResultTxt = "DECLINE";
                        response.HostResponse = host;
                        response.HostCode = "D" + state.NextRef;
                        response.Message = host == "51" ? "INSUFFICIENT FUNDS" : "DO NOT HONOR";
                        return response;
                    }
                }

                record.Ref = state.NextRef++;
                state.Records.Add(record);
                bool signature = (string)ext.Element("SignatureCapture") == "1";
                if (signature) state.PendingSignature = record.Ref;
                Save(state);

                response.ResultCode = "000000";
                response.ResultTxt = "OK";
                response.Message = "APPROVED";
                response.RefNum = record.Ref.ToString();
                response.HostCode = "H" + record.Ref;
                // A real host issues the auth code. Here it is computed: reference 3 with 1250
                // pennies gives (3 * 7919 + 1250) % 1000000 = 25007, written as "025007".
                response.AuthCode = ((record.Ref * 7919 + record.Pennies) % 1000000).ToString("D6");
                response.ApprovedAmount = record.Pennies.ToString();
                response.BogusAccountNum = Masked(record.Card);
                response.CardType = record.Card.StartsWith("4") ? "VISA" : record.Card.StartsWith("5") ? "MASTERCARD" : record.Card.StartsWith("3") ? "AMEX" : "DISCOVER";
                response.AvsResponse = "Y";
                response.CvResponse = "M";

                var manual = type == "FORCEAUTH";
                var data = new XElement("ext",
                    new XElement("PLEntryMode", manual ? "5" : "2"),
                    new XElement("EDCTYPE", Names.TenderTypes[request.TenderType]),
                    new XElement("ExpDate", record.Expiry),
                    new XElement("CVM", signature ? "5" : "6"));
                // A real terminal reports the chip values it reads from the card. Here AID,
                // APPLAB, TVR and TSI are fixed, and only ATC and TC change with the reference and
                // amount: reference 3 gives ATC "0003".
                if (!manual)
                    data.Add(new XElement("AID", "A0000000031010"), new XElement("APPLAB", "VISA CREDIT"), new XElement("TVR", "0000008000"),
                        new XElement("TSI", "E800"), new XElement("ATC", record.Ref.ToString("X4")), new XElement("TC", (record.Ref * 1000003L + record.Pennies).ToString("X16")));
                if (!string.IsNullOrEmpty(request.TipAmt))
                    data.Add(new XElement("TipAmount", request.TipAmt));
                else if ((string)ext.Element("TipRequest") == "1")
                    data.Add(new XElement("TipAmount", "0"));
                if (signature)
                    data.Add(new XElement("SignStatusNum", "1"));
                response.ExtData = string.Concat(data.Elements().Select(e => e.ToString()));
                return response;
            }
        }

        internal static ManageResponse Manage(ManageRequest request)
        {
            var type = Type(request.TransType, Names.ManageTypes);
            var response = new ManageResponse { ResultCode = "000000", ResultTxt = "OK" };
            lock (sync)
            {
                var state = Load();
                if (type == "SETVAR")
                {
                    Type(request.EDCType, Names.TenderTypes);
                    if (request.VarName != "cashBack" || !(request.VarValue ?? "").Split(',').All(v => int.TryParse(v, NumberStyles.None, CultureInfo.InvariantCulture, out _)))
                        return new ManageResponse { ResultCode = "100010", ResultTxt = "INVALID VARIABLE" };
                    state.CashBack = request.VarValue;
                }
                else if (type == "GETSIGNATURE")
                {
                    if (state.PendingSignature == 0)
                        return new ManageResponse { ResultCode = "100023", ResultTxt = "NO SIGNATURE" };
                    if (!Directory.Exists(request.SigSavePath))
                        throw new ArgumentException("Signature path not found: " + request.SigSavePath);
                    response.SigFileName = "SIG" + state.PendingSignature + ".txt";
                    File.WriteAllLines(Path.Combine(request.SigSavePath, response.SigFileName), Strokes(state.PendingSignature));
                    state.PendingSignature = 0;
                }
                Save(state);
            }
            return response;
        }

        /// <summary>
        /// A signature made from the reference number: one wave stroke a digit.
        /// </summary>
        static IEnumerable<string> Strokes(int reference)
        {
            var digits = reference.ToString();
            for (int d = 0; d < digits.Length; d++)
                yield return string.Join(" ", Enumerable.Range(0, 8).Select(i => $"{10 + d * 40 + i * 4},{30 + (int)(Math.Sin(i + digits[d]) * 20)}"));
        }

        internal static BatchResponse Batch(BatchRequest request)
        {
            Type(request.TransType, Names.BatchTypes);
            lock (sync)
            {
                var state = Load();
                var settled = state.Records.Where(r => r.State != "voided" && r.Type != "AUTH" && r.Type != "VOID").ToList();
                var net = settled.Sum(r => r.Type == "RETURN" ? -r.Pennies : r.Pennies);
                // A real terminal reports each tender on its own line. Here every settled record,
                // debit ones included, is counted under Credit, and every other tender is reported
                // as zero.
                var response = new BatchResponse
                {
                    ResultCode = "000000", ResultTxt = "OK", Message = "BATCH CLOSED", BatchNum = state.Batch.ToString(),
                    HostCode = "B" + state.Batch, HostResponse = "00", HostTraceNum = state.NextRef.ToString(), AuthCode = "",
                    Timestamp = DateTime.Now.ToString("yyyyMMddHHmmss"),
                    CreditCount = settled.Count.ToString(), CreditAmount = net.ToString(),
                    CashCount = "0", CashAmount = "0", CHECKCount = "0", CHECKAmount = "0", DebitCount = "0", DebitAmount = "0",
                    EBTCount = "0", EBTAmount = "0", GiftCount = "0", GiftAmount = "0", LoyaltyCount = "0", LoyaltyAmount = "0"
                };
                state.Batch++;
                state.Records.Clear();
                Save(state);
                return response;
            }
        }
    }
}
