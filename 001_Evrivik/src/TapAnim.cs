/*
 * Shrinks one or more target transforms while a pointer is held down on this object, and restores
 * them on release. Pressing starts a coroutine that lerps from the resting scale to scale times it
 * over a short time, then holds. Releasing stops the coroutine and snaps the targets back. With no
 * targets set, the object's own transform is used. It shares setup with a PopAnim on the same
 * object and stops that PopAnim, unless it slides, before playing.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
 
public class TapAnim : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
	private const float speed = 1.0f;
	private const float dur = 0.1f;

	public float scale = 0.9f;

	private Vector3 maxScale = Vector3.one;

	private Vector3 minScale;

	public Transform[] target;

	private bool first = true;

	// Use this for initialization
	void Start () {
		if (first) {
			UpdatePosition();
		}
	}

	public void UpdatePosition(bool all = true) {
		if (all) {
			PopAnim popAnim = GetComponent<PopAnim>();
			if (popAnim) {
				popAnim.UpdatePosition(false);
			}
		}

		if (target == null || target.Length < 1) {
			target = new Transform[1];
			target[0] = transform;
		}

		// The resting scale comes from the first target only and is applied to all of them.
		if (target[0].localScale != Vector3.zero) {
			maxScale = target[0].localScale;
		}
		else {
			maxScale = Vector3.one;
		}
		
		minScale = scale * maxScale;
		first = false;
	}

	public void OnPointerDown(PointerEventData eventData) {
		Replay();
	}

	public void Replay() {
		if (!first) {
			PopAnim popAnim = GetComponent<PopAnim>();
			if (popAnim && !popAnim.slide) {
				popAnim.Stop();
			}
			Stop();
			if (enabled) {
				StartCoroutine(Play());
			}
		}
	}

	public void OnPointerUp(PointerEventData eventData) {
		if (!first) {
			Stop();
		}
	}

	IEnumerator Play() {
		for (int i = 0, iLen = target.Length; i < iLen; ++i) {
			target[i].localScale = maxScale;
		}
		yield return null;

		float t = 0.0f;
		while (t < dur) {
			Vector3 localScale = Vector3.Lerp(maxScale, minScale, t/dur);
			for (int i = 0, iLen = target.Length; i < iLen; ++i) {
				target[i].localScale = localScale;
			}
			yield return null;
			t += speed * Time.deltaTime;
		}
		for (int i = 0, iLen = target.Length; i < iLen; ++i) {
			target[i].localScale = minScale;
		}
	}

	public void Stop() {
		if (!first) {
			for (int i = 0, iLen = target.Length; i < iLen; ++i) {
				target[i].localScale = maxScale;
			}
		}
		
		StopAllCoroutines();
	}
}
