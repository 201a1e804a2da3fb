/*
 * Computes the monthly wage bill as the integer sum of all current employees' wages, booked as a
 * WAGES transaction.
 */
using UnityEngine;

public class WagesPaymentProcessor : PaymentProcessor
{
    protected override float getMonthlyDueAmount()
    {
        int amount = 0;

        foreach (Employee employee in GameController.Instance.park.getEmployees())
        {
            amount += employee.wage;
        }

        return amount;
    }

    protected override MonthlyTransactions.Transaction getTransactionType()
    {
        return MonthlyTransactions.Transaction.WAGES;
    }
}
