/*
 * Holds the two GameObject groups for a toggle's on and off states.
 */
using UnityEngine;

public class HudToggleContentSwitcher : MonoBehaviour 
{
	public GameObject toggleOnGroup;

	public GameObject toggleOffGroup;
}
