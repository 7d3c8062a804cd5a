namespace TORDALOR.CardPresent.Terminals
{
	/// <summary>
	/// Contains the information needed to process a pre-authorization or completed authorization/sale
	/// on a partial terminal.
	/// </summary>
	public interface ITransactionRequest
	{
		decimal Amount { get; }
		decimal TaxAmount { get; }
		/// <summary>
		/// Null means no tip was given, which is distinct from a tip of zero.
		/// </summary>
		decimal? TipAmount { get; }
		string OrderNumber { get; }
		string CustomerNumber { get; }
		string Reference { get; }
		IForceTransactionRequest Force { get; }
		IHealthCareTransactionRequest HealthCare { get; }
	}
}
