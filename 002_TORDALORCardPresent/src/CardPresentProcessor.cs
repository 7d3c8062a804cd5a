using System;
using System.Threading.Tasks;
using TORDALOR.CardPresent.Services;
using TORDALOR.CardPresent.Settings;
using TORDALOR.CardPresent.Terminals;
using TORDALOR.CardPresent.Terminals.Logging;
using TORDALOR.CardPresent.Transactions;
using TORDALOR.Gateway.Client;

namespace TORDALOR.CardPresent
{
    /// <summary>
    /// The CardPresentProcessor represents the main entry into the TORDALOR CardPresent API, through
    /// it's interface ICardPresentProcessor, which provides card payment processing, lifecycle management
    /// and reset functionality.
    /// </summary>
    public class CardPresentProcessor : ICardPresentProcessor
    {
        /// <summary>
        /// A delegate definition for OnStatusChanged events.
        /// </summary>
        public delegate void StatusChangedHandler();

        /// <summary>
        /// A delegate definition for OnTransactionResponseReceived events.
        /// </summary>
        public delegate void TransactionResponseReceivedHandler(TransactionResponse response);

        /// <summary>
        /// A delegate definition for OnBatchResponseReceived events.
        /// </summary>
        public delegate void BatchResponseReceivedHandler(BatchResponse response);

        /// <summary>
        /// A delegate definition for OnReset events.
        /// </summary>
        public delegate void ResetHandler();

        private readonly ITerminalFactory terminalFactory;
        private readonly ICredentials credentials;
        private readonly ICardPresentSettings cardPresentSettings;
        private readonly ILogService logger;
        private readonly ISettings terminalSettings;

        /// <summary>
        /// The getter throws while no service is set, so any use before setup fails with a clear
        /// message instead of a null reference.
        /// </summary>
        private IAuthenticationService AuthenticationService
        {
            get
            {
                if (this.authenticationService != null) return authenticationService;
                throw new InvalidOperationException("The CardPresent API has not been initialized");
            }
            set => authenticationService = value;
        }

        private ITransactionService TransactionService
        {
            get
            {
                if (this.transactionService != null) return transactionService;
                throw new InvalidOperationException("The CardPresent API has not been initialized");
            }
            set => transactionService = value;
        }

        /// <summary>
        /// Used by Connect, Disconnect, Reset and SystemUpdate. These throw
        /// InvalidOperationException if no terminal was loaded.
        /// </summary>
        private ITerminal Terminal
        {
            get
            {
                if (this.terminal != null) return terminal;
                throw new InvalidOperationException("The CardPresent API has not been initialized");
            }
            set => terminal = value;
        }

        private IAuthenticationService authenticationService;
        private ITransactionService transactionService;
        private ITerminal terminal;

        private StatusChangedHandler onStatusChangedHandler;
        private TransactionResponseReceivedHandler onTransactionResponseReceivedHandler;
        private BatchResponseReceivedHandler onBatchResponseReceivedHandler;
        private ResetHandler onResetHandler;

        /// <summary>
        /// Occurs when the terminal's OnStatusChanged event is raised.
        /// </summary>
        public event StatusChangedHandler OnStatusChanged
        {
            // Custom accessors keep the delegates in private fields so the terminal callbacks can
            // invoke them through the Raise methods.
            add => this.onStatusChangedHandler += value;
            remove => this.onStatusChangedHandler -= value;
        }

        /// <summary>
        /// Occurs when a transaction response is returned following sale, refund or void of
        /// non-batch transactions.
        /// </summary>
        public event TransactionResponseReceivedHandler OnTransactionResponseReceived
        {
            add => this.onTransactionResponseReceivedHandler += value;
            remove => this.onTransactionResponseReceivedHandler -= value;
        }

        /// <summary>
        /// Occurs when a batch response is returned following a batch request.
        /// </summary>
        public event BatchResponseReceivedHandler OnBatchResponseReceived
        {
            add => this.onBatchResponseReceivedHandler += value;
            remove => this.onBatchResponseReceivedHandler -= value;
        }

        /// <summary>
        /// Occurs when the reset event on the underlying terminal is raised.
        /// </summary>
        public event ResetHandler OnReset
        {
            add => this.onResetHandler += value;
            remove => this.onResetHandler -= value;
        }

