/*
 * Adds a multiline comment, a backer ID and a pledge tier to a unique person.
 */
using System;
using UnityEngine;

[Serializable]
public class UniquePersonKickstarter : UniquePerson
{
	[Multiline] public string comment;
	public int backerID;
	public int pledgeTier;
}
