/*
 * Sends card-present operations to the Gateway web service: sales, voids, refunds, captures,
 * forced tickets, batch settlement and external-transaction records. Every operation runs its work
 * inside ProcessAsync. That work first asks the authentication service for an access token using
 * the stored credentials, then calls one endpoint group of the single GatewayService client built
 * in the constructor. ProcessAsync writes a debug line before each call and logs any failure.
 * Authentication failures reach callers as a plain Exception, and other failures are rethrown
 * unchanged. External transaction payloads come from CreateExternalTransaction, which fills
 * request fields and, when a terminal response is supplied, overwrites the type and date and adds
 * the terminal's results.
 */
namespace TORDALOR.CardPresent.Services
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Gateway;
    using Gateway.Client;
    using Gateway.Models;
    using Gateway.Models.Bankcard;
    using Gateway.Models.Settlement;
    using Newtonsoft.Json;
    using OAuth.Client;
    using Settings;
    using Terminals;
    using Terminals.Logging;
    using Transactions;

    /// <summary>
    /// Handles requests to the Gateway web service.
    /// </summary>
    /// <seealso cref="IGatewayProcessingService" />
    internal class GatewayProcessingService : IGatewayProcessingService
    {
        private readonly ICredentials credentials;
        private readonly ICardPresentSettings settings;
        private readonly ILogService logger;
        private readonly IAuthenticationService authenticationService;
        /// <summary>
        /// One client is created in the constructor and shared by every operation. Its URL, client
        /// id and client key are read once there, so later changes to settings or credentials do
        /// not reach it.
        /// </summary>
        private readonly GatewayService gatewayService;

        /// <summary>
        /// Initializes a new instance of the <see cref="GatewayProcessingService" /> class.
        /// </summary>
        /// <param name="logger">The logging service.</param>
        /// <param name="settings">The TORDALOR.CardPresent settings.</param>
        /// <param name="credentials">The API credentials.</param>
        /// <param name="authenticationService">The authentication service.</param>
        public GatewayProcessingService(ILogService logger, ICardPresentSettings settings, ICredentials credentials, IAuthenticationService authenticationService)
        {
            this.settings = settings;
            this.credentials = credentials;
            this.logger = logger;
            this.authenticationService = authenticationService;
            // Settings and credentials are dereferenced here, so either being null throws during
            // construction rather than on the first call.
            this.gatewayService = new GatewayService(settings.GatewayUrl, credentials.ClientId, credentials.ClientKey);
        }

        /// <summary>
        /// Processes the transaction.
        /// </summary>
        /// <param name="transactionData">The transaction data.</param>
        /// <param name="transactionCode">The transaction code.</param>
        /// <param name="request">The request.</param>
        /// <returns>The transaction response.</returns>
        /// <exception cref="Exception">
        /// An error occurred while Authenticating.
        /// </exception>
        async Task<BankcardResult> IGatewayProcessingService.ProcessTransactionAsync(ITransactionData transactionData, TransactionCode transactionCode, TransactionRequest request)
        {
            var response = await this.ProcessAsync(async () =>
            {
                // The Gateway request is built before the token is fetched. If building it throws,
                // no authentication call is made, and the error is still logged by ProcessAsync
                // because it happens inside the lambda.
                var gatewayRequest = Extensions.CreateGatewayRequest(transactionData, request, transactionCode, this.settings.SoftwareId);
                var accessToken = await authenticationService.GetAccessTokenAsync(this.credentials).ConfigureAwait(false);

                var result = await gatewayService.Transactions.ProcessNewTransaction(accessToken, gatewayRequest).ConfigureAwait(false);
                var responseString = JsonConvert.SerializeObject(result);
                // The whole result object is serialized and logged at debug level; refund and
                // forced-ticket processing do the same.
                this.logger.LogDebug("Gateway response: {0}", responseString);

                return result;
            });

            return response;
        }

        /// <summary>
        /// Voids the transaction.
        /// </summary>
        /// <param name="reference">The reference.</param>
        /// <param name="rejectionCode">The rejection code.</param>
        /// <param name="tags">The tags.</param>
        /// <returns>The task.</returns>
        Task IGatewayProcessingService.VoidTransactionAsync(string reference, EmvRejectionCode? rejectionCode, Dictionary<string, string> tags)
        {
            // This mapping runs outside ProcessAsync, so an exception from ToGatewayRejectionCode
            // is not logged by it. When no rejection code is given, the value 0 is cast to the
            // Gateway enum, so the Gateway receives whatever member has value 0.
            var gatewayRejectionCode = (Gateway.Models.EmvRejectionCode)(rejectionCode.HasValue ? rejectionCode.Value.ToGatewayRejectionCode() : 0);

            return this.ProcessAsync(async () =>
            {
                var accessToken = await authenticationService.GetAccessTokenAsync(this.credentials).ConfigureAwait(false);

                // The tags dictionary is flattened with AsDataString before sending, and the void
                // call's result is discarded.
                await this.gatewayService.Transactions.VoidTransaction(accessToken, reference, gatewayRejectionCode, tags.AsDataString()).ConfigureAwait(false);

                // The lambda returns an already completed Task<object>, so ProcessAsync is
                // instantiated with T = Task<object>. The Task<Task<object>> it produces is
                // returned as a plain Task, and awaiting it waits only for the Gateway call to
                // finish.
                return Task.FromResult<object>(null);
            });
        }

        /// <summary>
        /// Processes the refund.
        /// </summary>
        /// <param name="reference">The reference.</param>
        /// <param name="amount">The amount.</param>
        /// <param name="transactionId">the transaction identifier.</param>
        /// <returns>The transaction result.</returns>
        /// <exception cref="GatewayException"></exception>
        async Task<BankcardResult> IGatewayProcessingService.ProcessRefundAsync(string reference, decimal amount, string transactionId)
        {
            var response = await this.ProcessAsync(async () =>
            {
                // The original transaction is identified by reference in the call itself. The body
                // carries only the device id from settings, the caller's transaction id and the
                // amount to refund.
                var request = new BankcardRefundRequest()
                {
                    DeviceId = this.settings.SoftwareId,
                    TransactionId = transactionId,
                    Amount = amount,
                };

                var accessToken = await authenticationService.GetAccessTokenAsync(this.credentials).ConfigureAwait(false);

                var result = await gatewayService.Transactions.RefundTransaction(accessToken, reference, request).ConfigureAwait(false);
                var responseString = JsonConvert.SerializeObject(result);
                this.logger.LogDebug("Gateway response: {0}", responseString);

                return result;
            });

            return response;
        }

        /// <summary>
        /// Processes the capture.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>The task.</returns>
        Task IGatewayProcessingService.ProcessCaptureAsync(TransactionRequest request)
        {
            return this.ProcessAsync(async () =>
            {
                var accessToken = await authenticationService.GetAccessTokenAsync(this.credentials).ConfigureAwait(false);

                // The capture amount is a breakdown in which Total comes from request.Amount and
                // tip, shipping and tax are copied as given.
                var captureRequest = new RetailTransactionAmount()
                {
                    Total = request.Amount,
                    Tip = request.TipAmount,
                    Shipping = request.ShippingAmount,
                    Tax = request.TaxAmount,
                };

                // The capture targets request.Reference, and whatever ProcessCapture returns is
                // ignored, so callers learn only success or an exception.
                await gatewayService.Transactions.ProcessCapture(accessToken, request.Reference, captureRequest).ConfigureAwait(false);

                return Task.FromResult<object>(null);
            });
        }

        /// <summary>
        /// Performs asynchronous tasks that are shared across all transactions.
        /// </summary>
        /// <typeparam name="T">The type of response.</typeparam>
        /// <param name="action">The delegate method.</param>
        /// <returns>The task.</returns>
        /// <exception cref="GatewayException"></exception>
        /// <exception cref="OAuthException"></exception>
        private async Task<T> ProcessAsync<T>(Func<Task<T>> action)
        {
            // The specific catch clauses come before the general one, so OAuthException and
            // GatewayException get their own handling and everything else falls through to the
            // last clause.
            try
            {
                this.logger.LogDebug("Posting request to Gateway web service");

                // ConfigureAwait(false) is used throughout, so continuations do not return to the
                // caller's synchronization context.
                return await action().ConfigureAwait(false);
            }
            catch (OAuthException x)
            {
                // LogException writes the failure to the log and returns the text that is put into
                // the new exception.
                var message = x.LogException(this.logger);

                // Callers must catch System.Exception, not OAuthException, to handle
                // authentication failures. The message is the fixed prefix followed by the text
                // from LogException.
                throw new Exception("An error occurred while authenticating: " + message);
            }
            catch (GatewayException x)
            {
                x.LogException(this.logger);

                // A bare throw rethrows the same GatewayException with its stack trace, so callers
                // can still catch it by type.
                throw;
            }
            catch (Exception x)
            {
                // Any other exception is logged with ToString, which includes its type, message
                // and stack trace, and is then rethrown unchanged.
                this.logger.LogError(x.ToString());

                throw;
            }
        }

        /// <summary>
        /// Creates the external transaction.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="transactionCode">The transaction code.</param>
        /// <returns>External transaction identifier.</returns>
        async Task<string> IGatewayProcessingService.CreateExternalTransactionAsync(TransactionRequest request, FullTransactionCode transactionCode)
        {
            var response = await this.ProcessAsync(async () =>
            {
                var accessToken = await authenticationService.GetAccessTokenAsync(this.credentials).ConfigureAwait(false);
                // No terminal response is passed here, so the new record is typed CardPresent and
                // dated with the local clock.
                var externalTransaction = this.CreateExternalTransaction(request, transactionCode);

                // The string returned by InsertTransaction is the external transaction identifier
                // handed back to the caller.
                return await this.gatewayService.ExternalTransactions.InsertTransaction(accessToken, externalTransaction).ConfigureAwait(false);
            });

            return response;
        }

        /// <summary>
        /// Updates the external transaction.
        /// </summary>
        /// <param name="reference">The reference.</param>
        /// <param name="request">The request.</param>
        /// <param name="transactionCode">The transaction code.</param>
        /// <param name="terminalResponse">The terminal response.</param>
        /// <returns>The task.</returns>
        Task IGatewayProcessingService.UpdateExternalTransactionAsync(string reference, TransactionRequest request, FullTransactionCode transactionCode, ITransactionResponse terminalResponse)
        {
            return this.ProcessAsync(async () =>
            {
                var accessToken = await authenticationService.GetAccessTokenAsync(this.credentials).ConfigureAwait(false);
                // Passing the terminal response makes CreateExternalTransaction overwrite the
                // type, date and result fields before the record under reference is updated.
                var externalTransaction = this.CreateExternalTransaction(request, transactionCode, terminalResponse);

                await this.gatewayService.ExternalTransactions.UpdateTransaction(accessToken, reference, externalTransaction).ConfigureAwait(false);

                return Task.FromResult<object>(null);
            });
        }

        /// <summary>
        /// Creates the external transaction.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="transactionCode">The transaction code.</param>
        /// <param name="terminalResponse">The terminal response.</param>
        /// <returns>The external transaction.</returns>
        private ExternalTransaction CreateExternalTransaction(TransactionRequest request, FullTransactionCode transactionCode, ITransactionResponse terminalResponse = null)
        {
            // The fields set here are the defaults. TransactionType and TransactionDate are
            // replaced below when a terminal response exists, and TransactionDate uses local time,
            // not UTC.
            var transaction = new ExternalTransaction()
            {
                Amounts = new ExternalTransactionAmount()
                {
                    Total = request.Amount,
                    Tax = request.TaxAmount,
                },
                DeviceId = this.settings.SoftwareId,
                OrderNumber = request.OrderNumber,
                TransactionCode = transactionCode.ToGatewayTransactionCode(),
                TransactionType = Gateway.Models.Bankcard.TransactionType.CardPresent,
                TransactionId = request.TransactionId,
                TransactionDate = DateTime.Now,
            };

            // When terminalResponse is null, as on creation, the record carries only request data,
            // and approval, card and result fields stay unset.
            if (terminalResponse != null)
            {
                // The record is typed EMV only when the terminal returned at least one EMV tag. A
                // null tag collection and an empty one both give CardPresent.
                transaction.TransactionType = terminalResponse.EmvTags != null && terminalResponse.EmvTags.Count > 0 ? Gateway.Models.Bankcard.TransactionType.Emv : Gateway.Models.Bankcard.TransactionType.CardPresent;
                transaction.TransactionDate = terminalResponse.Timestamp;
                // Approved is true only for TransactionStatus.Approved, and every other status
                // records false.
                transaction.Approved = terminalResponse.Status == TransactionStatus.Approved;
                transaction.AvsResult = terminalResponse.AvsMessage;
                // The card type enum is sent as its member name through ToString.
                transaction.CardType = terminalResponse.CardType.ToString();
                transaction.FrontEndToken = terminalResponse.FrontEndToken;
                transaction.ProcessingResult = new ProcessingResult()
                {
                    Code = terminalResponse.Code,
                    Message = terminalResponse.Message,
                };
                transaction.TerminalReference = terminalResponse.Reference;

                // Card data is attached when either the number or the expiration is non-empty. For
                // example, an empty number with a non-empty expiration still creates BankcardData
                // with an empty Number, while both empty leaves CardData unset.
                if (!string.IsNullOrEmpty(terminalResponse.CardNumber) || !string.IsNullOrEmpty(terminalResponse.CardExpirationDate))
                {
                    transaction.CardData = new BankcardData()
                    {
                        Number = terminalResponse.CardNumber,
                        Expiration = terminalResponse.CardExpirationDate,
                    };
                }
            }

            return transaction;
        }

        /// <summary>
        /// Gets the terminal reference.
        /// </summary>
        /// <returns>External transaction identifier.</returns>
        Task<string> IGatewayProcessingService.GetTerminalReferenceAsync(string reference)
        {
            // This method is not async and returns ProcessAsync's task directly, so errors still
            // surface to the caller when the task is awaited.
            var response = this.ProcessAsync(async () =>
            {
                var accessToken = await authenticationService.GetAccessTokenAsync(this.credentials).ConfigureAwait(false);

                return await this.gatewayService.ExternalTransactions.GetTerminalReference(accessToken, reference).ConfigureAwait(false);
            });

            return response;
        }

        /// <summary>
        /// Updates the external transaction as capture.
        /// </summary>
        /// <param name="reference">The reference.</param>
        /// <param name="request">The request.</param>
        /// <returns>The task.</returns>
        Task IGatewayProcessingService.UpdateExternalTransactionAsCaptureAsync(string reference, ExternalTransactionUpdateRequest request)
        {
            // The caller supplies the capture details as an ExternalTransactionUpdateRequest,
            // which is forwarded unchanged for the record identified by reference.
            return this.ProcessAsync(async () =>
            {
                var accessToken = await authenticationService.GetAccessTokenAsync(this.credentials).ConfigureAwait(false);

                await this.gatewayService.ExternalTransactions.UpdateAsCapture(accessToken, reference, request).ConfigureAwait(false);

                return Task.FromResult<object>(null);
            });
        }

        /// <summary>
        /// Updates the external transaction as void.
        /// </summary>
        /// <param name="reference">The reference.</param>
        /// <param name="terminalReference">The terminal reference.</param>
        /// <returns>The task.</returns>
        Task IGatewayProcessingService.UpdateExternalTransactionAsVoidAsync(string reference, string terminalReference)
        {
            return this.ProcessAsync(async () =>
            {
                var accessToken = await authenticationService.GetAccessTokenAsync(this.credentials).ConfigureAwait(false);

                // Both the external record's reference and the terminal's reference are passed to
                // the void update.
                await this.gatewayService.ExternalTransactions.UpdateAsVoid(accessToken, reference, terminalReference).ConfigureAwait(false);

                return Task.FromResult<object>(null);
            });
        }

        /// <summary>
        /// Closes the external batch.
        /// </summary>
        /// <param name="date">The date.</param>
        /// <returns>The result.</returns>
        Task IGatewayProcessingService.CloseExternalBatchAsync(DateTime date)
        {
            return this.ProcessAsync(async () =>
            {
                var accessToken = await authenticationService.GetAccessTokenAsync(this.credentials).ConfigureAwait(false);

                // The date is forwarded as given, with no conversion between local time and UTC.
                await this.gatewayService.ExternalBatches.CloseBatchAsync(accessToken, date).ConfigureAwait(false);

                return Task.FromResult<object>(null);
            });
        }

        /// <summary>
        /// Processes the manual transaction.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>The transaction response.</returns>
        async Task<BankcardResult> IGatewayProcessingService.ProcessForceAsync(TransactionRequest request)
        {
            var response = await this.ProcessAsync(async () =>
            {
                // A forced ticket always uses TransactionCode.ForcedTicket and builds its request
                // from the TransactionRequest alone, with no card or terminal transaction data.
                var gatewayRequest = Extensions.CreateGatewayRequest(request, Gateway.TransactionCode.ForcedTicket, this.settings.SoftwareId);
                var accessToken = await authenticationService.GetAccessTokenAsync(this.credentials).ConfigureAwait(false);

                var result = await gatewayService.Transactions.ProcessNewTransaction(accessToken, gatewayRequest).ConfigureAwait(false);
                var responseString = JsonConvert.SerializeObject(result);
                this.logger.LogDebug("Gateway response: {0}", responseString);

                return result;
            });

            return response;
        }

        /// <summary>
        /// Closes the batch.
        /// </summary>
        /// <param name="count">Total number of transactions.</param>
        /// <param name="net">The control amount for transactions.</param>
        /// <returns>The result.</returns>
        /// <exception cref="GatewayException"></exception>
        Task<SettlementResult> IGatewayProcessingService.CloseBatchAsync(int? count, decimal? net)
        {
            var response = this.ProcessAsync(async () =>
            {
                var accessToken = await authenticationService.GetAccessTokenAsync(this.credentials).ConfigureAwait(false);

                // Count and net are nullable and passed through as they are, so a missing value
                // reaches the settlement request as null rather than zero.
                return await gatewayService.Batches.SettleBatch(
                    accessToken,
                    new SettlementRequest
                    {
                        Bankcard = new SettlementProcessingData
                        {
                            Count = count,
                            Net = net,
                        },
                    }).ConfigureAwait(false);
            });

            return response;
        }
    }
}
