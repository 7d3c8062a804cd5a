using System;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using TORDALOR.CardPresent.API;
using TORDALOR.CardPresent.API.Settings;
using TORDALOR.CardPresent.Transactions;
using Xunit;

namespace TORDALOR.Tests
{
    /// <summary>
    /// The library as a caller program uses it: CardPresentService with the real container, the
    /// PAX module from Terminals/ and the stand-ins.
    /// </summary>
    public class LibraryTests
    {
        [Fact]
        public void InitializeResolvesTheProcessorOnceAndConnectReportsReady()
        {
            var caller = new Caller();
            // Before Initialize the terminal status code is 0.
            Assert.Equal(0, caller.Service.TerminalStatus.StatusCode);
            caller.Service.Initialize(Caller.Credentials(), caller.Settings(), Caller.TerminalSettings());

            // A second Initialize on the same service throws, and Assert.Throws requires exactly
            // Exception, not a subtype.
            var again = Assert.Throws<Exception>(() => caller.Service.Initialize(Caller.Credentials(), caller.Settings(), Caller.TerminalSettings()));
            Assert.Contains("already been initialized", again.Message);

            caller.Service.Connect();
            Assert.Equal(1, caller.Service.TerminalStatus.StatusCode);
            Assert.Equal("Ready", caller.Service.TerminalStatus.Message);
            // Assert.Contains enumerates the queue without taking from it, so the "status 1"
            // written by the OnStatusChanged handler stays queued.
            Assert.Contains("status 1", caller.Events);
            caller.Service.Disconnect();
        }

        [Fact]
        public void ConnectWithBadTerminalSettingsLeavesTheTerminalOffline()
        {
            var caller = new Caller();
            caller.Service.Initialize(Caller.Credentials(), caller.Settings(), Caller.TerminalSettings(baudRate: "4800"));
            // Connect throws an outer Exception around the module's baud-rate check, which passes
            // only 9600 and 115200. The failed connect leaves status 0 and the message below,
            // trailing space included.
            Assert.Equal("Baud Rate must be 9600 or 115200", Assert.Throws<Exception>(() => caller.Service.Connect()).InnerException.Message);
            Assert.Equal(0, caller.Service.TerminalStatus.StatusCode);
            Assert.Equal("Unable to connect. ", caller.Service.TerminalStatus.Message);
        }

        [Fact]
        public void InitializeFailsWhenTheAuthenticationServiceCannotBeReached()
        {
            var caller = new Caller();
            // The authentication URL uses a port from Loopback.FreePort on which nothing was
            // started, and a merchant id that no other test uses. Initialize must fail with the
            // communication error.
            var error = Assert.ThrowsAny<Exception>(() => caller.Service.Initialize(Caller.Credentials("UNREACHABLE"), caller.Settings("http://127.0.0.1:" + Loopback.FreePort()), Caller.TerminalSettings()));
            Assert.StartsWith("An error occurred while communicating with the authentication service", error.Message);
        }

        [Fact]
        public void DeserializeChecksRequiredKeysAndFillsDefaults()
        {
            var settings = new Caller().Settings();
            // Log.Expiration is absent from Settings, so 30 is the default that Deserialize fills
            // in.
            var parsed = settings.Deserialize<CardPresentSettings>();
            Assert.Equal(30, parsed.LogExpiration);
            Assert.Equal(TORDALOR.CardPresent.Logging.LogLevel.Debug, parsed.LogLevel);

            // A missing required key and an unparsable enum value each give an ArgumentException
            // that names the key.
            settings.Remove("Gateway.Url");
            Assert.Equal("Gateway.Url is required", Assert.Throws<ArgumentException>(() => settings.Deserialize<CardPresentSettings>()).Message);
            settings = new Caller().Settings();
            settings["Log.Level"] = "Loud";
            Assert.Equal("An invalid value has been supplied for Log.Level", Assert.Throws<ArgumentException>(() => settings.Deserialize<CardPresentSettings>()).Message);

            // Keys are read with the "Transaction." prefix, and "12,50" must come out as 12.50.
            // The "Amount" argument makes Transaction.Amount required, as the next line shows with
            // a dictionary that lacks it.
            var request = Caller.Dictionary("Transaction.Amount", "12,50").Deserialize<TransactionRequest>("Amount");
            Assert.Equal(12.50m, request.Amount);
            Assert.Throws<ArgumentException>(() => Caller.Dictionary("Transaction.Id", "1").Deserialize<TransactionRequest>("Amount"));
        }

