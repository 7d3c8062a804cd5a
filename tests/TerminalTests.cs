using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using TORDALOR.CardPresent.API;
using TORDALOR.CardPresent.Terminals;
using TORDALOR.CardPresent.Terminals.Logging;
using TransactionRequest = TORDALOR.CardPresent.Transactions.TransactionRequest;
using TORDALOR.Terminal.PAX.S300;
using Xunit;

namespace TORDALOR.Tests
{
    /// <summary>
    /// The PAX S300 module through TerminalService, as the library calls it, against the device
    /// stand-in behind POSLink.
    /// </summary>
    public class TerminalTests
    {
        /// <summary>
        /// Stores each message after string.Format, so Has matches text exactly as the module
        /// logged it, including its request dumps.
        /// </summary>
        sealed class Log : ILogService
        {
            public readonly List<string> Lines = new List<string>();
            public void LogDebug(string message, params object[] args) => Lines.Add(string.Format(message, args));
            public void LogInfo(string message, params object[] args) => Lines.Add(string.Format(message, args));
            public void LogError(string message, params object[] args) => Lines.Add(string.Format(message, args));
            public bool Has(string text) => Lines.Any(l => l.Contains(text));
        }

        readonly Log log = new Log();
        /// <summary>
        /// The status callback appends the status at that moment, giving tests a sequence such as
        /// Busy then Ready.
        /// </summary>
        readonly List<TerminalStatusCode> statuses = new List<TerminalStatusCode>();
        readonly TerminalService terminal = new TerminalService();
        int resets;

        TerminalService Connect(params string[] overrides)
        {
            var settings = Caller.TerminalSettings();
            // Overrides come in key/value pairs. The key is removed first and re-added only when
            // the value isn't null, so a null value tests a missing setting.
            for (int i = 0; i < overrides.Length; i += 2)
            {
                settings.Remove(overrides[i]);
                if (overrides[i + 1] != null) settings.Add(overrides[i], overrides[i + 1]);
            }
            terminal.ConnectAsync(() => statuses.Add(terminal.Status.StatusCode), () => resets++, settings, log).Wait();
            return terminal;
        }

        ITransactionResponse Process(FullTransactionCode code, decimal amount, decimal tax = 0, decimal? tip = null, string card = null) =>
            terminal.ProcessTransactionAsync(new TransactionRequest { Amount = amount, TaxAmount = tax, TipAmount = tip, OrderNumber = "INV9", CardNumber = card, ExpirationDate = "1129", AuthorizationCode = "654321" }, code).Result;

        [Theory]
        [InlineData("BaudRate", "4800", "Baud Rate must be 9600 or 115200")]
        [InlineData("SerialPort", null, "Serial Port connect setting is null or empty")]
        [InlineData("Timeout", null, "Timeout connect setting is null or empty")]
        [InlineData("ECRReferenceNum", null, "ECR Reference Number connect setting is null or empty")]
        [InlineData("SignatureRequired", "2", "Invalid SignatureRequired parameter")]
        [InlineData("TipRequired", "yes", "Invalid TipRequired parameter")]
        [InlineData("CashBackAmountOptions", "10.00,,20.00", "Invalid cashback setting 10.00,,20.00. Correct setting example : 10.00,20.00,30.00,50.00")]
        public void ConnectRejectsInvalidSettings(string key, string value, string message)
        {
            // Assert.Throws requires exactly Exception. The specific cause is carried as
            // InnerException, and the status must end up Offline.
            var error = Assert.Throws<Exception>(() => Connect(key, value));
            Assert.Equal("Unable to connect. ", error.Message);
            Assert.Equal(message, error.InnerException.Message);
            Assert.Equal(TerminalStatusCode.Offline, terminal.Status.StatusCode);
        }

        /// <summary>
        /// Runs a test under a culture whose decimal separator is a comma and group separator a dot.
        /// </summary>
        static void InGermanCulture(Action test)
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes 20,50 for 20.50, so any amount formatting that follows the current
            // culture would show up in the checks.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try { test(); }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }

