// ReSharper disable InconsistentNaming

using System.Diagnostics.CodeAnalysis;
using TORDALOR.CardPresent.Terminals;

namespace TORDALOR.CardPresent.Transactions
{
    /// <summary>
    /// Contains the constructor data for a gateway request
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    internal interface IClientRequest
    {
        /// <summary>
        /// Gets or sets the source identifier.
        /// </summary>
        /// <value>
        /// The source identifier.
        /// </value>
        int SourceID { get; set; }

        /// <summary>
        /// Gets or sets the name of the billing.
        /// </summary>
        /// <value>
        /// The name of the billing.
        /// </value>
        string BillingName { get; set; }

        /// <summary>
        /// Gets or sets the billing street.
        /// </summary>
        /// <value>
        /// The billing street.
        /// </value>
        string BillingStreet { get; set; }

        /// <summary>
        /// Gets or sets the billing city.
        /// </summary>
        /// <value>
        /// The billing city.
        /// </value>
        string BillingCity { get; set; }

        /// <summary>
        /// Gets or sets the state of the billing.
        /// </summary>
        /// <value>
        /// The state of the billing.
        /// </value>
        string BillingState { get; set; }

        /// <summary>
        /// Gets or sets the billing zipcode.
        /// </summary>
        /// <value>
        /// The billing zipcode.
        /// </value>
        string BillingZipcode { get; set; }

        /// <summary>
        /// Gets or sets the billing country.
        /// </summary>
        /// <value>
        /// The billing country.
        /// </value>
        string BillingCountry { get; set; }
    }
}
