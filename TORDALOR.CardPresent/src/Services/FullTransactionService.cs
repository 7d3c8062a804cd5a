using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using TORDALOR.CardPresent.Logging;
using TORDALOR.CardPresent.Terminals;
using TORDALOR.CardPresent.Transactions;
using TORDALOR.Gateway.Models;
using TORDALOR.Gateway.Models.Bankcard;
using TransactionResponse = TORDALOR.CardPresent.Transactions.TransactionResponse;
using TORDALOR.Gateway.Models.Settlement;

namespace TORDALOR.CardPresent.Services
{
    /// <summary>
    /// Module responsible for handling transactions via terminals that integrate with the fully-integrated transaction mode
    /// Transaction data is retrieved from the terminal then passed to the gateway for processing. After processing, the gateway
    /// returns necessary data that allows the terminal to continue with security validation and transaction acceptance
    /// </summary>
    internal class FullTransactionService : ITransactionService
    {
        /// <summary>
        /// The EMV tag prefix that should be present for all EMV-based tags
        /// </summary>
        const string EMV_TAG_PREFIX = "EMV.Tag.";

        /// <summary>
        /// The terminal implementation
        /// </summary>
        private IFullTerminal terminal;

        /// <summary>
        /// The swipe terminal implementation
        /// </summary>
        private ISwipeTerminal swipeTerminal;

        /// <summary>
        /// The gateway service
        /// </summary>
        private IGatewayProcessingService gatewayService;

        /// <summary>
        /// The logger instance
        /// </summary>
        private ILogger logger;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="terminal">Instance of IFullTerminal</param>
        /// <param name="gatewayService">Gateway processing service instance</param>
        /// <param name="logger">Logger instance</param>
        public FullTransactionService(IFullTerminal terminal, IGatewayProcessingService gatewayService, ILogger logger)
        {
            // The terminal is required by the base terminal and gateway paths. Both call it
            // unconditionally.
            this.terminal = terminal;
            this.logger = logger;
            this.gatewayService = gatewayService;
        }

        /// <summary>
        /// Alternate constructor
        /// </summary>
        /// <param name="gatewayService">Gateway processing service instance</param>
        /// <param name="logger">Logger instance</param>
        public FullTransactionService(IGatewayProcessingService gatewayService, ILogger logger)
        {
            // Leaves the terminal unset. Only a subclass that overrides both
            // ProcessTerminalTransactionAsync and ProcessGatewayTransactionAsync can use this
            // constructor, as FullTransactionSwipeService does.
            this.logger = logger;
            this.gatewayService = gatewayService;
        }

        #region ITransactionService

        /// <summary>
        /// Handles a request to process a sale card transaction
        /// </summary>
        /// <param name="request">Instance of TransactionRequest</param>
        /// <returns><see cref="TransactionResponse"/></returns>
        async Task<TransactionResponse> ITransactionService.ProcessSaleAsync(TransactionRequest request)
        {
            // Sales and authorizations always start at the terminal, so card data is read before
            // the gateway is contacted.
            return await ProcessTerminalTransactionAsync(request, TransactionCode.Sale);
        }

        /// <summary>
        /// Handles a request to process a card transaction authorization
        /// </summary>
        /// <param name="request">Instance of TransactionRequest</param>
        /// <returns><see cref="TransactionResponse"/></returns>
        async Task<TransactionResponse> ITransactionService.ProcessAuthorizationAsync(TransactionRequest request)
        {
            return await ProcessTerminalTransactionAsync(request, TransactionCode.Authorization);
        }

