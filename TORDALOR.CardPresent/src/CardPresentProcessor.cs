#pragma warning disable

using Newtonsoft.Json;
using TORDALOR.CardPresent.Logging;
using TORDALOR.CardPresent.Services;
using TORDALOR.CardPresent.Settings;
using TORDALOR.CardPresent.Terminals;
using TORDALOR.CardPresent.Terminals.Logging;
using TORDALOR.CardPresent.Transactions;
using TORDALOR.Gateway.Client;
using TORDALOR.Gateway.Models;
using TORDALOR.OAuth.Client;
using TORDALOR.OAuth.Models;
using TORDALOR.Security.Cryptography;
using System;
using System.Threading.Tasks;
using TransactionResponse = TORDALOR.CardPresent.Transactions.TransactionResponse;

namespace TORDALOR.CardPresent
{
    /// <summary>
    /// Facade over a loaded terminal module and its transaction service. Transaction and batch
    /// results are delivered only through events, never as return values.
    /// </summary>
    public class CardPresentProcessor : ICardPresentProcessor
    {
        private ITerminalFactory terminalFactory;
        private ICredentials credentials;
        private ICardPresentSettings cardPresentSettings;
        private ILogger logger;
        private ISettings terminalSettings;
        private IAuthenticationService authenticationService;
        private ITransactionService transactionService;
        private ITerminal terminal;

        /// <summary>
        /// Guarded accessor: throws if the constructor did not set the backing field, so calls fail
        /// with a clear message instead of a null reference.
        /// </summary>
        private IAuthenticationService AuthenticationService
        {
            get
            {
                if (authenticationService != null) return authenticationService;
                throw new InvalidOperationException("The CardPresent API has not been initialized");
            }
            set { authenticationService = value; }
        }

        private ITransactionService TransactionService
        {
            get
            {
                if (transactionService != null) return transactionService;
                throw new InvalidOperationException("The CardPresent API has not been initialized");
            }
            set { transactionService = value; }
        }

        private ITerminal Terminal
        {
            get
            {
                if (terminal != null) return terminal;
                throw new InvalidOperationException("The CardPresent API has not been initialized");
            }
            set { terminal = value; }
        }

        #region EVENT HANDLERS
        public delegate void StatusChangedHandler();
        public event StatusChangedHandler OnStatusChanged;
        
        public delegate void TransactionResponseReceivedHandler(TransactionResponse response);        
        public event TransactionResponseReceivedHandler OnTransactionResponseReceived;
        
        public delegate void BatchResponseReceivedHandler(BatchResponse response);        
        public event BatchResponseReceivedHandler OnBatchResponseReceived;
        
        public delegate void ResetHandler();
        public event ResetHandler OnReset;
        #endregion

        /// <summary>
        /// Order matters: settings are validated and credentials checked against the authentication
        /// service before the terminal module is loaded, so bad settings or credentials fail
        /// construction without loading anything.
        /// </summary>
        public CardPresentProcessor(ITerminalFactory terminalFactory, ICredentials credentials, ICardPresentSettings cardPresentSettings, IAuthenticationService authenticationService, ISettings terminalSettings, ITransactionServiceFactory factory, ILogger logger)
        {
            this.terminalFactory = terminalFactory;
            this.credentials = credentials;
            this.cardPresentSettings = cardPresentSettings;
            this.terminalSettings = terminalSettings;
            this.logger = logger;
            this.authenticationService = authenticationService;

            if (Environment.Is64BitProcess)
                this.logger.LogDebug("Running as 64-bit");
            else
                this.logger.LogDebug("Running as 32-bit");

            this.logger.LogDebug("Validating settings");
            this.cardPresentSettings.Validate();
            

            // When the stored credentials are not valid, token validation is skipped and
            // construction continues, so credentials can be supplied later through SetCredentials.
            if (this.credentials.IsValid)
            {
                try
                {
                    // Blocks the constructor on the async check; Task.Run keeps the awaited
                    // continuation off the caller's synchronization context so Wait cannot
                    // deadlock on it.
                    Task.Run(async () =>
                    {
                        this.logger.LogDebug($"Validating access token");
                        await ValidateAccessTokenAsync(this.credentials);
                    }).Wait();
                }
                catch (AggregateException ae)
                {
                    // Rethrows the first inner exception so callers see the authentication error
                    // itself rather than an AggregateException; this resets its stack trace.
                    throw ae.InnerException; //don't wrap the process exceptions
                }
            }

            this.logger.LogInfo("Loading terminal {0} from {1}", cardPresentSettings.ModuleName, cardPresentSettings.ModuleDirectory);
            // A null result means the module was not found, which becomes an exception below, so a
            // constructed processor always has a terminal and a transaction service.
            terminal = terminalFactory.GetTerminal(cardPresentSettings.ModuleName);

            //Get a new transaction service to handle transaction related events
            if (terminal != null)
            {                                
                TransactionService = factory.GetTransactionService(terminal);
            }
            else
            {
                throw new Exception($"Terminal '{cardPresentSettings.ModuleName}' could not be found in {cardPresentSettings.ModuleDirectory}");
            }

            this.logger.LogInfo("Initialization complete");
        }        

