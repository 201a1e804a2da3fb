/*
 * Contract that scores a person's interest in walking to a block.
 */
using UnityEngine;

public interface WalkToInterestCalculator
{
	float calculateInterest(Block block, Person person);

	bool enforceTriggerOnReachNewBlock(Person person);
}
