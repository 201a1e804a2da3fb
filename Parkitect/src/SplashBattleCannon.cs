using System.Collections.Generic;
using UnityEngine;

public class SplashBattleCannon : MonoBehaviour
{
	public const float shootDistance = 3f;

	private const float targetDotLimit = 0.75f;

	public CaldavoEvent runloopSound;

	public Vector3 sideForward;

	public Transform gun;

	private LineRenderer lineRenderer;

	private Vector3[] targetPositions = new Vector3[20];

	private Vector3[] positions = new Vector3[20];

	private Car car;

	private float targetLockTimer;

	private float cooldownTimer;

	private float activeProgress;

	private bool active;

	private float wobbleTimer;

	private bool usable = true;

	private Transform target;

	private Vector3 aimAtPosition;

	private Vector3 targetAimAtPosition;

	private Vector3 wobbledTargetAimAtPosition;

	private void Awake()
	{
		lineRenderer = GetComponent<LineRenderer>();
		car = GetComponentInParent<Car>();
	}

	private void Update()
	{
		if ((activeProgress <= 0f && (!usable || !gun.position.IsSeenByCamera())) || car == null || car.track == null)
		{
			return;
		}
		cooldownTimer -= Time.deltaTime;
		wobbleTimer -= Time.deltaTime;
		targetLockTimer -= Time.deltaTime;
		Vector3 vector = car.transform.TransformDirection(sideForward);
		if (usable && cooldownTimer < 0f && targetLockTimer < 0f)
		{
			bool flag = false;
			if (Random.Range(0, 4) != 0)
			{
				IList<SplashBattleTarget> targets = ((SplashBattle)car.track.TrackedRide).getTargets();
				int num = Random.Range(0, targets.Count);
				for (int i = 0; i < targets.Count; i++)
				{
					SplashBattleTarget splashBattleTarget = targets[(i + num) % targets.Count];
					if (splashBattleTarget.transform != target && Vector3.Dot(splashBattleTarget.transform.forward, gun.transform.position - splashBattleTarget.transform.position) > 0.75f && isValidAimPosition(splashBattleTarget.transform.position, vector))
					{
						target = splashBattleTarget.transform;
						flag = true;
						break;
					}
				}
			}
			if (!flag && Random.Range(0, 3) == 0)
			{
				IList<Guest> guestsOnRide = car.track.TrackedRide.getGuestsOnRide();
				int num2 = Random.Range(0, guestsOnRide.Count);
				for (int j = 0; j < guestsOnRide.Count; j++)
				{
					Guest guest = guestsOnRide[(j + num2) % guestsOnRide.Count];
					if (guest.currentBehaviour is OnAttractionBehaviour && isValidAimPosition(guest.transform.position, vector))
					{
						target = guest.transform;
						flag = true;
						break;
					}
				}
			}
			if (!flag && Random.Range(0, 3) == 0)
			{
				List<List<Person>> nearbyPeopleLists = (car.train as SplashBattleTrain).getNearbyPeopleLists();
				int num3 = Random.Range(0, nearbyPeopleLists.Count);
				for (int k = 0; k < nearbyPeopleLists.Count && !flag; k++)
				{
					List<Person> list = nearbyPeopleLists[(k + num3) % nearbyPeopleLists.Count];
					int num4 = Random.Range(0, list.Count);
					for (int l = 0; l < list.Count; l++)
					{
						Person person = list[(l + num4) % list.Count];
						if (isValidAimPosition(person.transform.position, vector))
						{
							person.setIncreasedWalkingSpeedTimer(5f);
							target = person.transform;
							flag = true;
							break;
						}
					}
				}
			}
			if (flag)
			{
				setActive(true);
				targetLockTimer = Random.Range(3f, 8f);
				if (activeProgress <= 0f)
				{
					aimAtPosition = target.position;
					targetAimAtPosition = target.position;
					Vector3 vector2 = gun.transform.position + gun.transform.forward * 0.1f;
					for (int m = 0; m < targetPositions.Length; m++)
					{
						targetPositions[m] = vector2;
						positions[m] = vector2;
					}
				}
			}
			else
			{
				cooldownTimer = Random.Range(2f, 6f);
			}
		}
		if (targetLockTimer < 0f)
		{
			setActive(false);
		}
		Vector3 vector3 = Vector3.zero;
		bool flag2 = false;
		if (active)
		{
			activeProgress = Mathf.Clamp01(activeProgress + Time.deltaTime * 8f);
			if (target != null)
			{
				vector3 = target.position;
				flag2 = true;
			}
		}
		else
		{
			activeProgress = Mathf.Clamp01(activeProgress - Time.deltaTime * 8f);
			vector3 = base.transform.position + base.transform.forward;
			flag2 = true;
		}
		if (wobbleTimer < 0f)
		{
			targetAimAtPosition = vector3;
			wobbledTargetAimAtPosition = vector3;
			wobbledTargetAimAtPosition += Random.insideUnitSphere * 0.35f;
			wobbleTimer = Random.Range(0.1f, 0.3f);
		}
		aimAtPosition = Vector3.Lerp(aimAtPosition, targetAimAtPosition, Time.deltaTime * 4f);
		aimAtPosition = Vector3.Lerp(aimAtPosition, wobbledTargetAimAtPosition, Time.deltaTime / 2f);
		Vector3 vector4 = aimAtPosition - base.transform.position;
		for (int n = 0; n < targetPositions.Length; n++)
		{
			float num5 = (float)n / (float)(targetPositions.Length - 1);
			Vector3 vector5 = base.transform.position + vector4 * num5;
			float magnitude = vector4.magnitude;
			float num6 = Mathf.Lerp(0f - magnitude, magnitude, num5);
			vector5.y = Mathf.Lerp(base.transform.position.y, aimAtPosition.y, num5) + (0f - Mathf.Pow(num6, 2f) + Mathf.Pow(magnitude, 2f)) * 0.1f * activeProgress;
			targetPositions[n] = vector5;
			float num7 = Vector3.Distance(positions[n], targetPositions[n]);
			positions[n] = Vector3.MoveTowards(positions[n], targetPositions[n], Time.deltaTime * 16f * Mathf.Min(0.2f, num7));
		}
		lineRenderer.SetPositions(positions);
		lineRenderer.positionCount = positions.Length;
		lineRenderer.widthMultiplier = 0.05f * activeProgress * activeProgress;
		if (active)
		{
			if (flag2)
			{
				gun.transform.rotation = Quaternion.Lerp(gun.transform.rotation, Quaternion.LookRotation(positions[1] - positions[0], Vector3.up), Time.deltaTime * 5f * activeProgress * activeProgress);
			}
			if (!flag2 || !isValidAimPosition(target.transform.position, vector))
			{
				setActive(false);
				cooldownTimer = Random.Range(2f, 8f);
			}
		}
	}

	private bool isValidAimPosition(Vector3 position, Vector3 worldSideForward)
	{
		return Vector3.Dot(worldSideForward, position - gun.transform.position) > 0.75f && Vector3.Distance(gun.transform.position, position) < 3f;
	}

	public void setUsable(bool usable)
	{
		this.usable = usable;
		if (!usable)
		{
			setActive(false);
		}
		else
		{
			cooldownTimer = Random.Range(1f, 5f);
		}
	}

	private void setActive(bool active)
	{
		if (this.active != active)
		{
			this.active = active;
			if (active)
			{
				runloopSound.playFlat(base.transform, true);
			}
			else
			{
				runloopSound.stop(-1f);
			}
		}
	}
}
