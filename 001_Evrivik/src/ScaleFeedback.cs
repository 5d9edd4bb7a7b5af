/*
 * Pulses an Image's scale every frame between scale times its base scale and the base scale
 * itself, driven by PingPong on elapsed time, while pinning its local position to the value
 * captured at Start.
 */
using UnityEngine;
using UnityEngine.UI;
 
public class ScaleFeedback : MonoBehaviour {

	public Image image;

	Vector3 iconPos;
	Vector3 iconScl;

	public float speed;
	public float scale;

	public bool useDefaultScale;

	public void Start () {
		iconPos = image.transform.localPosition;
		if (useDefaultScale)
		{
			iconScl = image.transform.localScale;
		}
		else
		{
			iconScl = Vector3.one;
		}
	}
	
	public void Update () {
		image.transform.localPosition = iconPos;
		image.transform.localScale = Vector3.Lerp(scale * iconScl, iconScl, Mathf.PingPong(speed * Time.time, 1));
	}
}