        /// <summary>
        /// Handles a request to process a refund transaction
        /// </summary>
        /// <param name="request">Instance of TransactionRequest</param>
        /// <returns><see cref="TransactionResponse"/></returns>
        async Task<TransactionResponse> ITransactionService.ProcessRefundAsync(TransactionRequest request)
        {
            // is this a normal refund request (requires card auth) or standalone?
            if (!string.IsNullOrEmpty(request.Reference))
            {
                // perform a standalone refund via the gateway
                BankcardResult gatewayResult = await gatewayService.ProcessRefundAsync(request.Reference, request.Amount, request.TransactionId);
                return new TransactionResponse { Status = gatewayResult.Status.ToCardPresentStatus(), Code = gatewayResult.Code, Message = gatewayResult.Message, Reference = gatewayResult.Reference, TransactionId = gatewayResult.TransactionId, Amount = gatewayResult.ApprovedAmount };
            }

            // process via the terminal first            
            return await ProcessTerminalTransactionAsync(request, TransactionCode.Refund);
        }

        /// <summary>
        /// Handles the processing of a transaction through the payment process terminal
        /// </summary>
        /// <param name="request">Instance of <see cref="TransactionRequest"/></param>
        /// <param name="transactionCode">Translation code for the type of transaction being performed</param>
        /// <param name="auxiliaryData">Optional auxiliary data passed to the terminal device for processing</param>
        /// <returns>Instance of <see cref="TransactionResponse"/></returns>
        protected virtual async Task<TransactionResponse> ProcessTerminalTransactionAsync(TransactionRequest request, TransactionCode transactionCode, object auxiliaryData = null)
        {
            // A blank line and a separator mark the start of each transaction in the log. "0.00"
            // always prints two decimals, so an amount of 12.5 logs as "12.50".
            logger.LogInfo(string.Empty);
            logger.LogInfo("----------------------------------------");
            logger.LogInfo("Processing {0} transaction for {1}. ID: {2}", transactionCode, request.Amount.ToString("0.00"), request.TransactionId);

            // send the terminal the command to begin processing a transaction
            logger.LogDebug("Retrieving data from device");
            // auxiliaryData is null on the first pass. On a terminal retry it carries
            // TerminalRetryResponse.AuxiliaryData back into the device.
            ITransactionDataResponse transactionDataResponse = await terminal.GetTransactionDataAsync(request.Amount, request.TipAmount, transactionCode, auxiliaryData);
            // The terminal returns either card data or a terminal error. Any other response type
            // ends the transaction with an exception.
            if (transactionDataResponse is ITransactionData)
            {
                // the terminal was able to process a transaction. continue through the standard process
                TransactionData transactionData = new TransactionData();

                try
                {
                    // Copies every public instance property of the terminal's concrete type into
                    // TransactionData by name. Source properties with no same-named target are
                    // skipped. If a copy fails partway, the properties copied so far stay set and
                    // the failure is only logged, so processing continues with partial data.
                    var sourceDataProperties = transactionDataResponse.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
                    for (int i = 0; i < sourceDataProperties.Length; i++)
                    {
                        string sPropertyName = sourceDataProperties[i].Name;
                        PropertyInfo sourceProperty = transactionDataResponse.GetType().GetProperty(sPropertyName);
                        PropertyInfo targetProperty = transactionData.GetType().GetProperty(sPropertyName);
                        if (targetProperty != null)
                        {
                            targetProperty.SetValue(transactionData, sourceProperty.GetValue(transactionDataResponse, null), null);
                        }
                    }
                }
                catch (Exception e)
                {
                    logger.LogError("ProcessTerminalTransactionAsync: " + e.ToString());
                }

                // TagData must exist before the tag lookup below, because the copy may have left
                // it null.
                if (transactionData.TagData == null)
                    transactionData.TagData = new Dictionary<string, string>();
                // Tag 57 is always present when the gateway is called. If the terminal did not
                // supply it, it is built from the track data by turning each '=' into 'D', so
                // "...=2512..." becomes "...D2512...".
                if (!transactionData.TagData.ContainsKey("57"))
                {
                    //if we dont find tag57 add it
                    transactionData.TagData.Add("57", transactionData.TrackData.Replace("=", "D"));     
                }

                // Only the merged TransactionData reaches the gateway, never the raw terminal
                // response.
                return await ProcessGatewayTransactionAsync(request, transactionCode, transactionData);
            }
            else if (transactionDataResponse is ITerminalResponse)
            {
                // the terminal was NOT able to process the transaction for any number of reasons
                var errorResponse = transactionDataResponse as ITerminalResponse;
                // No gateway call was made on this branch. The response holds only the terminal
                // status, its tags and the terminal action codes, with no amount, reference or
                // card fields.
                return new TransactionResponse()
                {
                    Status = errorResponse.Status,
                    EmvTags = ConvertTagsToDictionary(errorResponse, null, null),

                    TacDefault = errorResponse.TacDefault,
                    TacDenial = errorResponse.TacDenial,
                    TacOnline = errorResponse.TacOnline,
                };
            }
            else
            {
                // Reached only when the terminal returns neither card data nor a terminal error.
                throw new Exception("The terminal module returned an invalid response");
            }
        }

