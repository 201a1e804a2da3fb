/*
 * Rests a staff member inside a staff room. Entry counts them into the room, and each tick lowers
 * their tiredness and nausea. They leave for RoamingBehaviour once tiredness reaches 0 or no room
 * is set.
 */
using UnityEngine;

public class TakeBreakBehaviour : PersonBehaviour
{
    [SerializedReference]
    public StaffRoom staffRoom = null;

    public override void onChangeToThisBehaviour(PersonBehaviour fromBehaviour, bool isDeserialized)
    {
        // The count is raised only on a fresh entry and not when the behaviour is restored from a
        // save; leaving always lowers it.
        if (this.staffRoom != null && !isDeserialized)
        {
            this.staffRoom.increaseStaffInsideCount();
        }

        person.setAnimationSpeedFromWalkingSpeed(0);
        base.onChangeToThisBehaviour(fromBehaviour, isDeserialized);
    }

    public override void onChangeAwayFromThisBehaviour()
    {
        if (staffRoom != null)
        {
            this.staffRoom.decreaseStaffInsideCount();
        }

        base.onChangeAwayFromThisBehaviour();
    }

    public override void tick(float deltaTime)
    {
        base.tick(deltaTime);

        // Tiredness drops by 2/90 = 1/45 per second, so a drop of 1 takes 45 seconds; nausea drops
        // by 1/390 per second.
        person.Tiredness += deltaTime * (-1f / 90f) * 2f;
        person.Nausea += deltaTime * (-1f / 390f);

        if (this.staffRoom == null || person.Tiredness <= 0)
        {
            person.instantlyChangeBehaviour<RoamingBehaviour>();
        }
    }

    public override string getDescription()
    {
        return I18N.GetString("Taking a break");
    }
}
