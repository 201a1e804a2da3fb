/*
 * Spawns randomly chosen car prefabs at this object's position, one every 1–10 seconds at random.
 * Each car drives along the spawner's forward direction and is destroyed after travelling
 * maxDistance. Cars are parented to the spawner, so they follow its scale.
 */
using System.Collections.Generic;
using UnityEngine;

public class CampaignCarSpawner : MonoBehaviour
{    
    public GameObject[] carGOs;

    public float maxDistance;
    private float spawnCountdown;

    public void Start()
    {
        resetCountdown();
    }

    private void Update()
    {
        // Loops backwards so RemoveAt does not skip the next car.
        for (int i = carInstances.Count - 1; i >= 0; i--)
        {
            CarInstance carInstance = carInstances[i];

            // 80 km/h is 22.2 m/s; one third of that is 7.4 units per second, times the spawner's
            // X scale. Distance adds up in these scaled units, so maxDistance is in world units.
            float movement = carInstance.velocity * (1f / 3f) * Time.deltaTime * transform.localScale.x;
            carInstance.distance += movement;
            carInstance.car.transform.position += transform.forward * movement;

            if (carInstance.distance > maxDistance)
            {
                GameObject.Destroy(carInstance.car);
                carInstances.RemoveAt(i);
            }
        }
                
        spawnCountdown -= Time.deltaTime;
        if (spawnCountdown < 0)
        {
            resetCountdown();

            CarInstance newInstance = new CarInstance();
            newInstance.car = GameObject.Instantiate(carGOs[UnityEngine.Random.Range(0, carGOs.Length)]);
            newInstance.car.transform.parent = transform;
            // Set after parenting, so the car takes on the spawner's scale.
            newInstance.car.transform.localScale = Vector3.one;
            newInstance.car.transform.position = transform.position;
            newInstance.car.transform.forward = transform.forward;
            newInstance.velocity = 80f * 1000f / 3600f;

            // Each prefab in carGOs needs an AudioTrigger component, or this line throws.
            newInstance.car.GetComponent<AudioTrigger>().volume = 0.3f;

            carInstances.Add(newInstance);
        }        
    }

    private void resetCountdown()
    {
        spawnCountdown = UnityEngine.Random.Range(1f, 10f);
    }

    private List<CarInstance> carInstances = new List<CarInstance>();

    private class CarInstance
    {
        public GameObject car;
        public float velocity;
        public float distance;
    }
}
