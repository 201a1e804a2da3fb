/// <summary>
/// On the start event, shows the number of the parent train, counted from one.
/// </summary>
public class NumberPlateTrainNumber : NumberPlate, IStartEvent, IEventedObject
{
	protected override void Awake()
	{
		base.Awake();
		ObjectEventManager.add(this);
	}

	public void eventStart()
	{
		Train train = GetComponentInParent<Train>();
		if (train != null)
		{
			setNumber(train.trainNumber + 1);
		}
	}
}
