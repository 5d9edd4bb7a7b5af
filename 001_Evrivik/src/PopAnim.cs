/*
 * Plays a pop-in on a UI element: its scale grows from startingScale times the resting scale to
 * the resting scale, then wobbles in a damped sine before settling. UpdatePosition must capture
 * the resting scale, position and size first. Until then Replay does nothing, and Update and
 * LateUpdate retry it every frame until a call succeeds. The Play coroutine writes the target
 * scale to a field and sets a flag, and LateUpdate applies it through Refresh, either as a scale
 * or, with slide on, as an offset along one axis. A TapAnim on the same object is stopped before
 * each replay.
 */
using System.Collections;
using UnityEngine;

public class PopAnim : MonoBehaviour {
	private const float speed = 1.5f;
	private const float freq = 2.0f;
	private const float decay = 8.0f;

	private const float dur = 0.2f;
	private const float amp = 5f;

	public bool slide = false;
	public bool replayOnEnable = true;
	public bool horizontal = true;
	public bool vertical = true;
	[Tooltip("Up/Right = -1, Down/Left = 1")]
	public int sign = -1;
	public float bias = 200.0f;
	private const float last = 1.01f;

	private const float w = 2.0f * Mathf.PI * freq;

	public float startingScale = 0.0f;

	private RectTransform rectTransform;

	private Vector3 maxScale = Vector3.one;
	private Vector2 size = Vector2.zero;

	private Vector3 localScale;
	private Vector3 localPosition;

	private float mag;

	private bool positionUpdated = false;

	private bool isPlaying = false;
	private bool hasToUpdate = false;

	private bool first = true;

	// Use this for initialization
	void Start() {
		if (!positionUpdated) {
			UpdatePosition();
		}
	}

	// Update is called once per frame
	void Update() {
		if (first) {
			Replay();
		}
	}

	public void UpdatePosition(bool all = true) {
		if (all) {
			TapAnim tapAnim = GetComponent<TapAnim>();
			if (tapAnim) {
				tapAnim.UpdatePosition(false);
			}
		}

		if (transform.localScale != Vector3.zero) {
			maxScale = transform.localScale;
		}
		else {
			maxScale = Vector3.one;
		}

		mag = amp;

		if (!rectTransform) {
			rectTransform = GetComponent<RectTransform>();
		}

		if (rectTransform) {
			float magnitude = rectTransform.sizeDelta.magnitude;
			if (magnitude > 0) {
				// Smaller elements get a larger wobble: with bias 200 and a 100x100 sizeDelta
				// (magnitude about 141.4), mag is 200 / (0.2 * 141.4), about 7.07.
				mag = bias / (dur * magnitude);
			}
		}

		localPosition = transform.localPosition;
		if (rectTransform) {
			size = rectTransform.sizeDelta;
		}
		else {
			size = localPosition;
		}

		positionUpdated = true;
	}

	void OnEnable() {
		if (replayOnEnable) {
			Replay();
		}
	}

	public void Replay() {
		// Replay is ignored until UpdatePosition has run; only then is first cleared, which ends
		// the per-frame retries.
		if (positionUpdated) {
			first = false;
			TapAnim tapAnim = GetComponent<TapAnim>();
			if (tapAnim) {
				tapAnim.Stop();
			}
			Stop();
			if (enabled) {
				StartCoroutine(Play());
			}
		}
	}

	void LateUpdate() {
		if (first) {
			Replay();
		}

		if (hasToUpdate) {
			Refresh();
			hasToUpdate = false;
		}
	}

	IEnumerator Play() {
		if (!isPlaying) {
			isPlaying = true;
			localScale = startingScale * maxScale;
			hasToUpdate = true;
			yield return null;

			float t = 0.0f;
			while (t < dur) {
				localScale = Vector3.Lerp(startingScale * maxScale, maxScale, t/dur);
				hasToUpdate = true;
				yield return null;
				t += speed * Time.deltaTime;
			}

			t -= dur;
			while (t < last) {
				// With w = 4π, the offset mag·sin(wt)/(w·e^(8t)) is zero at t = 0 and shrinks by a
				// factor of e^8 per unit of t, so the wobble is negligible well before t reaches
				// 1.01.
				localScale = (1.0f + mag * (Mathf.Sin(w * t)/(w * Mathf.Exp(decay * t)))) * maxScale;
				hasToUpdate = true;
				yield return null;
				t += speed * Time.deltaTime;
			}
			Stop();
		}
	}

	public void Stop() {
		if (isPlaying) {
			transform.localScale = maxScale;
			if (slide) {
				if (horizontal) {
					Vector3 pos = transform.localPosition; pos.x = localPosition.x; transform.localPosition = pos;
				}
				else if (vertical) {
					Vector3 pos = transform.localPosition; pos.y = localPosition.y; transform.localPosition = pos;
				}
			}
			hasToUpdate = false;
			isPlaying = false;
		}

		StopAllCoroutines();
	}

	void Refresh() {
		if (slide) {
			if (horizontal) {
				// The slide offset grows with the distance from the resting scale: with sign -1,
				// width 100 and a scale of 0.5 against a resting 1, x moves by -50.
				Vector3 pos = transform.localPosition; pos.x = localPosition.x + sign * size.x * (maxScale.x - localScale.x); transform.localPosition = pos;
			}
			else if (vertical) {
				Vector3 pos = transform.localPosition; pos.y = localPosition.y + sign * size.y * (maxScale.y - localScale.y); transform.localPosition = pos;
			}
		}
		else {
			if (!horizontal) {
				Vector3 scale = localScale; scale.x = maxScale.x; transform.localScale = scale;
			}
			else if (!vertical) {
				Vector3 scale = localScale; scale.y = maxScale.y; transform.localScale = scale;
			}
			else {
				transform.localScale = localScale;
			}
		}
	}
}
