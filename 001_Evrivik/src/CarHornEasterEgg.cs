/*
 * Plays a randomly chosen car horn sound when a tap's ground point overlaps a collider in the
 * detection layer. In the main park state, each such honk also dispatches a car-honk achievement
 * goal with a count of one.
 */
using UnityEngine;
using UnityEngine.Rendering;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.GeneratedEnums;

public class CarHornEasterEgg : MonoBehaviour
{
    [SerializeField] private LayerMask DetectionLayer;
    private const float DetectionRadius = 0.1f;

    private AudioClip[] hornSounds;

    void Start()
    {
        // Paired with the removal in OnDestroy, so a destroyed object stops handling taps.
        InputSystem.onTap += OnTapHandler;

        hornSounds = new AudioClip[3];
        hornSounds[0] = SoundManager.Instance.SoundBank.CarHorn01;
        hornSounds[1] = SoundManager.Instance.SoundBank.CarHorn02;
        hornSounds[2] = SoundManager.Instance.SoundBank.CarHorn03;

    }

    void OnDestroy()
    {
        InputSystem.onTap -= OnTapHandler;
    }

    private void OnTapHandler(Vector2 tapPosition)
    {
        Vector3 testPosition = CameraUtils.ScreenToGround(tapPosition);
        // Only colliders on DetectionLayer within 0.1 units of the projected point count as a hit.
        bool colliding = Physics.CheckSphere(testPosition, DetectionRadius, DetectionLayer.value);

        if (colliding)
        {
            // Integer Random.Range excludes its upper bound, so with three clips the index is 0, 1
            // or 2.
            SoundManager.Instance.PlaySoundFX(hornSounds[Random.Range(0, hornSounds.Length)]);

            if (SystemManager.Instance.CurrentGameStatus == GameStatus.MainPark)
            {
                EventSystem.Dispatch(AchievementEvents.AchievementGoal, AchievementGoalEnum.CarHonk, 1);
            }
        }
    }

}
