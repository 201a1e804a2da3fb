/*
 * Places a floating buoy deco with its own anchor resting on the terrain below, and draws rope
 * connections to other buoys close by. A placed, non-preview buoy creates its anchor and registers
 * both in the park's terraform registry, at its floored tile, and in the park's buoy list.
 * onBuoyAdded and onBuoyRemoved are the entry points for adding and dropping links as other buoys
 * come and go, with each pair linked from the lower instance ID only. A preview buoy instead
 * rebuilds its own links each time it is positioned. Terraforming moves the anchor back to the
 * ground and redraws its string.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class Buoy : Deco
{
    public Transform hook;

    public LineRenderer stringRenderer;

    public BuoyAnchor anchorGO;
    public BuoyConnection buoyConnectionGO;

    private BuoyAnchor anchor;
    private List<BuoyConnection> buoyConnections = new List<BuoyConnection>();

    public override void Initialize()
    {
        base.Initialize();

        if (!isPreview)
        {
            // Only placed buoys get an anchor; a preview keeps anchor null, so positionAnchor and
            // onKill skip it.
            anchor = Instantiate(anchorGO);
            positionAnchor();

            // The tile key is the floored x/z of the current position, and onKill recomputes the
            // same key to unregister.
            gameController.park.tileTerraformingChangeRegistry.addObject(this, Mathf.FloorToInt(transform.position.x), Mathf.FloorToInt(transform.position.z));
            gameController.park.addBuoy(this);
        }
    }

    protected override void onKill()
    {
        base.onKill();

        gameController.park.tileTerraformingChangeRegistry.removeObject(this, Mathf.FloorToInt(transform.position.x), Mathf.FloorToInt(transform.position.z));

        gameController.park.removeBuoy(this);

        if (anchor != null)
        {
            DestroyPart(anchor.gameObject);
        }
    }

    public override void onPositionedForPreview()
    {
        base.onPositionedForPreview();

        if (hook == null) return;

        // remove no longer needed connections
        for (int i = buoyConnections.Count - 1; i >= 0; i--)
        {
            BuoyConnection connection = buoyConnections[i];
            if (!isInConnectionRange(connection.buoy2))
            {
                DestroyPart(connection.gameObject);
                buoyConnections.RemoveAt(i);
            }
        }

        // Any park buoy in range that this preview is not yet linked to gets a new connection
        // owned by this buoy.
        foreach (Buoy buoy in gameController.park.buoys)
        {
            // new connections are created here
            if (isInConnectionRange(buoy))
            {
                bool hasConnection = false;
                foreach (BuoyConnection connection in buoyConnections)
                {
                    if (connection.buoy2 == buoy)
                    {
                        hasConnection = true;
                        break;
                    }
                }

                if (!hasConnection)
                {
                    connectTo(buoy);
                }
            }
        }
    }

    public void onBuoyAdded(Buoy buoy)
    {
        if (hook == null || buoy.hook == null) return;

        if (buoy == this)
        {
            foreach (Buoy otherBuoy in gameController.park.buoys)
            {
                // When this buoy is the one added, it links only to buoys with a higher instance
                // ID. Its own ID is never less than itself, so it never links to itself, and a
                // pair is owned by its lower-ID buoy only.
                if (GetInstanceID() < (otherBuoy.GetInstanceID()))
                {
                    connectTo(otherBuoy);
                }
            }
        }
        else if (GetInstanceID() < buoy.GetInstanceID()) // only create one buoy connection
        {
            connectTo(buoy);
        }
    }

    private void connectTo(Buoy buoy)
    {
        if (hook == null || buoy.hook == null) return;

        if (isInConnectionRange(buoy))
        {
            // The connection is parented to this buoy's transform, so it moves and is destroyed
            // together with this buoy.
            BuoyConnection connection = Instantiate(buoyConnectionGO, transform);
            connection.setBuoys(this, buoy, isPreview);

            buoyConnections.Add(connection);
        }
    }

    private bool isInConnectionRange(Buoy buoy)
    {
        if (buoy == null) return false;

        var b1 = transform.position;
        b1.y = 0;
        var b2 = buoy.transform.position;
        b2.y = 0;
        var distance = Vector3.Distance(b1, b2);

        // Buoys link when their horizontal distance lies between 0.2 and 1.05 and their heights
        // differ by under 0.2. Two buoys 1 unit apart on the same water link, but not at 1.1 apart
        // or with a 0.25 height gap. The lower bound also excludes the buoy itself at distance 0.
        return distance > 0.2f && distance < 1.05f && Mathf.Abs(transform.position.y - buoy.transform.position.y) < 0.2f;
    }

    public void onBuoyRemoved(Buoy buoy)
    {
        // Drops every connection that has the removed buoy at either end, walking backwards so
        // removals do not skip entries.
        for (int i = buoyConnections.Count - 1; i >= 0; i--)
        {
            BuoyConnection connection = buoyConnections[i];
            if (connection.buoy1 == buoy || connection.buoy2 == buoy)
            {
                buoyConnections.RemoveAt(i);
                DestroyPart(connection.gameObject);
            }
        }
    }

    public override void onTileTerraformed()
    {
        base.onTileTerraformed();

        positionAnchor();
    }

    private void positionAnchor()
    {
        if (anchor == null) return;

        // The anchor is placed on the terrain point under the buoy, so it follows the ground after
        // terraforming.
        anchor.transform.position = gameController.park.getTerrainPointAt(transform.position);

        updateAnchorString();
    }

    private void updateAnchorString()
    {
        if (stringRenderer == null) return;

        // The string runs from the buoy itself down to the anchor's hook point.
        stringRenderer.SetPosition(0, transform.position);
        stringRenderer.SetPosition(1, anchor.hookPosition.position);
    }

    public override void onOpenInfoWindow()
    {
        base.onOpenInfoWindow();

        // I highly doubt we'll run into any problems so we won't keep track of that coroutine.
        StopCoroutine("animatePoke");
        // Stopping by name first ends a poke still running, so two bobbing animations never fight
        // over the position.
        StartCoroutine("animatePoke");
    }

    /// <summary>
    /// Plays a splash sound and spawns a splash effect that is destroyed after 2 seconds. The buoy
    /// then bobs for about 1.33 seconds of unscaled time, since t grows by 0.75 per second. Each
    /// step sets the position from the start point minus a downward offset from Mathfx.Berp, then
    /// redraws the anchor string so it stays attached.
    /// </summary>
    private IEnumerator animatePoke()
    {
        ScriptableSingleton<SoundAssetManager>.Instance.personWaterSplashEnter.playFlat(transform);

        var splashes = Instantiate(ScriptableSingleton<AssetManager>.Instance.drowningSplashdownGO);
        splashes.transform.position = transform.position;
        Destroy(splashes.gameObject, 2);

        var startPosition = transform.position;
        float t = 0;
        while (t < 1)
        {
            t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 0.75f);
            transform.position = startPosition + Vector3.down * Mathfx.Berp(0.25f, 0, t);

            updateAnchorString();

            yield return null;
        }
    }
}