        /// <summary>
        /// Handles the processing of a transaction through the gateway using data captured from the payment processing terminal
        /// </summary>
        /// <param name="request">Instance of <see cref="TransactionRequest"/></param>
        /// <param name="transactionCode">Terminal transaction code for the type of request being processed</param>
        /// <param name="transactionData">Instance of <see cref="ITransactionData"/></param>
        /// <returns><see cref="TransactionResponse"/></returns>
        protected virtual async Task<TransactionResponse> ProcessGatewayTransactionAsync(TransactionRequest request, TransactionCode transactionCode, ITransactionData transactionData)
        {
            // The gateway exception is held here rather than thrown at once, so the terminal can
            // be told about the failure before the exception leaves this method.
            BankcardResult gatewayResult = null;
            Exception exception = null;
            try
            {
                // process transaction via gateway
                gatewayResult = await gatewayService.ProcessTransactionAsync(transactionData, transactionCode, request);
            }
            catch (Exception e)
            {
                exception = e;
            }
            if (exception != null)
            {
                // gateway call was NOT successful, send error data back to the PINpad device for cleanup
                logger.LogDebug("Sending response to terminal with Error status");
                // An empty GatewayResponse is what the terminal receives when the gateway call
                // failed. It lets the device clear its pending transaction.
                await terminal.ProcessGatewayResponseAsync(new GatewayResponse { });

                // throw the exception
                throw exception;
            }

            // define the data that needs to be sent back to the terminal device to complete the transaction
            decimal amount = gatewayResult.ApprovedAmount ?? request.Amount;
            // A tip entered on the terminal takes precedence over the tip in the request. For
            // example, a terminal tip of 2.00 beats a request tip of 1.50.
            decimal? tipAmount = (transactionData.TipAmount.HasValue) ? (decimal?)transactionData.TipAmount.Value : request.TipAmount;
            RetailTransactionAmount amounts = new RetailTransactionAmount { Total = amount, Tip = tipAmount, Shipping = request.ShippingAmount, Tax = request.TaxAmount };

            // convert the transaction tags from the gateway response into a dictionary
            Dictionary<string, string> emvTags = ParseEmvTags(gatewayResult);

            // send response(s) back to the terminal
            logger.LogDebug("Sending tags to device for confirmation");
            // The terminal makes the final decision. The gateway may have approved the
            // transaction, but the terminal can still reject it, ask for a PIN retry, or ask for
            // the data again.
            TransactionAcknowledgment acknowledgment = await terminal.ProcessGatewayResponseAsync(new GatewayResponse
            {
                Amount = amount,
                EmvTags = emvTags,
                Status = gatewayResult.Status.ToCardPresentStatus(),
                ResponseCode = gatewayResult.Code,
            });

            // determine how to proceed with the transaction
            if (acknowledgment is AcceptanceResponse)
            {
                // the transaction was accepted, return successful response                
                logger.LogInfo("Transaction was accepted; creating response");
                // Only an accepted acknowledgment leaves the gateway transaction standing without
                // a void.
                return CreateTerminalResponse(transactionData, acknowledgment, amounts, gatewayResult, request);
            }
            else if (acknowledgment is PinRetryResponse)
            {
                // the terminal accepted the pin but the card service provider didn't. we need to recollect the
                // emv data and retry the transaction again
                transactionData.EncryptedEmvPIN = (acknowledgment as PinRetryResponse).EncryptedEmvPIN;
                // Resends the same card data with the new PIN as a fresh gateway call. Each PIN
                // retry recurses, and this method sets no limit on the number of retries.
                return await ProcessGatewayTransactionAsync(request, transactionCode, transactionData);
            }
            else if (acknowledgment is TerminalRetryResponse)
            {
                // the terminal was not able to accept the data that the gateway sent
                return await ProcessTerminalTransactionAsync(request, transactionCode, (acknowledgment as TerminalRetryResponse).AuxiliaryData);
            }
            else if (acknowledgment is RejectionResponse)
            {
                // whether manually canceled or rejected, the gateway transaction is voided 
                logger.LogInfo("Transaction was rejected or cancelled; voiding transaction");
                // Tags the terminal sent back with the rejection are used for the void if present.
                // Otherwise the gateway's own tags are used.
                await gatewayService.VoidTransactionAsync(gatewayResult.Reference, (acknowledgment as RejectionResponse).RejectionCode, acknowledgment.TagData ?? emvTags);
                return CreateTerminalResponse(transactionData, acknowledgment, amounts, gatewayResult, request);
            }
            else if (acknowledgment is ErrorResponse)
            {
                // on a terminal error, the gateway transaction is voided 
                logger.LogInfo("Transaction was rejected or cancelled; voiding transaction");
                // A terminal error voids with no rejection code and always uses the gateway tags.
                await gatewayService.VoidTransactionAsync(gatewayResult.Reference, null, emvTags);
                return CreateTerminalResponse(transactionData, acknowledgment, amounts, gatewayResult, request);
            }
            else
            {
                // Reached only for an acknowledgment type not handled above. The gateway
                // transaction is neither accepted nor voided in this case.
                throw new Exception("Unexpected TransactionAcknowledgment response");
            }
        }

