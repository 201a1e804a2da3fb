/*
 * Base for jobs on one attraction, where assignment, zone membership and workability all depend on
 * finding a station exit. getAttractionExitForRepair scans the station controllers from a saved
 * stationIndex and returns the first exit it finds, moving the index past stations that have none.
 * onCanCurrentlyNotBeWorkedOnByAnyone bumps the index so that later scans start at the next
 * station.
 */
using UnityEngine;
using System;
using System.Linq;

public abstract class AttractionJob : Job, ISubjectJob
{
    [SerializedReference]
    public Attraction attraction { get; private set; }
    
    [Serialized]
    int stationIndex = 0;
     
    public BuildableObject subject { get { return attraction; } }

    public AttractionJob(Attraction attraction)
    {
        this.attraction = attraction;
    }

    /*
     *  Public Job Methods
     *
     */
    public Exit getAttractionExitForRepair()
    {
        if (attraction == null)
            return null;

        var stations = attraction.getStationControllers();
        // Wraps back to the first station once the index has run past the list, for example after
        // repeated bumps.
        if (stationIndex >= stations.Count)
            stationIndex = 0;

        // Stations before stationIndex are not checked in this scan; with 3 stations and index 1,
        // only stations 1 and 2 are tried.
        for (int i = stationIndex; i < stations.Count; i++)
        {
            var exit = stations[i].getExit();
            if (exit != null)
                return exit;
            else
                stationIndex = i + 1;
        }

        return null;
    }

    public override void onCanCurrentlyNotBeWorkedOnByAnyone()
    {
        base.onCanCurrentlyNotBeWorkedOnByAnyone();
        stationIndex++;
    }

    public override bool canBeAssignedTo(Employee employee)   // allocated by station exit
    {
        var exit = getAttractionExitForRepair();
        // A missing or unreachable exit rejects the employee before the proximity test runs.
        if (exit == null || !ConnectivityMapper.Instance.canReachEmployees(employee.cachedTransform.position, exit.centerPosition))
            return false;

        return isWithinProximity(employee.cachedTransform.position, exit.centerPosition);
    }

    public override bool belongsToZone(Zone zone)       // allocated by station exit
    {
        return zone.contains(getAttractionExitForRepair().centerPosition);
    }

    public override bool hasBecomeIrrelevant()
    {
        return base.hasBecomeIrrelevant() || attraction == null;
    }

    public override bool canBeWorkedOn()
    {
        return getAttractionExitForRepair() != null;
    }
}
