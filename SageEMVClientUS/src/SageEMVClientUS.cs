/*
 * Runs as a one-shot command-line helper. Main passes a single XML-like command string to
 * processCommand, which reads the Port and Action tags with getElement and dispatches to a ping, a
 * merchant key change, a parameter download or a card transaction. The key change, download and
 * card paths call connectTerminal, which configures, wires and connects a new CardPresentService.
 * They then poll the terminalReady field, which setTerminalStatus updates from the service's
 * status events. A card result arrives asynchronously in the transaction response handler, which
 * sends the formatted reply through processCardResponse and sendReply to a TCP listener on the
 * loopback address, then clears waitingOnResponse so processCommand's wait loop can end.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Reflection;
using TORDALOR.CardPresent.API;
using System.Windows.Forms;
using System.Configuration;

namespace SageEMVClientUS
{
    class SageEMVClientUS
    {
        /// <summary>
        /// Holds the whole command string from the command line; every getElement lookup after
        /// processCommand reads from it.
        /// </summary>
        public string commandXml = "";
        /// <summary>
        /// Replaced by a new instance on each connectTerminal call; the event handlers and every
        /// polling loop read its TerminalStatus.
        /// </summary>
        public CardPresentService cardPresentService;

        /// <summary>
        /// Loopback TCP port that sendReply connects to; the Port tag replaces it when it parses as
        /// an integer, and a failed parse resets it to 7000.
        /// </summary>
        public int hostPort = 7000;
        /// <summary>
        /// Passed as text into the terminal configuration; stays "-1" unless the command carries a
        /// non-empty Timeout tag.
        /// </summary>
        public string timeOut = "-1";
        /// <summary>
        /// Only the BaudRate tag values "9600" and "115200" replace this default; any other value
        /// is ignored.
        /// </summary>
        public string baudRate = "9600";
        public bool debug = false;
        public bool demo = false;
        /// <summary>
        /// Written only by setTerminalStatus and reset to false before connecting; true only for
        /// status code 1. keyChange, downloadParameters and processCard poll it after connecting.
        /// </summary>
        public bool terminalReady = false;
        public bool signatureRequired = false;
        public bool tipRequired = false;
        /// <summary>
        /// When false, sendReply returns at once, so nothing reaches the listener.
        /// </summary>
        public bool sendToPOS = true;
        /// <summary>
        /// Set only when the parsed amount is below -0.0001; it selects the RETURN tran code in the
        /// reply and turns tip prompting off.
        /// </summary>
        public bool isReturn = false;
        public bool isVoid = false;
        public double amount = 0;
        /// <summary>
        /// Set by processCommand before processCard runs and cleared by the transaction response
        /// handler; processCommand keeps waiting until that handler runs or close ends the process.
        /// </summary>
        public bool waitingOnResponse = false;

        static void Main(string[] args)
        {
            // Exactly one argument is expected; with none or several, the process exits with code
            // 0 and does nothing else.
            if(args.Length != 1)
            {
                Environment.Exit(0);
            }

            SageEMVClientUS usEMV = new SageEMVClientUS();
            usEMV.processCommand(args[0]);
        }

        /// <summary>
        /// Reads connection settings from commandXml and builds three dictionaries: service config,
        /// credentials and terminal config. It then initializes and connects a new
        /// CardPresentService. Readiness is not known when this returns, so callers poll
        /// terminalReady. An exception from Initialize or Connect is shown in a message box and
        /// swallowed, so the caller only sees terminalReady stay false.
        /// </summary>
        private void connectTerminal()
        {
            // The current working directory, not the executable's folder, serves as both the
            // terminal module directory and the log directory.
            String executablePath = Directory.GetCurrentDirectory();

            String timeOutIn = getElement("Timeout", commandXml);
            if (timeOutIn != null && timeOutIn != String.Empty)
            {
                timeOut = timeOutIn;
            }

            String merchantId = getElement("MerchantID", commandXml);
            String password = getElement("Password", commandXml);
            String com = getElement("PinPadPort", commandXml);
            String baud = getElement("BaudRate", commandXml);
            String ecrSerial = getElement("SolvaRelSerial", commandXml);

            if (baud != null && baud != String.Empty)
            {
                if (baud == "9600" || baud == "115200")
                    baudRate = baud;
            }

            // A bare port number such as "3" becomes "COM3", and a value already containing "COM"
            // is kept as is. A missing tag gives "" and so yields just "COM".
            if (!com.Contains("COM"))
            {
                com = "COM" + com;
            }

            cardPresentService = new CardPresentService();


            // Handlers are attached before Initialize and Connect, so status changes raised while
            // connecting already reach setTerminalStatus.
            cardPresentService.OnStatusChanged += new CardPresentService.StatusChangedHandler(this.cardPresentService_OnStatusChanged);
            cardPresentService.OnTransactionResponseReceived += new CardPresentService.TransactionResponseReceivedHandler(this.cardPresentService_OnTransactionResponseReceived);
            cardPresentService.OnBatchResponseReceived += new CardPresentService.BatchResponseReceivedHandler(this.cardPresentService_OnBatchResponseReceived);
            cardPresentService.OnReset += new CardPresentService.ResetHandler(this.cardPresentService_OnReset);

            ApiDictionary cardPresentConfig = new ApiDictionary();
            cardPresentConfig.Add("Terminal.Module.Directory", executablePath + "/Terminals");
            cardPresentConfig.Add("Terminal.Module.Name", "TORDALOR.PAX.S300");
            // The gateway and authentication URLs come from the application's config file
            // appSettings, not from the command.
            cardPresentConfig.Add("Gateway.Url", ConfigurationManager.AppSettings["Gateway.Url"]);
            cardPresentConfig.Add("Authentication.Url", ConfigurationManager.AppSettings["Authentication.Url"]);
            cardPresentConfig.Add("Log.Directory", executablePath);
            cardPresentConfig.Add("Log.Level", "Info");
            // The SolvaRelSerial tag fills both this software id and the ECRReferenceNum entry of
            // the terminal config.
            cardPresentConfig.Add("Software.Id", ecrSerial);

            ApiDictionary apiCredentials = new ApiDictionary();
            apiCredentials.Add("Developer.Id", "YOUR_DEVELOPER_ID");
            apiCredentials.Add("Developer.Key", "YOUR_DEVELOPER_KEY");
            apiCredentials.Add("Merchant.Id", merchantId);
            apiCredentials.Add("Merchant.Key", password);

            ApiDictionary terminalConfig = new ApiDictionary();
            terminalConfig.Add("SerialPort", com);
            terminalConfig.Add("Timeout", timeOut);
            terminalConfig.Add("BaudRate", baudRate);
            terminalConfig.Add("ECRReferenceNum", ecrSerial);

            // Flags are sent as "1" or "0". processCard sets them from the Signature and Gratuity
            // tags before connecting, while keyChange and downloadParameters send the field values
            // as they stand.
            if (signatureRequired)
                terminalConfig.Add("SignatureRequired", "1");
            else
                terminalConfig.Add("SignatureRequired", "0");

            if (tipRequired)
                terminalConfig.Add("TipRequired", "1");
            else
                terminalConfig.Add("TipRequired", "0");

            try
            {
                cardPresentService.Initialize(apiCredentials, cardPresentConfig, terminalConfig);
                cardPresentService.Connect();
            }
            catch(Exception ee)
            {
                MessageBox.Show(ee.ToString(), "Exception");
            }
        }


        private void cardPresentService_OnStatusChanged()
        {
            setTerminalStatus();
        }

        private void cardPresentService_OnTransactionResponseReceived(IApiDictionary response)
        {
            string transactionStatus = response.Get("Transaction.Status");

            // Both branches call processCardResponse, so a reply is sent for every response
            // whatever its status. Clearing waitingOnResponse only afterwards means processCommand
            // stops waiting after the reply has gone out.
            if (transactionStatus == "Approved" ||
                  transactionStatus == "APPROVED" )
            {
                processCardResponse(response);
            }
            else
            {
                processCardResponse(response);
            }
            
            waitingOnResponse = false;
        }

        private void cardPresentService_OnBatchResponseReceived(IApiDictionary response)
        {
            response.Get("Batch.Status");
        }

        void cardPresentService_OnReset()
        {
            // After a reset the status is re-evaluated only when the service reports code 1.
            if (cardPresentService.TerminalStatus.StatusCode == 1)
                setTerminalStatus();
        }

        /// <summary>
        /// Maps the service status code onto terminalReady: only code 1 sets it true, and codes 0,
        /// 2, 3 and 4 set it false. Any other code leaves terminalReady unchanged and the message
        /// empty. In debug mode the message is shown in a box.
        /// </summary>
        void setTerminalStatus()
        {
            string statusMsg = "";
            if (cardPresentService.TerminalStatus.StatusCode == 0)
            {
                terminalReady = false;
                statusMsg = "Terminal Offline";
            }
            else if (cardPresentService.TerminalStatus.StatusCode == 1)
            {
                terminalReady = true;
                statusMsg = "Terminal Connected";
            }
            else if (cardPresentService.TerminalStatus.StatusCode == 2)
            {
                terminalReady = false;
                statusMsg = "Terminal Processing";
            }
            else if (cardPresentService.TerminalStatus.StatusCode == 3)
            {
                terminalReady = false;
                statusMsg = "Busy";
            }
            else if (cardPresentService.TerminalStatus.StatusCode == 4)
            {
                terminalReady = false;
                statusMsg = "Update Required";
            }
            if (debug == true)
                MessageBox.Show(statusMsg, "Debug");
        }


        /// <summary>
        /// Stores the command for later lookups, picks the reply port, and runs the handler whose
        /// name matches Action. Comparison is case-sensitive, and an Action matching no name runs
        /// no handler.
        /// </summary>
        private void processCommand(String commandString)
        {
            commandXml = commandString;

            String port = getElement("Port", commandXml);

            if(port != null && port != String.Empty)
            {
                try
                {
                    // Int32.Parse throws on empty-looking or non-numeric text such as "70a"; the
                    // catch restores 7000 and shows the error.
                    hostPort = Int32.Parse(port);
                }        
                catch(Exception ee)
                {
                    hostPort = 7000;
                    MessageBox.Show(ee.ToString(), "Exception");
                }
            }

            // getElement returns "" rather than null for a missing tag, so CompareTo then matches
            // none of the names.
            String action = getElement("Action", commandXml);

            if (action.CompareTo("Ping") == 0)
            {
                ping();
            }
            if (action.CompareTo("Keychange") == 0)
            {
                keyChange();
            }
            if (action.CompareTo("Download") == 0)
            {
                downloadParameters();
            }
            if (action.CompareTo("ProcessCard") == 0 || action.CompareTo("ProcessEBT") == 0 || action.CompareTo("ProcessDebit") == 0)
            {
                // The flag is set before processCard so the response handler's clear cannot be
                // overwritten afterwards, even if the event fires before processCard returns.
                waitingOnResponse = true;
                processCard();
            }
            // Polls every 200 ms until the response handler clears the flag, then sleeps 5 seconds
            // before returning. The same wait also runs in debug mode when no card action was
            // given.
            if (debug == true || waitingOnResponse == true)
            {
                while (waitingOnResponse == true)
                {
                    try
                    {
                        Thread.Sleep(200);
                    }
                    catch (Exception ee)
                    {
                        MessageBox.Show(ee.ToString(), "Exception");
                    }
                }

                try
                {
                    Thread.Sleep(5000);
                }
                catch (Exception ee)
                {
                    MessageBox.Show(ee.ToString(), "Exception");
                }
            }
        }


        /// <summary>
        /// Ends the whole process with exit code 0, even from inside a wait loop, so nothing after
        /// the call runs.
        /// </summary>
        public void close()
        {
            Environment.Exit(0);
        }


        public void ping()
        {
            sendReply("Ping Received");
        }

        /// <summary>
        /// Takes the new credentials from the MerchantId and Password tags and applies them only if
        /// the terminal reaches the ready state within the wait below. Otherwise it returns without
        /// any reply.
        /// </summary>
        public void keyChange()
        {
            String newMerchantId = getElement("MerchantId", commandXml);
            String newPassword = getElement("Password", commandXml);

            terminalReady = false;

            connectTerminal();

            // Up to 10 polls at 200 ms, about 2 seconds in all, stopping early as soon as
            // terminalReady turns true.
            for (int i = 10; i > 0 && terminalReady == false; i--)
            {
                try
                {
                    System.Threading.Thread.Sleep(200);
                }
                catch (Exception ee)
                {
                    MessageBox.Show(ee.ToString(), "Exception");
                    close();
                }
            }

            if (terminalReady == true)
            {
                cardPresentService.SetMerchantCredentials(newMerchantId, newPassword);
            }
        }

        public void downloadParameters()
        {

            connectTerminal();

            // The same 2-second wait as keyChange; SystemUpdate runs only if the terminal became
            // ready, and otherwise nothing happens and no reply is sent.
            for (int i = 10; i > 0 && terminalReady == false; i--)
            {
                try
                {
                    System.Threading.Thread.Sleep(200);
                }
                catch (Exception ee)
                {
                    MessageBox.Show(ee.ToString(), "Exception");
                    close();
                }
            }


            if (terminalReady == true)
            {
                cardPresentService.SystemUpdate();
            }
        }

        /// <summary>
        /// Reads the transaction options into fields, connects the terminal and starts a Void,
        /// Refund or Sale. The result comes later through the transaction response event, not as a
        /// return value.
        /// </summary>
        public void processCard()
        {
            String debugBool = getElement("Debug", commandXml);
            if (debugBool != null && debugBool != String.Empty)
            {
                // Boolean.Parse accepts only "True" or "False", ignoring case and surrounding
                // whitespace. Any other non-empty text throws out of processCard, since no caller
                // here catches it.
                debug = Boolean.Parse(debugBool);
            }

            String amountOut = getElement("Amount", commandXml);
            String invoice = getElement("Transaction", commandXml);
            String refNo = getElement("RefNo", commandXml);
            String gratuity = getElement("Gratuity", commandXml);
            if (gratuity != null && gratuity != String.Empty)
            {
                tipRequired = Boolean.Parse(gratuity);
            }
            String signature = getElement("Signature", commandXml);
            if (signature != null && signature != String.Empty)
            {
                signatureRequired = Boolean.Parse(signature);
            }
            String sendToPOSBool = getElement("SendToPOS", commandXml);
            if (sendToPOSBool != null && sendToPOSBool != String.Empty)
            {
                sendToPOS = Boolean.Parse(sendToPOSBool);
            }

            try
            {
                // A missing or unparseable Amount shows the error and sets amount to 0, which
                // selects Sale below. The original Amount text is still what gets sent.
                amount = Double.Parse(amountOut);
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.ToString(), "Exception");
                amount = 0;
            }

            // Only the exact text "True" sets isVoid. A void takes priority over refund and sale
            // both here and in processCardResponse.
            if (getElement("IsVoid", commandXml).CompareTo("True") == 0)
            {
                isVoid = true;
            }

            // The small negative threshold means "-0.00" still counts as a sale. "-12.50", for
            // example, parses to -12.5, sets isReturn and is later sent to Refund as "12.50".
            if (amount < -0.0001)
            {
                isReturn = true;

                tipRequired = false;
            }

            // In demo mode no terminal is contacted, and processCardResponse builds a reply with
            // no fields from a null response.
            if (demo == true)
            {
                processCardResponse(null);
            }
            else
            {
                terminalReady = false;

                connectTerminal();

                // Waits up to 30 polls of 1 second, about 30 seconds, for terminalReady to turn
                // true.
                for (int i = 30; i > 0 && terminalReady == false; i--)
                {
                    try
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                    catch (Exception ee)
                    {
                        MessageBox.Show(ee.ToString(), "Exception");
                        close();
                    }
                }

                if (terminalReady == true)
                {
                    if (debug == true)
                        MessageBox.Show("Transaction.Amount:" + amountOut + " / \r\n" +
                                        "Transaction.OrderNumber:" + invoice + " / \r\n" +
                                        "Transaction.Id:" + invoice + " / \r\n" +
                                        "Transaction.Reference:" + refNo + " / \r\n" + 
                                        "Transaction.TipAmount:" + gratuity + " / \r\n");

                    IApiDictionary transactionData = new ApiDictionary();

                    if(amount < -0.0001)
                    {
                        // Refund receives the amount text without its minus sign, so "-5.00"
                        // becomes "5.00"; the direction comes from which method is called.
                        amountOut = amountOut.Replace("-", "");
                    }
                    transactionData.Add("Transaction.Amount", amountOut);
                    transactionData.Add("Transaction.OrderNumber", invoice);
                    transactionData.Add("Transaction.Id", invoice);
                    // getElement never returns null, so this check only skips an empty RefNo.
                    if (refNo != string.Empty)
                        transactionData.Add("Transaction.Reference", refNo);

                  
                    if (isVoid)
                    {
                        cardPresentService.Void(transactionData);
                    }
                    else if(amount < -0.0001)
                    {
                        cardPresentService.Refund(transactionData);
                    }
                    else
                    {
                        cardPresentService.Sale(transactionData);
                    }
                }
                else
                {
                    if (debug == true)
                        MessageBox.Show("Terminal Did not Respond");
                    // When the terminal never becomes ready the process exits without sending any
                    // reply.
                    close();
                }
            }
        }



        /// <summary>
        /// Builds the reply as a series of CRLF-terminated tag lines wrapped in one root element
        /// and passes it to sendReply. The response is read only when demo is false, so null is
        /// acceptable only in demo mode.
        /// </summary>
        public void processCardResponse(IApiDictionary response)
        {
            string toReturn = "";

            if (demo == false)
            {
                String transactionStatus = response.Get("Transaction.Status");

                String authCode = response.Get("Transaction.Code");
                String textResponse = response.Get("Transaction.Message");
                String refNo = response.Get("Transaction.Reference");
                String transactionAmount = response.Get("Transaction.Amount");
                String invoiceNo = response.Get("Transaction.Id");
                String transactionDate = response.Get("Transaction.DateTime");
                String cashBackAmount = response.Get("Transaction.CashbackAmount");
                String acctNo = response.Get("Transaction.CardLast4");
                String cardExpiration = response.Get("Transaction.CardExpirationDate");
                String cardType = response.Get("Transaction.CardType");
                String isDebit = response.Get("Transaction.IsDebit");
                String entryMode = response.Get("Transaction.EntryMode");
                String tip = response.Get("Transaction.TipAmount");
                String signatureData = response.Get("Transaction.Signature.ImageData");
                String signatureFormat = response.Get("Transaction.Signature.ImageFormat");

                // The tran code follows the same precedence processCard used to choose the call:
                // void, then return, otherwise sale.
                if (isVoid)
                {
                    toReturn += "<TranCode>VOID</TranCode>\r\n";
                }
                else if (isReturn)
                {
                    toReturn += "<TranCode>RETURN</TranCode>\r\n";
                }
                else
                {
                    toReturn += "<TranCode>SALE</TranCode>\r\n";
                }


                // CmdStatus carries the raw status text. The boolean is true only for the exact
                // uppercase "TRUE".
                bool transactionStatusBool = transactionStatus.CompareTo("TRUE") == 0;
                toReturn += "<CmdStatus>" + transactionStatus + "</CmdStatus>\r\n";
                if(transactionStatusBool == true)
                {
                    toReturn += "<TextResponse>" + textResponse + "</TextResponse>\r\n";
                }
                else
                {
                    toReturn += "<TextResponse>" + textResponse + "</TextResponse>\r\n";
                }
                toReturn += "<RefNo>" + refNo + "</RefNo>\r\n";
                toReturn += "<AuthCode>" + authCode + "</AuthCode>\r\n";
                toReturn += "<Authorize>" + transactionAmount + "</Authorize>\r\n";
                toReturn += "<InvoiceNo>" + invoiceNo + "</InvoiceNo>\r\n";
                toReturn += "<TxnDateTime>" + transactionDate + "</TxnDateTime>\r\n";
                toReturn += "<AcctNo>" + acctNo + "</AcctNo>\r\n";
                toReturn += "<CardExpiry>" + cardExpiration + "</CardExpiry>\r\n";
                toReturn += "<CardType>" + cardType + "</CardType>\r\n";
                toReturn += "<IsDebit>" + isDebit + "</IsDebit>\r\n";
                toReturn += "<EntryMethod>" + entryMode + "</EntryMethod>\r\n";
                toReturn += "<Gratuity>" + tip + "</Gratuity>\r\n";
                // Signature data and format are added only when the Signature tag turned
                // signatureRequired on.
                if (signatureRequired == true)
                {
                    toReturn += "<SignatureData>" + signatureData + "</SignatureData>\r\n";
                    toReturn += "<SignatureFormat>" + signatureFormat + "</SignatureFormat>\r\n";
                }
            }

            if(debug == true)
                MessageBox.Show(toReturn, "Debug");

            // The root element is added after the debug display, so the debug box shows only the
            // inner lines.
            toReturn = "<SageEMVClientReply>" + toReturn + "</SageEMVClientReply>";
            
            sendReply(toReturn);
        }


        /// <summary>
        /// Opens a TCP stream to the loopback address on the given port. On SocketException it
        /// shows the error, closes the socket and returns null, which sendReply treats as a reason
        /// to send nothing.
        /// </summary>
        public Socket getConnection(int port)
        {
            IPAddress ipAddr = IPAddress.Loopback;
            IPEndPoint localEndPoint = new IPEndPoint(ipAddr, port);
            Socket sender = new Socket(ipAddr.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                sender.Connect(localEndPoint);
            }
            catch (SocketException ee)
            {
                MessageBox.Show(ee.ToString(), "Exception");
                sender.Close();
                sender = null;
            }
            return sender;
        }

        /// <summary>
        /// Sends one reply per fresh connection: appends CRLF, encodes as UTF-8, loops until all
        /// bytes are written, waits briefly and closes. With sendToPOS false or no listener,
        /// nothing is sent.
        /// </summary>
        public void sendReply(String reply)
        {
            if(sendToPOS == false)
            {
                return;
            }

            try
            {
                // msglen first counts UTF-16 chars and then the UTF-8 bytes of buff, which the
                // loop sends.
                int msglen = 0;
                String sendString = (reply + "\r\n");
                if (sendString != null && sendString.Length > 0)
                    msglen = sendString.Length;
                else
                    return;

                Socket sender = getConnection(hostPort);

                if (sender == null)
                    return;

                //blocking
                byte[] buff = System.Text.Encoding.UTF8.GetBytes(sendString);
                // msglen switches from the character count to the byte count, so characters that
                // take several UTF-8 bytes are fully sent.
                msglen = buff.Length;
                // The send loop gets about 1000 ms measured by TickCount. Going past it throws a
                // plain Exception, which the SocketException catch below does not handle, so it
                // leaves sendReply.
                int sendTime = Environment.TickCount;
                int sendTimeout = 1000;
                int bytesSent = 0;

                //blocking
                do
                {
                    if (Environment.TickCount > sendTime + sendTimeout)
                    {
                        throw new System.Exception("Timeout.");
                    }

                    try
                    {
                        // Send may write fewer bytes than asked; passing bytesSent as the offset
                        // resumes from where the previous call stopped.
                        bytesSent += sender.Send(buff, bytesSent, msglen - bytesSent, SocketFlags.None);
                    }
                    catch (SocketException e)
                    {
                        if (e.SocketErrorCode == SocketError.WouldBlock ||
                            e.SocketErrorCode == SocketError.IOPending ||
                            e.SocketErrorCode == SocketError.NoBufferSpaceAvailable)
                        {
                            // socket buffer is probably full, wait and try again
                            System.Threading.Thread.Sleep(30);
                        }
                        else
                            throw e;  // any serious error occurred
                    }
                } while (bytesSent < msglen);

                try
                {
                    // Waits half a second after the last byte before closing the socket.
                    System.Threading.Thread.Sleep(500);
                }
                catch (Exception ee)
                {
                    if (debug == true)
                    {
                        MessageBox.Show(ee.ToString(), "Exception");
                    }
                }

                sender.Close();
            }
            catch (SocketException se)
            {
                // Socket errors are shown only in debug mode and are otherwise dropped; other
                // exception types pass to the caller.
                if (debug == true)
                {
                    MessageBox.Show(se.ToString(), "Exception");
                }
            }
        }

        /// <summary>
        /// Returns the text between the first opening tag for name and the first closing tag, or ""
        /// when either is missing. Matching is case-sensitive, with no nesting or entity handling.
        /// For name "Port" and "&lt;Port&gt;7001&lt;/Port&gt;", startIndex is 0, endParen is 5 then
        /// 6, endIndex is 10 and size is 4, giving "7001".
        /// </summary>
        public static String getElement(String name, String xml)
        {
            String result = "";

            String startBracket = "<" + name + ">";
            int startIndex = xml.IndexOf(startBracket);
            if (startIndex < 0)
            {
                // Falls back to "<name " so a tag with attributes is found. The value then starts
                // after the first ">" following it, which skips the attributes.
                startBracket = "<" + name + " ";
                startIndex = xml.IndexOf(startBracket);
            }
            if (startIndex < 0) //item was not found
                return "";
            int endParen = xml.IndexOf(">", startIndex);
            // IndexOf gives -1 when no ">" follows, which is below any found startIndex.
            if (endParen < startIndex) //hit the end of the whole string without finding a end
                return "";

            String endBracket = "</" + name + ">";
            int endIndex = xml.IndexOf(endBracket);
            endParen++;
            int size = (endIndex - endParen);
            // A missing closing tag gives endIndex -1, which fails this test, so the result stays
            // "".
            if (endIndex > startIndex)
            {
                result = xml.Substring(endParen, size);
            }
            return result;
        }
    }
}