        [Fact]
        public void SerializeWritesTheKeysTheProgramReadsWithUpperCaseStatus()
        {
            var response = new TransactionResponse { Status = TORDALOR.CardPresent.Terminals.TransactionStatus.Approved, Reference = "G1", IsDebit = false, EntryMode = EntryMode.CHP };
            var dictionary = response.Serialize();
            // Status is written upper-case, the bool as .NET's "False" and the entry mode by its
            // enum name. An unset Code leaves its key out, so Get returns null.
            Assert.Equal("APPROVED", dictionary.Get("Transaction.Status"));
            Assert.Equal("G1", dictionary.Get("Transaction.Reference"));
            Assert.Equal("False", dictionary.Get("Transaction.IsDebit"));
            Assert.Equal("CHP", dictionary.Get("Transaction.EntryMode"));
            Assert.Null(dictionary.Get("Transaction.Code"));
        }

        [Fact]
        public void IniNamedInTheRegistryFillsOnlyUndefinedKeys()
        {
            const string key = @"HKEY_LOCAL_MACHINE\Software\Northwind Merchant Systems\TORDALOR.CardPresent.API";
            var ini = Path.GetTempFileName();
            // Judging by the asserts, "API." keys go to the settings dictionary and unprefixed
            // keys go to the terminal settings. Log.Expiration, absent from Settings, becomes "7",
            // while Software.Id, TipRequired and BaudRate were already given and keep their
            // values.
            File.WriteAllText(ini, "API.Log.Expiration=7\r\nAPI.Software.Id=FROMINI\r\nTipRequired=1\r\nBaudRate=115200\r\n");
            // This writes under HKEY_LOCAL_MACHINE, so the test process needs the right to write
            // there.
            Registry.SetValue(key, "iniFile", ini);
            try
            {
                var caller = new Caller();
                var settings = caller.Settings();
                var terminal = Caller.TerminalSettings();
                caller.Service.Initialize(Caller.Credentials(), settings, terminal);

                // Initialize writes the INI values into the caller's own dictionary objects, which
                // is why they can be read back from settings and terminal.
                Assert.Equal("7", settings.Get("Log.Expiration"));
                Assert.Equal("ECR1", settings.Get("Software.Id"));
                Assert.Equal("0", terminal.Get("TipRequired"));
                Assert.Equal("9600", terminal.Get("BaudRate"));
            }
            finally
            {
                // Runs even when an assertion fails, so the temporary file's name is not left in
                // the registry for later initializations.
                Registry.SetValue(key, "iniFile", "");
            }
        }

        [Fact]
        public void SaleIsRecordedAtTheGatewayWithTheTerminalReference()
        {
            var caller = Caller.Connected();
            var sale = caller.Transaction(caller.Service.Sale, "Transaction.Amount", "12.50", "Transaction.Id", "INV1", "Transaction.OrderNumber", "INV1", "Transaction.TaxAmount", "1.00");

            Assert.Equal("APPROVED", sale.Get("Transaction.Status"));
            // The amount comes back as "12.5", without the trailing zero.
            Assert.Equal("12.5", sale.Get("Transaction.Amount"));
            Assert.Equal("************1111", sale.Get("Transaction.CardLast4"));
            Assert.Equal("Visa", sale.Get("Transaction.CardType"));
            Assert.Equal("False", sale.Get("Transaction.IsDebit"));
            var record = Servers.Gateway.Records[sale.Get("Transaction.Reference")].Transaction;
            Assert.True(record.Approved);
            Assert.Equal(12.50m, record.Amounts.Total);
            Assert.Equal("INV1", record.OrderNumber);
            // A sale handled by the terminal must be stored with a terminal reference; the void
            // test below depends on this to tell the two void paths apart.
            Assert.False(string.IsNullOrEmpty(record.TerminalReference));
            Assert.Equal(TORDALOR.Gateway.TransactionCode.Sale, record.TransactionCode);
        }

