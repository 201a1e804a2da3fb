/*
 * Pairs a monthly transaction entry with a float value.
 */
using UnityEngine;

public struct TransactionValue
{
	public MonthlyTransactions.Transaction transaction;

	public float value;
}
