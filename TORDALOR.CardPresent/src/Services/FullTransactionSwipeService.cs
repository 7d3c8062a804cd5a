using System;
using System.Threading.Tasks;
using TORDALOR.CardPresent.Logging;
using TORDALOR.CardPresent.Terminals;
using TORDALOR.CardPresent.Transactions;
using TORDALOR.Gateway.Models;
using TORDALOR.Gateway.Models.Bankcard;
using TransactionResponse = TORDALOR.CardPresent.Transactions.TransactionResponse;

namespace TORDALOR.CardPresent.Services
{
    /// <summary>
    /// Module responsible for handling transactions via terminals that integrate with the fully-integrated transaction mode for swiped transaction
    /// Payment Data is sent but the transaction is processed by gateway and not by the terminal.
    /// </summary>
    internal class FullTransactionSwipeService : FullTransactionService
    {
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
        /// <param name="terminal">Instance of ISwipeTerminal</param>
        /// <param name="gatewayService">Gateway processing service instance</param>
        /// <param name="logger">Logger instance</param>
        public FullTransactionSwipeService(ISwipeTerminal terminal, IGatewayProcessingService gatewayService, ILogger logger)
            : base(gatewayService, logger)
        {
            // These fields hide the base class's private fields of the same names. The base is
            // built without a full terminal, which is why this class overrides both methods that
            // would use one.
            this.swipeTerminal = terminal;
            this.logger = logger;
            this.gatewayService = gatewayService;
        }