        [Fact]
        public void RefundForceAndPreAuthorizationCompletionAreRecorded()
        {
            var caller = Caller.Connected();
            var refund = caller.Transaction(caller.Service.Refund, "Transaction.Amount", "4.00");
            Assert.Equal(TORDALOR.Gateway.TransactionCode.Credit, Servers.Gateway.Records[refund.Get("Transaction.Reference")].Transaction.TransactionCode);

            // A force needs the approval code and a keyed card number, and the reply masks all but
            // the last four digits.
            var force = caller.Transaction(caller.Service.Force, "Transaction.Amount", "7.00", "Transaction.ApprovalCode", "123456", "Transaction.CardNumber", "5454545454545454", "Transaction.CardExpirationDate", "1129");
            Assert.Equal("APPROVED", force.Get("Transaction.Status"));
            Assert.Equal("************5454", force.Get("Transaction.CardLast4"));
            Assert.Equal("MasterCard", force.Get("Transaction.CardType"));

            var authorization = caller.Transaction(caller.Service.PreAuthorization, "Transaction.Amount", "20.00");
            var reference = authorization.Get("Transaction.Reference");
            Assert.Equal(TORDALOR.Gateway.TransactionCode.Authorization, Servers.Gateway.Records[reference].Transaction.TransactionCode);
            var completion = caller.Transaction(caller.Service.PreAuthorizationCompletion, "Transaction.Reference", reference, "Transaction.Amount", "22.00");
            Assert.Equal("APPROVED", completion.Get("Transaction.Status"));
            Assert.Equal(reference, completion.Get("Transaction.Reference"));
            var captured = Servers.Gateway.Records[reference].Transaction;
            Assert.Equal(TORDALOR.Gateway.TransactionCode.Capture, captured.TransactionCode);
            Assert.Equal(22.00m, captured.Amounts.Total);
        }

        [Fact]
        public void VoidGoesThroughTheTerminalOrTheGatewayAndFailsForUnknownReferences()
        {
            var caller = Caller.Connected();
            var sale = caller.Transaction(caller.Service.Sale, "Transaction.Amount", "3.00");
            var reference = sale.Get("Transaction.Reference");
            // Voiding a sale that the terminal handled must also mark the gateway record "void".
            var voided = caller.Transaction(caller.Service.Void, "Transaction.Reference", reference);
            Assert.Equal("APPROVED", voided.Get("Transaction.Status"));
            Assert.Equal("void", Servers.Gateway.Records[reference].State);

            // A record the terminal never handled has no terminal reference: the gateway voids it.
            Servers.Gateway.Records["G-NOTERMINAL"] = new StandIns.GatewayStandIn.Record { Transaction = new TORDALOR.Gateway.Models.Bankcard.ExternalTransaction { Approved = true, Amounts = new TORDALOR.Gateway.Models.Bankcard.ExternalTransactionAmount { Total = 1 } } };
            Assert.Equal("APPROVED", caller.Transaction(caller.Service.Void, "Transaction.Reference", "G-NOTERMINAL").Get("Transaction.Status"));
            Assert.Equal("void", Servers.Gateway.Records["G-NOTERMINAL"].State);

            // An unknown reference: 404 for the terminal reference, then 404 from the gateway void.
            var failed = caller.Transaction(caller.Service.Void, "Transaction.Reference", "G-UNKNOWN");
            Assert.Equal("FAILED", failed.Get("Transaction.Status"));
            Assert.Equal("NotFound", failed.Get("Transaction.Code"));
            Assert.StartsWith("SID:'", failed.Get("Transaction.Message"));
        }