        /// <summary>
        /// Sets the current credentials (client & merchant) used to process transactions.  
        /// These credentials will be stored securely in a credentials file in the module directory and used until manually updated by the developer
        /// </summary>
        /// <param name="clientId">The client identifier which is the same for all development</param>
        /// <param name="clientKey">The client key which is the same for all development</param>
        /// <param name="merchantId">The merchant identifier which is unique</param>
        /// <param name="merchantKey">The merchant key which is unique</param>
        public void SetCredentials(string clientId, string clientKey, string merchantId, string merchantKey)
        {
            logger.LogInfo("Updating credentials");

            // Only the first inner exception's message is kept; its type and stack trace are lost
            // in the new exception.
            try
            { Task.Run(async () => { await SetCredentialsAsync(clientId, clientKey, merchantId, merchantKey); }).Wait(); }
            catch (AggregateException ae)
            { throw new Exception("An error was encountered while updating credentials: " + ae.InnerExceptions[0].Message); }
        }

        /// <summary>
        /// Sets the current client credentials.  The client credentials not specified for individual processor integration however can be if required
        /// </summary>
        /// <param name="clientId">The client identifier</param>
        /// <param name="clientKey">The client key</param>
        public void SetClientCredentials(string clientId, string clientKey)
        {
            logger.LogInfo("Updating client credentials");

            try
            { Task.Run(async () => { await SetCredentialsAsync(clientId, clientKey, credentials.GatewayId, credentials.GatewayKey); }).Wait(); }
            catch (AggregateException ae)
            { throw new Exception("An error was encountered while updating credentials: " + ae.InnerExceptions[0].Message); }
        }

        /// <summary>
        /// Sets the current merchant credentials
        /// </summary>
        /// <param name="merchantId">The merchant identifier</param>
        /// <param name="merchantKey">The merchant key</param>
        public void SetMerchantCredentials(string merchantId, string merchantKey)
        {
            logger.LogInfo("Updating merchant credentials");
            try
            { Task.Run(async () => { await SetCredentialsAsync(credentials.ClientId, credentials.ClientKey, merchantId, merchantKey); }).Wait(); }
            catch (AggregateException ae)
            { throw new Exception("An error was encountered while updating credentials: " + ae.InnerExceptions[0].Message); }
        }

        /// <summary>
        /// Attempts to update the current processor credentials
        /// </summary>
        /// <param name="clientId">The client identifier</param>
        /// <param name="clientKey">The client key</param>
        /// <param name="merchantId">The merchant identifier</param>
        /// <param name="merchantKey">The merchant key</param>
        /// <returns></returns>
        private async Task SetCredentialsAsync(string clientId, string clientKey, string merchantId, string merchantKey)
        {
            // The new values are validated on a separate Credentials object first; the stored
            // credentials are updated only after a token is obtained, so a failed validation
            // leaves them unchanged.
            var newCredentials = new Credentials { ClientId = clientId, ClientKey = clientKey, GatewayId = merchantId, GatewayKey = merchantKey };
            await ValidateAccessTokenAsync(newCredentials);
            credentials.Update(clientId, clientKey, merchantId, merchantKey);
            logger.LogInfo("Merchant credentials successfully updated");
        }

