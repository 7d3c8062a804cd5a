using System;
using System.Collections.Concurrent;
using System.IO;
using StandIns;
using TORDALOR.CardPresent.API;
using Xunit;

namespace TORDALOR.Tests
{
    /// <summary>
    /// The authentication and gateway stand-ins, started once for all tests on free loopback ports
    /// (the library caches tokens for the whole process).
    /// </summary>
    public static class Servers
    {
        public static readonly AuthenticationStandIn Auth = new AuthenticationStandIn(Loopback.FreePort());
        public static readonly GatewayStandIn Gateway = new GatewayStandIn(Loopback.FreePort(), Auth.IsIssued);
    }

    /// <summary>
    /// A caller program of CardPresentService: the dictionaries it hands to Initialize and the
    /// events it receives.
    /// </summary>
    public sealed class Caller
    {
        public static string Here => Path.GetDirectoryName(typeof(Caller).Assembly.Location);
        public readonly CardPresentService Service = new CardPresentService();
        public readonly BlockingCollection<IApiDictionary> Transactions = new BlockingCollection<IApiDictionary>();
        public readonly BlockingCollection<IApiDictionary> Batches = new BlockingCollection<IApiDictionary>();
        public readonly BlockingCollection<string> Events = new BlockingCollection<string>();
        public readonly string LogDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public Caller()
        {
            // The handlers only queue what arrives. The status handler reads TerminalStatus when
            // the event fires, so after a successful Connect the queued text is "status 1".
            Service.OnTransactionResponseReceived += r => Transactions.Add(r);
            Service.OnBatchResponseReceived += r => Batches.Add(r);
            Service.OnStatusChanged += () => Events.Add("status " + Service.TerminalStatus.StatusCode);
            Service.OnReset += () => Events.Add("reset");
        }

        /// <summary>
        /// Takes alternating key and value arguments and leaves out any pair whose value is null,
        /// e.g. Dictionary("A", "1", "B", null) holds only A. An odd count throws
        /// IndexOutOfRangeException when pairs[i + 1] is read for the last key.
        /// </summary>
        public static ApiDictionary Dictionary(params string[] pairs)
        {
            var dictionary = new ApiDictionary();
            for (int i = 0; i < pairs.Length; i += 2)
                if (pairs[i + 1] != null) dictionary.Add(pairs[i], pairs[i + 1]);
            return dictionary;
        }

        public ApiDictionary Settings(string authenticationUrl = null) => Dictionary(
            "Log.Directory", LogDirectory, "Log.Level", "Debug",
            "Terminal.Module.Directory", Path.Combine(Here, "Terminals"), "Terminal.Module.Name", "TORDALOR.PAX.S300",
            "Gateway.Url", Servers.Gateway.Url + "/gateway", "Authentication.Url", authenticationUrl ?? Servers.Auth.Url + "/oauth",
            "Software.Id", "ECR1");

        public static ApiDictionary Credentials(string merchant = "MERCHANT1") =>
            Dictionary("Developer.Id", "DEV1", "Developer.Key", "DEVKEY", "Merchant.Id", merchant, "Merchant.Key", "secret");

        public static ApiDictionary TerminalSettings(string baudRate = "9600") =>
            Dictionary("SerialPort", "COM3", "Timeout", "-1", "BaudRate", baudRate, "ECRReferenceNum", "1", "SignatureRequired", "0", "TipRequired", "0");

        /// <summary>
        /// Initializes with the stand-ins and the PAX module, and connects.
        /// </summary>
        public static Caller Connected()
        {
            var caller = new Caller();
            caller.Service.Initialize(Credentials(), caller.Settings(), TerminalSettings());
            caller.Service.Connect();
            // The test fails here unless Connect left status 1 (ready).
            Assert.Equal(1, caller.Service.TerminalStatus.StatusCode);
            return caller;
        }

        public static T Next<T>(BlockingCollection<T> events)
        {
            // On timeout the assertion fails with "no event came", so the default item is never
            // returned.
            Assert.True(events.TryTake(out var item, TimeSpan.FromSeconds(20)), "no event came");
            return item;
        }

        /// <summary>
        /// What the call returns is ignored. The result is whatever response comes next on
        /// Transactions, so a response left over from an earlier call would be returned here
        /// instead.
        /// </summary>
        public IApiDictionary Transaction(Action<IApiDictionary> call, params string[] pairs)
        {
            call(Dictionary(pairs));
            return Next(Transactions);
        }
    }
}
