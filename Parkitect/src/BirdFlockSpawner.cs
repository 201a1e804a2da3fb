using System.Collections;
using UnityEngine;

/// <summary>
/// Now and then sends a flock of birds across the park: the flock flies in a straight line high over the park
/// from one side to the other and is removed when it has left.
/// </summary>
public class BirdFlockSpawner : MonoBehaviour
{
    public GameObject birdGO;
    public int minFlockSize = 4;
    public int maxFlockSize = 10;
    public float minSpawnInterval = 60f;
    public float maxSpawnInterval = 180f;
    public float flightHeight = 25f;
    public float flightSpeed = 4f;

    private float nextSpawnTime;

    private void Start()
    {
        // The first flock also waits a random interval rather than appearing at once.
        nextSpawnTime = Time.time + Random.Range(minSpawnInterval, maxSpawnInterval);
    }

    private void Update()
    {
        if (Time.time < nextSpawnTime)
        {
            return;
        }

        // Rescheduled before the checks, so a missing bird prefab or terrain only skips this
        // round.
        nextSpawnTime = Time.time + Random.Range(minSpawnInterval, maxSpawnInterval);

        Park park = GameController.Instance.park;
        if (birdGO != null && park != null && park.hasTerrain())
        {
            StartCoroutine(flyAcross(park));
        }
    }

    private IEnumerator flyAcross(Park park)
    {
        // from a point on a circle around the park through its middle to the opposite side
        Vector3 center = new Vector3(park.xSize / 2f, flightHeight, park.zSize / 2f);
        // 0.75 of the longer side is always beyond the half diagonal (about 0.707 of it): for a
        // park of 100 by 60 the radius is 75, and the farthest corner is only about 58 from the
        // middle. The flock therefore starts and ends outside the park.
        float radius = Mathf.Max(park.xSize, park.zSize) * 0.75f;
        Vector2 direction = Random.insideUnitCircle.normalized;
        Vector3 start = center + new Vector3(direction.x, 0, direction.y) * radius;
        Vector3 end = center - new Vector3(direction.x, 0, direction.y) * radius;

        GameObject flock = new GameObject("BirdFlock");
        flock.transform.position = start;
        // Facing the flight direction, so the formation's local -z trails behind the leader.
        flock.transform.forward = end - start;

        // The int overload of Random.Range excludes its upper bound; the + 1 makes maxFlockSize
        // reachable.
        int flockSize = Random.Range(minFlockSize, maxFlockSize + 1);
        for (int i = 0; i < flockSize; i++)
        {
            GameObject bird = Instantiate(birdGO, flock.transform);
            // a V formation behind the leader
            int row = (i + 1) / 2;
            float sideSign = i % 2 == 0 ? 1 : -1;
            bird.transform.localPosition = new Vector3(sideSign * row * 0.8f, Random.Range(-0.3f, 0.3f), -row * 0.8f);
            bird.transform.localRotation = Quaternion.identity;
        }

        float distance = Vector3.Distance(start, end);
        // Progress is measured in distance, so the flight takes distance / flightSpeed seconds
        // whatever the frame rate.
        for (float travelled = 0; travelled < distance; travelled += flightSpeed * Time.deltaTime)
        {
            // Stops quietly if the flock was destroyed during the flight.
            if (flock == null)
            {
                yield break;
            }

            flock.transform.position = Vector3.Lerp(start, end, travelled / distance);
            yield return null;
        }

        Destroy(flock);
    }
}