        /// <summary>
        /// Throws if the service call fails or returns a null token; returning normally means the
        /// credentials authenticated.
        /// </summary>
        private async Task ValidateAccessTokenAsync(ICredentials credentials)
        {
            string token;

            try
            {
                token = await AuthenticationService.GetAccessTokenAsync(credentials);
            }
            catch (Exception ex)
            {
                // The message is JSON-encoded before logging.
                logger.LogError(ex.Message.EncodeJsonResponse());
                throw new Exception("An error occurred while communicating with the authentication service: " + ex.Message);
            }

            if (token == null) throw new Exception("Unable to authenticate using the credentials provided");
        }

        /// <summary>
        /// Connects to the current terminal
        /// </summary>
        public void Connect()
        {
            logger.LogInfo("Connecting to the terminal");
            // Returns before the connection completes. The continuation's exception is not
            // observed by the caller, so a connect failure shows up only through the terminal's
            // status and events.
            Terminal.ConnectAsync(this.RaiseOnStatusChangedEvent, this.RaiseResetEvent, terminalSettings, logger).ContinueWith((t) => 
            {
                if (t.Status == TaskStatus.Faulted) throw new Exception(t.Exception.Message);

                logger.LogInfo("Connected.");
            });
        }

        /// <summary>
        /// Disconnects from the terminal
        /// </summary>
        public void Disconnect()
        {
            logger.LogInfo("Disconnecting from the terminal");
            // The terminal is disposed but still referenced, so later calls through Terminal reach
            // a disposed instance rather than the not-initialized error.
            Terminal.Disconnect();
            Terminal.Dispose();
            logger.LogInfo("Disconnected");
        }

        /// <summary>
        /// Resets the current terminal
        /// </summary>
        public void Reset()
        {
            logger.LogInfo("Resetting the terminal");
            Terminal.Reset();
            logger.LogInfo("The terminal has been reset");
        }

        /// <summary>
        /// Tells the terminal to immediately reset
        /// </summary>
        public void RebootTerminal()
        {
            logger.LogInfo("Tell terminal to reset");
            // Rebooting is optional; terminals that do not implement ITerminal2 only log a
            // message.
            var terminal2 = Terminal as ITerminal2;
            if (terminal2 != null)
            {
                terminal2.RebootTerminal();
                logger.LogInfo("The terminal has been reset");
            }
            else
                logger.LogInfo("This terminal does not support the ITerminal2 interface");
        }

        /// <summary>
        /// Gets the current status of the terminal
        /// </summary>
        public TerminalStatus TerminalStatus
        {
            get
            {
                // Reads the field directly instead of the guarded property, so status queries
                // never throw and report OFFLINE when no terminal is loaded.
                if (terminal != null)
                {                    
                    return terminal.Status;
                }
                else
                {
                    return new TerminalStatus { StatusCode = TerminalStatusCode.Offline };
                }
            }
        }

        private void RaiseResetEvent()
        {
            // Null check because an event with no subscribers is null.
            if (OnReset != null)
                OnReset();
        }

        private void RaiseOnStatusChangedEvent()
        {
            if (OnStatusChanged != null)
                OnStatusChanged();
        }

        /// <summary>
        /// Triggers a terminal update (if available)
        /// </summary>
        public void SystemUpdate()
        {
            // Silently does nothing for terminals that cannot update. Subscribers are notified
            // when the update task finishes, whether it succeeded or failed.
            if (Terminal is IUpdatableTerminal)
            {
                (Terminal as IUpdatableTerminal).PerformUpdateAsync().ContinueWith((t) =>              
                {
                    if (OnStatusChanged != null)
                        OnStatusChanged();                       
                });
            }
        }

        /// <summary>
        /// Processes a sale using the provided transaction request
        /// </summary>
        /// <param name="request">The transaction request data set</param>
        public void Sale(TransactionRequest request)
        {
            TransactionService.ProcessSaleAsync(request).ContinueWith(ProcessResponse);
        }

        /// <summary>
        /// Processes a refund using the provided transaction request
        /// </summary>
        /// <param name="request">The transaction request data set</param>
        public void Refund(TransactionRequest request)
        {
            TransactionService.ProcessRefundAsync(request).ContinueWith(ProcessResponse);
        }

