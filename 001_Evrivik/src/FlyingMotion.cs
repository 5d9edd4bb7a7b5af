/*
 * Loops an object along a path: while playing, it turns about its Y axis at rotate degrees per
 * second and moves forward at speed units per second. Once elapse passes duration, it snaps back
 * to the start pose captured in Start, shifted sideways by up to random, waits delay seconds and
 * resumes.
 */
using UnityEngine;
using Copper.Utils;
using System.Collections;

public class FlyingMotion : MonoBehaviour
{
	public bool playing;
	public float random;
	public float speed;
	public float rotate;
	public float duration;
	public float delay;
	
	private Vector3 startPosition;
	private Quaternion startRotation;
	private float elapse;
	
	private void Start ()
	{
		startPosition = transform.localPosition;
		startRotation = transform.localRotation;
		Restart();
	}

	private void Update ()
	{
		if (playing)
		{
			float deltaTime = Time.deltaTime;
			elapse += deltaTime;
			if(rotate != 0)
			{
				transform.Rotate(0, rotate * deltaTime, 0);
			}
			if(speed != 0)
			{				
				transform.Translate(0, 0, speed * deltaTime);
			}
			if(elapse > duration)
			{
				// ResetAndDelay sets playing to false before its first yield, so this fires only
				// once per cycle.
				CoroutineRunner.RunCoroutine(ResetAndDelay());
			}
		}
	}

	IEnumerator ResetAndDelay()
	{
		playing = false;
		Restart();
		if(delay > 0)
		{
			yield return new WaitForSeconds(delay);
		}
		playing = true;
	}
	
	void Restart ()
	{
		transform.localPosition = startPosition;
		transform.localRotation = startRotation;
		RandomizePosition();
		elapse = 0;
	}
	
	void RandomizePosition ()
	{
		if(random != 0)
		{
			// Shifts the restart point along local X by a value drawn from minus random to plus
			// random.
			transform.Translate(Random.Range(-random, random), 0, 0);
		}
	}
}
