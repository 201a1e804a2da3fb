/// <summary>
/// Bills a building's maintenance cost as the monthly amount, books it as building maintenance, and
/// reports the paid amount back to that building.
/// </summary>
public class BuildingMaintenancePaymentProcessor : PaymentProcessor
{
    public IBuildingMaintenance building;

    protected override float getMonthlyDueAmount()
    {
        return building.getMaintenanceCost();
    }

    protected override MonthlyTransactions.Transaction getTransactionType()
    {
        return MonthlyTransactions.Transaction.BUILDING_MAINTENANCE;
    }

    protected override void onPaid(float amount)
    {
        building.onMaintenancePaid(amount);
    }
}
