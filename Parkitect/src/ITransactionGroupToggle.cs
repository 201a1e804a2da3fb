/// <summary>
/// Switches monthly transaction groups on or off, reports whether a group is open, and exposes a
/// toggle handler.
/// </summary>
public interface ITransactionGroupToggle
{
	GroupToggledHandler OnGroupToggled { get; set; }

	bool showToggles { get; }

	void toggleGroup( MonthlyTransactions.Group group, bool enabled );

	bool isOpen( MonthlyTransactions.Group group );
}
