using System;
using System.Xml;

namespace TORDALOR.Gateway.Models.Bankcard
{
    // <summary>
    // TORDALOR vault response shape
    // </summary>
    public class VaultResponse
    {
        //<summary>
        // Whether or not the vault transaction was successful
        // </summary>
        public VaultTransactionStatus Status { get; set; }
        /// <summary>
        /// Assuming the transaction was a success,
        /// this will hold the raw result text of that transaction.
        /// </summary>
        public string Data { get; set; }

        /// <summary>
        /// Parses TORDALOR's xml response into a <see cref="VaultResponse"/> 
        /// </summary>
        public static VaultResponse FromXml(string s)
        {
            // Every failure path returns a Failure result with null Data instead of throwing, so
            // callers only need to check Status.
            try
            {
                var xml= new XmlDocument();
                // Clearing the resolver stops the parser from fetching external DTDs or entities
                // named in the reply.
                xml.XmlResolver = null;
                xml.LoadXml(s);

                var ns = new XmlNamespaceManager(xml.NameTable);
                ns.AddNamespace("soap", "https://www.sagepayments.net/web_services/wsVault/wsVault");

                // The "//" search takes the first soap:string element at any depth, so it does not
                // depend on the envelope layout.
                var inner = xml.SelectSingleNode("//soap:string", ns);
                // An empty element counts as failure, so Success always carries non-empty Data.
                if (inner != null && inner.InnerText.Length>0)
                {
                    return new VaultResponse { Data = inner.InnerText, Status = VaultTransactionStatus.Success };
                }
            }
            catch (Exception)
            {
                return new VaultResponse { Data = null, Status = VaultTransactionStatus.Failure };
            }

            return new VaultResponse { Data = null, Status = VaultTransactionStatus.Failure };
        }
    }
}
