/*
 * Lets a guest withdraw money at a cash machine. onReachNewBlock decides on arrival whether the
 * guest switches into this behaviour. Initialize credits the debited amount once, faces the guest
 * toward the machine and starts a 1 to 3 s timer, and tick turns the guest around when the timer
 * runs out. calculateInterest scores machine blocks for walking decisions.
 */
using UnityEngine;

public class UseCashMachineBehaviour : PersonBehaviour, OnReachNewBlockListener, WalkToInterestCalculator {
    
    private CashMachine cashMachine;
    
    private float useTimer;

    protected override void Initialize(bool isDeserialized) {
        base.Initialize(isDeserialized);

        // The machine is taken from the current block; on any other block the guest goes back to
        // roaming.
        cashMachine = person.currentBlock as CashMachine;
        if (cashMachine == null) {
            person.instantlyChangeBehaviour<RoamingBehaviour>();
            return;
        }
        
        // Runs only on a fresh start, so loading a game does not credit the money a second time.
        if (!isDeserialized) {
            person.Money += cashMachine.debitMoney();
            // Resets the counter of times the guest needed more money.
            person.neededMoreMoneyTimes = 0;
            person.setAnimationSpeedFromWalkingSpeed(0f);
            person.currentRotation = Quaternion.LookRotation(cashMachine.centerPosition - person.currentPosition);
            person.experienceLog.addExperience(new UsedCashMachineExperience(person.cachedTransform.position, cashMachine));
            
            useTimer = RandomGenerator.Range(1f, 3f);
        }
    }

    public override void tick(float deltaTime) {
        base.tick(deltaTime);

        useTimer -= deltaTime;
        if (useTimer < 0f) {
            person.instantlyChangeBehaviour<TurnAroundBehaviour>(); // -> needs to go back to enter the exit block
        }
    }
    
    public float calculateInterest(Block block, Person person) {
        var moneyMachine = block as CashMachine;
        if (moneyMachine == null) {
            return 0;
        }
        
        if (!moneyMachine.canBeUsed()) {
            return 0;
        }
        
        if (person.hasCooldownOn(moneyMachine)) {
            return 0;
        }
        
        if (person is Guest && (person as Guest).wantsToLeave) {
            return 0;
        }
        
        return moneyMachine.gaugeInterest(person);
    }

    public bool enforceTriggerOnReachNewBlock(Person person) {
        // Every cash machine block triggers the check, whatever the guest's money.
        return person.currentBlock is CashMachine;
    }

    public void onReachNewBlock(Person person) {
        if (enforceTriggerOnReachNewBlock(person)) {
            // A guest with no need for more money turns around without any cooldown.
            if (person.calculateNeedForMoreMoney() <= 0f) {
                person.instantlyChangeBehaviour<TurnAroundBehaviour>();
                return;
            }
            
            var moneyMachine = person.currentBlock as CashMachine;

            // An unusable machine turns the guest around and blocks it for 60.
            if (!moneyMachine.canBeUsed()) {
                person.instantlyChangeBehaviour<TurnAroundBehaviour>();
                person.setCooldownOn(moneyMachine, 60);
                return;
            }

            person.instantlyChangeBehaviour<UseCashMachineBehaviour>();
        }
    }

    public override string getDescription()
    {
        if (cashMachine != null)
            return I18N.GetString("Using {0}", cashMachine.getCustomizedColorizedName());
        return base.getDescription();
    }
}