        [Fact]
        public void ConnectSendsTheCashBackOptionsAndWorkWaitsForReady()
        {
            // Before Connect the service is not Ready and refuses work.
            Assert.Equal("Terminal is not in Ready status", Assert.Throws<Exception>(() => Process(FullTransactionCode.Sale, 1)).Message);
            InGermanCulture(() => Connect("CashBackAmountOptions", "10.00,20.50"));
            Assert.Equal("Busy Ready", string.Join(" ", statuses));
            Assert.True(log.Has("Set cashback completed."));
            // The device stand-in keeps its state beside the POSLink.dll that the module is bound to.
            var posLink = typeof(LoggerExtension).GetMethod("LogPAXRequest").GetParameters()[1].ParameterType.Assembly;
            var device = Path.Combine(Path.GetDirectoryName(posLink.Location), "S300Device.txt");
            // Cashback options are sent in cents even under a comma-decimal culture: 10.00 and
            // 20.50 become 1000 and 2050.
            Assert.EndsWith("|1000,2050", File.ReadLines(device).First());

            Process(FullTransactionCode.Sale, 1);
            // The first two statuses come from Connect; the sale adds Processing, then Ready.
            Assert.Equal("Processing Ready", string.Join(" ", statuses.Skip(2)));
        }

        [Fact]
        public void RequestsCarryPenniesTaxAndTipByTransactionType()
        {
            Connect("TipRequired", "1");
            InGermanCulture(() => Process(FullTransactionCode.Sale, 12.345m, tip: 1.5m));
            // Amounts go out in cents: 12.345 is sent as 1234, and a tip of 1.5 as 150.
            Assert.True(log.Has("Amount : 1234 \r\n") && log.Has("TipAmt : 150 \r\n"));

            log.Lines.Clear();
            var sale = Process(FullTransactionCode.Sale, 12.34m, tax: 1.25m, tip: 2.00m);
            Assert.True(log.Has("TaxAmt : 125 \r\n") && log.Has("TipAmt : 200 \r\n") && log.Has("Amount : 1234 \r\n"));
            Assert.Equal(2.00m, sale.TipAmount);

            log.Lines.Clear();
            var prompted = Process(FullTransactionCode.Sale, 5m);
            // With no tip given, a sale on a tip-enabled terminal reports a tip of 0 rather than
            // null.
            Assert.Equal(0m, prompted.TipAmount);

            log.Lines.Clear();
            var authorization = Process(FullTransactionCode.Authorization, 8m, tax: 1m, tip: 1m);
            // Authorizations send empty tax and tip fields even when values are given, and report
            // a null tip. The refund below also reports no tip.
            Assert.True(log.Has("TaxAmt :  \r\n") && log.Has("TipAmt :  \r\n"));
            Assert.Null(authorization.TipAmount);

            var refund = Process(FullTransactionCode.Refund, 3m, tip: 1m);
            Assert.Null(refund.TipAmount);

            var force = Process(FullTransactionCode.Force, 4m, card: "6011000990139424");
            // A forced sale uses the keyed card. The number is masked to its last four digits, the
            // expiration is passed through, the entry mode is Manual, and the 6011 prefix maps to
            // Discover.
            Assert.Equal("************9424", force.CardNumber);
            Assert.Equal("1129", force.CardExpirationDate);
            Assert.Equal(EntryMode.Manual, force.EntryMode);
            Assert.Equal(CardType.Discover, force.CardType);
        }