        private Dictionary<string, string> ParseEmvTags(BankcardResult gatewayResult)
        {
            // Returns null when the gateway sent no tags. ToDictionary throws if the gateway
            // repeats a tag.
            var emvTags = gatewayResult.EmvTags != null ? gatewayResult.EmvTags.ToDictionary(i => i.Tag, i => i.Value) : null;
            return emvTags;
        }

        /// <summary>
        /// Translates the gateway response into a standard transaction response for the terminal device
        /// </summary>
        /// <param name="transactionData"><see cref="ITransactionData"/></param>
        /// <param name="acknowledgment"><see cref="TransactionAcknowledgment"/></param>
        /// <param name="amounts"><see cref="RetailTransactionAmount"/></param>
        /// <param name="gatewayResult"><see cref="BankcardResult"/></param>
        /// <param name="transactionRequest">Original <see cref="TransactionRequest"/> prior to gateway request</param>
        /// <returns><see cref="TransactionResponse"/></returns>
        private TransactionResponse CreateTerminalResponse(ITransactionData transactionData, TransactionAcknowledgment acknowledgment, RetailTransactionAmount amounts, BankcardResult gatewayResult, TransactionRequest transactionRequest)
        {
            // translates the gateway response into the terminal response interface
            TransactionResponse terminalResponse = null;

            // Only acceptance, rejection and error acknowledgments produce a response. Any other
            // type makes this method return null.
            if (acknowledgment is AcceptanceResponse)
            {
                terminalResponse = new TransactionResponse
                {
                    Status = gatewayResult.Status.ToCardPresentStatus(),
                    Code = gatewayResult.Code,
                    Message = gatewayResult.Message,

                    // terminal information from the acceptance response
                    Signature = (acknowledgment as AcceptanceResponse).Signature,
                    SignatureImageFormat = (acknowledgment as AcceptanceResponse).SignatureFormat.ToString(),
                };
            }
            else if (acknowledgment is RejectionResponse)
            {
                terminalResponse = new TransactionResponse
                {
                    Status = Terminals.TransactionStatus.Declined,
                    Code = (acknowledgment as RejectionResponse).RejectionCode.ToString(),
                    Message = (acknowledgment as RejectionResponse).RejectionMessage
                };
            }
            else if (acknowledgment is ErrorResponse)
            {
                // An error response returns early with only status, code and message. Amount, card
                // fields and tags are not filled in.
                terminalResponse = new TransactionResponse
                {
                    Status = Terminals.TransactionStatus.Failed,
                    Code = ((int)(acknowledgment as ErrorResponse).ErrorCode).ToString(),
                    Message = (acknowledgment as ErrorResponse).ErrorCode.GetDescription(),
                };

                return terminalResponse;
            }

            // only if we have something to respond with...
            if (terminalResponse != null)
            {
                // the amount of purchase
                terminalResponse.Amount = amounts.Total;

                // all transaction-related properties are optional
                if (transactionData != null)
                {
                    // the primary account number provided by the processor
                    terminalResponse.CardNumber = transactionData.CardNumber;

                    // the issuer of the card being used
                    terminalResponse.CardType = transactionData.CardType;

                    // the amount of cash back (for debit only)
                    terminalResponse.CashbackAmount = (decimal?)(transactionData.CashbackAmount);

                    // the amount of tip
                    terminalResponse.TipAmount = amounts.Tip;

                    // the amount of shipping cost
                    terminalResponse.ShippingAmount = amounts.Shipping;

                    // the amount of tax cost
                    terminalResponse.TaxAmount = amounts.Tax;

                    // the currency that the transaction was processed in
                    terminalResponse.CurrencyCode = transactionData.CurrencyCode;

                    // whether the card was entered manually, swiped or encrypted
                    terminalResponse.EntryMode = (Transactions.EntryMode)transactionData.EntryMode;

                    // the expiration date of the card the transaction was processed with
                    terminalResponse.ExpirationDate = transactionData.CardExpirationDate;

                    // whether the entered card indicates a debit transaction
                    terminalResponse.IsDebit = transactionData.IsDebit();
                }

                // the AVS result from the gateway
                terminalResponse.AvsMessage = gatewayResult.AvsResult;

                // is health care FSA card?
                terminalResponse.IsHealthCareFSA = gatewayResult.IsFSA.HasValue ? gatewayResult.IsFSA.Value : false;

                // the unique identifier of this transaction
                terminalResponse.Reference = gatewayResult.Reference;

                // the time this transacton was processed at the gateway
                terminalResponse.Timestamp = gatewayResult.Timestamp.ToString();

                // parse out the transaction ID
                terminalResponse.TransactionId = gatewayResult.TransactionId;

                // the token created from the request
                terminalResponse.VaultToken = (gatewayResult.VaultResponse != null ? gatewayResult.VaultResponse.Data : null);

                // The CVV field carries the gateway's CVV result, not card data.
                terminalResponse.CVV = (gatewayResult.CvvResult != null ? gatewayResult.CvvResult : null);


                // the dictionary of card-issuer-specific tags from the GW for handling recurring transactions
                Dictionary<string, string> emvTags = ConvertTagsToDictionary(transactionData, gatewayResult, terminalResponse, acknowledgment);

                // Tags merged from the terminal data, the gateway result and the acknowledgment,
                // with later sources overriding earlier ones.
                terminalResponse.EmvTags = emvTags;

                // return vaultToken created by the update
                if (transactionRequest.VaultOperation != null &&
                    gatewayResult.VaultResponse != null &&
                    terminalResponse.VaultToken == null)
                {
                    // A successful vault UPDATE can return vault data without a token. In that
                    // case the caller's own token is echoed back, so the response still names the
                    // updated vault entry.
                    if (transactionRequest.VaultOperation.Equals(Enums.VaultOperations.UPDATE.ToString(),
                            StringComparison.OrdinalIgnoreCase) &&
                        !string.IsNullOrWhiteSpace(transactionRequest.VaultToken) &&
                        gatewayResult.VaultResponse.Status == TORDALOR.Gateway.Models.Bankcard.VaultTransactionStatus.Success)
                    {
                        terminalResponse.VaultToken = transactionRequest.VaultToken;
                    }
                }

                // Logs only code and message. No card data is written to the log.
                logger.LogInfo("Returning response CODE: {0}, MESSAGE: {1}", terminalResponse.Code,
                    terminalResponse.Message);
            }
            // return the response
            return terminalResponse;
        }

