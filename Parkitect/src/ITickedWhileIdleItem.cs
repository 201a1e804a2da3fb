/*
 * Item that is ticked with a person and the elapsed time while idle.
 */
using UnityEngine;

public interface ITickedWhileIdleItem
{
	void tick( Person person, float deltaTime );
}
