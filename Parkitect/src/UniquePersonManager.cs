/*
 * Keeps a catalogue of special people and a pool of their ids that can be drawn at random,
 * reserved and returned. OnEnable rebuilds everything: kickstarter persons, then regular unique
 * persons, get consecutive ids equal to their list index, all start available, and staff members
 * are recorded. getRandomAvailableUniquePersonId only picks an id; callers reserve it separately
 * and return it when done.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// ReSharper disable once CheckNamespace
public class UniquePersonManager : ScriptableSingleton<UniquePersonManager> {
    [SerializeField] private UniquePerson[] uniquePersons;
    [SerializeField] private UniquePersonKickstarter[] kickstarterPersons;

    [NonSerialized] private List<UniquePerson> totalUniquePersons = new List<UniquePerson>();
    [NonSerialized] private List<int> totalAvailableUniquePersons = new List<int>();
    [NonSerialized] private List<int> parkitectStaffPersons = new List<int>();

    public void OnEnable() {
        this.totalUniquePersons.Clear();
        this.totalAvailableUniquePersons.Clear();
        this.parkitectStaffPersons.Clear();
        
        foreach (UniquePerson uniquePerson in this.kickstarterPersons) {
            this.addAvailableUniquePerson(uniquePerson);
        }

        foreach (UniquePerson uniquePerson in this.uniquePersons) {
            this.addAvailableUniquePerson(uniquePerson);
            if (uniquePerson.isParkitectStaff) {
                this.parkitectStaffPersons.Add(uniquePerson.id);
            }
        }
    }

    private void addAvailableUniquePerson(UniquePerson uniquePerson) {
        // Ids are reassigned on every rebuild, so a person's id depends on its position across the
        // two serialized arrays.
        uniquePerson.id = this.totalUniquePersons.Count;
        this.totalUniquePersons.Add(uniquePerson);
        this.totalAvailableUniquePersons.Add(uniquePerson.id);
    }

    /// <summary>
    /// Merges new backers, skipping any backerID already present; they receive ids only at the next
    /// OnEnable.
    /// </summary>
    public void addKickstarterPersons(List<UniquePersonKickstarter> newKickstarterPersons) {
        List<UniquePersonKickstarter> kickstarterList = new List<UniquePersonKickstarter>(this.kickstarterPersons);
        foreach (UniquePersonKickstarter kickstarterPerson in newKickstarterPersons) {
            if(kickstarterList.FindIndex(x => x.backerID == kickstarterPerson.backerID) < 0)
                kickstarterList.Add(kickstarterPerson);
        }

        this.kickstarterPersons = kickstarterList.ToArray();
    }

    public UniquePerson getUniquePerson(int id) {
        if (id < 0 || id >= this.totalUniquePersons.Count) {
            return null;
        }
        return this.totalUniquePersons[id];
    }

    public int getRandomAvailableUniquePersonId() {
        if (this.totalAvailableUniquePersons.Count <= 0) {
            return -1;
        }

        // Range with int bounds excludes the upper bound, so index stays within the list.
        int index = UnityEngine.Random.Range(0, this.totalAvailableUniquePersons.Count);
        int id = this.totalAvailableUniquePersons[index];
        return id;
    }

    public void reserveAvailableUniquePersonId(int id) {
        // Removes one occurrence; removing an id that is not available does nothing.
        this.totalAvailableUniquePersons.Remove(id);
    }

    public void returnAvailableUniquePersonId(int id) {
        // The availability check keeps an id from being added twice.
        if (!this.isUniquePersonIdAvailable(id)) {
            this.totalAvailableUniquePersons.Add(id);
        }
    }

    public bool isUniquePersonIdAvailable(int id) {
        return this.totalAvailableUniquePersons.Contains(id);
    }

    public bool isParkitectStaff(int id) {
        return this.parkitectStaffPersons.Contains(id);
    }

    public List<int> getParkitectStaffIDs() {
        // Returns the internal list itself, so changes made by callers also change
        // isParkitectStaff.
        return this.parkitectStaffPersons;
    }

    public int getUniquePersonIdByTag(UniquePerson.Tag tag) {
        // Returns the lowest id carrying the tag, or -1 when none has it.
        foreach (var uniquePerson in this.totalUniquePersons) {
            if (uniquePerson.tag == tag) {
                return uniquePerson.id;
            }
        }

        return -1;
    }
}
