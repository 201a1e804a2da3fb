/*
 * During this camera's render, turns off the game's main light rig and turns on this object's own
 * rig, then swaps them back after rendering.
 */
using UnityEngine;

public class ControlCameraLighting : MonoBehaviour
{
    public GameObject lightRig;

    private void OnPreCull()
    {
        GameController.Instance.lightRig.SetActive(false);
        lightRig.SetActive(true);
    }

    private void OnPostRender()
    {
        lightRig.SetActive(false);
        GameController.Instance.lightRig.SetActive(true);
    }
}