        /// <summary>
        /// Initializes a new instance of the CardPresentProcessor class using the specified parameters
        /// </summary>
        /// <param name="terminalFactory">
        /// A factory to load card terminal library files, for generating concrete instance of ITerminal 
        /// such as the Verifone.Terminals.MX915 class library.
        /// </param>
        /// <param name="credentials">
        /// A valid credential object, containing valid TORDALOR Payments Gateway merchant credentials.
        /// </param>
        /// <param name="cardPresentSettings">
        /// A valid settings object, containing valid TORDALOR Payment Gateway API settings.
        /// </param>
        /// <param name="authenticationService">
        /// An authentication service instance which will attempt to generate an access-token
        /// using the credentials passed in.
        /// </param>
        /// <param name="terminalSettings">
        /// The settings to be passed to the current terminal object when connections are attempted.
        /// </param>
        /// <param name="factory">
        /// A factory to load transaction services, which contain methods for performing card transactions.
        /// </param>
        /// <param name="logger">
        /// A valid ILogService implementation instance for logging errors, warnings and debug messages.
        /// </param>
        /// <exception cref="Exception">Thrown when credentials are invalid.</exception>
        public CardPresentProcessor(ITerminalFactory terminalFactory, ICredentials credentials, ICardPresentSettings cardPresentSettings, IAuthenticationService authenticationService, ISettings terminalSettings, ITransactionServiceFactory factory, ILogService logger)
        {
            this.terminalFactory = terminalFactory;
            this.credentials = credentials;
            this.cardPresentSettings = cardPresentSettings;
            this.terminalSettings = terminalSettings;
            this.logger = logger;
            this.authenticationService = authenticationService;

            if (Environment.Is64BitProcess)
                logger.LogDebug("Running as 64-bit");
            else
                logger.LogDebug("Running as 32-bit");

            this.logger.LogDebug("Validating settings");
            // Settings are validated before any network call, so bad settings fail fast without
            // contacting the authentication service.
            cardPresentSettings.Validate();

            logger.LogDebug("Validating access token");

            try
            {
                // Blocks the constructor until the token check finishes. Task.Run moves the await
                // onto the thread pool, so a caller with a synchronization context does not
                // deadlock on Wait. The AggregateException is unwrapped so callers see the
                // authentication error itself.
                Task.Run(async () => { await this.ValidateAccessTokenAsync(this.credentials); }).Wait();
            }
            catch (AggregateException e)
            {
                throw e.InnerException;
            }

            this.logger.LogInfo("Loading terminal {0} from {1}", cardPresentSettings.ModuleName, cardPresentSettings.ModuleDirectory);

            // The field is assigned directly because the Terminal property getter throws while the
            // field is null. A null from the factory is turned into an exception below, so a
            // constructed instance always has a terminal and a transaction service.
            terminal = terminalFactory.GetTerminal(cardPresentSettings.ModuleName);

            if (terminal != null)
            {
                TransactionService = factory.GetTransactionService(terminal);
            }
            else
                throw new Exception($"Terminal '{cardPresentSettings.ModuleName}' could not be found in {cardPresentSettings.ModuleDirectory}");

            this.logger.LogInfo("Initialization complete");
        }

        /// <summary>
        /// Updates the merchant gateway id and key. This will validate the credentials against
        /// the TORDALOR Payment Gateway authentication server and update the running context with
        /// the newly validated credentials.
        /// </summary>
        /// <param name="merchantId"></param>
        /// <param name="merchantKey"></param>
        /// <exception cref="AggregateException">While attempting to validate credentials.</exception>
        public void SetMerchantCredentials(string merchantId, string merchantKey)
        {
            // Wait wraps any failure in an AggregateException, unlike the constructor, which
            // unwraps it. Task.Run keeps the awaited continuations off the caller's
            // synchronization context, so Wait cannot deadlock on it.
            Task.Run(() => this.SetMerchantCredentialsAsync(merchantId, merchantKey)).Wait();
        }

        /// <summary>
        /// Validates a copy first and writes the new gateway id and key to the shared credentials
        /// only after authentication succeeds. A rejected pair leaves the current credentials
        /// unchanged. The client id and key are carried over from the current credentials.
        /// </summary>
        private async Task SetMerchantCredentialsAsync(string merchantId, string merchantKey)
        {
            this.logger.LogInfo("Updating merchant credentials");

            var validatingCredentials = new Credentials
            {
                ClientId = this.credentials.ClientId,
                ClientKey = this.credentials.ClientKey,
                GatewayId = merchantId,
                GatewayKey = merchantKey
            };

            await this.ValidateAccessTokenAsync(validatingCredentials);

            this.credentials.GatewayId = merchantId;
            this.credentials.GatewayKey = merchantKey;

            this.logger.LogInfo("Merchant credentials successfully updated");
        }
       