        /// <summary>
        /// Handles the processing of a transaction through the payment process terminal
        /// </summary>
        /// <param name="request">Instance of <see cref="TransactionRequest"/></param>
        /// <param name="transactionCode">Translation code for the type of transaction being performed</param>
        /// <param name="auxiliaryData">Optional auxiliary data passed to the terminal device for processing</param>
        /// <returns>Instance of <see cref="TransactionResponse"/></returns>
        protected override async Task<TransactionResponse> ProcessTerminalTransactionAsync(TransactionRequest request, TransactionCode transactionCode, object auxiliaryData = null)
        {
            logger.LogInfo(string.Empty);
            logger.LogInfo("----------------------------------------");
            logger.LogInfo("Processing {0} transaction for {1}. ID: {2}", transactionCode, request.Amount.ToString("0.00"), request.TransactionId);
            // Swipe data is read and sent straight to the gateway. No terminal confirmation step
            // follows.
            logger.LogInfo("This is a swipe terminal, sending request to GW for processing.");

            // send the terminal the command to begin processing a transaction
            ITransactionDataResponse transactionDataResponse = await swipeTerminal.GetTransactionDataAsync(request.Amount, request.TipAmount, transactionCode, request.EncryptedSwipeData);
            // A swipe terminal has no error branch. Anything other than card data throws.
            if (transactionDataResponse is ITransactionData)
            {
                // Unlike the full terminal path, no reflection copy is made and no tag 57 is
                // added. The terminal's data object goes to the gateway as is.
                return await ProcessGatewayTransactionAsync(request, transactionCode, transactionDataResponse as ITransactionData);
            }
            else
            {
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
        protected override async Task<TransactionResponse> ProcessGatewayTransactionAsync(TransactionRequest request, TransactionCode transactionCode, ITransactionData transactionData)
        {
            BankcardResult gatewayResult = null;
            Exception exception = null;
            try
            {
                // The terminal type travels with the request, so the gateway can read the
                // encrypted swipe data in the correct format.
                gatewayResult = await gatewayService.ProcessSwipeTerminalTransactionAsync(transactionData, transactionCode, request, swipeTerminal.TerminalType);
            }
            catch (Exception e)
            {
                exception = e;
            }
            if (exception != null)
            {                
                logger.LogDebug("GW service call resulted in exception");
                // No terminal cleanup is needed here, because the swipe reader holds no pending
                // transaction.
                throw exception;
            }
            // A null result is rejected here because the response builder reads gatewayResult
            // without further checks.
            if (gatewayResult == null)
            {
                logger.LogDebug("GW service call result is null");
                throw new Exception("Gateway result is null");
            }
            // define the data that needs to be sent back to the terminal device to complete the transaction
            decimal amount = gatewayResult.ApprovedAmount ?? request.Amount;
            // A tip from the swipe data takes precedence over the request tip, as in the base
            // path.
            decimal? tipAmount = (transactionData.TipAmount.HasValue) ? (decimal?)transactionData.TipAmount.Value : request.TipAmount;
            RetailTransactionAmount amounts = new RetailTransactionAmount { Total = amount, Tip = tipAmount, Shipping = request.ShippingAmount, Tax = request.TaxAmount };

            logger.LogInfo("Transaction was processed; creating response");
            logger.LogInfo(string.Format("Status from gateway is : Status {0} , Message : {1} , Code : {2}, Reference : {3} ",
                gatewayResult.Status,
                gatewayResult.Message, gatewayResult.Code, gatewayResult.Reference));
            // The gateway result is final. There is no acknowledgment and no void for swiped
            // transactions.
            return CreateTerminalResponse(transactionData, amounts, gatewayResult, request);

        }

        /// <summary>
        /// Translates the gateway response into a standard transaction response for the terminal device
        /// </summary>
        /// <param name="transactionData"><see cref="ITransactionData"/></param>
        /// <param name="amounts"><see cref="RetailTransactionAmount"/></param>
        /// <param name="gatewayResult"><see cref="BankcardResult"/></param>
        /// <param name="transactionRequest">Original <see cref="TransactionRequest"/> prior to gateway request</param>
        /// <returns><see cref="TransactionResponse"/></returns>
        private TransactionResponse CreateTerminalResponse(ITransactionData transactionData, RetailTransactionAmount amounts, BankcardResult gatewayResult, TransactionRequest transactionRequest)
        {
            // translates the gateway response into the terminal response interface
            TransactionResponse terminalResponse = new TransactionResponse
            {
                Status = gatewayResult.Status.ToCardPresentStatus(),
                Code = gatewayResult.Code,
                Message = gatewayResult.Message,
            };

            // Total is the gateway's approved amount, or request.Amount if the gateway returned
            // none.
            terminalResponse.Amount = amounts.Total;

            // all transaction-related properties are optional
            if (gatewayResult != null)
            {
                // the primary account number provided by the processor
                terminalResponse.CardNumber = gatewayResult.MaskedNumber;

                // the issuer of the card being used
                if (!string.IsNullOrWhiteSpace(gatewayResult.MaskedNumber))
                {
                    // Card type is set only when a masked number exists, and it takes that
                    // number's first character.
                    terminalResponse.CardType = gatewayResult.MaskedNumber[0].ToString();
                }
                
                // the amount of tip
                terminalResponse.TipAmount = amounts.Tip;

                // the amount of shipping cost
                terminalResponse.ShippingAmount = amounts.Shipping;

                // the amount of tax cost
                terminalResponse.TaxAmount = amounts.Tax;

                // the currency that the transaction was processed in
                terminalResponse.CurrencyCode = gatewayResult.TransactionCurrency;

                // whether the card was entered manually, swiped or encrypted
                terminalResponse.EntryMode = ConvertEntryMode(gatewayResult.EntryMode);

                // the expiration date of the card the transaction was processed with
                terminalResponse.ExpirationDate = gatewayResult.Expiration;

                // the NetworkId of the card the transaction was processed with
                terminalResponse.NetworkID = gatewayResult.NetworkId;  

                // the AVS result from the gateway
                terminalResponse.AvsMessage = gatewayResult.AvsResult;

                // is health care FSA card?
                terminalResponse.IsHealthCareFSA = gatewayResult.IsFSA.HasValue ? (gatewayResult.IsFSA.HasValue ? gatewayResult.IsFSA.Value : false) : false;

                // the unique identifier of this transaction
                terminalResponse.Reference = gatewayResult.Reference;

                // the time this transacton was processed at the gateway
                terminalResponse.Timestamp = gatewayResult.Timestamp.ToString();

                // parse out the transaction ID
                terminalResponse.TransactionId = gatewayResult.TransactionId;

                // the token created from the request
                terminalResponse.VaultToken = (gatewayResult.VaultResponse != null ? gatewayResult.VaultResponse.Data : null);

                // Carries the gateway's CVV result, not card data.
                terminalResponse.CVV = gatewayResult.CvvResult;
            }

            // the amount of cash back (for debit only)
            terminalResponse.CashbackAmount = (decimal?)(transactionData != null ? transactionData.CashbackAmount : (decimal)0);

            // return vaultToken created by the update
            if (transactionRequest.VaultOperation != null &&
                gatewayResult.VaultResponse != null &&
                terminalResponse.VaultToken == null)
            {
                // Same rule as the base service: a successful vault UPDATE that returns no token
                // echoes the caller's token back.
                if (transactionRequest.VaultOperation.Equals(Enums.VaultOperations.UPDATE.ToString(),
                        StringComparison.OrdinalIgnoreCase) &&
                    !string.IsNullOrWhiteSpace(transactionRequest.VaultToken) &&
                    gatewayResult.VaultResponse.Status == TORDALOR.Gateway.Models.Bankcard.VaultTransactionStatus.Success)
                {
                    terminalResponse.VaultToken = transactionRequest.VaultToken;
                }
            }

            // Logs code, message and status only. No card data is written to the log.
            logger.LogInfo("Returning response CODE: {0}, MESSAGE: {1} STATUS: {2}", terminalResponse.Code, terminalResponse.Message, terminalResponse.Status);            
            // return the response
            return terminalResponse;
        }


        /// <summary>
        /// Converts the gateway EntryMode to the transaction's EntryMode enum
        /// </summary>
        /// <param name="entrymode">Gateway EntryMode</param>
        /// <returns>CardPresent.Transactions.EntryMode enum</returns>
        private Transactions.EntryMode? ConvertEntryMode(TORDALOR.Gateway.Models.Bankcard.EntryMode? entrymode)
        {
            // Only ManualEntry and Swipe are mapped. Every other gateway entry mode, and a missing one,
            // becomes null.
            if (entrymode.HasValue)
            {
                switch (entrymode)
                {
                    case TORDALOR.Gateway.Models.Bankcard.EntryMode.ManualEntry:
                        return Transactions.EntryMode.MAN;
                    case TORDALOR.Gateway.Models.Bankcard.EntryMode.Swipe:
                        return Transactions.EntryMode.SWP;
                    default:
                        return null;
                }
            }
            else
                return null;
        }
    }   
}
