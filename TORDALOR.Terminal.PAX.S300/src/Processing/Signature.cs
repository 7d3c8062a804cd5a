/*
 * Retrieves the signature a customer signed on the terminal. The caller first checks
 * GetSignatureFlag against the payment reply. GetSignature then sends a GETSIGNATURE manage
 * request that has the terminal save a signature file into the assembly's directory. It converts
 * that file with ConvertSigToPic, reads the converted file, deletes both files and returns the
 * bytes as Base64. Every failure is logged, and the method then returns an empty string.
 */
using POSLink;
using System;
using TORDALOR.CardPresent.Terminals.Logging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.XPath;
using TORDALOR.Terminal.PAX.S300.Extensions;
using TORDALOR.Terminal.PAX.S300.Models;

namespace TORDALOR.Terminal.PAX.S300.Processing
{
    public class Signature
    {
        
        /// <summary>
        /// Cached save directory, filled on the first read of SignatureFilePath and reused by every
        /// later call on this instance.
        /// </summary>
        private string signatureFilePath;
        private string SignatureFilePath
        {
            get
            {
                if (string.IsNullOrEmpty(signatureFilePath))
                {
                    signatureFilePath = GetSignaturePath();
                }
                return signatureFilePath;
            }
        }
        
        /// <summary>
        /// Returns the converted image as Base64. It returns an empty string when the manage
        /// response is null, when its result code is not PaxOK, or when any step throws.
        /// </summary>
        public string GetSignature(ILogService Logger, TerminalSettings settings) 
        {
            byte[] SignatureByte = new byte[] { };
            ManageRequest manageRequest = new ManageRequest();
            string Signature = string.Empty;
            ManageResponse Response = ProcessRequest(Logger,settings);
            try
            {
                if (Response != null)
                {
                    if (Response.ResultCode.Equals(Constants.PaxOK, StringComparison.Ordinal))
                    {
                        string fileName = Response.SigFileName;
                        // The terminal saves the file under SigFileName with no extension. The
                        // converted file adds Constants.SignatureFileType as an extension, so
                        // "sig" becomes "<dir>sig" and "<dir>sig.<type>".
                        string pngFile = $"{SignatureFilePath}{fileName}";
                        string jpgFile = $"{SignatureFilePath}{fileName}.{Constants.SignatureFileType}";
                        try
                        {
                            manageRequest.ConvertSigToPic(pngFile, Constants.SignatureFileType, jpgFile);
                        }
                        catch
                        {
                            // If the conversion fails, only the source file exists, so only it is
                            // deleted. The rethrow reaches the outer catch, which logs and returns
                            // an empty string.
                            File.Delete(pngFile);
                            throw;
                        }
                        try
                        {
                            SignatureByte = File.ReadAllBytes(jpgFile);
                        }
                        catch 
                        {
                            File.Delete(pngFile);
                            File.Delete(jpgFile);
                            throw;
                        }
                        // Both files are removed after a successful read, so no signature file
                        // stays in the assembly directory.
                        File.Delete(pngFile);
                        File.Delete(jpgFile);
                        return Convert.ToBase64String(SignatureByte);
                    }
                    else
                    {
                         Logger.LogError("Message : {0}, Code : {1}. ", Response.ResultTxt, Response.ResultCode);
                    }
                }
            }
            catch(Exception ex)
            {
                Logger.LogError("Exception during signature response procesing." + ex.ToString());
            }            
            return string.Empty;
        }
        
        /// <summary>
        /// Opens its own serial connection and asks the terminal to save the signature into
        /// SignatureFilePath. It returns null when the result is null, when its code is not OK, or
        /// when the exchange throws.
        /// </summary>
        private ManageResponse ProcessRequest(ILogService Logger,TerminalSettings settings)
        {
            using (PosLink Terminal = new PosLink())
            {
                try
                {
                    CommSetting CommSetting = new CommSetting();
                    CommSetting.BaudRate = settings.BaudRate;
                    CommSetting.CommType = Constants.CommType;
                    CommSetting.SerialPort = settings.SerialPort;
                    CommSetting.TimeOut = settings.Timeout;
                    Terminal.CommSetting = CommSetting;

                    ManageRequest Request = new ManageRequest();
                    Request.TransType = Request.ParseTransType("GETSIGNATURE");
                    Request.SigSavePath = SignatureFilePath;
                    Terminal.ManageRequest = Request;

                    ProcessTransResult ProcessTransResult = Terminal.ProcessTrans();

                    if (ProcessTransResult == null)
                    {
                        Logger.LogError("Error processing Request for signature file. Null process transaction object returned by terminal.");
                        return null;
                    }
                    if (ProcessTransResult.Code != ProcessTransResultCode.OK)
                    {
                        Logger.LogError(string.Format("Error processing Request for signature file. Return Code : {0} , Message : {1}.", ProcessTransResult.Code.ToString(), ProcessTransResult.Msg));
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError("Exception during signature Request procesing. " + ex.ToString());
                    return null;
                }
                // A null ManageResponse is logged but still returned, and GetSignature treats it
                // as no signature.
                if (Terminal.ManageResponse == null)
                {
                    Logger.LogError("Error processing Request for signature file. Null mangage response object received from terminal ");
                }

                return Terminal.ManageResponse;
            }
        }
        
        /// <summary>
        /// Includes the trailing separator so a file name can be appended directly, for example
        /// "/app/lib.dll" gives "/app/".
        /// </summary>
        public static string GetSignaturePath()
        {
            var location = typeof(Signature).Assembly.Location;
            var Directory = Path.GetDirectoryName(location);
            var separatorChar = Path.DirectorySeparatorChar;
            return Directory + separatorChar;
        }

        public bool GetSignatureFlag(PaymentResponse PaymentResponse)
        {
            // ExtData is a run of sibling elements without a single root, so it is wrapped in one
            // before parsing. Text that is not well-formed XML throws here.
            XElement root = XElement.Parse($"<root>{PaymentResponse.ExtData}</root>");
            string value = root.XPathSelectElement("//SignStatusNum") != null ? root.XPathSelectElement("//SignStatusNum").Value : string.Empty;
            // Only the exact text "1" counts as signed. A missing element, an empty value or any
            // other value gives false.
            if (!string.IsNullOrEmpty(value) && value.Equals("1", StringComparison.Ordinal))
                return true;
            return false;
        }
    }
}
