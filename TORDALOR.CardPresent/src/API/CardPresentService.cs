using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Newtonsoft.Json;
using Unity;
using Newtonsoft.Json.Linq;
using TORDALOR.CardPresent.API.Settings;
using TORDALOR.CardPresent.API.Terminals;
using TORDALOR.CardPresent.Logging;
using TORDALOR.CardPresent.Settings;
using TORDALOR.CardPresent.Terminals;
using TORDALOR.CardPresent.Transactions;

namespace TORDALOR.CardPresent.API
{
    /// <summary>
    /// Implements the CardPresent API interface for unmanaged controls
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(ICardPresentServiceEvents))]
    [Guid("4039888D-2D0A-4308-BB87-9602F4ABF20F")]
    [ProgId("TORDALOR.CardPresent.CardPresentService")]
    public class CardPresentService : ICardPresentService
    {
        /// <summary>
        /// The underlying Card Present Processor
        /// </summary>
        private ICardPresentProcessor processor;

        /// <summary>
        /// Is the API initialized
        /// </summary>
        private bool isInitialized;

        /// <summary>
        /// The underlying Card Present Processor.
        /// </summary>
        private ICardPresentProcessor Processor
        {
            // Every member that goes through this getter throws until a processor has been
            // injected or resolved by Initialize, so calls made before Initialize fail here with a
            // plain message.
            get
            {
                // This checks the field, not isInitialized, so an injected processor is usable
                // even before Initialize runs.
                if (processor == null)
                {
                    throw new InvalidOperationException("The CardPresent API has not been initialized");
                }

                return processor;
            }
            set
            {
                // Handlers are attached on every non-null assignment and are never detached.
                // Assigning a second processor leaves the first one still raising this service's
                // events.
                processor = value;

                if (processor != null)
                {
                    // Each processor event is re-raised here, and response objects are serialized
                    // into dictionaries that COM clients can read.
                    processor.OnBatchResponseReceived += processor_OnBatchResponseReceived;
                    processor.OnReset += processor_OnReset;
                    processor.OnStatusChanged += processor_OnStatusChanged;
                    processor.OnTransactionResponseReceived += processor_OnTransactionResponseReceived;
                }
            }
        }

        /// <summary>
        /// Occurs when the [on status changed].
        /// </summary>
        public event StatusChangedHandler OnStatusChanged;

        /// <summary>
        /// Occurs when the [on transaction response received].
        /// </summary>
        public event TransactionResponseReceivedHandler OnTransactionResponseReceived;

        /// <summary>
        /// Occurs when the [on batch response received].
        /// </summary>
        public event BatchResponseReceivedHandler OnBatchResponseReceived;

        /// <summary>
        /// Occurs when the [on reset].
        /// </summary>
        public event ResetHandler OnReset;

        /// <summary>
        /// Initializes a new instance of the <see cref="CardPresentService"/> class.
        /// </summary>
        public CardPresentService() : this(null)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="CardPresentService"/> class.
        /// </summary>
        /// <param name="processor">The processor.</param>
        public CardPresentService(ICardPresentProcessor processor)
        {
            // The parameterless COM constructor passes null, so the setter stores null, attaches
            // nothing, and leaves resolution to Initialize.
            Processor = processor;
        }

        /// <summary>
        /// Handles the OnTransactionResponseReceived event of the processor control.
        /// </summary>
        /// <param name="response">The response.</param>
        void processor_OnTransactionResponseReceived(TORDALOR.CardPresent.Transactions.TransactionResponse response)
        {
            // Checking for null avoids a NullReferenceException when no COM or managed client has
            // subscribed.
            if (OnTransactionResponseReceived != null)
            {
                // The response is converted with Serialize before it is raised, so subscribers get
                // an IApiDictionary and never the internal TransactionResponse.
                OnTransactionResponseReceived(response.Serialize());
            }
        }

        /// <summary>
        /// Handles the OnStatusChanged event of the processor control.
        /// </summary>
        void processor_OnStatusChanged()
        {
            if (OnStatusChanged != null)
            {
                OnStatusChanged();
            }
        }

        /// <summary>
        /// Handles the OnReset event of the processor control.
        /// </summary>
        void processor_OnReset()
        {
            if (OnReset != null)
            {
                OnReset();
            }
        }

        /// <summary>
        /// Handles the OnBatchResponseReceived event of the processor control.
        /// </summary>
        /// <param name="response">The response.</param>
        void processor_OnBatchResponseReceived(TORDALOR.CardPresent.Transactions.BatchResponse response)
        {
            // This follows the same pattern as the transaction handler, with BatchResponse
            // serialized into an IApiDictionary.
            if (OnBatchResponseReceived != null)
            {
                OnBatchResponseReceived(response.Serialize());
            }
        }

        /// <summary>
        /// Initializes the specified settings.
        /// </summary>
        /// <param name="credentialsDictionary">The credentials dictionary.</param>
        /// <param name="settingsDictionary">The settings dictionary.</param>
        /// <param name="terminalSettingsDictionary">The terminal settings dictionary.</param>
        /// <exception cref="System.Exception">The CardPresent API has already been initialized.</exception>
        public void Initialize(IApiDictionary credentialsDictionary, IApiDictionary settingsDictionary, IApiDictionary terminalSettingsDictionary)
        {
            // Initialize runs once per instance. A second call throws before any settings are
            // merged or dependencies are rebuilt.
            if (isInitialized)
                throw new Exception("The CardPresent API has already been initialized.");

            // Null settings dictionaries are replaced by empty ones that the merge fills and that
            // are used below; a null credentials argument fails when Deserialize is called on it.
            MergeWithRegistry(settingsDictionary = settingsDictionary ?? new ApiDictionary(), terminalSettingsDictionary = terminalSettingsDictionary ?? new ApiDictionary());

            // The merge has to run first, because ini values only fill keys the caller left
            // undefined, and required keys such as Log.Directory can come from the ini alone.
            var settings = settingsDictionary.Deserialize<CardPresentSettings>();
            var credentials = credentialsDictionary.Deserialize<Credentials>();

            // The dependency container has to be set up before the processor is resolved from it
            // below.
            DependencyManager.Initialize(settings, credentials, terminalSettingsDictionary);

            // If the processor variable has not been injected
            try
            {
                // A processor passed to the constructor takes precedence, and the container is
                // consulted only when none was injected.
                if (processor == null)
                {
                    // Get the instance from the container
                    Processor = DependencyManager.Resolve<ICardPresentProcessor>();
                }
            }
            catch (ResolutionFailedException exception)
            {
                // We want to expose the underlying exception, not the unity framework one
                // Unity 5 invokes the constructor by reflection, which wraps what it throws once more.
                throw (exception.InnerException is System.Reflection.TargetInvocationException ? exception.InnerException.InnerException : exception.InnerException) ?? exception;
            }

            // The flag is set only after everything above succeeds, so a failed Initialize can be
            // retried.
            isInitialized = true;
        }

        /// <summary>
        /// Merges the api/terminal settings from a registry ini file
        /// </summary>
        /// <param name="settingsDictionary">The settings dictionary</param>
        /// <param name="terminalSettingsDictionary">The terminal settings dictionary</param>
        private void MergeWithRegistry(IApiDictionary settingsDictionary, IApiDictionary terminalSettingsDictionary)
        {
            // See if API ini file registry key exists
            var value = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Northwind Merchant Systems\TORDALOR.CardPresent.API", "iniFile", string.Empty);

            // If the key exists, and there is a value
            if (value != null)
            {
                // The default is string.Empty, and a non-string registry value is turned into text
                // here. An empty value, like a missing value, skips the merge.
                var path = value.ToString();

                // If the path is not empty
                if (!string.IsNullOrEmpty(path))
                {
                    // Read the ini file
                    var result = ReadIniFile(path);

                    // For each API/Terminal setting in file
                    foreach (var key in result.Keys)
                    {
                        // If an API setting
                        if (key.StartsWith("API"))
                        {
                            // Remove qualifier
                            var settingKey = key.Substring(4);

                            // If no existing setting value defined
                            if (settingsDictionary.Get(settingKey) == null)
                            {
                                // Add merged value
                                settingsDictionary.Add(settingKey, result[key]);
                            }
                        }
                        else
                        {
                            // If no existing terminal setting value defined
                            if (terminalSettingsDictionary.Get(key) == null)
                            {
                                // Add merged value
                                terminalSettingsDictionary.Add(key, result[key]);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the ini file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns></returns>
        private Dictionary<string, string> ReadIniFile(string filePath)
        {
            // An empty dictionary is returned when the file is missing, blank, or has no usable
            // lines, so the merge then adds nothing.
            var results = new Dictionary<string, string>();

            // If the file exists
            if (File.Exists(filePath))
            {
                // Lines are split on "\r\n" or a bare "\n".
                var content = File.ReadAllText(filePath);

                // If the content is not empty
                if (!string.IsNullOrWhiteSpace(content))
                {
                    // Break up into lines
                    var lines = content.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);

                    // For each line
                    foreach (var line in lines)
                    {
                        // Break up into key/value
                        var parts = line.Split(new char[] { '=' });

                        // If two parts
                        if (parts.Length == 2)
                        {
                            // Add key and value
                            results[parts[0]] = parts[1];
                        }
                    }
                }
            }

            // A line is kept only if it holds exactly one '='. For example, "API.Log.Level=Debug"
            // is kept, while "a=b=c" and "[section]" are skipped. The key keeps its spaces, and of a
            // duplicate key the last value is kept.
            return results;
        }

        /// <summary>
        /// Sets the client and merchant gateway credentials.
        /// </summary>
        /// <param name="clientId">The client id.</param>
        /// <param name="clientKey">The client key.</param>
        /// <param name="merchantId">The merchant id.</param>
        /// <param name="merchantKey">The merchant key.</param>
        public void SetCredentials(string clientId, string clientKey, string merchantId, string merchantKey) => Processor.SetCredentials(clientId, clientKey, merchantId, merchantKey);
    
        /// <summary>
        /// Sets the client gateway credentials.
        /// </summary>
        /// <param name="clientId">The client id.</param>
        /// <param name="clientKey">The client key.</param>
        public void SetClientCredentials(string clientId, string clientKey) => Processor.SetClientCredentials(clientId, clientKey);
        
        /// <summary>
        /// Sets the merchant gateway credentials.
        /// </summary>
        /// <param name="merchantId">The merchant id.</param>
        /// <param name="merchantKey">The merchant key.</param>
        public void SetMerchantCredentials(string merchantId, string merchantKey) => Processor.SetMerchantCredentials(merchantId, merchantKey);

        /// <summary>
        /// Commences System update.
        /// </summary>
        public void SystemUpdate() => Processor.SystemUpdate();

        /// <summary>
        /// Connects to the card processing terminal.
        /// </summary>
        public void Connect() => Processor.Connect();

        /// <summary>
        /// Disconnects from the card processing terminal.
        /// </summary>
        public void Disconnect() => Processor.Disconnect();

        /// <summary>
        /// Resets the active transaction.
        /// </summary>
        public void Reset() => Processor.Reset();

        /// <summary>
        /// Reboots the card processing terminal.
        /// </summary>
        public void RebootTerminal() => Processor.RebootTerminal();

        /// <summary>
        /// Gets the terminal status.
        /// </summary>
        /// <value>
        /// The terminal status.
        /// </value>
        public ITerminalStatus TerminalStatus => isInitialized ? new Terminals.TerminalStatus { StatusCode = (int)Processor.TerminalStatus.StatusCode, Message = Processor.TerminalStatus.Message } : new Terminals.TerminalStatus { StatusCode = (int)TerminalStatusCode.Offline };

        /// <summary>
        /// Raises the reset event.
        /// </summary>
        void RaiseResetEvent()
        {
            // This raises OnReset directly, without going through the processor.
            if (OnReset != null)
                OnReset();
        }

        /// <summary>
        /// Raises the status changed event.
        /// </summary>
        void RaiseOnStatusChangedEvent()
        {
            // This raises OnStatusChanged directly, without going through the processor.
            if (OnStatusChanged != null)
                OnStatusChanged();
        }

        /// <summary>
        /// Commences processing a Sale transaction.
        /// </summary>
        /// <param name="request">The request data.</param>
        /// <exception cref="System.ArgumentException">The transaction amount has not been specified or is invalid</exception>
        public void Sale(IApiDictionary request)
        {
            // The names passed to Deserialize mark which request fields must be present. Sale
            // requires Amount.
            var data = request.Deserialize<TransactionRequest>(nameof(TransactionRequest.Amount));

            Processor.Sale(data);
        }

        /// <summary>
        /// Commences processing a Refund transaction.
        /// </summary>
        /// <param name="request">The request data.</param>
        /// <exception cref="System.ArgumentException">The transaction amount has not been specified or is invalid</exception>
        public void Refund(IApiDictionary request)
        {
            // Refund requires only Amount.
            var data = request.Deserialize<TransactionRequest>(nameof(TransactionRequest.Amount));

            Processor.Refund(data);
        }

        /// <summary>
        /// Commences processing a Void transaction.
        /// </summary>
        /// <param name="request">The request data.</param>
        /// <exception cref="System.ArgumentException">The transaction reference has not been specified</exception>
        public void Void(IApiDictionary request)
        {
            // Void is identified by Reference, so no amount is required.
            var data = request.Deserialize<TransactionRequest>(nameof(TransactionRequest.Reference));

            Processor.Void(data);
        }

        /// <summary>
        /// Commences processing a Force transaction.
        /// </summary>
        /// <param name="request">The request data.</param>
        public void Force(IApiDictionary request)
        {
            // Force requires both Amount and AuthorizationCode.
            var data = request.Deserialize<TransactionRequest>(nameof(TransactionRequest.Amount), nameof(TransactionRequest.AuthorizationCode));

            Processor.Force(data);
        }

        /// <summary>
        /// Commences processing a PreAuthorization transaction.
        /// </summary>
        /// <param name="request">The request data.</param>
        /// <exception cref="System.ArgumentException">The transaction amount has not been specified or is invalid</exception>
        public void PreAuthorization(IApiDictionary request)
        {
            // PreAuthorization requires only Amount, in the same way as Sale.
            var data = request.Deserialize<TransactionRequest>(nameof(TransactionRequest.Amount));

            Processor.PreAuthorization(data);
        }

        /// <summary>
        /// Commences processing a PreAuthorizationCompletion transaction.
        /// </summary>
        /// <param name="request">The request data.</param>
        /// <exception cref="System.ArgumentException">The transaction reference has not been specified</exception>
        public void PreAuthorizationCompletion(IApiDictionary request)
        {
            // The completion refers to the earlier authorization by Reference, and it also
            // requires Amount.
            var data = request.Deserialize<TransactionRequest>(nameof(TransactionRequest.Reference), nameof(TransactionRequest.Amount));

            Processor.PreAuthorizationCompletion(data);
        }

        /// <summary>
        /// Commences closing a batch.
        /// </summary>
        /// <param name="request">The request data.</param>
        /// <exception cref="System.ArgumentException">The batch count has not been specified or is invalid, or the batch net amount has not been specified or is invalid</exception>
        public void Batch(IApiDictionary request)
        {
            // No required names are passed here, so any checks on count or net amount are left to
            // BatchRequest deserialization or the processor.
            var data = request.Deserialize<BatchRequest>();

            Processor.Batch(data);
        }

        /// <summary>
        /// Commences inquiring about a specific batch.
        /// </summary>
        public void BatchInquiry() => Processor.BatchInquiry();

        /// <summary>
        /// Fires when the terminal status has been changed
        /// </summary>
        [ComVisible(false)]
        public delegate void StatusChangedHandler();

        /// <summary>
        /// Fires when a Transaction response is received
        /// </summary>
        /// <param name="response">The response data</param>
        [ComVisible(false)]
        public delegate void TransactionResponseReceivedHandler(IApiDictionary response);

        /// <summary>
        /// Fires when a Batch response is received
        /// </summary>
        /// <param name="response">The response data</param>
        [ComVisible(false)]
        public delegate void BatchResponseReceivedHandler(IApiDictionary response);

        /// <summary>
        /// Fires when the reset request has been received/processed
        /// </summary>
        [ComVisible(false)]
        public delegate void ResetHandler();
    }
}
