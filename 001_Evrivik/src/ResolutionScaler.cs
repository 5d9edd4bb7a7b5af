/*
 * On Awake, sets the RectTransform's width so its aspect ratio matches the screen's, keeping its
 * current height.
 */
using UnityEngine;
 
public class ResolutionScaler : MonoBehaviour {
	void Awake() {
		RectTransform rectTransform = gameObject.GetComponent<RectTransform>();
		if (rectTransform) {
      rectTransform.SetWidth(rectTransform.GetHeight() * Screen.width / Screen.height);
		}
	}
}
