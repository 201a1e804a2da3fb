/*
 * An attraction maintenance job for mechanics whose ride-maintenance task is enabled. The rest of
 * the eligibility check comes from AttractionJob. Assignment switches the mechanic to
 * MaintainAttractionBehaviour with this job attached.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable()]
public class MaintainAttractionJob : AttractionJob
{
    /// <summary>
    /// The parameterless form passes a null attraction to the base.
    /// </summary>
    public MaintainAttractionJob() : base(null)
    {
    }

    public MaintainAttractionJob(Attraction attraction) : base(attraction) { }

    public override bool canBeAssignedTo(Employee employee)
    {
        if (!(employee is Mechanic) || !(employee as Mechanic).taskMaintainRides)
            return false;

        return base.canBeAssignedTo(employee);
    }

    protected override void onAssignTo(Employee employee)
    {
        MaintainAttractionBehaviour behaviour = employee.getBehaviour<MaintainAttractionBehaviour>();
        behaviour.job = this;
        employee.changeBehaviour(behaviour);
    }

    public override string getDescription()
    {
        return I18N.GetString("Maintain {0}", attraction.getCustomizedColorizedName());
    }

    public override Sprite getIcon()
    {
        return UIAssetManager.Instance.jobIconMaintenance;
    }
}