        /// <summary>
        /// Handles a request to capture an authorization transaction
        /// </summary>
        /// <param name="request">Instance of TransactionRequest</param>
        /// <returns><see cref="TransactionResponse"/></returns>
        async Task<TransactionResponse> ITransactionService.ProcessCaptureAsync(TransactionRequest request)
        {
            // Captures go to the gateway only. The terminal is not involved.
            return await gatewayService.GetCaptureResponseAsync(request);
        }

        /// <summary>
        /// Handles a request to void a transaction
        /// </summary>
        /// <param name="request">Instance of TransactionRequest</param>
        /// <returns><see cref="TransactionResponse"/></returns>
        async Task<TransactionResponse> ITransactionService.ProcessVoidAsync(TransactionRequest request)
        {
            // Voids need only the gateway reference. No card data is read.
            return await gatewayService.GetVoidResponseAsync(request.Reference);
        }

        /// <summary>
        /// Handles a request to force a transaction to completion when CardPresent.Terminals was not able to send data
        /// </summary>
        /// <param name="request">Instance of TransactionRequest</param>
        /// <returns><see cref="TransactionResponse"/></returns>
        async Task<TransactionResponse> ITransactionService.ProcessForceAsync(TransactionRequest request)
        {
            #region request validation
            // validate the request
            if (string.IsNullOrWhiteSpace(request.AuthorizationCode))
                throw new ArgumentException("Transaction.ApprovalCode is required");

            // validate card information cannot be both vaulted and non-vaulted
            if (!string.IsNullOrWhiteSpace(request.VaultToken) && (!string.IsNullOrWhiteSpace(request.CardNumber) || !string.IsNullOrWhiteSpace(request.ExpirationDate)))
            {
                // Card data must come from exactly one source: either a vault token, or a card
                // number and expiration date, never both.
                throw new ArgumentException("Specify either Transaction.CardNumber and Transaction.CardExpirationDate, or Transaction.Vault.Token");
            }
            #endregion

            // process the transaction through the gateway instead of trying to authorize with the card issuer
            BankcardResult gatewayResult = await gatewayService.ProcessForceAsync(request);

            // create the response based on the result
            TransactionResponse response = new TransactionResponse
            {
                Status = gatewayResult.Status.ToCardPresentStatus(),
                Code = gatewayResult.Code,
                Message = gatewayResult.Message
            };

            // the AVS result from the gateway
            response.AvsMessage = gatewayResult.AvsResult;

            // is health care FSA card?
            response.IsHealthCareFSA = gatewayResult.IsFSA.HasValue ? gatewayResult.IsFSA.Value : false;

            // the unique identifier of this transaction
            response.Reference = gatewayResult.Reference;

            // the time this transacton was processed at the gateway
            response.Timestamp = gatewayResult.Timestamp.ToString();

            // parse out the transaction ID
            response.TransactionId = gatewayResult.TransactionId;


            // Amount is taken only from the gateway's approved amount. Unlike the terminal path,
            // it does not fall back to request.Amount, so it can be null.
            response.Amount = gatewayResult.ApprovedAmount;
            response.CardNumber = request.CardNumber;
            response.TipAmount = request.TipAmount;
            response.ShippingAmount = request.ShippingAmount;
            response.TaxAmount = request.TaxAmount;
            // A forced transaction never reads a card, so the entry mode is always manual.
            response.EntryMode = Transactions.EntryMode.MAN;
            response.ExpirationDate = request.ExpirationDate;

            // parse the EMV tags
            response.EmvTags = ConvertTagsToDictionary(null, gatewayResult, response);

            // return the response
            logger.LogInfo("Returning response CODE: {0}, MESSAGE: {1}", response.Code, response.Message);
            return response;
        }

