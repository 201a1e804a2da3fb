/*
 * Represents a crate of one resource lying in the park, waiting to be carried to a product shop.
 * Setting a destination registers the crate with that shop and queues a delivery job; clearing it
 * cancels the job and starts a countdown after which the crate is removed. While waiting, a crate
 * may sit on a delivery stack, which changes where it is picked up and plays a drop-in animation.
 * A crate is saved by its resource's reference name and re-links itself to its shop and a fresh
 * job when loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[SerializedPosition]
public class ResourceDelivery : Item, CarriedItem
{
    /// <summary>
    /// Grace period in park-time units: with no destination set at 5000, the crate is killed once
    /// ParkTime exceeds 6800.
    /// </summary>
    private const int disappearAfterTime = 1800;

    public GameObject sticker;

    [NonSerialized]
    public Resource resource;
    [NonSerialized, Serialized]
    public int amount;
    public DeliveryJob deliveryJob;

    [Serialized]
    public ProductShop deliverTo { get; private set; }

    /// <summary>
    /// The stack this crate sits on, or null; isOnStack and getPickupPosition both read it.
    /// </summary>
    private DeliveryStack stack;

    [Serialized]
    private int deliverToClearTime;

    private Coroutine animatePutOnStackCoroutine;

    public PooledLinkedListNode<IUpdateEvent> updateListNode { get; set; }

    public override void Initialize()
    {
        base.Initialize();

        // Overwrites any loaded clear time, so a loaded crate without a destination gets the full
        // grace period again.
        this.deliverToClearTime = ParkInfo.ParkTime;

        // A loaded crate must re-register with its shop and queue a new delivery job.
        if ((isDeserialized) && (this.deliverTo != null))
        {
            this.deliverTo.addOrderedResourceDelivery(this);
            this.startDeliveryJob();
        }

        // Gives each crate a random yaw for its sticker so stacked crates don't look identical.
        Vector3 stickerAngles = this.sticker.transform.eulerAngles;
        stickerAngles.y = UnityEngine.Random.Range(0, 360);
        this.sticker.transform.eulerAngles = stickerAngles;

        if (this.resource.resourceTexture != null)
        {
            Renderer spriteRenderer = this.sticker.GetComponent<Renderer>();
            // A property block overrides the texture on this renderer only, without creating a
            // separate material instance.
            MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();
            spriteRenderer.GetPropertyBlock(propertyBlock);
            propertyBlock.SetTexture("_MainTex", this.resource.resourceTexture);
            spriteRenderer.SetPropertyBlock(propertyBlock);
        }

        gameController.park.addResourceDelivery(this);
    }

    /// <summary>
    /// Assigning the current destination again does nothing, so the job isn't cancelled and
    /// requeued.
    /// </summary>
    public void setDeliverTo(ProductShop deliverTo)
    {
        if (this.deliverTo == deliverTo) return;

        if (this.deliverTo != null)
        {
            this.deliverTo.removeOrderedResourceDelivery(this);
        }

        // Any running job targets the old shop, so it is cancelled before the destination changes.
        this.stopDeliveryJob();

        this.deliverTo = deliverTo;

        if (deliverTo == null)
        {
            // Clearing the destination starts the countdown that eventUpdate checks.
            this.deliverToClearTime = ParkInfo.ParkTime;
        }
        else
        {
            deliverTo.addOrderedResourceDelivery(this);
            this.startDeliveryJob();
        }
    }

    /// <summary>
    /// Queues a job only when there is a destination and no job, or the current job is no longer
    /// valid, so repeated calls don't stack jobs.
    /// </summary>
    public void startDeliveryJob()
    {
        if (this.deliveryJob == null || !this.deliveryJob.isValid())
        {
            if (this.deliverTo != null)
            {
                // The new job receives this crate; the deliveryJob field isn't set here.
                gameController.park.jobAgency.addJob(new DeliveryJob(this));
            }
        }
    }

    public void stopDeliveryJob()
    {
        if (this.deliveryJob != null)
        {
            gameController.park.jobAgency.cancelJob(this.deliveryJob);
            // Clearing the reference lets startDeliveryJob create a new job later.
            this.deliveryJob = null;
        }
    }

    /// <summary>
    /// Kills a crate only when it has no destination and the grace period since the destination was
    /// cleared has passed.
    /// </summary>
    public void eventUpdate()
    {
        if ((ParkInfo.ParkTime > deliverToClearTime + disappearAfterTime) && (this.deliverTo == null))
        {
            this.Kill();
        }
    }

    /// <summary>
    /// Unregisters from the shop, the park and any stack so nothing keeps pointing at the dead
    /// crate.
    /// </summary>
    protected override void onKill()
    {
        base.onKill();

        if (this.deliverTo != null)
        {
            this.deliverTo.removeOrderedResourceDelivery(this);
        }

        gameController.park.removeResourceDelivery(this);

        this.removeFromStack();
    }

    protected override void onPickup()
    {
        base.onPickup();

        // A picked-up crate is carried, so it must leave its stack.
        this.removeFromStack();
    }

    public void onHasBeenPutOnStack(DeliveryStack stack)
    {
        this.stack = stack;

        // The drop-in animation starts only once, and only on an active object, since a coroutine
        // can't run on an inactive one.
        if (animatePutOnStackCoroutine == null && gameObject.activeInHierarchy)
        {
            this.animatePutOnStackCoroutine = this.StartCoroutine(this.animatePutOnStack());
        }
    }

    public void onHasBeenRemovedFromStack(DeliveryStack stack)
    {
        // Ignores removals from any stack other than the current one.
        if (this.stack == stack)
        {
            this.stack = null;

            if (animatePutOnStackCoroutine != null)
            {
                this.StopCoroutine(this.animatePutOnStackCoroutine);
                this.animatePutOnStackCoroutine = null;
                // The animation starts from zero scale, so stopping it midway must restore full
                // size.
                this.transform.localScale = Vector3.one;
            }
        }
    }

    public void removeFromStack()
    {
        // Reactivates the object before leaving the stack.
        this.gameObject.SetActive(true);

        if (this.stack != null)
        {
            this.stack.removeDelivery(this);
        }
    }

    public bool isOnStack()
    {
        return this.stack != null;
    }

    public override Vector3 getPickupPosition()
    {
        if (this.isOnStack())
            return this.stack.pickupPosition;

        return base.getPickupPosition();
    }

    /// <summary>
    /// A crate parented to a carrier but not on a stack reports the carrier's position; otherwise
    /// its own transform position.
    /// </summary>
    public Vector3 getCurrentWorldPosition()
    {
        if (!this.isOnStack() && this.transform.parent != null)
        {
            Person person = this.GetComponentInParent<Person>();
            if (person != null)
            {
                return person.getCurrentWorldPosition();
            }
        }

        return this.transform.position;
    }

    /// <summary>
    /// Hides the crate, waits a random 0.1–0.3 real seconds, grows it 0.2 units above its spot,
    /// then lowers it into place.
    /// </summary>
    IEnumerator animatePutOnStack()
    {
        transform.localScale = Vector3.zero;

        // Real-time waits and unscaled deltas keep the animation running at the same speed
        // whatever the game speed.
        yield return new WaitForSecondsRealtime(UnityEngine.Random.Range (0.1f, 0.3f));

        Vector3 targetPosition = transform.position;
        Vector3 fromPosition = targetPosition;
        fromPosition.y += 0.2f;

        for (float t = 0; t < 1.0f; )
        {
            // At 6 per second the scale-in lasts about 1/6 second.
            t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 6);

            transform.localScale = Vector3.one * Mathfx.Berp(0, 1, t);
            transform.position = fromPosition;

            yield return null;
        }

        for (float t = 0; t < 1.0f; )
        {
            // At 4 per second the drop lasts about 1/4 second.
            t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 4);

            transform.position = Vector3.Lerp(fromPosition, targetPosition, Mathfx.Coserp(0, 1, t));

            yield return null;
        }

        this.animatePutOnStackCoroutine = null;
    }

    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.serialize(context, values);

        // Saves the resource by reference name; deserialize looks it up by that name.
        values.Add("resource", this.resource.getReferenceName());
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);

        string resourceName = (string)values["resource"];

        this.resource = ScriptableSingleton<AssetManager>.Instance.getReferenceableScriptableObject<Resource>(resourceName);
        // An unknown resource name makes the crate unusable, so it removes itself.
        if (this.resource == null)
        {
            Debug.LogWarning("A resource named \"" + resourceName + "\" doesn't exist. Deleting this delivery.");
            this.Kill();
        }
    }
}
