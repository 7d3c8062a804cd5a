/*
 * Turns a SOAP vault reply into a status and optional data. Any non-empty soap:string element
 * means Success and carries its text as Data. Otherwise a soap:boolean element decides between
 * Success and Failure. Every other outcome, including exceptions, returns Failure with no Data.
 */
using System;
using System.Xml;
using Newtonsoft.Json;

namespace TORDALOR.Gateway.Models
{
    public class VaultResponse
    {
        public VaultTransactionStatus Status { get; set; }

        /// <summary>
        /// Computed from Status, for example "Success", so it is never stored separately.
        /// </summary>
        public string Message => Status.ToString();

        /// <summary>
        /// NullValueHandling.Ignore leaves Data out of the JSON when it is null.
        /// </summary>
        [JsonProperty(Order = 20, NullValueHandling = NullValueHandling.Ignore)]
        public String Data { get; set; }

        public static VaultResponse FromXml(String s)
        {
            try
            {
                var soapResponse = new XmlDocument();
                // A null XmlResolver stops the parser from fetching external resources named in
                // the document.
                soapResponse.XmlResolver = null;
                soapResponse.LoadXml(s);
                // Maps the "soap" prefix to the vault namespace so the XPath queries below match
                // elements in that namespace.
                var nsManager = new XmlNamespaceManager(soapResponse.NameTable);
                nsManager.AddNamespace("soap", "https://www.vault.example/web_services/wsVault/wsVault");

                var stringNode = soapResponse.SelectSingleNode("//soap:string", nsManager);
                // An empty string element does not count as data, so processing falls through to
                // the boolean check.
                if (stringNode != null && stringNode.InnerText.Length > 0)
                {
                    return new VaultResponse
                    {
                        Data = stringNode.InnerText,
                        Status = VaultTransactionStatus.Success
                    };
                }

                var booleanNode = soapResponse.SelectSingleNode("//soap:boolean", nsManager);
                // Boolean.Parse accepts only true or false, ignoring case and surrounding
                // whitespace. For example, "false" gives Failure and "true" gives Success.
                var values = Boolean.Parse(booleanNode.InnerText);
                if (booleanNode != null && booleanNode.InnerText.Length > 0)
                {
                    var status = values
                        ? VaultTransactionStatus.Success
                        : VaultTransactionStatus.Failure;

                    return new VaultResponse
                    {
                        Status = status
                    };
                }
            }
            catch (Exception)
            {
                // Malformed XML or unparseable boolean text lands here as a Failure.
                return new VaultResponse
                {
                    Data = null,
                    Status = VaultTransactionStatus.Failure
                };
            }

            return new VaultResponse
            {
                Data = null,
                Status = VaultTransactionStatus.Failure
            };
        }
    }
}
