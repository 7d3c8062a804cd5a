/*
 * Sends card-present operations to the remote gateway, with every interface method handing its
 * work to ProcessAsync as a lambda. ProcessAsync resolves credentials, builds a fresh
 * GatewayService, obtains an OAuth access token and then runs the lambda with all three. Calls
 * that return a BankcardResult serialize it to JSON and pass it through MaskPAN before logging it
 * at debug level. The external-transaction methods build their payload with
 * CreateExternalTransaction, which folds in terminal response data when it is supplied. Failures
 * are logged and rethrown, and authentication errors are rewrapped.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TORDALOR.CardPresent.Logging;
using TORDALOR.CardPresent.Settings;
using TORDALOR.CardPresent.Terminals;
using TORDALOR.CardPresent.Transactions;
using TORDALOR.Gateway.Client;
using TORDALOR.Gateway.Models.Bankcard;
using TORDALOR.Gateway.Models.Settlement;
using TORDALOR.OAuth.Client;

namespace TORDALOR.CardPresent.Services
{
	/// <summary>
	/// Every operation is an explicit interface implementation, so callers reach it only through an
	/// IGatewayProcessingService reference.
	/// </summary>
	internal class GatewayProcessingService : IGatewayProcessingService
	{
		/// <summary>
		/// Supplies SoftwareId, which is sent as the device id, and GatewayUrl, which is used for
		/// each new GatewayService.
		/// </summary>
		private ICardPresentSettings settings;

		private ILogger logger;

		/// <summary>
		/// Exchanges the resolved credentials for an access token on every gateway call.
		/// </summary>
		private IAuthenticationService authenticationService;

		public GatewayProcessingService(ILogger logger, ICardPresentSettings settings, IAuthenticationService authenticationService)
		{
			this.settings = settings;
			this.logger = logger;
			this.authenticationService = authenticationService;
		}

		/// <summary>
		/// Follows the same flow as ProcessTransactionAsync, except that the request is built by
		/// CreateGatewaySwipeTerminalRequest, which also receives the terminal type.
		/// </summary>
		async Task<BankcardResult> IGatewayProcessingService.ProcessSwipeTerminalTransactionAsync(ITransactionData transactionData, TransactionCode transactionCode, TransactionRequest request, string terminalType)
		{
			return await ProcessAsync(async (gatewayService, credentials, accessToken) =>
			{
				BankcardProcessingRequest bankcardRequest = transactionData.CreateGatewaySwipeTerminalRequest(request, transactionCode, settings.SoftwareId, terminalType);

				// The request's SourceID travels to the gateway as system info alongside the
				// bankcard request.
				BankcardResult gatewayResult = await gatewayService.BankcardTransactions.ProcessNewTransaction(accessToken, bankcardRequest, new TORDALOR.Gateway.Models.SystemInfo
				{
					SourceId = request.SourceID
				});

				// The result is turned into JSON so that MaskPAN can hide the card number before
				// the text reaches the log; the returned object itself is left unchanged.
				string resultString = JsonConvert.SerializeObject(gatewayResult);
				resultString = MaskPAN(resultString);
				logger.LogDebug("Gateway response: {0}", resultString);

				return gatewayResult;
			});
		}

		async Task<BankcardResult> IGatewayProcessingService.ProcessTransactionAsync(ITransactionData transactionData, TransactionCode transactionCode, TransactionRequest request)
		{
			return await ProcessAsync(async (gatewayService, credentials, accessToken) =>
			{
				BankcardProcessingRequest bankcardRequest = transactionData.CreateGatewayRequest(request, transactionCode, settings.SoftwareId);

				BankcardResult gatewayResult = await gatewayService.BankcardTransactions.ProcessNewTransaction(accessToken, bankcardRequest, new TORDALOR.Gateway.Models.SystemInfo
				{
					SourceId = request.SourceID
				});

				string resultString = JsonConvert.SerializeObject(gatewayResult);
				resultString = MaskPAN(resultString);
				logger.LogDebug("Gateway response: {0}", resultString);
				return gatewayResult;
			});
		}

		/// <summary>
		/// The method is not async and returns the ProcessAsync task directly, so exceptions
		/// surface when the caller awaits it.
		/// </summary>
		Task IGatewayProcessingService.VoidTransactionAsync(string reference, EmvRejectionCode? rejectionCode, Dictionary<string, string> tags)
		{
			// A missing rejection code is sent to the gateway as none.
			TORDALOR.Gateway.Models.EmvRejectionCode? gatewayRejectionCode = rejectionCode.HasValue ? rejectionCode.Value.ToGatewayRejectionCode() : (TORDALOR.Gateway.Models.EmvRejectionCode?)null;

			return ProcessAsync<object>(async (gatewayService, credentials, accessToken) =>
			{
				await gatewayService.BankcardTransactions.VoidTransaction(accessToken, reference, gatewayRejectionCode, tags.AsDataString());
				return Task.FromResult<object>(null);
			});
		}

		/// <summary>
		/// Refunds against an earlier gateway reference, sending the caller's transaction id and
		/// amount with SoftwareId as the device id.
		/// </summary>
		async Task<BankcardResult> IGatewayProcessingService.ProcessRefundAsync(string reference, decimal amount, string transactionId)
		{
			return await ProcessAsync(async (gatewayService, credentials, accessToken) =>
			{
				var refundRequest = new BankcardRefundRequest()
				{
					DeviceId = settings.SoftwareId,
					TransactionId = transactionId,
					Amount = amount,
				};

				BankcardResult gatewayResult = await gatewayService.BankcardTransactions.RefundTransaction(accessToken, reference, refundRequest);
				string resultString = JsonConvert.SerializeObject(gatewayResult);
				resultString = MaskPAN(resultString);
				logger.LogDebug("Gateway response: {0}", resultString);
				return gatewayResult;
			});
		}

		/// <summary>
		/// Captures the request's total, tip, shipping and tax against request.Reference, and no
		/// gateway result is returned.
		/// </summary>
		async Task IGatewayProcessingService.ProcessCaptureAsync(TransactionRequest request)
		{
			await ProcessAsync<object>(async (gatewayService, credentials, accessToken) =>
			{
				await gatewayService.BankcardTransactions.ProcessCapture(accessToken, request.Reference, new RetailTransactionAmount
				{
					Total = request.Amount,
					Tip = request.TipAmount,
					Shipping = request.ShippingAmount,
					Tax = request.TaxAmount
				});

				return Task.FromResult<object>(null);
			});
		}

		/// <summary>
		/// Holds the setup and error handling shared by every gateway call; any exception thrown
		/// inside the action also passes through these catch blocks.
		/// </summary>
		private async Task<T> ProcessAsync<T>(Func<GatewayService, ICredentials, string, Task<T>> action)
		{
			try
			{
				logger.LogDebug("Posting request to Gateway web service");

				// Credentials are resolved from the container on each call rather than being held
				// in a field.
				ICredentials credentials = DependencyManager.Resolve<ICredentials>();
				// Credential values reach the log only after passing through ToMask.
				logger.LogDebug("ClientId: {0}; ClientKey: {1}; GatewayId: {2}; GatewayKey: {3}", credentials.ClientId.ToMask("2:2"), credentials.ClientKey.ToMask("1:1"), credentials.GatewayId.ToMask("2:2"), credentials.GatewayKey.ToMask("2:2"));

				// A new GatewayService is created per call from the configured URL and the client
				// id and key.
				GatewayService gatewayService = new GatewayService(settings.GatewayUrl, credentials.ClientId, credentials.ClientKey);

				// The token is fetched before the action runs, so an authentication failure
				// prevents any gateway request from being sent.
				string accessToken = await authenticationService.GetAccessTokenAsync(credentials);

				return await action(gatewayService, credentials, accessToken);
			}
			catch (OAuthException authException)
			{
				// The OAuthException is logged and then replaced by a plain Exception carrying the
				// logged message, so callers do not see the original exception type.
				string message = logger.LogException(authException);
				throw new Exception("An error occurred while authenticating: " + message);
			}
			catch (GatewayException gatewayException)
			{
				// A bare throw rethrows the gateway exception with its original type and stack
				// trace.
				logger.LogException(gatewayException);
				throw;
			}
			catch (Exception ex)
			{
				// Any other failure is logged in full via ToString and then rethrown unchanged.
				logger.LogError(ex.ToString());
				throw;
			}
		}

		private TORDALOR.Gateway.Models.Bankcard.ExternalTransaction CreateExternalTransaction(TransactionRequest request,
			FullTransactionCode transactionCode, ITransactionResponse terminalResponse = null)
		{
			// The defaults describe a Retail transaction dated with the local clock, carrying only
			// the total and tax amounts.
			var transaction = new TORDALOR.Gateway.Models.Bankcard.ExternalTransaction
			{
				Amounts = new ExternalTransactionAmount
				{
					Total = request.Amount,
					Tax = request.TaxAmount
				},
				DeviceId = settings.SoftwareId,
				OrderNumber = request.OrderNumber,
				TransactionCode = transactionCode.ToGatewayTransactionCode(),
				TransactionType = TORDALOR.Gateway.Models.Bankcard.TransactionType.Retail,
				TransactionId = request.TransactionId,
				TransactionDate = DateTime.Now
			};

			if (terminalResponse != null)
			{
				// A response carrying any EMV tags is recorded as an Emv transaction; an empty or
				// null tag list keeps it as Retail.
				transaction.TransactionType = terminalResponse.EmvTags != null && terminalResponse.EmvTags.Count > 0 ? TORDALOR.Gateway.Models.Bankcard.TransactionType.EMV : TORDALOR.Gateway.Models.Bankcard.TransactionType.Retail;
				// When a terminal response is present, its timestamp replaces the local time set
				// above.
				transaction.TransactionDate = terminalResponse.Timestamp;
				// Approved is true only for the Approved status, and every other status records
				// false.
				transaction.Approved = terminalResponse.Status == TransactionStatus.Approved;
				transaction.AvsResult = terminalResponse.AvsMessage;
				transaction.CardType = terminalResponse.CardType.ToString();
				transaction.FrontEndToken = terminalResponse.FrontEndToken;
				transaction.ProcessingResult = new TORDALOR.Gateway.Models.ProcessingResult()
				{
					Code = terminalResponse.Code,
					Message = terminalResponse.Message
				};
				transaction.TerminalReference = terminalResponse.Reference;
				// Card data is attached only when a number or an expiration is present; if both
				// are null or empty, CardData stays unset.
				if (!string.IsNullOrEmpty(terminalResponse.CardNumber) || !string.IsNullOrEmpty(terminalResponse.CardExpirationDate))
					transaction.CardData = new BankcardData()
					{
						Number = terminalResponse.CardNumber,
						Expiration = terminalResponse.CardExpirationDate,
					};
			}

			return transaction;
		}

		/// <summary>
		/// Asks the gateway to close the external batch for the given date.
		/// </summary>
		async Task IGatewayProcessingService.CloseExternalBatchAsync(DateTime date)
		{
			await ProcessAsync<object>(async (gatewayService, credentials, accessToken) =>
			{
				await gatewayService.ExternalBatches.CloseBatchAsync(accessToken, date);
				return Task.FromResult<object>(null);
			});
		}

		async Task<BankcardResult> IGatewayProcessingService.ProcessForceAsync(TransactionRequest request)
		{
			return await ProcessAsync(async (gatewayService, credentials, accessToken) =>
			{
				// The request is built from the TransactionRequest itself with the Force code, and
				// unlike the other new-transaction calls no SystemInfo is sent.
				BankcardProcessingRequest bankcardRequest = request.CreateGatewayRequest(TORDALOR.Gateway.TransactionCode.Force, settings.SoftwareId);

				BankcardResult gatewayResult = await gatewayService.BankcardTransactions.ProcessNewTransaction(accessToken, bankcardRequest);

				string resultString = JsonConvert.SerializeObject(gatewayResult);
				resultString = MaskPAN(resultString);
				logger.LogDebug("Gateway response: {0}", resultString);	

				return gatewayResult;
			});
		}

		async Task<SettlementResult> IGatewayProcessingService.CloseBatchAsync(int? count, decimal? net)
		{
			return await ProcessAsync(async (gatewayService, credentials, accessToken) =>
			{
				// Count and net are passed to the bankcard settlement section as given, including
				// null.
				SettlementProcessingData processingData = new SettlementProcessingData()
				{
					Count = count,
					Net = net
				};

				SettlementRequest request = new SettlementRequest()
				{
					Bankcard = processingData
				};

				SettlementResult gatewayResult = await gatewayService.Batches.SettleBatch(accessToken, request);
				return gatewayResult;
			});
		}

		async Task<SettlementResult> IGatewayProcessingService.GetExternalBatchSummaryAsync()
		{
			return await ProcessAsync(async (gatewayService, credentials, accessToken) =>
			{
				SettlementProcessingData gatewayResult = await gatewayService.ExternalBatches.GetSummary(accessToken);

				return new SettlementResult()
				{
					Count = gatewayResult.Count.Value,
					Volume = gatewayResult.Net.Value
				};
			});
		}

		/// <summary>
		/// Reads the EMV tags back out of the serialized result to find the card number, then masks
		/// every copy of it in the JSON text.
		/// </summary>
		private string MaskPAN(string sTSYSResponse)
		{
			string maskOut = "";

			BankcardResult gatewayResult = JsonConvert.DeserializeObject<BankcardResult>(sTSYSResponse);

			if (gatewayResult.EmvTags != null && gatewayResult.EmvTags.Count > 0)
			{
				bool hasTrack2SensitiveData = false;
				string pan = "";
				foreach (EmvTag emvTag in gatewayResult.EmvTags)
				{
					switch (emvTag.Tag)
					{
						// EMV tag 5A carries the PAN directly.
						case "5A":
							pan = emvTag.Value;
							hasTrack2SensitiveData = true;
							break;
						// EMV tag 57 is Track 2 equivalent data, where the PAN precedes the D
						// separator; for example, 4111111111111111D... yields 4111111111111111,
						// and the D is matched in either case.
						case "57":
							int idxTrack2Uppercase = emvTag.Value.IndexOf("D", StringComparison.InvariantCultureIgnoreCase);
							if (idxTrack2Uppercase > -1)
							{
								pan = emvTag.Value.Substring(0, idxTrack2Uppercase);
								hasTrack2SensitiveData = true;
							}
							break;
						default:
							break;
					}

					// Scanning stops at the first tag that yields a PAN, while a 57 value without
					// a D lets the loop continue to the next tag.
					if (hasTrack2SensitiveData)
						break;
				}

				if (!string.IsNullOrEmpty(pan))
					maskOut = sTSYSResponse.Replace(pan, "".PadRight(pan.Length, '*'));
			}

			return maskOut;
		}

		async Task<string> IGatewayProcessingService.CreateExternalTransactionAsync(TransactionRequest request,
			FullTransactionCode transactionCode)
		{
			return await ProcessAsync(async (gatewayService, credentials, accessToken) =>
			 {
				 // A new external record has no terminal response yet, so it is created with the
				 // Retail defaults.
				 var transaction = CreateExternalTransaction(request, transactionCode);

				 return await gatewayService.ExternalTransactions.InsertTransaction(accessToken, transaction);
			 });
		}

		async Task IGatewayProcessingService.UpdateExternalTransactionAsync(string reference, TransactionRequest request, FullTransactionCode transactionCode, ITransactionResponse terminalResponse)
		{
			await ProcessAsync<object>(
				async (gatewayService, credentials, accessToken) =>
				{
					// The terminal response is folded in here, which sets the approval, card, EMV
					// type and terminal reference fields.
					var transaction = CreateExternalTransaction(request, transactionCode, terminalResponse);

					await gatewayService.ExternalTransactions.UpdateTransaction(accessToken, reference, transaction);
					return Task.FromResult<object>(null);
				});
		}

		async Task<string> IGatewayProcessingService.GetTerminalReferenceAsync(string reference)
		{
			// Looks up the terminal reference that the gateway stored for the given external
			// transaction reference.
			return await ProcessAsync(async (gatewayService, credentials, accessToken) =>
				await gatewayService.ExternalTransactions.GetTerminalReference(accessToken, reference));
		}

		async Task IGatewayProcessingService.UpdateExternalTransactionAsCaptureAsync(string reference,
			ExternalTransactionUpdateRequest request)
		{
			await ProcessAsync<object>(
				async (gatewayService, credentials, accessToken) =>
				{
					// Marks the external transaction as captured using the caller's update
					// request.
					await gatewayService.ExternalTransactions.UpdateAsCapture(accessToken, reference, request);
					return Task.FromResult<object>(null);
				});
		}

		async Task IGatewayProcessingService.UpdateExternalTransactionAsVoidAsync(string reference, string terminalReference)
		{
			await ProcessAsync<object>(
				async (gatewayService, credentials, accessToken) =>
				{
					// Marks the external transaction as voided, passing the terminal's own
					// reference along with it.
					await gatewayService.ExternalTransactions.UpdateAsVoid(accessToken, reference, terminalReference);
					return Task.FromResult<object>(null);
				});
		}
	}
}
