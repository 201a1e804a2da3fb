/*
 * Gives staff a training room with numbered slots taken from child transforms: names starting with
 * "seat" come first, then names starting with "treadmill". An employee asks for a free index,
 * reserves it, reads the slot's position, rotation and treadmill flag, and releases it later.
 * Reservation is first come: a taken slot is not overwritten, and only its holder can release it.
 */
using System;
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;

public class TrainingRoom : UtilityBuilding
{
	protected override void Awake()
	{
		base.Awake();
		
		List<TrainingSlot> slots = new List<TrainingSlot>();
		List<Transform> results = new List<Transform>();
		// Seats get the lowest indices, then treadmills; with 3 seats and 2 treadmills, indices 3
		// and 4 are the treadmills.
		Utility.recursiveFindTransformsStartingWith("seat", transform, results);
		foreach (Transform result in results)
		{
			TrainingSlot slot = new TrainingSlot();
			slot.transform = result;
			slots.Add(slot);
		}
		results.Clear();
		Utility.recursiveFindTransformsStartingWith("treadmill", transform, results);
		foreach (Transform result in results)
		{
			TrainingSlot slot = new TrainingSlot();
			slot.transform = result;
			slot.isTreadmill = true;
			slots.Add(slot);
		}
		trainingSlots = slots.ToArray();

		// The Waypoints component on the same object, exposed through the waypoints property.
		waypoints = GetComponent<Waypoints>();
	}

	public override void onOpenInfoWindow()
    {
        UtilityBuildingInfoWindow trainingRoomInfoWindow =
            UIWindowsController.Instance.spawnWindowFromPrefab<UtilityBuildingInfoWindow>(ScriptableSingleton<UIAssetManager>.Instance.trainingRoomInfoWindowGO, this);

        trainingRoomInfoWindow.setObject(this);
    }
	
	class TrainingSlot
	{
		public Transform transform;
		public Employee reservedByEmployee;
		public bool isTreadmill;
	}

	private TrainingSlot[] trainingSlots;

	public void reserveTrainingSlotIndex(int index, Employee employee)
	{
		if (trainingSlots[index].reservedByEmployee == null)
		{
			trainingSlots[index].reservedByEmployee = employee;
		}
	}
	
	public void releaseTrainingSlotIndex(int index, Employee employee)
	{
		if (trainingSlots[index].reservedByEmployee == employee)
		{
			trainingSlots[index].reservedByEmployee = null;
		}
	}

	public int getAvailableTrainingSlotIndex()
	{
		// The search starts at a random index and wraps around, so staff spread over the slots;
		// with 4 slots and start 2 it checks 2, 3, 0, 1.
		int startIndex = UnityEngine.Random.Range(0, trainingSlots.Length);
		for (int i = 0; i < trainingSlots.Length; i++)
		{
			int index = (i + startIndex) % trainingSlots.Length;
			if (trainingSlots[index].reservedByEmployee == null)
			{
				return index;
			}
		}

		// -1 means every slot is reserved, or that the room has no slots at all.
		return -1;
	}

	public int getTrainingStaffCount()
	{
		int staffCount = 0;
		for (int i = 0; i < trainingSlots.Length; i++)
		{
			// A reserved slot counts only while its employee is training.
			if (trainingSlots[i].reservedByEmployee != null && trainingSlots[i].reservedByEmployee.isTraining)
			{
				staffCount++;
			}
		}

		return staffCount;
	}

	public Vector3 getPositionForTrainingSlot(int index)
	{
		return trainingSlots[index].transform.position;
	}
	
	public Quaternion getRotationForTrainingSlot(int index)
	{
		return trainingSlots[index].transform.rotation;
	}

	public bool isTrainingSlotTreadmill(int index)
	{
		return trainingSlots[index].isTreadmill;
	}
	
	public bool isOccupied()
	{
		// True when getAvailableTrainingSlotIndex finds no free slot.
		return getAvailableTrainingSlotIndex() < 0;
	}

	public Waypoints waypoints { get; private set; }
}
