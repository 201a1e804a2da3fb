/// <summary>
/// A building that costs a monthly maintenance fee, paid by a BuildingMaintenancePaymentProcessor.
/// </summary>
public interface IBuildingMaintenance
{
    float getMaintenanceCost();

    /// <summary>
    /// Called after the processor charged the fee, with the amount paid.
    /// </summary>
    void onMaintenancePaid(float amount);
}