        /// <summary>
        /// Converts the emv tags located in the <see cref="ITransactionData"/> and <see cref="BankcardResult"/> objects to a standardized dictionary
        /// </summary>
        /// <param name="transactionDataResponse">Instance of <see cref="ITransactionDataResponse"/> containing card data</param>
        /// <param name="gatewayResult">Instance of <see cref="BankcardResult"/> containing emv tags from the gateway</param>
        /// <param name="response">Instance of <see cref="TransactionResponse"/> containing sale data from the gateway</param>
        /// <param name="acknowledgment">Instance of <see cref="TransactionAcknowledgment"/> containing tag data from the terminal response</param>
        /// <returns>Dictionary tags capture from all available sources</returns>
        protected Dictionary<string, string> ConvertTagsToDictionary(ITransactionDataResponse transactionDataResponse, BankcardResult gatewayResult, TransactionResponse response, TransactionAcknowledgment acknowledgment = null)
        {
            // Tags are merged in a fixed order: terminal, then gateway, then terminal
            // acknowledgment. Later sources overwrite matching keys. Every key is prefixed and
            // upper-cased, so "9f27" and "9F27" land on the same key "EMV.Tag.9F27".
            Dictionary<string, string> emvTags = new Dictionary<string, string>();

            // first collecting all of the EMV tags from the terminal pinpad
            if (transactionDataResponse != null && transactionDataResponse.TagData != null)
                emvTags = transactionDataResponse.TagData.ToDictionary(i => EMV_TAG_PREFIX + i.Key.ToUpper(), i => i.Value);

            // next add all EMV tags from the gateway response; these override anything from the terminal
            if (gatewayResult != null)
            {
                if (gatewayResult.EmvTags != null)
                {
                    foreach (var tag in gatewayResult.EmvTags)
                        emvTags[EMV_TAG_PREFIX + tag.Tag.ToUpper()] = tag.Value;
                }
                else
                {
                    // A gateway result without tags is logged but is not an error.
                    logger.LogDebug("No EMV tags found in the Gateway response");
                }
            }

            // finally, add any EMV tags that the pinpad terminal updated/added
            if (acknowledgment != null && acknowledgment.TagData != null && acknowledgment.TagData.Count > 0)
            {
                foreach (var key in acknowledgment.TagData.Keys)
                    emvTags[EMV_TAG_PREFIX + key.ToUpper()] = acknowledgment.TagData[key];
            }
            else
            {
                // Also logged when no acknowledgment is passed, as in the error and forced paths.
                logger.LogDebug("No EMV tags found in the transaction acknowledgment");
            }

            return emvTags;
        }

