using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using StandIns;
using Xunit;

namespace TORDALOR.Tests
{
    /// <summary>
    /// SageEMVClientUS.exe as the register starts it: one process per XML command, in a folder
    /// holding its Terminals/, with its settings pointed at the stand-ins; the test listens as the
    /// register.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        readonly RegisterListener register = new RegisterListener(0);
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own GUID-named copy of
        /// the program, with its own config and log files.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        /// <summary>
        /// These login fields are appended to commands that need the terminal or gateway. Keychange
        /// sends its own variant so it can add the new merchant.
        /// </summary>
        const string Login = "<MerchantID>MERCHANT1</MerchantID><Password>secret</Password><PinPadPort>3</PinPadPort><SolvaRelSerial>1</SolvaRelSerial>";

        public ProgramTests()
        {
            // The program's build output is found by swapping the tests/bin part of this path for
            // SageEMVClientUS/bin, so both projects must build into matching configuration
            // folders.
            var output = Caller.Here.Replace(Path.Combine("tests", "bin"), Path.Combine("SageEMVClientUS", "bin"));
            foreach (var file in Directory.GetFiles(output, "*", SearchOption.AllDirectories))
            {
                // The +1 drops the separator after the output folder, so subfolders such as
                // Terminals/ stay in the relative path.
                var target = Path.Combine(folder, file.Substring(output.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            var config = Path.Combine(folder, "SageEMVClientUS.exe.config");
            var text = Regex.Replace(File.ReadAllText(config), "(key=\"Gateway.Url\" value=\")[^\"]*", "${1}" + Servers.Gateway.Url + "/gateway");
            File.WriteAllText(config, Regex.Replace(text, "(key=\"Authentication.Url\" value=\")[^\"]*", "${1}" + Servers.Auth.Url + "/oauth"));
        }

        public void Dispose() => register.Dispose();

        /// <summary>
        /// Runs one command and returns the exit code and the error output.
        /// </summary>
        Tuple<int, string> Run(string xml)
        {
            // The XML is passed as one quoted argument, with the listener's port appended so the
            // program's reply comes back to this test.
            var start = new ProcessStartInfo("mono", $"SageEMVClientUS.exe \"{xml}<Port>{register.Port}</Port>\"")
            {
                WorkingDirectory = folder, UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true
            };
            using (var process = Process.Start(start))
            {
                // Both streams are read asynchronously before waiting, because a child blocked on
                // a full stdout or stderr pipe would never exit. Stdout is read only to drain it.
                var error = process.StandardError.ReadToEndAsync();
                process.StandardOutput.ReadToEndAsync();
                // Waits up to 90 seconds, so a hung program fails the test instead of blocking the
                // run.
                Assert.True(process.WaitForExit(90000), "the program did not end");
                return Tuple.Create(process.ExitCode, error.Result);
            }
        }

        string Reply(string xml)
        {
            Run(xml);
            // The reply is waited for up to 5 seconds after the process has ended.
            Assert.True(register.Replies.TryTake(out var reply, TimeSpan.FromSeconds(5)), "no reply reached the register");
            return reply;
        }

        /// <summary>
        /// A non-greedy match of the first name element. A missing element and an empty one both
        /// yield "", which the refund test relies on for SignatureData.
        /// </summary>
        static string Element(string name, string reply) => Regex.Match(reply, $"<{name}>(.*?)</{name}>").Groups[1].Value;

        [Fact]
        public void PingIsAnswered()
        {
            Assert.Equal("Ping Received", Reply("<Action>Ping</Action>"));
        }

        [Fact]
        public void SaleIsApprovedAndRecordedWithItsSignature()
        {
            var reply = Reply("<Action>ProcessCard</Action><Amount>12.50</Amount><Transaction>INV1</Transaction><Signature>True</Signature>" + Login);

            Assert.Equal("SALE", Element("TranCode", reply));
            Assert.Equal("APPROVED", Element("CmdStatus", reply));
            // Amounts come back without trailing zeros, so 12.50 is reported as 12.5.
            Assert.Equal("12.5", Element("Authorize", reply));
            Assert.Equal("INV1", Element("InvoiceNo", reply));
            Assert.Equal("************1111", Element("AcctNo", reply));
            Assert.Equal("False", Element("IsDebit", reply));
            Assert.Equal("CHP", Element("EntryMethod", reply));
            Assert.Equal(6, Element("AuthCode", reply).Length);
            Assert.Equal("INV1", Servers.Gateway.Records[Element("RefNo", reply)].Transaction.OrderNumber);
            Assert.Equal("JPG", Element("SignatureFormat", reply));
            // FF D8 is the JPEG start-of-image marker.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, Convert.FromBase64String(Element("SignatureData", reply)).Take(2));
        }

        [Fact]
        public void NegativeAmountIsRefundedPositive()
        {
            // A negative amount is expected to go out as a RETURN of its absolute value: -4.00
            // becomes a Credit of 4.00 at the gateway.
            var reply = Reply("<Action>ProcessDebit</Action><Amount>-4.00</Amount><Transaction>INV2</Transaction>" + Login);

            Assert.Equal("RETURN", Element("TranCode", reply));
            Assert.Equal("APPROVED", Element("CmdStatus", reply));
            Assert.Equal("4", Element("Authorize", reply));
            var record = Servers.Gateway.Records[Element("RefNo", reply)].Transaction;
            Assert.Equal(TORDALOR.Gateway.TransactionCode.Credit, record.TransactionCode);
            Assert.Equal(4.00m, record.Amounts.Total);
            Assert.Equal("", Element("SignatureData", reply));
        }

        [Fact]
        public void VoidOfAnEarlierSaleIsRecordedAsVoid()
        {
            var sale = Element("RefNo", Reply("<Action>ProcessCard</Action><Amount>8.00</Amount><Transaction>INV3</Transaction>" + Login));
            // The void carries the sale's RefNo, and the test expects that same record to be
            // marked void.
            var reply = Reply($"<Action>ProcessCard</Action><IsVoid>True</IsVoid><RefNo>{sale}</RefNo><Amount>8.00</Amount><Transaction>INV3</Transaction>" + Login);

            Assert.Equal("VOID", Element("TranCode", reply));
            Assert.Equal("APPROVED", Element("CmdStatus", reply));
            Assert.Equal(sale, Element("RefNo", reply));
            Assert.Equal("void", Servers.Gateway.Records[sale].State);
        }

        [Fact]
        public void KeychangeLogsInThenAsksForTheNewMerchantAndRefusesEmptyOnes()
        {
            var before = Servers.Auth.Requests.Count;
            Assert.Equal(0, Run("<Action>Keychange</Action><MerchantID>MERCHANT1</MerchantID><MerchantId>MERCHANT9</MerchantId><Password>secret</Password><PinPadPort>3</PinPadPort><SolvaRelSerial>1</SolvaRelSerial>").Item1);
            Assert.Equal(new[] { "MERCHANT1", "MERCHANT9" }, Servers.Auth.Requests.Skip(before));

            // Without the new MerchantId, the program must exit nonzero, write the message to
            // stderr and send nothing to the register.
            var refused = Run("<Action>Keychange</Action>" + Login);
            Assert.NotEqual(0, refused.Item1);
            Assert.Contains("An error was encountered while updating credentials", refused.Item2);
            Assert.Empty(register.Replies);
        }

        [Fact]
        public void DownloadConnectsAndEnds()
        {
            Assert.Equal(0, Run("<Action>Download</Action>" + Login).Item1);
            // Single fails unless exactly one log file exists, which holds because the folder is
            // new for each test.
            var log = File.ReadAllText(Directory.GetFiles(folder, "TORDALOR.CardPresent.*.log").Single());
            Assert.Contains("Connecting to the terminal", log);
            Assert.Contains("Initialization complete", log);
            Assert.Empty(register.Replies);
        }

        [Fact]
        public void SendToPOSFalseDropsTheReply()
        {
            var records = Servers.Gateway.Records.Count;
            Assert.Equal(0, Run("<Action>ProcessCard</Action><Amount>2.00</Amount><SendToPOS>False</SendToPOS>" + Login).Item1);
            // A one-second wait with no reply shows that SendToPOS False suppressed it. The record
            // count shows the sale still reached the gateway.
            Assert.False(register.Replies.TryTake(out _, TimeSpan.FromSeconds(1)));
            Assert.Equal(records + 1, Servers.Gateway.Records.Count);
        }
    }
}
