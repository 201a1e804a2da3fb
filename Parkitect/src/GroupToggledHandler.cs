// Raised by an ITransactionGroupToggle when a group of monthly transactions is opened or closed.
public delegate void GroupToggledHandler(MonthlyTransactions.Group group, bool enabled);