        /// <summary>
        /// Processes a void using the provided transaction request
        /// </summary>
        /// <param name="request">The transaction request data set</param>
        public void Void(TransactionRequest request)
        {
            // A void always goes out with a zero amount. This changes the caller's request object.
            request.Amount = 0.00m;
            TransactionService.ProcessVoidAsync(request).ContinueWith(ProcessResponse);
        }

        /// <summary>
        /// Processes a force using the provided transaction request
        /// </summary>
        /// <param name="request">The transaction request data set</param>
        public void Force(TransactionRequest request)
        {
            TransactionService.ProcessForceAsync(request).ContinueWith(ProcessResponse);
        }

        /// <summary>
        /// Processes a pre-authorization using the provided transaction request
        /// </summary>
        /// <param name="request">The transaction request data set</param>
        public void PreAuthorization(TransactionRequest request)
        {
            TransactionService.ProcessAuthorizationAsync(request).ContinueWith(ProcessResponse);
        }

        /// <summary>
        /// Processes a pre-auth completion using the provided transaction request
        /// </summary>
        /// <param name="request">The transaction request data set</param>
        public void PreAuthorizationCompletion(TransactionRequest request)
        {
            TransactionService.ProcessCaptureAsync(request).ContinueWith(ProcessResponse);
        }        

        /// <summary>
        /// Closes the current batch using the specified batch request details
        /// </summary>
        /// <param name="request">The current batch details</param>
        public void Batch(BatchRequest request)
        {
            TransactionService.CloseBatchAsync(request).ContinueWith(ProcessResponse);
        }

        /// <summary>
        /// Gets the current batch inquiry details
        /// </summary>
        public void BatchInquiry()
        {
            TransactionService.GetBatchSummaryAsync().ContinueWith(ProcessResponse);
        }

        /// <summary>
        /// Shared continuation for every operation: it turns a completed or faulted task into one
        /// response and raises the event that matches the response type.
        /// </summary>
        private void ProcessResponse<T>(Task<T> task) where T : IResponse
        {
            T response = default(T);

            // A cancelled task matches neither branch, so the response stays default(T), which is
            // null for reference types, and subscribers receive null.
            if (task.Status == TaskStatus.RanToCompletion)
                response = task.Result;
            else if (task.Status == TaskStatus.Faulted)
                response = CreateExceptionResponse<T>(task);

            // Only TransactionResponse and BatchResponse are dispatched; any other IResponse type
            // raises no event.
            if (typeof(T) == typeof(TransactionResponse) && OnTransactionResponseReceived != null)
                OnTransactionResponseReceived(response as TransactionResponse);
            else if (typeof(T) == typeof(BatchResponse) && OnBatchResponseReceived != null)
                OnBatchResponseReceived(response as BatchResponse);
        }

        /// <summary>
        /// Gateway errors carry their own code plus the session id. With no error body, the HTTP
        /// status becomes the code, e.g. 401 gives code "401". Any other exception gets the generic
        /// code "999999".
        /// </summary>
        private T CreateExceptionResponse<T>(Task task) where T : IResponse
        {
            // Only the first inner exception of the faulted task is reported.
            var ex = task.Exception.InnerException;
            if (ex is GatewayException)
            {
                var ge = ex as GatewayException;
                if (ge.Error != null)
                    return CreateErrorResponse<T>(ge.Error.Code, $"SID:'{ge.SessionId}', Description: {ge.Error.Description}");
                else
                    return CreateErrorResponse<T>(((int)ge.StatusCode).ToString(), $"SID:'{ge.SessionId}', Status Code: {ge.StatusCode.ToString()}");
            }
            else
            {
                return CreateErrorResponse<T>("999999", ex.Message);
            }
        }

        private T CreateErrorResponse<T>(string errorCode, string message) where T : IResponse
        {
            logger.LogError(message.EncodeJsonResponse());

            // T needs a public parameterless constructor; the generic constraint does not enforce
            // this, so it fails only at run time.
            var response = Activator.CreateInstance<T>();
            response.Status = Terminals.TransactionStatus.Failed;
            response.Code = errorCode;
            response.Message = message;
            return response;
        }
    }
}
#pragma warning restore
