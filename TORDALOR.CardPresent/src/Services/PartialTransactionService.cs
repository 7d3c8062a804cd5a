/*
 * Runs card transactions for a terminal that handles only part of the flow and keeps a gateway
 * record in step with each terminal operation. Sale, authorization, refund and force create a stub
 * gateway record, send the request to the terminal, update the record with the result, and return
 * a response carrying the gateway reference. Capture and void look up the terminal reference
 * stored for a gateway reference and run on the terminal when one exists; otherwise the gateway
 * supplies the response. Batch close involves both sides, and the batch summary comes from the
 * gateway alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

using TORDALOR.CardPresent.Services;
using TORDALOR.CardPresent.Terminals;
using TORDALOR.CardPresent.Transactions;
using Logging = TORDALOR.CardPresent.Logging;
using b = TORDALOR.Gateway.Models.Bankcard;

namespace TORDALOR.CardPresent.Services
{
    class PartialTransactionService : ITransactionService
    {
        IPartialTerminal terminal;
        IGatewayProcessingService gatewayService;
        Logging.ILogger logger;

        public PartialTransactionService(IPartialTerminal terminal, IGatewayProcessingService gatewayService, Logging.ILogger logger)
        {
            this.terminal = terminal;
            this.gatewayService = gatewayService;
            this.logger = logger;
        }

        async Task<TransactionResponse> ITransactionService.ProcessSaleAsync(TransactionRequest request)
        {
            return await ProcessTransactionAsync(request, FullTransactionCode.Sale);
        }

        async Task<TransactionResponse> ITransactionService.ProcessAuthorizationAsync(TransactionRequest request)
        {
            return await ProcessTransactionAsync(request, FullTransactionCode.Authorization);
        }

        async Task<TransactionResponse> ITransactionService.ProcessRefundAsync(TransactionRequest request)
        {
            return await ProcessTransactionAsync(request, FullTransactionCode.Refund);
        }

        /// <summary>
        /// The stub must exist before the terminal call so its reference can be updated afterwards.
        /// If the terminal call throws, the exception propagates and the stub is never updated.
        /// </summary>
        async Task<TransactionResponse> ProcessTransactionAsync(TransactionRequest request, FullTransactionCode transactionCode)
        {
            logger.LogInfo("Processing {0} transaction for {1}. ID: {2}", transactionCode, request.Amount.ToString("0.00"), request.TransactionId);
            logger.LogDebug("Creating stub Gateway record");
            string gatewayReference = await gatewayService.CreateExternalTransactionAsync(request, transactionCode);

            logger.LogDebug("Sending request to device");
            var transactionResponse = await terminal.ProcessTransactionAsync(request, transactionCode);

            logger.LogDebug("Processing response");
            Dictionary<string,string> tagDictionary = new Dictionary<string,string>();
            if (transactionResponse.EmvTags != null)
            {
                // Keys become "EMV.Tag." plus the upper-cased tag, so "5a" becomes "EMV.Tag.5A".
                // Two tags that differ only in case would collide, and ToDictionary would throw.
                tagDictionary = transactionResponse.EmvTags.ToDictionary(i => "EMV.Tag." + i.Key.ToUpper(), i=> i.Value);
            }

            // An empty tag set is only logged, and the response still carries an empty dictionary,
            // not null.
            if (tagDictionary.Count == 0)
            {
                logger.LogDebug("No EMV tags found in terminal response");
            }

            logger.LogDebug("Updating Gateway record");
            // The update runs before the response is built, so a gateway failure here throws even
            // though the terminal has already finished the transaction.
            await gatewayService.UpdateExternalTransactionAsync(gatewayReference, request, transactionCode, transactionResponse);

            // Tax and shipping always come from the request. Tip uses the terminal's value and
            // falls back to the request's when that value is null.
            return new TransactionResponse()
            {
                Status = transactionResponse.Status,
                Code = transactionResponse.Code,
                Message = transactionResponse.Message,
                AvsMessage = transactionResponse.AvsMessage,
                Timestamp = transactionResponse.Timestamp.ToString(),
                CardNumber = transactionResponse.CardNumber,
                CardType = transactionResponse.CardType.ToString(),
                ExpirationDate = transactionResponse.CardExpirationDate,
                TaxAmount = request.TaxAmount,
                Amount = transactionResponse.ApprovedAmount,
                TipAmount = transactionResponse.TipAmount ?? request.TipAmount,
                CashbackAmount = transactionResponse.CashbackAmount,
                ShippingAmount = request.ShippingAmount,
                CurrencyCode = transactionResponse.CurrencyCode,
                EntryMode = (Transactions.EntryMode?)transactionResponse.EntryMode,
                IsDebit = transactionResponse.IsDebit,
                IsHealthCareFSA = transactionResponse.IsFSA,
                Reference = gatewayReference,
                TransactionId = request.TransactionId,
                Signature = transactionResponse.Signature,
                SignatureImageFormat = transactionResponse.SignatureFormat.ToString(),
                EmvTags = tagDictionary
            };
        }

        async Task<TransactionResponse> ITransactionService.ProcessCaptureAsync(TransactionRequest request)
        {
            logger.LogInfo("Processing Capture transaction for {0}. ID: {1}", request.Amount.ToString("0.00"), request.TransactionId);
            // Validation runs before any gateway or terminal call.
            request.Validate();

            // The gateway reference is saved because request.Reference is overwritten with the
            // terminal reference before the terminal call.
            string gatewayReference = request.Reference;

            string terminalReference = await GetTerminalReference(request.Reference);

            // When no terminal reference comes back, the terminal is skipped and the gateway
            // supplies the capture response.
            if (terminalReference != null)
            {
                // This changes the caller's request object: afterwards its Reference holds the
                // terminal reference, while the returned Reference is the gateway one.
                request.Reference = terminalReference;
                logger.LogDebug("Sending request to device");
                ICaptureResponse captureResponse = await terminal.ProcessCaptureAsync(request);

                logger.LogDebug("Updating Gateway record");
                // The gateway record gets the approved total and the terminal's capture reference,
                // keyed by the saved gateway reference.
                await gatewayService.UpdateExternalTransactionAsCaptureAsync(gatewayReference, new b.ExternalTransactionUpdateRequest()
                {
                    TransactionCode = Gateway.TransactionCode.Capture,
                    Amounts = new b.ExternalTransactionAmount()
                    {
                        Total = captureResponse.ApprovedAmount
                    },
                    TerminalReference = captureResponse.Reference
                });

                return new TransactionResponse
                {
                    Amount = captureResponse.ApprovedAmount,
		            TipAmount = captureResponse.TipAmount ?? request.TipAmount,
                    ShippingAmount = request.ShippingAmount,
                    TaxAmount = request.TaxAmount,
                    TransactionId = request.TransactionId,
                    Reference = gatewayReference,
                    Status = captureResponse.Status,
                    Message = captureResponse.Message,
                    Code = captureResponse.Code,
                    Signature = captureResponse.Signature,
                    SignatureImageFormat = captureResponse.SignatureFormat?.ToString()
                };
            }

            // Here request.Reference still holds the gateway reference, because it was only
            // replaced in the branch above.
            return await gatewayService.GetCaptureResponseAsync(request);
        }

        async Task<TransactionResponse> ITransactionService.ProcessVoidAsync(TransactionRequest request)
        {
            // A missing reference is rejected before any logging or remote call.
            if (string.IsNullOrEmpty(request.Reference))
                throw new ArgumentException("Reference is required");

            logger.LogInfo("Voiding transaction {0}", request.Reference);

            var gatewayReference = request.Reference;

            // Only a GatewayException with status NotFound is absorbed. The lookup and the record
            // update inside this block can both raise one.
            try
            {
                string terminalReference = await GetTerminalReference(request.Reference);

                if (terminalReference != null)
                {
                    request.Reference = terminalReference;
                    IVoidResponse voidResponse = await terminal.ProcessVoidAsync(request.Reference);

                    logger.LogDebug("Updating Gateway record");
                    await gatewayService.UpdateExternalTransactionAsVoidAsync(gatewayReference, voidResponse.Reference);

                    return new TransactionResponse()
                    {
                        Reference = gatewayReference,
                        Status = voidResponse.Status,
                        Message = voidResponse.Message,
                        Code = voidResponse.Code
                    };
                }

                return await gatewayService.GetVoidResponseAsync(gatewayReference, null, null);
            }
            catch (Gateway.Client.GatewayException ex)
            {
                // Session id and message are logged before the status check, so every gateway
                // error is recorded, including those that are rethrown.
                string sGatewayExceptionMsg = string.Format(@"SID:'{0}'; MESSAGE:'{1}'", ex.SessionId, ex.Message);
                logger.LogDebug(sGatewayExceptionMsg);

                // Only continue to process if NotFound (404) else throw immediately.
                if (ex.StatusCode != HttpStatusCode.NotFound) throw;
            }

            // After a NotFound, control reaches the same gateway void response used when there is
            // no terminal reference.
            return await gatewayService.GetVoidResponseAsync(gatewayReference, null, null);
        }

        /// <summary>
        /// Callers treat a null result as "no terminal link" and fall back to the gateway.
        /// </summary>
        async Task<string> GetTerminalReference(string gatewayReference)
        {
            logger.LogDebug("Retrieving Gateway record");
            return await gatewayService.GetTerminalReferenceAsync(gatewayReference);
        }

        async Task<TransactionResponse> ITransactionService.ProcessForceAsync(TransactionRequest request)
        {
            return await ProcessTransactionAsync(request, FullTransactionCode.Force);
        }

        async Task<BatchResponse> ITransactionService.CloseBatchAsync(BatchRequest batchRequest)
        {
            logger.LogDebug("Procesing batch close");
            // The terminal batch closes first, and then the gateway batch is closed with the local
            // current time. The response describes only the terminal's batch.
            IBatchResponse batchResponse = await terminal.CloseBatchAsync();

            logger.LogDebug("Updating Gateway records");
            await gatewayService.CloseExternalBatchAsync(DateTime.Now);

            logger.LogInfo("Batch close completed");

            var response = new BatchResponse
            {
                Status = batchResponse.Status,
                BatchNumber = batchResponse.BatchNumber,
                Count = batchResponse.Count,
                NetAmount = batchResponse.NetAmount,
                Reference = batchResponse.Reference,
                Code = batchResponse.Code,
                Message = batchResponse.Message
            };

            return response;
        }

        async Task<BatchResponse> ITransactionService.GetBatchSummaryAsync()
        {
            logger.LogDebug("Querying external transaction batch");
            // Only Count and Volume are copied; all other BatchResponse fields keep their
            // defaults.
            var batchResponse = await gatewayService.GetExternalBatchSummaryAsync();

            var response = new BatchResponse
            {
                Count = batchResponse.Count,
                NetAmount = batchResponse.Volume
            };

            return response;
        }
    }
}
