/*
 * Records a guest using a cash machine and describes it with the machine's customized name.
 */
using UnityEngine;

/** an experience that represents when a guest used a cash machine */
public class UsedCashMachineExperience : Experience {

	[SerializedReference]
	public CashMachine cashMachine {
		get;
		private set;
	}

	public UsedCashMachineExperience() : base() {}

	public UsedCashMachineExperience(Vector3 position, CashMachine cashMachine) : base(position) {
		this.cashMachine = cashMachine;
	}

	/// <summary>
	/// There is no isEqualTo override here, so comparisons rely only on the base Experience check.
	/// </summary>
	public override string getDescription () {
		string cashMachineString = "?";
		// A null machine gives "Used ?" instead of throwing.
		if(cashMachine != null) {
			cashMachineString = cashMachine.getCustomizedColorizedName();
		}
		return I18N.GetString("Used {0}", cashMachineString);
	}

}
