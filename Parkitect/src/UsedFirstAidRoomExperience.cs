using UnityEngine;

/** an experience that represents when a guest used a first aid room */
public class UsedFirstAidRoomExperience : Experience {

	[SerializedReference]
	public FirstAidRoom firstAidRoom {
		get;
		private set;
	}

	public UsedFirstAidRoomExperience() : base() {}

	public UsedFirstAidRoomExperience(Vector3 position, FirstAidRoom firstAidRoom) : base(position) {
		this.firstAidRoom = firstAidRoom;
	}

	/// <summary>
	/// The room plays no part in equality, since isEqualTo is not overridden. A null room shows as
	/// "?".
	/// </summary>
	public override string getDescription () {
		string firstAidRoomString = "?";
		if(firstAidRoom != null) {
			firstAidRoomString = firstAidRoom.getCustomizedColorizedName();
		}
		return I18N.GetString("Used {0}", firstAidRoomString);
	}

}
