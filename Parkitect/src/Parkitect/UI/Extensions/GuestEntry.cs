/*
 * Specialises the generic person list entry for guests and adds no members.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

namespace Parkitect.UI.Extensions
{
	public class GuestEntry : PersonEntry<Guest> { }
}
