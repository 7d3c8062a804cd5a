using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TORDALOR.CardPresent.Extensions;
using TORDALOR.CardPresent.Services;
using TORDALOR.CardPresent.Terminals;
using TORDALOR.CardPresent.Terminals.Logging;
using TORDALOR.CardPresent.Transactions;
using TORDALOR.Gateway.Models.Bankcard;

namespace TORDALOR.CardPresent.Services
{
    /// <summary>
    /// Provides implementation of an <see cref="ITransactionService"/> which is capable of transactions
    /// through both a terminal and the Gateway
    /// </summary>
    class FullTransactionService : ITransactionService
    {
        const string EMV_TAG_PREFIX = "EMV.Tag.";

        IFullTerminal terminal;
        IGatewayProcessingService gatewayService;
        ILogService logger;

        /// <summary>
        /// Constructor for FullTransactionService
        /// </summary>
        /// <param name="terminal"><see cref="IFullTerminal"/> to use for card interactions</param>
        /// <param name="gatewayService">Implementation of <see cref="IGatewayProcessingService"/> to use for card processing</param>
        public FullTransactionService(IFullTerminal terminal, IGatewayProcessingService gatewayService, ILogService logger)
        {
            this.terminal = terminal;
            this.logger = logger;
            this.gatewayService = gatewayService;
        }

        /// <summary>
        /// Processes a Sale request
        /// </summary>
        /// <param name="request">Contains the amount of the sale, and the cashier id if required</param>
        /// <returns>The result of the sale, or a response indicating an error</returns>
        async Task<TransactionResponse> ITransactionService.ProcessSaleAsync(TransactionRequest request)
        {
            return await ProcessTerminalTransactionAsync(request, TransactionCode.SALE);
        }

        /// <summary>
        /// Processes an Authorization request
        /// </summary>
        /// <param name="request">Contains the amount of the auth, and the cashier id if required</param>
        /// <returns>The result of the auth, or a response indicating an error</returns>
        async Task<TransactionResponse> ITransactionService.ProcessAuthorizationAsync(TransactionRequest request)
        {
            return await ProcessTerminalTransactionAsync(request, TransactionCode.AUTHORIZE);
        }

        /// <summary>
        /// Processes a Return request; a request with a reference is refunded through the gateway only
        /// </summary>
        /// <param name="request">Contains the amount of the Return, and the cashier id if required</param>
        /// <returns>The result of the Return, or a response indicating an error</returns>
        async Task<TransactionResponse> ITransactionService.ProcessRefundAsync(TransactionRequest request)
        {
            // A refund with a reference goes straight to the gateway with no card present, and the
            // response carries the gateway's result.
            if (!string.IsNullOrEmpty(request.Reference))
            {
                BankcardResult gatewayResult = await gatewayService.ProcessRefundAsync(request.Reference, request.Amount, request.TransactionId);
                return new TransactionResponse { Status = gatewayResult.Status.ToCardPresentStatus(), Code = gatewayResult.Code, Message = gatewayResult.Message, Reference = gatewayResult.Reference, TransactionId = gatewayResult.TransactionId, Amount = gatewayResult.ApprovedAmount };
            }

            return await ProcessTerminalTransactionAsync(request, TransactionCode.RETURN);
        }

