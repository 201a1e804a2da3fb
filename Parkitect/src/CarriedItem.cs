/// <summary>
/// Marks items a person carries in their hand while they are in the inventory (food and drinks, deliveries, trash
/// bags): Person puts them into the hand when they are picked up or the hand becomes free.
/// </summary>
public interface CarriedItem
{
}
