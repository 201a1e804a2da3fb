/*
 * Test harness that starts and stops the ParticleSystem on the same object, either from ON and OFF
 * buttons or at random.
 */
using UnityEngine;
using UnityEngine.UI; 

public class TestParticleTrigger : MonoBehaviour
{
    ParticleSystem particles;
    // Use this for initialization
    void Start()
    {
        particles = GetComponent<ParticleSystem>();
    }

    private void OnGUI()
    {
        if (GUILayout.Button("ON"))
        {
            particles.Play();
        }
        else if (GUILayout.Button("OFF"))
        {
            particles.Stop();
        }
    }

    // Update is called once per frame
    void Update()
    {
        // With int arguments Random.Range excludes its upper bound, so play and stop each have a
        // 1-in-100 chance every frame.
        if (Random.Range(0, 100) == 0)
        {
            particles.Play();
        }
        if (Random.Range(0, 100) == 0)
        {
            particles.Stop();
        }


    }
}
