/*
 * Base for survey graphs: subclasses fill ten buckets from a random sample of park guests and
 * supply titles and axis labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class GraphResult : SerializedRawObject
{
	/// <summary>
	/// The integer overload of Random.Range excludes its max, so skew is -2, -1, 0 or 1.
	/// </summary>
	protected float skew = UnityEngine.Random.Range(-2, 2);

	protected float fuzzyRange = 15f;

	protected float spread = 2f;

	public abstract void calculate(float reach);

	public abstract string getGraphTitle();

	public abstract string getYAxisTitle();

	public abstract string getXAxisTitle();

	public abstract List<Vector2> getResults();

	public virtual string formatXAxisLabel(int value)
	{
		return value + "%";
	}

	protected List<Guest> getPopulation(float reach)
	{
		// Each guest is kept when a random value in [0,1] exceeds 1 - reach, so roughly a fraction
		// reach of guests is sampled; reach 0 keeps none.
		return GameController.Instance.park.getGuests().Where((Guest g) => UnityEngine.Random.value > 1f - reach).ToList();
	}
}
