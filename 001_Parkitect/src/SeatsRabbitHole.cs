using UnityEngine;

/// <summary>
/// The seats of a ride whose guests disappear into it (a RabbitHole takes seatCount guests each): every seat sits at
/// its rabbit hole.
/// </summary>
public class SeatsRabbitHole : Seats
{
    public override void initialize(Transform root, bool synchronize)
    {
        seats.Clear();
        foreach (RabbitHole rabbitHole in root.GetComponentsInChildren<RabbitHole>(true))
        {
            for (int i = 0; i < rabbitHole.seatCount; i++)
            {
                addSeat(rabbitHole.transform, synchronize);
            }
        }
    }
}
