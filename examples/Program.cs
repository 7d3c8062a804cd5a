/*
 * Drives a CardPresentService through setup, connection, a run of payment calls, batch calls and
 * terminal management, and prints every event it raises. The transaction and batch event handlers
 * print each response dictionary and push it into a blocking queue. Each request is followed by
 * Next, which takes the next queued response or gives up after 60 seconds, so calls run one at a
 * time and a later call can use the reference from an earlier response. Reset is confirmed by a
 * separate event that sets a ManualResetEventSlim rather than through the queue.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using TORDALOR.CardPresent.API;

namespace CardPresentExample
{
    /// <summary>
    /// A caller program of the CardPresent library, through the PAX S300 module in Terminals/:
    ///   CardPresentExample.exe [authentication URL] [gateway URL]
    /// Each call's result comes back through an event, which is printed and waited for.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Filled by Received and emptied by Next, so a response that arrives before Next starts
        /// waiting is kept, not lost.
        /// </summary>
        static readonly BlockingCollection<IApiDictionary> responses = new BlockingCollection<IApiDictionary>();
        static readonly ManualResetEventSlim reset = new ManualResetEventSlim();

        static void Main(string[] args)
        {
            // With one argument, only the authentication URL is replaced and the gateway URL keeps
            // its default.
            string authenticationUrl = args.Length > 0 ? args[0] : "http://127.0.0.1:7101/oauth";
            string gatewayUrl = args.Length > 1 ? args[1] : "http://127.0.0.1:7102/gateway";
            string here = AppDomain.CurrentDomain.BaseDirectory;

            // Reset continues on the caller's context; a WinForms caller has one.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());

            CardPresentService service = new CardPresentService();
            service.OnStatusChanged += () => Console.WriteLine("OnStatusChanged: " + Status(service));
            service.OnTransactionResponseReceived += response => Received("OnTransactionResponseReceived", response);
            service.OnBatchResponseReceived += response => Received("OnBatchResponseReceived", response);
            service.OnReset += () => { Console.WriteLine("OnReset"); reset.Set(); };

            // Dictionary pairs each name with the value that follows it, so each of these argument
            // lists must hold an even number of strings.
            service.Initialize(
                Dictionary("Developer.Id", "YOUR_DEVELOPER_ID", "Developer.Key", "YOUR_DEVELOPER_KEY", "Merchant.Id", "M1", "Merchant.Key", "pw"),
                Dictionary("Terminal.Module.Directory", Path.Combine(here, "Terminals"), "Terminal.Module.Name", "TORDALOR.PAX.S300",
                    "Gateway.Url", gatewayUrl, "Authentication.Url", authenticationUrl,
                    "Log.Directory", here, "Log.Level", "Info", "Software.Id", "1"),
                Dictionary("SerialPort", "COM3", "Timeout", "-1", "BaudRate", "9600", "ECRReferenceNum", "1", "SignatureRequired", "0", "TipRequired", "0"));
            Console.WriteLine("TerminalStatus: " + Status(service));
            service.Connect();
            Console.WriteLine("TerminalStatus: " + Status(service));

            // The order matters: PreAuthorizationCompletion and Void read Transaction.Reference
            // from the responses kept here, so they have to run after these calls.
            IApiDictionary sale = Call("Sale", service.Sale, "Transaction.Amount", "12.50", "Transaction.Id", "INV1", "Transaction.OrderNumber", "INV1");
            Call("Refund", service.Refund, "Transaction.Amount", "4.00");
            Call("Force", service.Force, "Transaction.Amount", "7.00", "Transaction.ApprovalCode", "123456", "Transaction.CardNumber", "5454545454545454", "Transaction.CardExpirationDate", "1129");
            IApiDictionary authorization = Call("PreAuthorization", service.PreAuthorization, "Transaction.Amount", "20.00");
            Call("PreAuthorizationCompletion", service.PreAuthorizationCompletion, "Transaction.Reference", authorization.Get("Transaction.Reference"), "Transaction.Amount", "22.00");
            Call("Void", service.Void, "Transaction.Reference", sale.Get("Transaction.Reference"));

            // BatchInquiry takes no dictionary, so Call cannot wrap it, but Next still waits for
            // its response so it cannot be mistaken for the answer to Batch.
            Console.WriteLine("> BatchInquiry");
            service.BatchInquiry();
            Next();
            Call("Batch", service.Batch);

            Console.WriteLine("> SetCredentials");
            service.SetCredentials("YOUR_DEVELOPER_ID", "YOUR_DEVELOPER_KEY", "M2", "pw2");
            Console.WriteLine("> Reset");
            // Reset answers through OnReset rather than the response queue, so it is awaited on
            // the reset event with the same 60-second limit.
            service.Reset();
            if (!reset.Wait(TimeSpan.FromSeconds(60)))
                throw new TimeoutException("No OnReset came");
            Console.WriteLine("> RebootTerminal");
            service.RebootTerminal();
            Console.WriteLine("> SystemUpdate");
            service.SystemUpdate();
            Console.WriteLine("> Disconnect");
            service.Disconnect();
            Console.WriteLine("TerminalStatus: " + Status(service));
        }

        static string Status(CardPresentService service) => service.TerminalStatus.StatusCode + " " + service.TerminalStatus.Message;

        /// <summary>
        /// Reads the strings two at a time as name and value; an odd count throws
        /// IndexOutOfRangeException when it reads the value after the last name.
        /// </summary>
        static ApiDictionary Dictionary(params string[] pairs)
        {
            ApiDictionary dictionary = new ApiDictionary();
            for (int i = 0; i < pairs.Length; i += 2)
                dictionary.Add(pairs[i], pairs[i + 1]);
            return dictionary;
        }

        /// <summary>
        /// Sends the request and blocks until the next response arrives, then returns that response
        /// so the caller can read values such as the reference.
        /// </summary>
        static IApiDictionary Call(string name, Action<IApiDictionary> call, params string[] pairs)
        {
            Console.WriteLine("> " + name);
            call(Dictionary(pairs));
            return Next();
        }

        static IApiDictionary Next()
        {
            // TryTake returns false after 60 seconds without a response; the TimeoutException
            // thrown then is not caught anywhere, so Main ends.
            if (!responses.TryTake(out IApiDictionary response, TimeSpan.FromSeconds(60)))
                throw new TimeoutException("No response came");
            return response;
        }

        static void Received(string name, IApiDictionary response)
        {
            Console.WriteLine(name + ":");
            // Printing happens in the event handler, before the response is queued for Next.
            foreach (string key in response.Keys)
                Console.WriteLine("  " + key + "=" + response.Get(key));
            responses.Add(response);
        }
    }
}
