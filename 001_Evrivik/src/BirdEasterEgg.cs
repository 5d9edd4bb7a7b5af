/*
 * Lets the player tap individual particles of this object's particle system, treating each live
 * particle as a sphere of radius 3 that the tap ray must pass close to. On a hit it plays the
 * shotgun sound, spawns a short-lived effect at the hit point, records the object's name with the
 * achievement manager and dispatches achievement goals. It then starts a coroutine that makes that
 * one particle fall. hitBirdCoroutine doubles as a lock: taps are ignored while it is non-null,
 * and the coroutine clears it on every exit path.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Achievements;

public class BirdEasterEgg : MonoBehaviour
{
	[SerializeField]
	private LayerMask DetectionLayer;

	[SerializeField]
	private GameObject particlesPrefab;

	private IEnumerator hitBirdCoroutine;

	/// <summary>
	/// Cached lazily by both the hit test and the coroutine, since either may run first.
	/// </summary>
	private ParticleSystem ps;

	private List<string> flyingObjectNames = new List<string>();

	private void Start()
	{
		InputSystem.onTap += OnTapHandler;
	}

	void OnDestroy()
	{
		InputSystem.onTap -= OnTapHandler;
	}

	void OnTapHandler(Vector2 tapPosition)
    {
		// A second hit is refused until the current particle has finished falling.
		if (hitBirdCoroutine == null)
        {
			uint particlesSeed;
			Vector3? particlesHit;
			bool hit = IsTapOverParticles(tapPosition, 3, out particlesSeed, out particlesHit);
			if (hit)
            {
				SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.Shotgun);

				int flyingObjectCountBefore = AchievementManager.Instance.FlyingObjectsTapped.Count;
				this.flyingObjectNames = AchievementManager.Instance.AddFlyingObjectNames(gameObject.name);

				// This local shadows the ps field; the effect is parented while keeping its world
				// position, and is destroyed once its main duration has elapsed.
				GameObject ps = Instantiate(this.particlesPrefab);
				ps.transform.SetParent(this.transform, true);
				ps.transform.position = particlesHit.Value;
				Destroy(ps, ps.GetComponent<ParticleSystem>().main.duration);

				EventSystem.Dispatch<AchievementEvents>(AchievementEvents.AchievementGoal, new object[] { AchievementGoalEnum.TouchFlyingOne, 1 });

				// TouchFlyingAll gets 1 only if the returned list is longer than the tapped count
				// read before the call, e.g. 2 before and 3 after means this name was new; a
				// repeat tap sends 0.
				if (flyingObjectCountBefore < flyingObjectNames.Count)
					EventSystem.Dispatch<AchievementEvents>(AchievementEvents.AchievementGoal, AchievementGoalEnum.TouchFlyingAll, 1);
				else
					EventSystem.Dispatch<AchievementEvents>(AchievementEvents.AchievementGoal, AchievementGoalEnum.TouchFlyingAll, 0);

				this.hitBirdCoroutine = HitBird(particlesSeed);
				StartCoroutine(hitBirdCoroutine);
			}
        }
    }

	bool IsTapOverParticles(Vector2 tapPosition, float sphereRadius, out uint particleSeed, out Vector3? hitPosition)
    {
		particleSeed = 0;
		hitPosition = null;

		if (!ps)
			ps = GetComponent<ParticleSystem>();

		if (ps)
        {
			// Sized to maxParticles so GetParticles can copy out every live particle; only the
			// first numParticlesAlive entries are valid.
			ParticleSystem.Particle[] particles = new ParticleSystem.Particle[ps.main.maxParticles];

			int numParticlesAlive = ps.GetParticles(particles);
			for (int i = 0; i < numParticlesAlive; i++)
			{
				ParticleSystem.Particle particle = particles[i];
				// Treats particle positions as local to the system's transform before testing them
				// against the camera ray.
				Vector3 world_position = ps.transform.TransformPoint(particle.position);
				bool hit = IsTapOverSphere(tapPosition, world_position, sphereRadius);
				if (hit)
				{
					particleSeed = particles[i].randomSeed;
					hitPosition = world_position;
					return true;
				}
			}
		}
		return false;
    }

	bool IsTapOverSphere(Vector2 tapPosition, Vector3 spherePosition, float sphereRadius)
    {
		if (Camera.main != null)
        {
			Ray ray = Camera.main.ScreenPointToRay(tapPosition);
			// Because ScreenPointToRay gives a unit direction, the cross product's length is the
			// perpendicular distance from the point to the ray's line, e.g. a particle 2 units off
			// the line is within the radius of 3 and counts as hit.
			if (Vector3.Cross(ray.direction, spherePosition - ray.origin).magnitude < sphereRadius)
				return true;
		}
		return false;
	}

	IEnumerator HitBird(uint particleSeed)
    {
		if (!ps)
			ps = GetComponent<ParticleSystem>();

		if (ps)
        {
			ParticleSystem.Particle[] particles = new ParticleSystem.Particle[ps.main.maxParticles];

			int numParticlesAlive = ps.GetParticles(particles);
			for (int i = 0; i < numParticlesAlive; i++)
            {
				// GetParticles returns copies, so the tapped particle is found again by its random
				// seed rather than by index.
				if (particles[i].randomSeed == particleSeed)
                {
					// Slows the hit particle to 80% of its speed before it starts falling.
					particles[i].velocity *= 0.8f;
					ps.SetParticles(particles, particles.Length);
					break;
				}
			}

			// Runs for at most 400 frames, adding 0.2 of downward velocity and a fixed spin each
			// frame; it stops early if no live particle carries the seed any more.
			for (int i = 0; i < 400; ++i)
			{
				// Re-read every frame because the system keeps simulating, so the previous copy is
				// stale.
				particles = new ParticleSystem.Particle[ps.main.maxParticles];
				numParticlesAlive = ps.GetParticles(particles);
				bool found = false;
				for (int j = 0; j < numParticlesAlive; j++)
				{
					if (particles[j].randomSeed == particleSeed)
					{
						particles[j].velocity += -0.2f * Vector3.up;
						particles[j].rotation3D += -4 * Vector3.right + 1 * Vector3.up;
						ps.SetParticles(particles, particles.Length);
						found = true;
						break;
					}
				}
				if (!found)
                {
					hitBirdCoroutine = null;
					yield break;
				}
					
				yield return null;
			}
		}
		// Clearing the lock here re-enables taps after the full 400 frames.
		hitBirdCoroutine = null;
	}
}
