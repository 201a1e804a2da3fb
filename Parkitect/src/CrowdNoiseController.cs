/*
 * Queues crowd sound requests from people and, on each update, keeps at most maxNoiseCount of them
 * playing at once. Finished sound handles are pruned first so their slots can be reused. Every
 * queued request is consumed in the same update. A request is dropped rather than deferred if no
 * slot is free, its person is null or not visible, or its sound is underground.
 */
using System.Collections.Generic;
using UnityEngine;

public class CrowdNoiseController {

    private struct NoiseRequest {
        public Person person;
        public CaldavoEvent sound;
    }

    private List<MHandle> noiseInstances = new List<MHandle>(10);
    private Queue<NoiseRequest> noiseRequests = new Queue<NoiseRequest>(10);

    private int maxNoiseCount = 3;

    public CrowdNoiseController(int maxNoiseCount) {
        this.maxNoiseCount = maxNoiseCount;
    }

    public void addNoiseRequest(Person person, CaldavoEvent sound) {
        noiseRequests.Enqueue(new NoiseRequest {
            person = person,
            sound = sound
        });
    }

    public void update(float deltaTime) {

        // Iterates backwards so RemoveAt doesn't shift entries that have not been visited yet.
        for (int i = noiseInstances.Count - 1; i >= 0; i--) {
            MHandle instance = noiseInstances[i];
            if (instance == null || !instance.HasInstance) {
                noiseInstances.RemoveAt(i);
            }
        }

        //dequeue the noise requests
        while (noiseRequests.Count > 0) {
            NoiseRequest actionPair = noiseRequests.Dequeue();

            if (noiseInstances.Count < maxNoiseCount
                && actionPair.person != null 
                && actionPair.person.isVisible
                && !actionPair.sound.isUnderground(actionPair.person.transform)) {
                noiseInstances.Add(actionPair.sound.playFlat(actionPair.person.transform, true));
            }
        }
    }
}
