using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An area of land patches the player draws with the zoning tool. Employees assigned to a zone only wander and take
/// jobs inside it. A land patch knows its zone (LandPatch.Zone) and tells the zone when it is added or removed; the
/// park keeps the list of zones and saves them.
/// </summary>
public class Zone : IComparable<Zone>
{
    public delegate void OnChangedHandler();

    public event OnChangedHandler OnNameChanged;

    public event OnChangedHandler OnColorChanged;

    public event OnChangedHandler OnRemove;

    private readonly List<LandPatch> landPatches = new List<LandPatch>();

    private string name = string.Empty;

    private Color color = Color.white;

    public string Name
    {
        get { return name; }
        set
        {
            if (name == value)
            {
                return;
            }

            name = value;
            if (OnNameChanged != null)
            {
                OnNameChanged();
            }
        }
    }

    public Color Color
    {
        get { return color; }
        set
        {
            if (color == value)
            {
                return;
            }

            color = value;
            if (OnColorChanged != null)
            {
                OnColorChanged();
            }
        }
    }

    public void addLandPatch(LandPatch landPatch)
    {
        if (!landPatches.Contains(landPatch))
        {
            landPatches.Add(landPatch);
        }
    }

    public void removeLandPatch(LandPatch landPatch)
    {
        landPatches.Remove(landPatch);
    }

    public List<LandPatch> getLandPatches()
    {
        return landPatches;
    }

    public int getLandPatchesCount()
    {
        return landPatches.Count;
    }

    /// <summary>
    /// Whether the land patch at the position belongs to this zone.
    /// </summary>
    public bool contains(Vector3 position)
    {
        LandPatch landPatch = GameController.Instance.park.getTerrain(position);
        return landPatch != null && landPatch.Zone == this;
    }

    public Vector3 getCenterPoint()
    {
        if (landPatches.Count == 0)
        {
            return Vector3.zero;
        }

        Vector3 sum = Vector3.zero;
        for (int i = 0; i < landPatches.Count; i++)
        {
            sum += landPatches[i].CenterPosition;
        }

        return sum / landPatches.Count;
    }

    public List<Attraction> getAttractionsWithEntranceInZone()
    {
        List<Attraction> attractions = new List<Attraction>();
        foreach (Attraction attraction in GameController.Instance.park.getAttractions())
        {
            foreach (StationController stationController in attraction.getStationControllers())
            {
                if (stationController.getEntrance() != null && contains(stationController.getEntrance().centerPosition))
                {
                    attractions.Add(attraction);
                    break;
                }
            }
        }

        return attractions;
    }

    public List<Attraction> getAttractionsWithExitInZone()
    {
        List<Attraction> attractions = new List<Attraction>();
        foreach (Attraction attraction in GameController.Instance.park.getAttractions())
        {
            foreach (StationController stationController in attraction.getStationControllers())
            {
                if (stationController.getExit() != null && contains(stationController.getExit().centerPosition))
                {
                    attractions.Add(attraction);
                    break;
                }
            }
        }

        return attractions;
    }

    public List<ProductShop> getProductShopsInZone()
    {
        List<ProductShop> productShops = new List<ProductShop>();
        foreach (Shop shop in GameController.Instance.park.getShops())
        {
            ProductShop productShop = shop as ProductShop;
            if (productShop != null && contains(productShop.centerPosition))
            {
                productShops.Add(productShop);
            }
        }

        return productShops;
    }

    /// <summary>
    /// Deletes the zone: its land patches don't belong to it anymore and everyone listening (the park, employees
    /// assigned to it, windows) is told.
    /// </summary>
    public void remove()
    {
        foreach (LandPatch landPatch in landPatches.ToArray())
        {
            landPatch.Zone = null;
        }

        landPatches.Clear();

        if (OnRemove != null)
        {
            OnRemove();
        }
    }

    public int CompareTo(Zone other)
    {
        if (other == null)
        {
            return 1;
        }

        return string.Compare(Name, other.Name, StringComparison.CurrentCulture);
    }
}
