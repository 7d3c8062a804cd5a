namespace TORDALOR.CardPresent.Terminals
{
	/// <summary>
	/// Contains information about the close of business batch
	/// </summary>
	public interface IBatchResponse
	{
		TransactionStatus Status { get; }
		string Code { get; }
		string Message { get; }
		string Reference { get; }
		string BatchNumber { get; }
		/// <summary>
		/// Count and NetAmount describe the transactions in the closed batch.
		/// </summary>
		int Count { get; }
		decimal NetAmount { get; }
	}

	/// <summary>
	/// Contains the healthcare transcation settings.
	/// </summary>
	public interface IHealthCareTransactionRequest
	{
		decimal HealthcareAmount { get; }
		decimal DentalAmount { get; }
		decimal VisionAmount { get; }
		decimal ClinicAmount { get; }
		decimal PrescriptionAmount { get; }
		/// <summary>
		/// An int, unlike the decimal amounts above it.
		/// </summary>
		int HealthCareIIAS{ get; }
	}

	/// <summary>
	/// Contains the Force transaction settings
	/// </summary>
	public interface IForceTransactionRequest
	{
		/// <summary>
		/// The code for a force transaction is entered by hand, so the card data is carried with
		/// it.
		/// </summary>
		string AuthorizationCode { get; }
		string CardNumber { get; }
		string ExpirationDate { get; }
	}
}
