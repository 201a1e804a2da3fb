/*
 * Trash is an item that counts how long a person has been carrying it and wiggles when visible. It
 * registers itself with the path it is dropped on and unregisters when killed after a drop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[SerializedPosition, SerializedRotation]
public class Trash : Item, ITickedWhileIdleItem {
    [System.NonSerialized, Serialized]
    public float hasBeenCarriedFor = 0f;
    [System.NonSerialized]
    public bool reservedForCleaning = false;

    private Vector3 velocity;
    private Renderer meshRenderer;

    [Range(0f, 1f)]
    public float disgustFactor = 0.5f;
    [Range(0f, 1f)]
    public float volume = 0.1f;
    public bool canWiggle = true;

    protected override void Awake() {
        base.Awake();
        meshRenderer = GetComponent<Renderer>();
    }

    public void wiggle() {
        if (canWiggle && meshRenderer.isVisible) {
            // Stopping by name first keeps two wiggles from running at once; both calls use the
            // string form, which StopCoroutine by name requires.
            StopCoroutine("animateWiggle");
            StartCoroutine("animateWiggle");
        }
    }

    IEnumerator animateWiggle() {
        Vector3 euler = transform.eulerAngles;
        float startAngle = euler.z;
        float t = 0;
        while (t < 1) {
            // t reaches 1 after about a third of a second, giving one full sine swing of ±20
            // degrees around the starting tilt.
            t += Time.deltaTime * 3;
            euler.z = startAngle + Mathf.Sin(2 * Mathf.PI * t) * 20;
            transform.eulerAngles = euler;
            yield return null;
        }
    }

    public void tick(Person person, float deltaTime) {

        hasBeenCarriedFor += deltaTime;
    }

    public bool hasBeenCarriedForTooLong(Person person) {
        // The limit grows with happiness and tidiness: Happiness 0.5 and Tidiness 1 give
        // (1+1)×60×1.5 = 180.
        return hasBeenCarriedFor > (1 + 2 * person.Happiness) * 60 * Mathf.Lerp(1, 1.5f, person.Tidiness);
    }

    public override string getName() {
        return I18N.GetString("Trash");
    }

    protected override void onDrop() {
        base.onDrop();
        
        Block block = gameController.park.blockData.getBlock(transform.position);
        if (block is Path) {
            ((Path)block).addTrash(this);
        }
    }

    protected override void onKill() {
        base.onKill();

        if (hasBeenDropped) {
            Path path = gameController.park.blockData.getBlock(transform.position) as Path;
            if (path != null) {
                path.removeTrash(this);
            }
        }
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values) {
        base.deserialize(context, values);

        // Saves with a header version below 37 load as already dropped.
        if (context.header.savegameVersion < 37) {
            hasBeenDropped = true;
        }
    }
}