        [Fact]
        public void BatchInquiryCountsWhatWasSoldAndBatchClosesIt()
        {
            var caller = Caller.Connected();
            // Closes whatever other tests left open so that the counts below start from zero; Next
            // takes this batch reply off the queue so later reads get the right ones.
            caller.Service.Batch(new ApiDictionary());
            Caller.Next(caller.Batches);
            caller.Transaction(caller.Service.Sale, "Transaction.Amount", "10.00");
            caller.Transaction(caller.Service.Sale, "Transaction.Amount", "5.25");
            caller.Transaction(caller.Service.Refund, "Transaction.Amount", "1.25");

            caller.Service.BatchInquiry();
            var inquiry = Caller.Next(caller.Batches);
            Assert.Equal("3", inquiry.Get("Batch.Count"));
            Assert.Equal("14.00", inquiry.Get("Batch.Net"));

            caller.Service.Batch(new ApiDictionary());
            var closed = Caller.Next(caller.Batches);
            // Closing marks those three records settled, so the next inquiry counts none.
            Assert.Equal("APPROVED", closed.Get("Batch.Status"));
            Assert.Equal("3", closed.Get("Batch.Count"));
            Assert.Equal("14.00", closed.Get("Batch.Net"));
            caller.Service.BatchInquiry();
            Assert.Equal("0", Caller.Next(caller.Batches).Get("Batch.Count"));
        }

        [Fact]
        public void NewCredentialsAreCheckedWithTheAuthenticationServiceBeforeTheyAreKept()
        {
            var caller = Caller.Connected();
            // Empty merchant credentials throw, and the sale right after still succeeds, so a
            // failed update must leave the earlier credentials in use.
            var error = Assert.Throws<Exception>(() => caller.Service.SetMerchantCredentials("", ""));
            Assert.Contains("An error was encountered while updating credentials", error.Message);
            Assert.Equal("APPROVED", caller.Transaction(caller.Service.Sale, "Transaction.Amount", "1.00").Get("Transaction.Status"));

            caller.Service.SetMerchantCredentials("MERCHANT2", "secret2");
            caller.Service.SetClientCredentials("DEV2", "DEVKEY2");
            caller.Service.SetCredentials("DEV3", "DEVKEY3", "MERCHANT3", "secret3");
            Assert.Equal(new[] { "MERCHANT2", "MERCHANT2", "MERCHANT3" }, Servers.Auth.Requests.Reverse().Take(3).Reverse());
            // An empty client id is rejected as well.
            Assert.Throws<Exception>(() => caller.Service.SetClientCredentials("", "DEVKEY"));
        }

        [Fact]
        public void AnExpiredTokenIsRefreshedOrAskedForAgainAndNeverUsed()
        {
            using (var server = new Loopback())
            {
                // expires_in 0 makes the token expire as soon as it is issued, so the next
                // credential change cannot reuse it.
                server.Reply = "{\"access_token\":\"T1\",\"refresh_token\":\"R1\",\"expires_in\":0,\"scope\":\"cardpresent\"}";
                var caller = new Caller();
                caller.Service.Initialize(Caller.Credentials("EXPIRING"), caller.Settings(server.Url), Caller.TerminalSettings());

                // Refresh requests are refused with invalid_grant, so the library must ask again
                // with a password grant, which is the last body the server saw.
                server.Answer = body => body.StartsWith("grant_type=refresh_token") ? Tuple.Create(400, "{\"error\":\"invalid_grant\"}") : null;
                caller.Service.SetMerchantCredentials("EXPIRING", "secret");
                Assert.StartsWith("grant_type=password", server.LastBody);

                // With every request refused, the change fails with "Unable to authenticate"
                // instead of going on with the expired token.
                server.Answer = body => Tuple.Create(400, "{\"error\":\"invalid_grant\"}");
                Assert.Contains("Unable to authenticate", Assert.Throws<Exception>(() => caller.Service.SetMerchantCredentials("EXPIRING", "secret")).Message);
            }
        }

        [Fact]
        public void ResetRaisesOnResetAndRebootAndUpdateLeaveTheTerminalReady()
        {
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            var caller = Caller.Connected();
            caller.Service.Reset();
            // Status events raised during the reset may come first; they are skipped until "reset"
            // arrives, and the test fails after 20 seconds without it.
            while (Caller.Next(caller.Events) != "reset") { }
            Assert.Equal(1, caller.Service.TerminalStatus.StatusCode);

            caller.Service.RebootTerminal();
            caller.Service.SystemUpdate();
            // Reboot and update are called back to back and must still leave status 1.
            Assert.Equal(1, caller.Service.TerminalStatus.StatusCode);
        }
    }
}
