/*
 * Keeps a guest's experiences in the order they were added and notifies subscribers of each new
 * one.
 */
using UnityEngine;
using System.Collections.Generic;

public class ExperienceLog : SerializedRawObject {

	[Serialized]
	private List<Experience> experiences = new List<Experience>();

	public MainThreadEvent<Experience> OnNewExperience = new MainThreadEvent<Experience>();

	public void addExperience(Experience experience) {
		this.experiences.Add(experience);
		// The event is raised after the Add, so handlers already find the new entry in the list
		// returned by getExperiences.
		this.OnNewExperience.raise(experience);
	}

	public List<Experience> getExperiences() {
		// Returns the stored list itself, not a copy, so changes made by callers affect this log.
		return this.experiences;
	}

}
