/*
 * Swings an image around its start position along a cosine wave, where size is the amplitude and
 * speed the angular rate against game time.
 */
using UnityEngine;
using UnityEngine.UI;

public class MovingFeedback : MonoBehaviour 
{
	public Image image;

	public bool vertically;
	public bool horizontally;
	public float size;
	public float speed;
	
	private Vector3 iconPos;
	
	public void Start () 
	{	
		// The rest position is captured once, so later edits to the image's position are
		// overwritten each frame.
		iconPos = image.transform.localPosition;
	}
	
	public void Update () 
	{
		if (this.vertically)
			image.transform.localPosition = this.iconPos + Vector3.up * (this.size * Mathf.Cos( this.speed * Time.time ));

		// With both flags set, this assignment replaces the vertical one, so only horizontal
		// motion shows.
		if (this.horizontally)
			image.transform.localPosition = this.iconPos + Vector3.right * (this.size * Mathf.Cos( this.speed * Time.time ));
    }
}
