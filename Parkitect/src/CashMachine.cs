/*
 * Cash machine shop that pays each guest a random sum, keeps the total withdrawn for its stats
 * line, and is used by at most four people at once. Whenever decorators spawn, machine models are
 * rebuilt on the sides selected by the tile-mapping bitmask.
 */
using UnityEngine;

public class CashMachine : Shop {

    /// <summary>
    /// Saved with the game but left out of scenarios and blueprints.
    /// </summary>
    [DontSerializeIn(SerializationContext.Context.Scenario | SerializationContext.Context.Blueprint)]
    [Serialized]
    public int moneyWithdrawn { get; private set; }

    public GameObject cashMachineGO;
    GameObject[] attachments = new GameObject[4];

	protected override void spawnDecorators() {
		base.spawnDecorators();
        spawnAttachments();
	}

    public float debitMoney(){
        // The sum comes from RandomGenerator.Range(20, 60), is added to the running total and
        // counts as a customer.
        int money = RandomGenerator.Range(20, 60);
        moneyWithdrawn += money;
        increaseCustomersCount();

        EventManager.Instance.RaiseOnMoneyWithdrawn(money);
        return money;
    }

    void spawnAttachments(){
        // Existing attachments are destroyed first so repeated spawns don't stack models.
        if (attachments != null) {
            foreach (var a in attachments) {
                if (a != null) {
                    DestroyPart(a);
                }
            }
        }

        attachments = new GameObject[4];

        // Bits 1, 2, 4 and 8 select sides 0 to 3; for example, bitmask 5 builds sides 0 and 2.
        int bitmask = getTileMappingBitmask();
        
		if ((bitmask & 1) != 0) {
			attachments[0] = instantiateAttachment(0);
		}
		if ((bitmask & 2) != 0) {
            attachments[1] = instantiateAttachment(1);
		}
		if ((bitmask & 4) != 0) {
			attachments[2] = instantiateAttachment(2);
		}
		if ((bitmask & 8) != 0) {
			attachments[3] = instantiateAttachment(3);
		}
    }

    GameObject instantiateAttachment(int side) {
        GameObject roof = Instantiate(cashMachineGO);
        setTopSidePosition(roof, 0, side);
        return roof;
    }

    public override float getMinWalkRange() {
        return 0.48f;
    }

    public override float getMaxWalkRange() {
        return 0.52f;
    }

	protected override float calculateInterest( Person person ) {
        return person.calculateNeedForMoreMoney();
	}

    public override bool canBeUsed() {
        // Becomes unusable once four or more people are on the block.
        return base.canBeUsed() && PeopleOnBlock < 4;
    }

	public override ShopSettings getSettings() {
		// Settings are created on first request and reused afterwards.
		if( shopSettings == null ){
			shopSettings = new ShopSettings();
		}

		return shopSettings;
	}

    public override string getAdditionalStatsString() {
        string orders = I18N.GetString(
            "<b>Money withdrawn:</b> {0}",
            TextUtility.formatMoney(moneyWithdrawn)
        );
        return orders;
    }

    ShopSettings shopSettings;
}
