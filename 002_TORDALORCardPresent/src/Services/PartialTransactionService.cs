using TORDALOR.CardPresent.Terminals;
using TORDALOR.CardPresent.Terminals.Logging;
using TORDALOR.CardPresent.Transactions;
using TORDALOR.Gateway;
using TORDALOR.Gateway.Models.Bankcard;
using TORDALOR.OAuth.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TORDALOR.CardPresent.Services
{
    /// <summary>
    /// Handles all transaction processing for card present terminals that are partially 
    /// integrated with the Gateway for POS, but override the authorize flow
    /// with an internal host API, like the legacy Datacap Flex command pairings
    /// (and some other providers, if needed).
    /// </summary>
    internal class PartialTransactionService : ITransactionService
    {
        private IPartialTerminal terminal;
        private IGatewayProcessingService gatewayService;
        private ILogService logger;

        /// <summary>
        /// Creates a new transaction service wrapper for partially implemented terminals.
        /// </summary>
        /// <param name="terminal">A client for a partially integrated terminal.</param>
        /// <param name="gatewayService">Gateway processing service to create and update transaction records.</param>
        /// <param name="logger">Container for the application's logger.</param>
        public PartialTransactionService(IPartialTerminal terminal, IGatewayProcessingService gatewayService, ILogService logger)
        {
            this.terminal = terminal;
            this.gatewayService = gatewayService;
            this.logger = logger;
        }

        #region ITransactionService

        /// <summary>
        /// Runs a combined authorize + capture transaction.
        /// </summary>
        /// <param name="request">Transaction information and other request settings.</param>
        /// <returns>Response data for the processed transaction using the gateway's pay type.</returns>
        async Task<TransactionResponse> ITransactionService.ProcessSaleAsync(TransactionRequest request)
            => await this.ProcessTransactionAsync(request, FullTransactionCode.Sale);

        /// <summary>
        /// Runs an authorization for a potential card sale.
        /// </summary>
        /// <param name="request">Transaction information and other request settings.</param>
        /// <returns>Response data for the processed transaction using the gateway's pay type.</returns>
        async Task<TransactionResponse> ITransactionService.ProcessAuthorizationAsync(TransactionRequest request)
            => await this.ProcessTransactionAsync(request, FullTransactionCode.Authorization);

        /// <summary>
        /// Runs a refund transaction.
        /// </summary>
        /// <param name="request">Transaction information and other request settings.</param>
        /// <returns>Response data for the processed transaction using the gateway's pay type.</returns>
        async Task<TransactionResponse> ITransactionService.ProcessRefundAsync(TransactionRequest request)
            => await this.ProcessTransactionAsync(request, FullTransactionCode.Refund);

        /// <summary>
        /// Performs the basic routines for all transactions, including unique logging, device communciation, 
        /// and gateway record creation and updates.
        /// </summary>
        /// <param name="request">Transaction information and other request settings.</param>
        /// <param name="transactionCode">Transaction code with context about the request type.</param>
        /// <returns>Response data for the processed transaction using the gateway's pay type.</returns>
        private async Task<TransactionResponse> ProcessTransactionAsync(TransactionRequest request, FullTransactionCode transactionCode)
        {
            this.logger.LogInfo("Processing {0} transaction for {1}. ID: {2}", transactionCode, request.Amount.ToString("0.00"), request.TransactionId);
            this.logger.LogDebug("Creating stub Gateway record");
            // The Gateway record is created before the device is contacted, so a record exists
            // even if the terminal call throws; in that case it is never updated by this method.
            var terminalReference = await this.gatewayService.CreateExternalTransactionAsync(request, transactionCode);

            this.logger.LogDebug("Sending request to device");
            var terminalResponse = await this.terminal.ProcessTransactionAsync(request, transactionCode);

            this.logger.LogDebug("Processing response");
            // Datacap expects specific tag formatting to be included in the request; other providers don't follow the same pattern
            var emvTags = terminalResponse.EmvTags == null ? new Dictionary<string, string>() : terminalResponse.EmvTags.ToDictionary(i => "EMV.Tag." + i.Key.ToUpper(), i => i.Value);
            // An empty result is only logged; the response still carries an empty, non-null
            // dictionary.
            if (emvTags.Count <= 0)
            {
                this.logger.LogDebug("No EMV tags found in terminal response");
            }

            this.logger.LogDebug("Updating Gateway record");
            // The update receives the full terminal response, whatever its status; declined
            // results are recorded the same way as approvals.
            await this.gatewayService.UpdateExternalTransactionAsync(terminalReference, request, transactionCode, terminalResponse);

            // Tax and shipping amounts come from the request, since only the approved, cashback
            // and tip amounts are taken from the terminal.
            return new TransactionResponse
            {
                Status = terminalResponse.Status,
                Code = terminalResponse.Code,
                Message = terminalResponse.Message,
                AvsMessage = terminalResponse.AvsMessage,

                Timestamp = terminalResponse.Timestamp.ToString(),
                CardNumber = terminalResponse.CardNumber,
                CardType = terminalResponse.CardType.ToString(),
                ExpirationDate = terminalResponse.CardExpirationDate,
                TaxAmount = request.TaxAmount,

                Amount = terminalResponse.ApprovedAmount,
                CashbackAmount = terminalResponse.CashbackAmount,
                ShippingAmount = request.ShippingAmount,
                TipAmount = terminalResponse.TipAmount ?? request.TipAmount,
                CurrencyCode = terminalResponse.CurrencyCode,
                EntryMode = terminalResponse.EntryMode == null ? (EntryMode?)null : terminalResponse.EntryMode.Value,
                IsDebit = terminalResponse.IsDebit,
                IsHealthCareFSA = terminalResponse.IsFSA,

                Reference = terminalReference,
                TransactionId = request.TransactionId,
                Signature = terminalResponse.Signature,
                SignatureImageFormat = terminalResponse.SignatureFormat.ToString(),

                EmvTags = emvTags
            };
        }

        /// <summary>
        /// Adds an incremental charge amount to an existing transaction by reference.
        /// </summary>
        /// <param name="request">Transaction information and other request settings.</param>
        /// <returns>Response data for the processed transaction using the gateway's pay type.</returns>
        async Task<TransactionResponse> ITransactionService.ProcessCaptureAsync(TransactionRequest request)
        {
            this.logger.LogInfo("Processing Capture transaction for {0}. ID: {1}", request.Amount.ToString("0.00"), request.TransactionId);
            // Validation runs before any Gateway lookup or device call, so an invalid request
            // never reaches the terminal.
            request.Validate();

            // Kept before the conversion below, because that step overwrites request.Reference
            // with the terminal's reference; the Gateway update and the returned Reference must
            // use the original Gateway reference.
            var gatewayReference = request.Reference;
            await this.ConvertGatewayReferenceToTerminalReference(request);

            this.logger.LogDebug("Sending request to device");
            var terminalResponse = await this.terminal.ProcessCaptureAsync(request);

            this.logger.LogDebug("Updating Gateway record");
            // The Gateway record is updated with the total the terminal approved, not the
            // requested amount, and also stores the terminal's new reference for the capture.
            await this.gatewayService.UpdateExternalTransactionAsCaptureAsync(gatewayReference, new ExternalTransactionUpdateRequest
            {
                TransactionCode = TransactionCode.SaleCapture,
                Amounts = new ExternalTransactionAmount
                {
                    Total = terminalResponse.ApprovedAmount
                },
                TerminalReference = terminalResponse.Reference
            });

            return new TransactionResponse
            {
                Amount = terminalResponse.ApprovedAmount,
                TipAmount = terminalResponse.TipAmount ?? request.TipAmount,
                ShippingAmount = request.ShippingAmount,
                TaxAmount = request.TaxAmount,
                TransactionId = request.TransactionId,
                Reference = gatewayReference,
                Status = terminalResponse.Status,
                Message = terminalResponse.Message,
                Code = terminalResponse.Code,
                Signature = terminalResponse.Signature,
                SignatureImageFormat = terminalResponse.SignatureFormat.HasValue ? terminalResponse.SignatureFormat.ToString() : null
            };
        }

        /// <summary>
        /// Voids an existing transaction by reference.
        /// </summary>
        /// <param name="request">Transaction information and other request settings.</param>
        /// <returns>Response data for the processed transaction using the gateway's pay type.</returns>
        async Task<TransactionResponse> ITransactionService.ProcessVoidAsync(TransactionRequest request)
        {
            // Checked up front because the reference is both the Gateway lookup key and, once
            // converted, the only identifier sent to the device.
            if (string.IsNullOrEmpty(request.Reference))
            {
                throw new ArgumentException("Reference is required");
            }

            this.logger.LogInfo("Voiding transaction {0}", request.Reference);
            // Kept for the same reason as in capture: after the conversion request.Reference holds
            // the terminal reference, which is what the device needs, while the Gateway record is
            // keyed by this original value.
            var gatewayReference = request.Reference;
            await this.ConvertGatewayReferenceToTerminalReference(request);

            // TransactionId is not required for a void
            var terminalResponse = await this.terminal.ProcessVoidAsync(request.Reference);

            this.logger.LogDebug("Updating Gateway record");
            // Both references are passed: the Gateway one to find the record and the one the
            // terminal returned for the void.
            await this.gatewayService.UpdateExternalTransactionAsVoidAsync(gatewayReference, terminalResponse.Reference);

            return new TransactionResponse
            {
                Reference = gatewayReference,
                Status = terminalResponse.Status,
                Message = terminalResponse.Message,
                Code = terminalResponse.Code
            };
        }

        /// <summary>
        /// Retrieves the stored terminal reference for a Gateway request.
        /// </summary>
        /// <param name="request">Transaction information with the stored Gateway reference in its <see cref="TransactionRequest.Reference"/> property.</param>
        private async Task ConvertGatewayReferenceToTerminalReference(TransactionRequest request)
        {
            this.logger.LogDebug("Retrieving Gateway record");
            // This method changes the request it is given: on return, Reference holds the terminal
            // reference in place of the Gateway reference. Callers that still need the Gateway
            // value must copy it beforehand.
            var gatewayReference = request.Reference;
            var terminalReference = await this.gatewayService.GetTerminalReferenceAsync(gatewayReference);
            request.Reference = terminalReference;
        }

        /// <summary>
        /// Runs a forced offline sale transaction.
        /// </summary>
        /// <param name="request">Transaction information and other request settings.</param>
        /// <returns>Response data for the processed transaction using the gateway's pay type.</returns>
        async Task<TransactionResponse> ITransactionService.ProcessForceAsync(TransactionRequest request)
            => await this.ProcessTransactionAsync(request, FullTransactionCode.Force);

        /// <summary>
        /// Closes an open batch, settling and finalizing all transactions collectively.
        /// </summary>
        /// <returns>Batch summary information.</returns>
        async Task<BatchResponse> ITransactionService.CloseBatchAsync(BatchRequest batchRequest)
        {
            this.logger.LogDebug("Procesing batch close");
            // The terminal batch is closed first; if this throws, the Gateway batch below is left
            // open.
            var terminalResponse = await this.terminal.CloseBatchAsync();

            this.logger.LogDebug("Updating Gateway records");
            // Gateway records are closed by the local clock at the time of the call, not by a time
            // or batch number the terminal reports. The batch request argument is not used.
            await this.gatewayService.CloseExternalBatchAsync(DateTime.Now);

            this.logger.LogInfo("Batch close completed");
            return new BatchResponse
            {
                Status = terminalResponse.Status,
                BatchNumber = terminalResponse.BatchNumber,
                Count = terminalResponse.Count,
                NetAmount = terminalResponse.NetAmount,
                Reference = terminalResponse.Reference,
                Code = terminalResponse.Code,
                Message = terminalResponse.Message
            };
        }

        #endregion
    }
}
