using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Copper.Utils;

public class WaterGunPopupAnimation : MonoBehaviour {

	private const float startPosY = -213.0f;
	private const float endPosY = -5.0f;
	private const float upTime = 1.0f;
	private const float downTime = 1.35f;
	private const float FXTime = 0.2f;

	[SerializeField]
	private Image[] swimmingObjects;
	[SerializeField]
	private Image[] swimmingFXs;

	private System.Collections.IEnumerator anim;

	private List<Tween> tweens = new List<Tween>();

	/// <summary>
	/// The coroutine runs on CoroutineRunner instead of this component, so OnDisable stops it and
	/// kills its tweens itself.
	/// </summary>
	private void OnEnable() {
		anim = AnimationCoroutine();
		CoroutineRunner.RunCoroutine(anim);
	}

	private void OnDisable() {
		CoroutineRunner.StopCoroutine(anim);

		// tweens holds the tweens currently running, so every one of them is killed when the popup
		// closes.
		foreach(Tween tween in tweens) {
			tween.Kill();
		}

		tweens.Clear();
	}

	private System.Collections.IEnumerator AnimationCoroutine() {

		// swimmingFXs is indexed like swimmingObjects and must be at least as long.
		for(int i = 0, c = swimmingObjects.Length; i < c; i++) {
			
			Transform swimmingObject = swimmingObjects[i].transform;
			swimmingObject.localPosition = new Vector3(swimmingObject.localPosition.x, startPosY, swimmingObject.localPosition.z);

			Image swimmingFX = swimmingFXs[i];
			swimmingFX.enabled = false;
			swimmingFX.color = Color.white;
		}

		int j = 0;
		Transform t = swimmingObjects[j].transform;
		Tween tween = t.DOLocalMoveY(endPosY, upTime);

		Tween tween3 = null;
		Tween tween4 = null;

		Image prevImg = null;

		// Each object rises in turn and its splash plays; as it sinks, the next object rises, and
		// the sequence wraps to the first.
		while(isActiveAndEnabled) {

			t = swimmingObjects[j].transform;
			Image img = swimmingFXs[j];

			// last duck
			if(j == swimmingObjects.Length-1) {
				t.localRotation = Quaternion.Euler(0, 0, -55);
				tween4 = t.DOLocalRotate( new Vector3(0, 0, +55), 2.35f, RotateMode.Fast);
			}

			tweens.Clear();
			tweens.Add(tween4); // might not be pertinent enough to be added but does not matter as long as it will be killed on disable
			tweens.Add(tween);
			if(tween3 != null) {
				tweens.Add(tween3);
				// After the first pass, the previous object's sinking (tween3, downTime) runs
				// alongside the next one's rising.
				yield return tween.WaitForCompletion();

				tweens.Clear();
				tweens.Add(tween4); // might not be pertinent enough to be added but does not matter as long as it will be killed on disable
				tweens.Add(tween3);
				yield return tween3.WaitForCompletion();
				if(prevImg != null) {
					img.enabled = false;
					img.color = Color.white;
				}
			}
			else {
				yield return tween.WaitForCompletion();

				tweens.Clear();
				tweens.Add(tween4); // might not be pertinent enough to be added but does not matter as long as it will be killed on disable
				// The first pass has no sinking tween, so it waits the 0.35 s difference between
				// downTime and upTime to keep the same timing.
				yield return new WaitForSeconds(downTime - upTime);
			}

			img.enabled = true;
			img.transform.localScale = Vector3.zero;
			
			Tween tween2 = img.transform.DOScale(Vector3.one, FXTime);
			
			tweens.Clear();
			tweens.Add(tween4); // might not be pertinent enough to be added but does not matter as long as it will be killed on disable
			tweens.Add(tween2);

			yield return tween2.WaitForCompletion();

			Transform tn = swimmingObjects[(j + 1) % swimmingObjects.Length].transform;
			tween = tn.DOLocalMoveY(endPosY, upTime);

			tween2 = img.DOFade(0, FXTime);
			tween3 = t.DOLocalMoveY(startPosY, downTime);

			tweens.Clear();
			tweens.Add(tween4); // might not be pertinent enough to be added but does not matter as long as it will be killed on disable
			tweens.Add(tween);
			tweens.Add(tween2);
			tweens.Add(tween3);

			yield return tween2.WaitForCompletion();

			prevImg = img;
			j = (j + 1) % swimmingObjects.Length;
		}
	}
}