        private async Task ValidateAccessTokenAsync(ICredentials credentials)
        {
            string result = null;

            try
            {
                result = await this.AuthenticationService.GetAccessTokenAsync(credentials);
            }
            catch (Exception ex)
            {
                // The message is encoded before logging. The exception rethrown below keeps the
                // raw message and drops the original stack trace.
                this.logger.LogError(ex.Message.EncodeJsonResponse());
                throw new Exception($"An error occurred while communicating with the authentication service: {ex.Message}");
            }

            // A null token means the service answered but refused the credentials. This is
            // reported apart from communication failures.
            if (result == null)
                throw new Exception("Unable to authenticate using the credentials provided");
        }

        /// <summary>
        /// Opens a connection to the terminal, and listens to the terminal's status and reset events.
        /// </summary>
        public void Connect()
        {
            this.logger.LogInfo("Connecting to the terminal");

            // Connect to the terminal
            var task = Task.Run(async () =>
            {
                await Terminal
                    .ConnectAsync(RaiseOnStatusChangedEvent, this.RaiseResetEvent, this.terminalSettings, this.logger)
                    .ContinueWith(this.OnConnected);
            });
        }

        /// <summary>
        /// Disconnects from the terminal and releases the underlying circuitry and IO streams, releasing
        /// further resources until a new call to Connect() is invoked.
        /// </summary>
        /// <exception cref="Exception">If unable to communicate with the terminal.</exception>
        public void Disconnect()
        {
            this.logger.LogInfo("Disconnecting from the terminal");

            // Disconnect must come before Dispose. After Dispose the same terminal object is kept,
            // so a later Connect reuses a disposed instance.
            Terminal.Disconnect();
            Terminal.Dispose();

            this.logger.LogInfo("Disconnected");
        }

        private void OnConnected(Task t)
        {
            if (t.Status == TaskStatus.Faulted)
            {
                throw new Exception(t.Exception.Message);
            }

            this.logger.LogInfo("Connected.");
        }

        /// <summary>
        /// Resets the terminal to it's factory-default state.
        /// </summary>
        /// <exception cref="Exception">If unable to communicate with the terminal.</exception>
        public void Reset()
        {
            this.logger.LogInfo("Resetting the terminal");

            Terminal.Reset();

            this.logger.LogInfo("The terminal has been reset");
        }

        /// <summary>
        /// Gets the terminal's status.
        /// </summary>
        public TerminalStatus TerminalStatus => this.terminal == null ? new TerminalStatus { StatusCode = TerminalStatusCode.Uninitialized } : this.terminal.Status;

        /// <summary>
        /// Passed to the terminal as a callback on connect. Having no subscribers is allowed.
        /// </summary>
        private void RaiseResetEvent()
        {
            this.onResetHandler?.Invoke();
        }

        private void RaiseOnStatusChangedEvent()
        {
            this.onStatusChangedHandler?.Invoke();
        }

        /// <summary>
        /// Performs a system update for the specified terminal.
        /// </summary>
        public void SystemUpdate()
        {
            // Terminals that do not support updates are skipped silently. The status event is
            // raised whether the update succeeds or fails.
            if (this.Terminal is IUpdatableTerminal)
            {
                (this.Terminal as IUpdatableTerminal).PerformUpdateAsync()
                    .ContinueWith(t => this.onStatusChangedHandler?.Invoke());
            }
        }

        /// <summary>
        /// Processes a sale transaction with the specified details, and sends the results to the OnTransactionResponseReceived 
        /// and OnBatchResponseReceived event handlers.
        /// </summary>
        /// <param name="request">The sale request.</param>
        public void Sale(TransactionRequest request)
        {
            // Each transaction method returns at once. The result arrives only through the
            // response events, so callers must subscribe before calling.
            Task.Run(async () =>
            {
                await this.TransactionService.ProcessSaleAsync(request).ContinueWith(this.ProcessResponse)
                    .ConfigureAwait(false);
            });
        }

        /// <summary>
        /// Processes a refund transaction with the specified details, and sends the results to the OnTransactionResponseReceived 
        /// and OnBatchResponseReceived event handlers.
        /// </summary>
        /// <param name="request">The refund request.</param>
        public void Refund(TransactionRequest request)
        {
            Task.Run(async () =>
            {
                await this.TransactionService.ProcessRefundAsync(request).ContinueWith(this.ProcessResponse)
                    .ConfigureAwait(false);
            });
        }

        /// <summary>
        /// Processes a void transaction with the specified details, and sends the results to the OnTransactionResponseReceived 
        /// and OnBatchResponseReceived event handlers.
        /// </summary>
        /// <param name="request">The void request. Amount has no effect, and will always be 0.</param>
        public void Void(TransactionRequest request)
        {
            // Amount must always be zero for a void transaction.
            request.Amount = 0m;

            Task.Run(async () =>
            {
                await this.TransactionService.ProcessVoidAsync(request).ContinueWith(this.ProcessResponse)
                    .ConfigureAwait(false);
            });
        }