        /// <summary>
        /// Processes a Sale, Authorization, or Return request against a terminal and the gateway
        /// </summary>
        /// <param name="request">Contains the amount of the Transaction, and the cashier id if required</param>
        /// <param name="transactionCode">Indicates the type of operation to complete; sale/auth/return</param>
        /// <returns>The result of the processing, or an error indicating what portion of the processing failed
        /// </returns>
        async Task<TransactionResponse> ProcessTerminalTransactionAsync(TransactionRequest request, TransactionCode transactionCode)
        {
            logger.LogInfo("Processing {0} transaction for {1}. ID: {2}", transactionCode, request.Amount.ToString("0.00"), request.TransactionId);

            ITransactionData transactionData = null;
            BankcardResult gatewayResult = null;
            Exception gatewayException = null;

            logger.LogDebug("Retrieving data from device");
            transactionData = await terminal.GetTransactionDataAsync(request.Amount, request.TipAmount, transactionCode);
            try
            {
                gatewayResult = await gatewayService.ProcessTransactionAsync(transactionData, transactionCode, request);
            }
            catch (Exception ex)
            {
                // The exception is held rather than thrown at once so the terminal can be answered
                // first.
                gatewayException = ex;
            }

            // If the Gateway can't process the transaction, we still need to address it on the terminal
            if (gatewayException != null)
            {
                logger.LogDebug("Sending response to terminal with Error status");
                // An empty GatewayResponse is sent so the terminal is not left waiting for a
                // reply; the original gateway exception is then rethrown to the caller.
                await terminal.ProcessGatewayResponseAsync(new GatewayResponse());
                throw gatewayException;
            }

            // Gather the amounts that we're returning
            var amount = gatewayResult.ApprovedAmount ?? request.Amount;
            // A tip entered on the terminal takes precedence over the tip in the request.
            var tip = transactionData.TipAmount ?? request.TipAmount;

            var tags = ParseEmvTags(gatewayResult);
            logger.LogDebug("Sending tags to device for confirmation");
            // The terminal's acknowledgment decides the outcome, not the gateway status alone; a
            // gateway approval can still be rejected or cancelled on the device, in which case it
            // is voided below.
            var ack = await terminal.ProcessGatewayResponseAsync(new GatewayResponse
            {
                Amount = amount,
                EmvTags = tags,
                Status = gatewayResult.Status.ToCardPresentStatus()
            });

            var amounts = new RetailTransactionAmount
            {
                Total = amount,
                Tip = tip,
                Shipping = request.ShippingAmount,
                Tax = request.TaxAmount
            };

            if (ack.Status == ProcessedTransactionStatus.Approved)
            {
                logger.LogInfo("Transaction was accepted; creating response");
                return CreateTerminalResponse(transactionData, ack, amounts, gatewayResult);
            }
            else
            {
                logger.LogInfo("Transaction was rejected or cancelled; voiding transaction");
                // Voids the gateway transaction so an approval the terminal refused is not left
                // standing; the terminal's own tag data is preferred and the gateway tags are the
                // fallback when the terminal returned none.
                await VoidTransactionAsync(gatewayResult.Reference, ack.RejectionCode, ack.TagData ?? tags);
                // The response is still built from the acknowledgment, so the caller sees the
                // rejection or error code even though the void itself succeeded.
                return CreateTerminalResponse(transactionData, ack, amounts, gatewayResult);
            }
        }

        Dictionary<string, string> ParseEmvTags(BankcardResult gatewayResult)
        {
            // Returns null when the gateway sent no EMV tags; keys are the raw tag names, without
            // the prefix used in the response.
            return gatewayResult.EmvTags?.ToDictionary(i => i.Tag, i => i.Value);
        }

