/*
 * Turns a monthly cost into debt that builds up while the game runs. initialize and kill register
 * and unregister the processor with PaymentProcessorManager, which drives tick and pay. Debt is
 * cleared and not accrued in the scenario editor or in build challenges.
 */
using UnityEngine;

public abstract class PaymentProcessor : SerializedRawObject {
    private const int versionNumber = 1;

    [Serialized]
    private float accumulatedDebt;
    private float deltaTime;
    [Serialized]
    private int version;

    public void initialize() {
        version = versionNumber;
        PaymentProcessorManager.Instance.register(this);
    }
    public void kill() {
        PaymentProcessorManager.Instance.unregister(this);
    }

    protected abstract float getMonthlyDueAmount();
    protected abstract MonthlyTransactions.Transaction getTransactionType();
    public virtual bool shouldPayWeekly() {
        return true;
    }
    protected virtual void onPaid(float amount) {
    }

    public void pay() {
        // The amount is rounded to cents and any remainder is dropped, because the debt is then
        // reset.
        float amount = (float)System.Math.Round(accumulatedDebt, 2);

        accumulatedDebt = 0f;

        GameController.Instance.park.parkInfo.moneyTransaction(-amount, getTransactionType());

        onPaid(amount);
    }

    public void tick() {
        if(GameController.Instance.isInScenarioEditor || GameController.Instance.park.scenario is BuildChallengeScenario) {
            accumulatedDebt = 0f;
            return;
        }

        deltaTime += Time.deltaTime;

        while (deltaTime > 1f) {
            deltaTime -= 1f;
            // Each whole second adds a 1/300 share, so 300 seconds accrue a full month. A due
            // amount of 600 gives 2 per second.
            accumulatedDebt += getMonthlyDueAmount() / 300f;
        }
    }

    public override void deserialize(SerializationContext context, System.Collections.Generic.Dictionary<string, object> values) {
        base.deserialize(context, values);

        // Saves without a version discard their stored debt.
        if (version < 1) {
            accumulatedDebt = 0f;
        }
    }
}
