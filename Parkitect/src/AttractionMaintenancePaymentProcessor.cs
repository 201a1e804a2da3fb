/// <summary>
/// Uses an attraction's maintenance cost as the monthly amount due, books it as ride maintenance,
/// and records each payment as a negative amount in the attraction's own history.
/// </summary>
public class AttractionMaintenancePaymentProcessor : PaymentProcessor
{
	protected override float getMonthlyDueAmount()
	{
		return this.attraction.getMaintenanceCost();
	}

	protected override MonthlyTransactions.Transaction getTransactionType()
	{
		return MonthlyTransactions.Transaction.RIDE_MAINTENANCE;
	}

	protected override void onPaid(float amount)
	{
		this.attraction.transactionHistories.addTransaction(-amount);
	}

	public Attraction attraction;
}