        TransactionResponse CreateTerminalResponse(ITransactionData transactionData, ITransactionAcknowledgment acknowledgment, RetailTransactionAmount amounts, BankcardResult gatewayResult)
        {
            TransactionResponse response = null;

            // Only the Approved branch falls through to fill amounts, card data and tags; Rejected
            // and Error return early with just status, code and message.
            switch (acknowledgment.Status)
            {
                case ProcessedTransactionStatus.Approved:
                    response = new TransactionResponse
                    {
                        Status = gatewayResult.Status.ToCardPresentStatus(),
                        Code = gatewayResult.Code,
                        Message = gatewayResult.Message
                    };
                    break;
                case ProcessedTransactionStatus.Rejected:
                    return new TransactionResponse
                    {
                        Status = TransactionStatus.Error,
                        Code = acknowledgment.RejectionCode.ToString(),
                        Message = acknowledgment.RejectionMessage
                    };
                case ProcessedTransactionStatus.Error:
                    return new TransactionResponse
                    {
                        Status = TransactionStatus.Error,
                        Code = ((int)(acknowledgment.ErrorCode.Value)).ToString(),
                        Message = acknowledgment.ErrorCode.Value.GetDescription()
                    };
            }

            // Any status other than the three handled leaves response null and would fail here.
            response.Amount = amounts.Total;

            // Card details are copied only when terminal data exists; gateway fields below are
            // always copied.
            if (transactionData != null)
            {
                response.CardNumber = transactionData.CardNumber;
                response.CardType = transactionData.CardType;
                response.CashbackAmount = transactionData.CashbackAmount;
                response.TipAmount = amounts.Tip;
                response.ShippingAmount = amounts.Shipping;
                response.TaxAmount = amounts.Tax;
                response.CurrencyCode = transactionData.CurrencyCode;
                response.EntryMode = transactionData.EntryMode;
                response.ExpirationDate = transactionData.CardExpirationDate;
                response.IsDebit = transactionData.IsDebit();
            }

            response.AvsMessage = gatewayResult.AvsResult;
            response.IsHealthCareFSA = gatewayResult.IsFSA ?? false;
            response.Reference = gatewayResult.Reference;
            response.Timestamp = gatewayResult.Timestamp.ToString();
            response.TransactionId = gatewayResult.TransactionId;
            response.VaultToken = gatewayResult.VaultResponse?.Data;
            var allTags = ConvertTagsToDictionary(gatewayResult, response, acknowledgment);
            response.EmvTags = allTags;

            logger.LogInfo("Returning response CODE: {0}, MESSAGE: {1}", response.Code, response.Message);

            return response;
        }


        /// <summary>
        /// Processes a Capture request
        /// </summary>
        /// <param name="request">Contains the amount of the Capture, and the cashier id if required</param>
        /// <returns>The result of the Capture, or a response indicating an error</returns>
        async Task<TransactionResponse> ITransactionService.ProcessCaptureAsync(TransactionRequest request)
        {
            await gatewayService.ProcessCaptureAsync(request);

            // The response is built from the request, not from the gateway, so it reports the
            // requested amounts and a local timestamp.
            return new TransactionResponse
            {
                Status = TransactionStatus.Approved,
                Message = "The transaction was successful",
                Reference = request.Reference,
                Timestamp = DateTime.Now.ToString(),
                Amount = request.Amount,
                ShippingAmount = request.ShippingAmount,
                TaxAmount = request.TaxAmount,
                TipAmount = request.TipAmount
            };

        }

        /// <summary>
        /// Processes a Void request
        /// </summary>
        /// <param name="request">Contains the reference of the transaction to void</param>
        /// <returns>The result of the Void, or a response indicating an error</returns>
        Task<TransactionResponse> ITransactionService.ProcessVoidAsync(TransactionRequest request)
        {
            return VoidTransactionAsync(request.Reference);
        }

        /// <summary>
        /// Shared by explicit voids and by the automatic void after a terminal rejection; rejection
        /// code and tags are only passed in the latter case.
        /// </summary>
        private async Task<TransactionResponse> VoidTransactionAsync(string reference, EmvRejectionCode? rejectionCode = null, Dictionary<string, string> tags = null)
        {
            await gatewayService.VoidTransactionAsync(reference, rejectionCode, tags);
            // Reported as Approved whenever the gateway call returns without throwing; failures
            // surface as exceptions.
            return new TransactionResponse
            {
                Status = TransactionStatus.Approved,
                Message = "The transaction was successful",
                Reference = reference,
                Timestamp = DateTime.Now.ToString()
            };
        }