        /// <summary>
        /// Processes a force transaction with the specified details, and sends the results to the OnTransactionResponseReceived 
        /// and OnBatchResponseReceived event handlers.
        /// </summary>
        /// <param name="request">The force request.</param>
        public void Force(TransactionRequest request)
        {
            Task.Run(async () =>
            {
                await this.TransactionService.ProcessForceAsync(request).ContinueWith(this.ProcessResponse)
                    .ConfigureAwait(false);
            });
        }

        /// <summary>
        /// Processes a pre-authorization transaction with the specified details, and sends the results to the 
        /// OnTransactionResponseReceived and OnBatchResponseReceived event handlers.
        /// </summary>
        /// <param name="request">The transaction request</param>
        public void PreAuthorization(TransactionRequest request)
        {
            Task.Run(async () =>
            {
                await this.TransactionService.ProcessAuthorizationAsync(request).ContinueWith(this.ProcessResponse)
                    .ConfigureAwait(false);
            });
        }

        /// <summary>
        /// Processes a pre-authorization completion transaction with the specified details, and sends the results to the
        /// OnTransactionResponseReceived and OnBatchResponseReceived event handlers.
        /// </summary>
        /// <param name="request">The request details</param>
        public void PreAuthorizationCompletion(TransactionRequest request)
        {
            Task.Run(async () =>
            {
                await this.TransactionService.ProcessCaptureAsync(request).ContinueWith(this.ProcessResponse)
                    .ConfigureAwait(false);
            });
        }

        /// <summary>
        /// Processes a batch close instruction with the specified details, and sends the results to the
        /// OnTransactionResponseReceived and OnBatchResponseReceived event handlers.
        /// </summary>
        /// <param name="request">The request details</param>
        public void Batch(BatchRequest request)
        {
            Task.Run(async () =>
            {
                await this.TransactionService.CloseBatchAsync(request).ContinueWith(this.ProcessResponse)
                    .ConfigureAwait(false);
            });
        }

        /// <summary>
        /// Runs as the continuation of every transaction task, on a pool thread, so handlers are
        /// raised off the caller's thread. A cancelled task leaves result as default(T), which is
        /// null for reference types, and that null is passed to the handler. Which event fires is
        /// chosen by T: TransactionResponse goes to OnTransactionResponseReceived, BatchResponse to
        /// OnBatchResponseReceived, and any other IResponse type raises nothing.
        /// </summary>
        private void ProcessResponse<T>(Task<T> task) where T : IResponse
        {
            T result = default(T);

            if (task.Status == TaskStatus.RanToCompletion)
                result = task.Result;
            else if (task.Status == TaskStatus.Faulted)
                result = CreateExceptionResponse<T>(task);

            if (typeof(T) == typeof(TransactionResponse))
                this.onTransactionResponseReceivedHandler?.Invoke(result as TransactionResponse);
            else if (typeof(T) == typeof(BatchResponse))
                this.onBatchResponseReceivedHandler?.Invoke(result as BatchResponse);
        }

        /// <summary>
        /// Turns a faulted task into a rejected response instead of letting the exception escape
        /// the continuation. Only the first inner exception is used. A gateway error with a body
        /// keeps its rejection code and description. Without a body, the HTTP status is used for
        /// both, e.g. 404 gives code "404" and message "NotFound". Any other exception gets code
        /// "999999" with its message.
        /// </summary>
        private T CreateExceptionResponse<T>(Task task) where T : IResponse
        {
            var innerException = task.Exception.InnerException;

            if (innerException is GatewayException exception)
            {
                return exception.Error != null
                    ? CreateErrorResponse<T>(exception.Error.RejectionCode, exception.Error.Description)
                    : CreateErrorResponse<T>(((int)exception.StatusCode).ToString(), exception.StatusCode.ToString());
            }

            return CreateErrorResponse<T>("999999", innerException.Message);
        }

        /// <summary>
        /// Activator.CreateInstance&lt;T&gt; needs T to have a public parameterless constructor,
        /// otherwise this throws inside the continuation and no event is raised.
        /// </summary>
        private T CreateErrorResponse<T>(string errorCode, string message) where T : IResponse
        {
            this.logger.LogError(message.EncodeJsonResponse());

            T result = Activator.CreateInstance<T>();

            result.Status = TransactionStatus.Rejected;
            result.Code = errorCode;
            result.Message = message;
            return result;
        }
    }
}
