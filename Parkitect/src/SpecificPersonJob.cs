/*
 * A base for jobs reserved for one person: only the employee that is that exact person object can
 * be assigned.
 */
using System;
using UnityEngine;

[Serializable]
public abstract class SpecificPersonJob : Job
{
    [SerializedReference]
    protected Person person;

    public SpecificPersonJob()
    {

    }

    public SpecificPersonJob(Person person)
    {
        this.person = person;
    }

    public override bool canBeAssignedTo(Employee employee)
    {
        return employee == this.person;
    }
}