        async Task<TransactionResponse> ITransactionService.ProcessForceAsync(TransactionRequest request)
        {

            // A forced sale needs an authorization code obtained elsewhere, since no approval is
            // requested here.
            if (string.IsNullOrWhiteSpace(request.AuthorizationCode))
            {
                throw new ArgumentException("Transaction.ApprovalCode is required");
            }

            // A vault token and manual card details are mutually exclusive; giving both is
            // rejected before anything reaches the gateway.
            if (!string.IsNullOrWhiteSpace(request.VaultToken))
            {
                if (!string.IsNullOrWhiteSpace(request.CardNumber) || !string.IsNullOrWhiteSpace(request.ExpirationDate))
                {
                    throw new ArgumentException(
                        "Specify either Transaction.CardNumber and Transaction.CardExpirationDate, or Transaction.Vault.Token");
                }
            }

            var gatewayResult = await gatewayService.ProcessForceAsync(request);

            TransactionResponse response = new TransactionResponse();
            response.Status = gatewayResult.Status.ToCardPresentStatus();
            response.Code = gatewayResult.Code;
            response.Message = gatewayResult.Message;

            response.AvsMessage = gatewayResult.AvsResult;
            response.IsHealthCareFSA = gatewayResult.IsFSA ?? false;
            response.Reference = gatewayResult.Reference;
            response.Timestamp = gatewayResult.Timestamp.ToString();
            response.TransactionId = gatewayResult.TransactionId;
            response.Amount = gatewayResult.ApprovedAmount;

            response.CardNumber = request.CardNumber;
            response.TipAmount = request.TipAmount;
            response.ShippingAmount = request.ShippingAmount;
            response.TaxAmount = request.TaxAmount;

            // Forced sales carry no terminal data, so the entry mode is always manual.
            response.EntryMode = EntryMode.MAN;
            response.ExpirationDate = request.ExpirationDate;

            // No acknowledgment is passed, so only gateway tags appear in the response.
            response.EmvTags = ConvertTagsToDictionary(gatewayResult, response);

            logger.LogInfo("Returning response CODE: {0}, MESSAGE: {1}", response.Code, response.Message);

            return response;
        }

        /// <summary>
        /// Keys are prefixed and upper-cased, so "9f26" becomes "EMV.Tag.9F26"; terminal tags
        /// overwrite gateway tags with the same key.
        /// </summary>
        Dictionary<string, string> ConvertTagsToDictionary(BankcardResult gatewayResult, TransactionResponse response, ITransactionAcknowledgment acknowledgment = null)
        {
            // Returns an empty dictionary, never null, when neither source has tags.
            var result = new Dictionary<string, string>();
            if (gatewayResult != null)
            {
                if (gatewayResult.EmvTags != null)
                {
                    // ToDictionary throws if two gateway tags differ only in case, since both map
                    // to the same upper-cased key.
                    result = gatewayResult.EmvTags.ToDictionary(i => EMV_TAG_PREFIX + i.Tag.ToUpper(), i => i.Value);
                }
                else
                {
                    logger.LogDebug("No EMV tags found in the Gateway response");
                }
            }
            
            if (acknowledgment != null && acknowledgment.TagData != null && acknowledgment.TagData.Count > 0)
            {
                foreach (var key in acknowledgment.TagData.Keys)
                {
                    result[EMV_TAG_PREFIX + key.ToUpper()] = acknowledgment.TagData[key];
                }
            }
            else
            {
                logger.LogDebug("No EMV tags found in the transaction acknowledgment");
            }

            return result;
        }

        /// <summary>
        /// Closes the current open batch and settles
        /// </summary>
        /// <param name="batchRequest">Contains the expected batch count, and net (sum of amounts)</param>
        /// <returns>The result of closing the batch</returns>
        async Task<BatchResponse> ITransactionService.CloseBatchAsync(BatchRequest batchRequest)
        {
            // The expected count and net are passed to the gateway for settlement; the response
            // reports the gateway's own count and net, which may differ.
            var settlementResult = await gatewayService.CloseBatchAsync(batchRequest.Count, batchRequest.Net);

            return new BatchResponse
            {
                BatchNumber = settlementResult.BatchNumber,
                Code = settlementResult.Code,
                Count = settlementResult.Count,
                Message = settlementResult.Message,
                NetAmount = settlementResult.BatchNet,
                Reference = settlementResult.Reference,
                Status = settlementResult.Status.ToCardPresentStatus()
            };
        }
    }
}
