using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Drives one 2D reward burst (the FX2D template cloned by CelebrationFXManager): the icons under
/// the template's slots burst out at the origin, then fly to fxDestinationPos. onStartedCallback
/// runs when they reach it (the HUD bar then pulses and counts), onFinishedCallback gets
/// onFinishedCallbackParameter, then the burst is destroyed.
/// </summary>
public class VFX2DAnimationController : MonoBehaviour
{
	// The template sets the durations; half a second each is chosen here for one without them.
	[SerializeField] private float explosionDuration = 0.5f;
	[SerializeField] private float flightDuration = 0.5f;

	public Vector3 fxDestinationPos;
	public Action onStartedCallback;
	public Action<object> onFinishedCallback;
	public object onFinishedCallbackParameter;

	// The caller sets the fields right after Instantiate; Start runs after that.
	private IEnumerator Start()
	{
		yield return new WaitForSeconds(explosionDuration);

		Transform root = transform;
		int childCount = root.childCount;
		Vector3[] startPositions = new Vector3[childCount];
		for (int i = 0; i < childCount; i++)
		{
			startPositions[i] = root.GetChild(i).position;
		}

		float elapsed = 0f;
		while (elapsed < flightDuration)
		{
			elapsed += Time.deltaTime;
			float t = Mathf.Clamp01(elapsed / flightDuration);
			for (int i = 0; i < childCount; i++)
			{
				root.GetChild(i).position = Vector3.Lerp(startPositions[i], fxDestinationPos, t);
			}
			yield return null;
		}

		if (onStartedCallback != null)
		{
			onStartedCallback();
		}
		if (onFinishedCallback != null)
		{
			onFinishedCallback(onFinishedCallbackParameter);
		}
		Destroy(gameObject);
	}
}
