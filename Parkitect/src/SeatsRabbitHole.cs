using UnityEngine;

/// <summary>
/// The seats of a ride whose guests disappear into it: besides its plain seats, each RabbitHole takes seatCount
/// guests, who sit at the rabbit hole.
/// </summary>
public class SeatsRabbitHole : Seats
{
    public override void initialize(Transform root, bool synchronize)
    {
        base.initialize(root, synchronize);
        foreach (RabbitHole rabbitHole in root.GetComponentsInChildren<RabbitHole>(true))
        {
            for (int i = 0; i < rabbitHole.seatCount; i++)
            {
                // All seatCount seats share the rabbit hole's transform; a count of zero or less
                // adds none.
                addSeat(rabbitHole.transform, synchronize);
            }
        }
    }
}
