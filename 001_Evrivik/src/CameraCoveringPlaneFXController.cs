using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A plane in front of the camera that covers the view, lets a long park change run behind it,
/// then uncovers. OnCameraCoveredCallback runs once the camera is covered and is given the action
/// that starts the uncovering; OnAnimationDoneCallback runs once uncovered, then the plane is
/// destroyed.
/// </summary>
public class CameraCoveringPlaneFXController : MonoBehaviour
{
	// The prefab sets the durations; half a second each is chosen here for a plane without one.
	[SerializeField] private float coverDuration = 0.5f;
	[SerializeField] private float uncoverDuration = 0.5f;

	public Action<Action> OnCameraCoveredCallback;
	public Action OnAnimationDoneCallback;

	private bool coveredWorkDone;

	private IEnumerator Start()
	{
		yield return new WaitForSeconds(coverDuration);

		if (OnCameraCoveredCallback != null)
		{
			OnCameraCoveredCallback(OnCoveredWorkDone);
			while (!coveredWorkDone)
			{
				yield return null;
			}
		}

		yield return new WaitForSeconds(uncoverDuration);

		if (OnAnimationDoneCallback != null)
		{
			OnAnimationDoneCallback();
		}
		Destroy(gameObject);
	}

	private void OnCoveredWorkDone()
	{
		coveredWorkDone = true;
	}
}