        [Fact]
        public void ResponsesAreParsedForApprovalsDeclinesAndFailures()
        {
            Connect();
            var approved = Process(FullTransactionCode.Sale, 12.50m);
            Assert.Equal(TransactionStatus.Approved, approved.Status);
            Assert.Equal(12.50m, approved.ApprovedAmount);
            Assert.Equal(6, approved.Code.Length);
            Assert.Equal("************1111", approved.CardNumber);
            Assert.Equal("1230", approved.CardExpirationDate);
            Assert.Equal(CardType.Visa, approved.CardType);
            Assert.Equal(EntryMode.Chip, approved.EntryMode);
            Assert.False(approved.IsDebit);
            Assert.Equal("A0000000031010", approved.EmvTags["4F"]);
            Assert.Null(approved.Signature);

            // The test expects 20.51 to soft-decline with code 51 and its message, and 20.05 to
            // decline with code 05.
            var soft = Process(FullTransactionCode.Sale, 20.51m);
            Assert.Equal(TransactionStatus.Declined, soft.Status);
            Assert.Equal("51", soft.Code);
            Assert.Equal("INSUFFICIENT FUNDS", soft.Message);
            var hard = Process(FullTransactionCode.Sale, 20.05m);
            Assert.Equal(TransactionStatus.Declined, hard.Status);
            Assert.Equal("05", hard.Code);

            // Voiding an unknown reference is reported as Failed, not Declined, with the device's
            // error code.
            var failed = terminal.ProcessVoidAsync("999999").Result;
            Assert.Equal(TransactionStatus.Failed, failed.Status);
            Assert.Equal("100023", failed.Code);
        }

        [Fact]
        public void SignatureIsFetchedAsJpg()
        {
            Connect("SignatureRequired", "1");
            var sale = Process(FullTransactionCode.Sale, 9.99m);
            var image = Convert.FromBase64String(sale.Signature);
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, image.Take(2));
            Assert.Equal(ImageType.JPG, sale.SignatureFormat);
            // The signature comes back as base64 text, and no SIG file is left beside the module.
            Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(typeof(TerminalService).Assembly.Location), "SIG*"));
        }

        [Fact]
        public void VoidCaptureAndBatchCloseUseTheDeviceRecords()
        {
            Connect();
            // Closing first empties the device batch, so the totals below count only this test's
            // transactions.
            terminal.CloseBatchAsync().Wait();
            var sale = Process(FullTransactionCode.Sale, 10m);
            Assert.Equal(TransactionStatus.Approved, terminal.ProcessVoidAsync(sale.Reference).Result.Status);
            // A second void of the same reference fails.
            Assert.Equal(TransactionStatus.Failed, terminal.ProcessVoidAsync(sale.Reference).Result.Status);

            var authorization = Process(FullTransactionCode.Authorization, 6m);
            var capture = terminal.ProcessCaptureAsync(new TransactionRequest { Amount = 7.50m, Reference = authorization.Reference }).Result;
            Assert.Equal(TransactionStatus.Approved, capture.Status);
            Assert.Equal(7.50m, capture.ApprovedAmount);
            // The capture may exceed the authorized amount (6 to 7.50) but only once; a second
            // capture fails.
            Assert.Equal(TransactionStatus.Failed, terminal.ProcessCaptureAsync(new TransactionRequest { Amount = 1m, Reference = authorization.Reference }).Result.Status);

            Process(FullTransactionCode.Sale, 4m);
            Process(FullTransactionCode.Refund, 1.25m);
            var batch = terminal.CloseBatchAsync().Result;
            Assert.Equal(TransactionStatus.Approved, batch.Status);
            // The batch holds the 7.50 capture, the 4.00 sale and the 1.25 refund: 3 items, and
            // 7.50 + 4.00 - 1.25 = 10.25 net. The voided sale counts in neither.
            Assert.Equal(3, batch.Count);
            Assert.Equal(10.25m, batch.NetAmount);
        }

        [Fact]
        public void ResetRaisesTheResetCallback()
        {
            // The base SynchronizationContext posts work to the thread pool, so a callback raised
            // through it runs asynchronously. That is why the test polls for it.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            Connect();
            terminal.Reset();
            // Polls up to 100 times 50 ms, about 5 seconds, for the reset callback.
            for (int i = 0; i < 100 && resets == 0; i++) Thread.Sleep(50);
            Assert.Equal(1, resets);
            // After the two Connect statuses, the reset shows Busy, then Ready.
            Assert.Equal("Busy Ready", string.Join(" ", statuses.Skip(2)));
        }
    }
}
