/*
 * Places copies of a prefab along a Dreamteck spline at roughly even horizontal spacing, using the
 * SplineFollower as a cursor that is reset and then advanced by distance. BuildInitialSupports
 * creates a fresh set, generates their meshes, disables the follower and parents the copies under
 * this object. SpecificUpdate runs from LateUpdate while editing or after ForceUpdate; it moves
 * the existing supports into place, instantiates more when needed and hides any surplus. Both
 * loops call MoveFollowerUntilReachingPostSeparation to find each next spot. Mesh counts and unit
 * lists are read back from the active child WoodenSupport components.
 */
using System;
using System.Collections.Generic;
using Dreamteck.Splines;
using UnityEngine;

/// <summary>
/// Places wooden supports along the follower's spline, one every <c>width</c> units.
/// Supports can be built once at the start of a level, or repositioned and reused
/// while editing. It can also get all of the active wooden support units.
/// </summary>

public class WoodenSupportBuilder : MonoBehaviour {
	[SerializeField]
	protected SplineFollower follower;
	[SerializeField]
	private GameObject supportPrefab;
	[SerializeField]
	private float width = 2.5f;
	/// <summary>
	/// While true, LateUpdate lays out all supports again every frame.
	/// </summary>
	protected bool editing = false;
	/// <summary>
	/// One-shot flag that the next SpecificUpdate clears.
	/// </summary>
	protected bool forceUpdate = false;
	/// <summary>
	/// Supports in spline order; SpecificUpdate reuses them by index, and surplus entries are
	/// hidden rather than destroyed.
	/// </summary>
	protected List<GameObject> woodenSupports = new List<GameObject> ();

	#region Getters & Setters

	public bool Editing {
		get { return editing; }
		set { editing = value; }
	}

	#endregion

	public void BuildInitialSupports () {
		if (follower == null || supportPrefab == null) {
			return;
		}
		if (follower.computer == null) {
			return;
		}
		SplineComputer computer = follower.computer;
		follower.SetPercent (0);
		follower.Restart (0);
		SplineResult evalResult = computer.Evaluate (0);
		float lastDistance = 0;
		Vector3 startDirection = evalResult.direction;
		float currentPercent = 0;
		SplineResult result = evalResult;
		// Clearing only drops the references; objects built earlier are not destroyed here.
		woodenSupports.Clear ();
		// Each pass places a support at the current point and then advances, so the point that
		// reaches 0.99 or beyond ends the loop without getting a support.
		while (currentPercent < 0.99) {
			GameObject support = Instantiate (supportPrefab) as GameObject;
			support.transform.position = result.position;
			Vector3 lookDirection = result.direction;
			// Zeroing y keeps each support upright, turning it only around the vertical axis to
			// follow the track.
			lookDirection.y = 0;
			support.transform.rotation = Quaternion.LookRotation (lookDirection);
			support.GetComponent <WoodenSupport> ().Show (true);
			support.GetComponent <WoodenSupport> ().FastGenerate ();
			result = MoveFollowerUntilReachingPostSeparation (ref lastDistance, ref startDirection);
			currentPercent = (float) result.percent;
			woodenSupports.Add (support);
		}
		// Supports are parented after the loop with worldPositionStays true, so their world poses
		// are kept.
		follower.enabled = false;
		foreach(GameObject supporter in woodenSupports) {
			supporter.transform.SetParent (transform, true);
		}
	}
		
	public void LateUpdate () {
		SpecificUpdate ();
	}

