using System;
using System.Collections.Generic;
using System.Text;
using TORDALOR.CardPresent.Logging;
using Terminals = TORDALOR.CardPresent.Terminals;
using Transactions = TORDALOR.CardPresent.Transactions;
using TORDALOR.CardPresent.Services;
using TORDALOR.Gateway.Models.Bankcard;
using System.Threading.Tasks;
using Gateway = TORDALOR.Gateway;
using Models = TORDALOR.Gateway.Models;
using System.Diagnostics.CodeAnalysis;


namespace TORDALOR.CardPresent
{
    public static class Extensions
    {
        /// <summary>
        /// Appends the value of the key within a dictionary with name and value for each entry
        /// </summary>
        /// <param name="dictionary"></param>
        /// <returns>The string holding the key/value pairs</returns>
        static public string AsDataString(this Dictionary<string, string> dictionary)
        {
            if (dictionary == null)
            {
                return null;
            }

            var sb = new StringBuilder();

            foreach (var key in dictionary.Keys)
            {
                sb.Append($"{key}:{dictionary[key]}");

                sb.Append("|");
            }

            return sb.ToString();
        }

        static public BankcardProcessingRequest CreateGatewayRequest(this Terminals.ITransactionData transactionData,
            Transactions.TransactionRequest request, Terminals.TransactionCode transactionCode, string softwareId)
        {
            var model = new BankcardProcessingRequest
            {
                TransactionCode = transactionCode.ToGatewayTransactionCode(),
                TransactionId = request.TransactionId,
                Retail = new RetailProcessingData
                {
                    AuthorizationCode = request.AuthorizationCode,
                    DeviceId = softwareId,
                    CardPresent = true,
                    OrderNumber = request.OrderNumber,
                    Amounts = new RetailTransactionAmount
                    {
                        Total = transactionData.Amount,
                        Tax = request.TaxAmount,
                        Tip = transactionData.TipAmount ?? request.TipAmount,
                        Shipping = request.ShippingAmount
                    },
                    TrackData = new TrackData
                    {
                        Value = transactionData.TrackData,
                        Format = TrackDataFormat.MagtekEncrypted,
                        IsContactless = transactionData.IsContactlessMagStripe
                    }
                }
            };

            if (transactionData.TagData != null
                && transactionData.TagData.Count > 0)
            {
                model.Retail.Emv = new EmvData
                {
                    KernelVersion = transactionData.KernelVersion,
                    SerialNumber = transactionData.SerialNumber,
                    Tags = transactionData.TagData.AsDataString(),
                    PIN = transactionData.EncryptedEmvPIN,
                    Fallback = transactionData.Fallback != null ? transactionData.Fallback.Value.ToGatewayFallback() : (FallbackReason?)null
                };
            }
            else if(transactionData.Fallback != null)
            {
                model.Retail.Emv = new EmvData
                {
                    Fallback = transactionData.Fallback.Value.ToGatewayFallback()
                };
            }

            if (!String.IsNullOrEmpty(request.CustomerNumber))
            {
                model.Retail.Level2 = new Level2Transaction
                {
                    CustomerNumber = request.CustomerNumber
                };
            }

            if (transactionData.IsDebit())
            {
                model.Retail.Debit = new DebitTransaction
                {
                    PIN = transactionData.DebitPIN,
                    Cashback = transactionData.CashbackAmount
                };
            }

            if (transactionData.EntryMode == Terminals.EntryMode.Manual)
            {
                var cardVal = model.Retail.TrackData.Value;
                var val = cardVal.Split(new string[] { "=" }, System.StringSplitOptions.RemoveEmptyEntries);
                var month = "";
                var year = "";
                var cvv = "";
                if (val.Length > 1)
                {
                    month = val[1].Substring(2, 2);
                    year = val[1].Substring(0, 2);
                    cvv = val[1].Substring(10, 3);
                }
                else if (val.Length == 1)
                {
                    /* when exception occurs in swiper for manual entry, do not parse the string 
                    which nullstringexception */
                    month = "99";
                    year = "99";
                    cvv = "999";
                    if (val[0].Contains(":"))
                    {
                        val[0] = val[0].Replace(":", "");
                    }
                }
                model.Retail.CardData = new BankcardData
                {
                    CVV = cvv,
                    Expiration = month + year,
                    Number = val[0]
                };
                model.Retail.TrackData = null;
            }

            if (request.VaultOperation != null)
            {
                if (request.VaultOperation.Equals(Enums.VaultOperations.CREATE.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    model.Vault = new VaultRequest
                    {
                        Operation = Models.VaultOperation.Create
                    };
                }
                if (request.VaultOperation.Equals(Enums.VaultOperations.UPDATE.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    model.Vault = new VaultRequest
                    {
                        Operation = Models.VaultOperation.Update,
                        Token = request.VaultToken
                    };
                }
                if (request.VaultOperation.Equals(Enums.VaultOperations.RETRIEVE.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    model.Vault = new VaultRequest
                    {
                        Operation = Models.VaultOperation.Read,
                        Token = request.VaultToken
                    };
                }
            }
            return model;
        }

        static public BankcardProcessingRequest CreateGatewaySwipeTerminalRequest(this Terminals.ITransactionData transactionData,
          Transactions.TransactionRequest request, Terminals.TransactionCode transactionCode, string softwareId, string terminalType)
        {
            var model = new BankcardProcessingRequest
            {
                TransactionCode = transactionCode.ToGatewayTransactionCode(),
                TransactionId = request.TransactionId,
                Retail = new RetailProcessingData
                {
                    DeviceType = terminalType,
                    AuthorizationCode = request.AuthorizationCode,
                    DeviceId = softwareId,
                    CardPresent = true,
                    OrderNumber = request.OrderNumber,
                    Amounts = new RetailTransactionAmount
                    {
                        Total = transactionData.Amount,
                        Tax = request.TaxAmount,
                        Tip = transactionData.TipAmount ?? request.TipAmount,
                        Shipping = request.ShippingAmount
                    },
                    RawData = request.EncryptedSwipeData,
                    EntryMode = ConvertEntryMode(transactionData.EntryMode),
                    TrackData = null,
                    Billing = new Models.AddressInfo
                    {
                        Name = request.BillingName,
                        Address = request.BillingStreet,
                        City = request.BillingCity,
                        State = request.BillingState,
                        PostalCode = request.BillingZipcode,
                        Country = request.BillingCountry
                    }
                }
            };
            if (!String.IsNullOrEmpty(request.CustomerNumber))
            {
                model.Retail.Level2 = new Level2Transaction
                {
                    CustomerNumber = request.CustomerNumber
                };
            }
            if (request.VaultOperation != null)
            {
                if (request.VaultOperation.Equals(Enums.VaultOperations.CREATE.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    model.Vault = new VaultRequest
                    {
                        Operation = Models.VaultOperation.Create
                    };
                }
                if (request.VaultOperation.Equals(Enums.VaultOperations.UPDATE.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    model.Vault = new VaultRequest
                    {
                        Operation = Models.VaultOperation.Update,
                        Token = request.VaultToken
                    };
                }
                if (request.VaultOperation.Equals(Enums.VaultOperations.RETRIEVE.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    model.Vault = new VaultRequest
                    {
                        Operation = Models.VaultOperation.Read,
                        Token = request.VaultToken
                    };
                }
            }

            return model;
        }

        /// <summary>
        /// Converts Entry Mode From TORDALOR SDK to TORDALOR gateway
        /// </summary>
        /// <param name="entryMode"></param>
        /// <returns></returns>

        static private Models.Bankcard.EntryMode ConvertEntryMode(Terminals.EntryMode? entryMode)
        {
            Models.Bankcard.EntryMode? mode = null;

            switch (entryMode)
            {
                case Terminals.EntryMode.Manual:
                    mode = Models.Bankcard.EntryMode.ManualEntry;
                    break;
                case Terminals.EntryMode.Chip:
                    mode = Models.Bankcard.EntryMode.Insert;
                    break;
                case Terminals.EntryMode.FallbackSwipe:
                    mode = Models.Bankcard.EntryMode.Insert;
                    break;
                case Terminals.EntryMode.Swipe:
                    mode = Models.Bankcard.EntryMode.Swipe;
                    break;
            }
            if (mode == null)
            {
                var str = "";
                if (entryMode == null)
                    str = "entry mode is null";
                else if (entryMode != null)
                    str = entryMode.ToString();
                else
                    str = "entry mode had no value";

                throw new Exception("Invalid Entry Mode : " + str);
            }

            return (Models.Bankcard.EntryMode)mode;
        }

        static public BankcardProcessingRequest CreateGatewayRequest(this Transactions.TransactionRequest request, Gateway.TransactionCode transactionCode, string softwareId)
        {
            var model = new BankcardProcessingRequest
            {
                TransactionCode = transactionCode,
                TransactionId = request.TransactionId,
                Retail = new RetailProcessingData
                {
                    AuthorizationCode = request.AuthorizationCode,
                    DeviceId = softwareId,
                    CardPresent = true,
                    OrderNumber = request.OrderNumber,
                    Amounts = new RetailTransactionAmount
                    {
                        Total = request.Amount,
                        Tax = request.TaxAmount,
                        Tip = request.TipAmount,
                        Shipping = request.ShippingAmount
                    },
                    CardData = new BankcardData
                    {
                        Number = request.CardNumber,
                        Expiration = request.ExpirationDate
                    }
                }
            };

            if (!String.IsNullOrEmpty(request.CustomerNumber))
            {
                model.Retail.Level2 = new Level2Transaction
                {
                    CustomerNumber = request.CustomerNumber
                };
            }

            return model;
        }

        static async public Task<Transactions.TransactionResponse> GetCaptureResponseAsync(this IGatewayProcessingService gatewayService, Transactions.TransactionRequest request)
        {
            await gatewayService.ProcessCaptureAsync(request);

            return new Transactions.TransactionResponse
            {
                Status = Terminals.TransactionStatus.Approved,
                Message = "The transaction was successful",
                Reference = request.Reference,
                Timestamp = DateTime.Now.ToString(),
                Amount = request.Amount,
                ShippingAmount = request.ShippingAmount,
                TaxAmount = request.TaxAmount,
                TipAmount = request.TipAmount,
            };
        }

        static async public Task<Transactions.TransactionResponse> GetVoidResponseAsync(
            this IGatewayProcessingService gatewayService, string reference,
            Terminals.EmvRejectionCode? rejectionCode = null, Dictionary<string, string> tags = null)
        {
            await gatewayService.VoidTransactionAsync(reference, rejectionCode, tags);

            return new Transactions.TransactionResponse
            {
                Status = Terminals.TransactionStatus.Approved,
                Message = "The transaction was successful",
                Reference = reference,
                Timestamp = DateTime.Now.ToString()
            };
        }

        static public void Validate(this Terminals.ICaptureRequest request)
        {
            if (request.Amount == decimal.Zero)
                throw new ArgumentException("Amount is required");
            if (String.IsNullOrEmpty(request.Reference))
                throw new ArgumentException("Reference is required");
        }

        static public Terminals.TransactionStatus ToCardPresentStatus(this Models.TransactionStatus status)
        {
            switch (status)
            {
                case Models.TransactionStatus.Error:
                    return Terminals.TransactionStatus.Failed;
                case Models.TransactionStatus.Declined:
                    return Terminals.TransactionStatus.Declined;
                default:
                    return Terminals.TransactionStatus.Approved;
            }
        }

        static public Models.Bankcard.FallbackReason ToGatewayFallback(this Terminals.FallbackReason fallbackReason)
        {
            return (Models.Bankcard.FallbackReason)fallbackReason;
        }

        static public Models.EmvRejectionCode ToGatewayRejectionCode(this Terminals.EmvRejectionCode rejectionCode)
        {
            return (Models.EmvRejectionCode)rejectionCode;
        }

        static public Gateway.TransactionCode ToGatewayTransactionCode(this Terminals.TransactionCode transactionCode)
        {
            switch(transactionCode)
            {
                case Terminals.TransactionCode.Sale:
                    return Gateway.TransactionCode.Sale;
                case Terminals.TransactionCode.Authorization:
                    return Gateway.TransactionCode.Authorization;
                case Terminals.TransactionCode.Refund:
                    return Gateway.TransactionCode.Credit;
                default:
                    throw new Exception(String.Format("Unable to convert Transaction Type {0} to Transaction Code", transactionCode));
            }
        }

        static public Gateway.TransactionCode ToGatewayTransactionCode(this Terminals.FullTransactionCode transactionCode)
        {
            switch (transactionCode)
            {
                case Terminals.FullTransactionCode.Sale:
                    return Gateway.TransactionCode.Sale;
                case Terminals.FullTransactionCode.Force:
                    return Gateway.TransactionCode.Force;
                case Terminals.FullTransactionCode.Refund:
                    return Gateway.TransactionCode.Credit;
                case Terminals.FullTransactionCode.Authorization:
                    return Gateway.TransactionCode.Authorization;
                case Terminals.FullTransactionCode.Void:
                    return Gateway.TransactionCode.Void;
                case Terminals.FullTransactionCode.Capture:
                    return Gateway.TransactionCode.Capture;
                default:
                    throw new Exception(String.Format("Unable to convert Transaction Type {0} to Transaction Code", transactionCode));
            }
        }

        static public bool IsDebit(this Terminals.ITransactionData transactionData)
        {
            return !String.IsNullOrEmpty(transactionData.DebitPIN);
        }

        static public string LogException(this ILogger logger, OAuth.Client.OAuthException ex)
        {
            var message = $"Status Code {(int)ex.StatusCode}; Error: {ex.ToString()}";
            logger.LogError(message.EncodeJsonResponse());
            return message;
        }

        static public string LogException(this ILogger logger, Gateway.Client.GatewayException ex)
        {
            var message = $"Status Code {(int)ex.StatusCode}; Error: {ex.ToString()}; SID: {ex.SessionId}";
            logger.LogError(message.EncodeJsonResponse());
            return message;
        }
        static public string EncodeJsonResponse(this string value)
        {
            return value.Replace("{", "{{").Replace("}", "}}");
        }

        /* 
      * This method just takes input string and masks it's middle part keeping first -X and last-Y symbols unmasked.
      */
        public static String ToMask(this String sStringToMask, String sHowToMask)
        {
            String sReturn = "";

            if (!String.IsNullOrEmpty(sStringToMask))
            {
                String[] sArr = sHowToMask.Split(':');

                bool bFormatOne = sArr.Length == 2 && IsNumeric(sArr[0]) && IsNumeric(sArr[1]);

                if (!bFormatOne)
                {
                    throw new FormatException("Invalid mask format. The mask is expected in the X:Y format, where X is the number of unmasked chars on the left side and Y - on the right side.");
                    
                }
                int nActualFirstSymbolsToShow = int.Parse(sArr[0]);
                int nActualLastSymbolsToShow = int.Parse(sArr[1]);

                if (nActualFirstSymbolsToShow + nActualLastSymbolsToShow > sStringToMask.Length)
                {
                    nActualFirstSymbolsToShow = 0;
                    nActualLastSymbolsToShow = 0;
                }

                StringBuilder sNewStr = new StringBuilder(sStringToMask);
                for (int i = nActualFirstSymbolsToShow; i < sStringToMask.Length - nActualLastSymbolsToShow; i++)
                {
                    sNewStr[i] = '*';
                }

                sReturn = sNewStr.ToString();

            }

            return sReturn;
        }
        public static bool IsNumeric(this string sText)
        {
            bool bIsNumeric = false;
            decimal decTest;

            if (decimal.TryParse(sText, out decTest))
            {
                bIsNumeric = true;
            }

            return bIsNumeric;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {

        private static System.Resources.ResourceManager resourceMan;

        private static System.Globalization.CultureInfo resourceCulture;

        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("TORDALOR.CardPresent.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string MefDebugger__dbgMefCatalog_MEF__Found_catalog
        {
            get
            {
                return ResourceManager.GetString("MefDebugger__dbgMefCatalog_MEF__Found_catalog", resourceCulture);
            }
        }

        internal static string MefDebugger__dbgMefKey
        {
            get
            {
                return ResourceManager.GetString("MefDebugger__dbgMefKey", resourceCulture);
            }
        }

        internal static string MefDebugger__dbgMefPart_MEF__Found_part
        {
            get
            {
                return ResourceManager.GetString("MefDebugger__dbgMefPart_MEF__Found_part", resourceCulture);
            }
        }

        internal static string MefDebugger__dbgMefWithExport_With_export
        {
            get
            {
                return ResourceManager.GetString("MefDebugger__dbgMefWithExport_With_export", resourceCulture);
            }
        }

        internal static string MefDebugger__dbgMefWithImport_With_import
        {
            get
            {
                return ResourceManager.GetString("MefDebugger__dbgMefWithImport_With_import", resourceCulture);
            }
        }

        internal static string MefDebugger__dbgMefWithKey
        {
            get
            {
                return ResourceManager.GetString("MefDebugger__dbgMefWithKey", resourceCulture);
            }
        }

        internal static string MefDebugger__msgAddExport_Added_Export
        {
            get
            {
                return ResourceManager.GetString("MefDebugger__msgAddExport_Added_Export", resourceCulture);
            }
        }

        internal static string MefDebugger__msgChangeContract_Changed_contracts
        {
            get
            {
                return ResourceManager.GetString("MefDebugger__msgChangeContract_Changed_contracts", resourceCulture);
            }
        }

        internal static string MefDebugger__msgChangedExport_Removed_Export
        {
            get
            {
                return ResourceManager.GetString("MefDebugger__msgChangedExport_Removed_Export", resourceCulture);
            }
        }

        internal static string MefDebugger_Close_MEF_Debugger_shutting_down
        {
            get
            {
                return ResourceManager.GetString("MefDebugger_Close_MEF_Debugger_shutting_down", resourceCulture);
            }
        }
    }
}