        /// <summary>
        /// Closes the batch transactions on the gateway
        /// </summary>
        /// <param name="batchRequest">Instance of BatchRequest</param>
        /// <returns>Instance of BatchResponse</returns>
        async Task<BatchResponse> ITransactionService.CloseBatchAsync(BatchRequest batchRequest)
        {
            // make the call to the gateway to close settlement
            SettlementResult gatewayResult = await gatewayService.CloseBatchAsync(batchRequest.Count, batchRequest.Net);

            // map fields in the gateway result to the expected response for the terminal
            return new BatchResponse
            {
                BatchNumber = gatewayResult.BatchNumber,
                Code = gatewayResult.Code,
                Count = gatewayResult.Count,
                Message = gatewayResult.Message,
                NetAmount = gatewayResult.Volume,
                Reference = gatewayResult.Reference,
                Status = gatewayResult.Status.ToCardPresentStatus()
            };
        }

        /// <summary>
        /// Handles a request to inquire about the batch summary inside the terminal
        /// </summary>
        /// <returns>Instance of BatchResponse</returns>
        Task<BatchResponse> ITransactionService.GetBatchSummaryAsync()
        {
            // Fully integrated terminals do not support batch inquiry, so this always throws.
            throw new NotImplementedException("Batch inquiry is available only for partially integrated terminals");
        }
        #endregion
    }
}