	public void SpecificUpdate () {
		if (!editing && !forceUpdate) {
			return;
		}
		if (forceUpdate) {
			forceUpdate = false;
		}
		if (follower == null || supportPrefab == null) {
			return;
		}
		if (follower.computer == null) {
			return;
		}
		SplineComputer computer = follower.computer;
		follower.SetPercent (0);
		follower.Restart (0);
		SplineResult evalResult = computer.Evaluate (0);
		float lastDistance = 0;
		Vector3 startDirection = evalResult.direction;
		int supportIndexPos = 0;
		float currentPercent = 0;
		SplineResult result = evalResult;
		while (currentPercent < 0.99) {
			// Existing supports are reused by index; new ones added on this path are not given
			// FastGenerate.
			if (supportIndexPos < woodenSupports.Count) {
				// We need to do an update
				woodenSupports[supportIndexPos].transform.position = result.position;
				Vector3 lookDirection = result.direction;
				lookDirection.y = 0;
				woodenSupports[supportIndexPos].transform.rotation = Quaternion.LookRotation (lookDirection);
				woodenSupports[supportIndexPos].GetComponent <WoodenSupport> ().Show (true);
			} else {
				GameObject support = Instantiate (supportPrefab) as GameObject;
				support.transform.position = result.position;
				Vector3 lookDirection = result.direction;
				lookDirection.y = 0;
				support.transform.rotation = Quaternion.LookRotation (lookDirection);
				support.transform.SetParent (transform, true);
				support.GetComponent <WoodenSupport> ().Show (true);
				woodenSupports.Add (support);
			}
			supportIndexPos++;
			result = MoveFollowerUntilReachingPostSeparation (ref lastDistance, ref startDirection);
			currentPercent = (float) result.percent;
		}
		// Leftover supports from a longer layout are hidden and kept for later reuse.
		if (supportIndexPos < woodenSupports.Count) {
			// We need to hide the extra ones
			while (supportIndexPos < woodenSupports.Count) {
				woodenSupports[supportIndexPos].GetComponent <WoodenSupport> ().Show (false);
				supportIndexPos++;
			}
		}
	}

	public void SetComputer (SplineComputer computer) {
		if (follower == null) {
			return;
		}
		follower.computer = computer;
	}

	public void ForceUpdate () {
		forceUpdate = true;
	}

	/// <summary>
	/// Resets the follower, jumps to lastDistance, then moves forward in steps of 1.6666666 along
	/// the spline until the straight-line distance from the start, with y ignored, reaches width,
	/// or until percent reaches 0.99. For example, with width 2.5 on a flat straight section, the
	/// first step gives 1.67, which is under 2.5, and the second gives 3.33, which stops the loop,
	/// so supports end up about 3.33 apart. lastDistance is written back so the next call starts
	/// from here.
	/// </summary>
	protected SplineResult MoveFollowerUntilReachingPostSeparation (ref float lastDistance, ref Vector3 startDirection) {
		float step = 1.6666666f;
		float currentDistance = lastDistance;
		follower.SetPercent (0);
		follower.Restart (0);
		follower.SetDistance (lastDistance);
		Vector3 startPos = follower.result.position;
		startPos.y = 0; // Clear y so that mesh is not in 3 dimensions.
		Vector3 currentPos = Vector3.zero;
		Vector3 distance;
		do {
			currentDistance += step;
			follower.SetDistance (currentDistance);
			currentPos = follower.result.position;
			currentPos.y = 0;
			distance = startPos - currentPos;
		} while (distance.magnitude < width && follower.result.percent < 0.99);
		lastDistance = currentDistance;
		startDirection = follower.result.direction;
		return follower.result;
	}

	public void OnDestroy () {
		woodenSupports.Clear ();
	}

	/// <summary>
	/// Adds up the mesh counts of active WoodenSupport components found anywhere under this
	/// transform.
	/// </summary>
	public int MeshesCount () {
		int count = 0;
		WoodenSupport[] supports = transform.GetComponentsInChildren <WoodenSupport> ();
		for (int i = 0, len = supports.Length; i < len; i++) {
			if (supports[i].gameObject.activeInHierarchy) {
				count += supports[i].MeshesCount ();
			}
		}
		return count;
	}

	public List<GameObject> GetWoodenSupportUnits () {
		// MeshesCount is used only as the starting capacity of the list.
		List<GameObject> unitsList = new List<GameObject> (MeshesCount ());
		WoodenSupport[] supports = transform.GetComponentsInChildren <WoodenSupport> ();
		for (int i = 0, iLen = supports.Length; i < iLen; i++) {
			// Both inactive supports and inactive units within active supports are skipped.
			if (!supports[i].gameObject.activeInHierarchy) {
				continue;
			}
			List<GameObject> units = supports[i].Units;
			for (int j = 0, jLen = units.Count; j < jLen; j++) {
				if (!units[j].activeInHierarchy) {
					continue;
				}
				unitsList.Add (units[j]);
			}
		}
		return unitsList;
	}
}
