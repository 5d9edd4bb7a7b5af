/*
 * Makes a whole object tappable through its collider. A tap that hits the collider plays the
 * configured clip or, when none is set, the bank's Shotgun. It then records the object's name with
 * the achievement manager, optionally spawns an effect at an offset that turns with the object,
 * and dispatches the same two achievement goals as the particle version. When isBird is set, a
 * coroutine run through CoroutineRunner makes the object tumble and fall for up to 500 frames.
 * Unlike the particle version, taps during the fall are not blocked.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Evrivik.RCTM.Utils;
using Copper.Utils;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Achievements;

public class FlyingEasterEgg : MonoBehaviour
{
	[SerializeField]
	private GameObject particlesPrefab;

	[SerializeField]
	private Vector3 particlesOffset;

	[SerializeField]
	private bool isBird;

	[SerializeField]
	private AudioClip sound;

	private Collider currentCollider;

	private IEnumerator hitBirdCoroutine;

	private List<string> flyingObjectNames = new List<string>();

	private void Start()
	{
		// Fetched once in Start; every later tap is tested against this collider.
		currentCollider = GetComponent<Collider>();
		InputSystem.onTap += OnTapHandler;
	}

	void OnDestroy()
	{
		InputSystem.onTap -= OnTapHandler;
	}

	void OnTapHandler (Vector2 tapPosition)
	{
		if(CameraUtils.ScreenToCollider(tapPosition, currentCollider))
		{
			if (sound != null)
				SoundManager.Instance.PlaySoundFX(sound);
			else
				SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.Shotgun);

			int flyingObjectCountBefore = AchievementManager.Instance.FlyingObjectsTapped.Count;
			this.flyingObjectNames = AchievementManager.Instance.AddFlyingObjectNames(gameObject.name);

			if (particlesPrefab != null)
            {
				// The offset is given in the object's local axes; TransformDirection rotates it
				// but does not scale it.
				Vector3 particlesPosition = this.transform.position + this.transform.TransformDirection(particlesOffset);
				GameObject cloudParticles = Instantiate(this.particlesPrefab);
				cloudParticles.transform.position = particlesPosition;
				Destroy(cloudParticles, cloudParticles.GetComponent<ParticleSystem>().main.duration);
			}

			EventSystem.Dispatch<AchievementEvents>(AchievementEvents.AchievementGoal, new object[] { AchievementGoalEnum.TouchFlyingOne, 1 });

			// Sends 1 only when the name was new to the achievement manager's list, otherwise 0.
			if (flyingObjectCountBefore < flyingObjectNames.Count)
				EventSystem.Dispatch<AchievementEvents>(AchievementEvents.AchievementGoal, AchievementGoalEnum.TouchFlyingAll, 1);
			else
				EventSystem.Dispatch<AchievementEvents>(AchievementEvents.AchievementGoal, AchievementGoalEnum.TouchFlyingAll, 0);


			if (isBird)
            {
				hitBirdCoroutine = HitBird();
				// Because the coroutine runs on CoroutineRunner and not on this component,
				// destroying this object does not stop it, which is why HitBird checks for a
				// destroyed object every frame.
				CoroutineRunner.RunCoroutine(hitBirdCoroutine);
            }
		}
	}

	IEnumerator HitBird()
    {
		float falling = 0;
		for (int i = 0; i < 500; ++i)
		{
			// Unity's overloaded equality makes a destroyed component compare equal to null, so
			// this ends the fall cleanly after destruction.
			if (this == null || this.transform == null)
				yield break;

			float deltaTime = Time.deltaTime;
			// The fall speed grows by 0.3 each frame, e.g. after 10 frames the object drops at 3
			// units per second.
			falling -= 0.3f;
			this.transform.Translate(0, falling * deltaTime, 0, Space.World);
			// Reads the parent's forward axis, so a bird without a parent transform cannot run
			// this step.
			this.transform.Translate(-2f * this.transform.parent.forward * deltaTime);
			this.transform.RotateAround(this.transform.position, Vector3.up, 100 * deltaTime);
			this.transform.RotateAround(this.transform.position, Vector3.right, -400 * deltaTime);
			yield return null;
		}
		hitBirdCoroutine = null;
    }
}
