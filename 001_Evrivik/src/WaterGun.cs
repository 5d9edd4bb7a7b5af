/*
 * Runs a tap-to-squirt mini-game on a UI canvas. While a mini-game is in progress, each tap inside
 * the playing area scores either as a hit on a tappable swimming object or as a miss, and it
 * raises the gun to the tap's x and plays pooled gun, splash and score effects. Start builds fixed
 * pools of swimming objects and effect instances. Update places pooled objects onto free swimming
 * points on per-type timers, and taps shorten those timers as the score grows. A point and an
 * object are paired by mutual references, and a null reference on either side marks it free for
 * reuse.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Sound;

public class WaterGun : MonoBehaviour {

	/// <summary>
	/// With the loop in Start stepping i = 1, 4, 7, 10, this yields four clones per type, so there
	/// are five of each type including the scene originals (fifteen in all).
	/// </summary>
	private const int MaxSwimmingObject = 4 * 3;
	/// <summary>
	/// Evaluates to 22, so the effect pool holds the scene original plus 21 clones, and up to 22
	/// tap effects can play at once.
	/// </summary>
	private const int MaxFX = (4 * 4) + 6;

	[SerializeField]
	private RectTransform playingArea;
	[SerializeField]
	private RectTransform gun;
	[SerializeField]
	private SwimmingPoint[] swimmingPoints;
	[SerializeField]
	private SwimmingObject Duck1Asset;
	[SerializeField]
	private SwimmingObject Duck2Asset;
	[SerializeField]
	private SwimmingObject FishAsset;
	[SerializeField]
	private SwimmingFx swimmingFxAsset;
	[SerializeField]
	private RectTransform[] cloud1;
	[SerializeField]
	private RectTransform[] cloud2;
	[SerializeField]
	private RectTransform wave1;
	[SerializeField]
	private RectTransform wave2;

	private WaterGunGameplayData gameplayData;

	private float playingAreaXMin = 0.0f;
	private float playingAreaXMax = 0.0f;

	private float gunY = 0.0f;
	/// <summary>
	/// The gun rests this far below its visible Y while idle. It is raised to gunY while at least
	/// one tap effect is running.
	/// </summary>
	private const float gunYOffset = -1000;
	private Vector3 currentGunLocalPosition;
	/// <summary>
	/// Counts tap-feedback coroutines still running. The gun is lowered only when the last one
	/// finishes, and Start resets it to zero.
	/// </summary>
	private static int moveCounter = 0;
	
	private static readonly string PlusSign = "+";
	private static readonly Color Yellow = new Color(1f, 0.733f, 0f, 1f);
	private static readonly Color Red = new Color(1f, 0.18f, 0.078f, 1f);

	/// <summary>
	/// These values are recomputed from gameplayData and the current score by
	/// UpdateSwimmingObjectsSpeed.
	/// </summary>
	public float duck1Delay = 0.0f;
	public float duck2Delay = 0.0f;
	public float fishDelay = 0.0f;
	public float duck1ScreenTime = 0.0f;
	public float duck2ScreenTime = 0.0f;
	public float fishScreenTime = 0.0f;

	/// <summary>
	/// A value of 0 means no spawn is scheduled yet. Update then schedules one delay later instead
	/// of spawning at once.
	/// </summary>
	private float nextDuck1Time = 0.0f;
	private float nextDuck2Time = 0.0f;
	private float nextFishTime = 0.0f;
	private List<SwimmingObject> swimmingObjects = new List<SwimmingObject>();
	private List<SwimmingFx> swimmingFxs = new List<SwimmingFx>();

	/// <summary>
	/// These store the last wave period index. Starting at -1 makes the first Update choose fresh
	/// directions.
	/// </summary>
	private int lastp1 = -1;
	private int lastp2 = -1;
	/// <summary>
	/// These are sign multipliers for the wave drift, with indices 0 and 1 for wave1 x/y and 2 and
	/// 3 for wave2 x/y.
	/// </summary>
	private int[] rwave = new int[] { 1, -1, -1, 1 };
	
	private void Start() {

		float halfHeight = 0.5f * gun.GetWidth(); // Vertical gun == width
		float halfWidth = 0.5f * playingArea.GetWidth();
		
		// The gun's centre is kept half a gun-width inside each edge. For example, a playing area
		// 1000 wide and a gun 100 wide give a range of -450 to 450.
		playingAreaXMin = -halfWidth + halfHeight;
		playingAreaXMax = +halfWidth - halfHeight;
		gunY = gun.localPosition.y;

		// The gun starts hidden below its rest position, and Update moves it toward this target.
		currentGunLocalPosition = new Vector3(gun.localPosition.x, gunY + gunYOffset, gun.localPosition.z);
		gun.localPosition = currentGunLocalPosition;
		moveCounter = 0;

		InputSystem.MultiTouchEnabled = false;
		InputSystem.onScreenInputOnUI += OnScreenInputOnUIHandler;

		// This must be assigned before UpdateSwimmingObjectsSpeed, which reads it.
		gameplayData = MiniGamesDatabase.GetWaterGunGameplayData;

		UpdateSwimmingObjectsSpeed();

		Duck1Asset.gameObject.SetActive(false);
		Duck2Asset.gameObject.SetActive(false);
		FishAsset.gameObject.SetActive(false);
		swimmingObjects.Add(Duck1Asset);
		swimmingObjects.Add(Duck2Asset);
		swimmingObjects.Add(FishAsset);

		for(int i = 1; i < MaxSwimmingObject; i += 3) {
			swimmingObjects.Add(Instantiate<SwimmingObject>(Duck1Asset, Duck1Asset.transform.parent));
			swimmingObjects.Add(Instantiate<SwimmingObject>(Duck2Asset, Duck2Asset.transform.parent));
			swimmingObjects.Add(Instantiate<SwimmingObject>(FishAsset, FishAsset.transform.parent));
		}
		
		swimmingFxAsset.gameObject.SetActive(false);
		swimmingFxs.Add(swimmingFxAsset);

		// The original is disabled and pooled like the clones, so all 22 entries are equivalent.
		for (int i = 1; i < MaxFX; i++) {
			swimmingFxs.Add(Instantiate<SwimmingFx>(swimmingFxAsset, swimmingFxAsset.transform.parent));
		}

	}

	/// <summary>
	/// This undoes both input changes made in Start, so other screens get multi-touch back and no
	/// handler stays subscribed to a destroyed object.
	/// </summary>
	private void OnDestroy() {
		InputSystem.MultiTouchEnabled = true;
		InputSystem.onScreenInputOnUI -= OnScreenInputOnUIHandler;
	}

	private void OnScreenInputOnUIHandler(GameObject target, Vector2 inputPosition) {

		// Taps outside the playing area are ignored completely, with no score, sound or gun
		// movement.
		if(!RectTransformUtility.RectangleContainsScreenPoint(playingArea, inputPosition))
			return;

		if(MiniGamesManager.Instance.IsMiniGameInProgress) {

			SwimmingObject clickedSwimmingObject = null;
			if(target.transform.parent != null) {
				clickedSwimmingObject = target.transform.parent.GetComponent<SwimmingObject>();
			}

			int score;
			// Clearing isTappable before scoring means a second tap on the same object counts as a
			// miss instead of scoring twice.
			if(clickedSwimmingObject != null && clickedSwimmingObject.isTappable) {
				clickedSwimmingObject.isTappable = false;
				score = clickedSwimmingObject.score;
				SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.WaterGun_Hit);
			}
			else {
				clickedSwimmingObject = null;
				// Any tap that doesn't land on a tappable object costs scoreDown points.
				score = -gameplayData.scoreDown;
				SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.WaterGun_Squirt);
			}

			ViewManager.Instance.UpdateView(MiniGamesManager.Instance.CurrentMiniGameScoreIdentifier, score);

			StartCoroutine(ShowTouchedFeedback(inputPosition, clickedSwimmingObject, score));

			if(clickedSwimmingObject != null) {
				clickedSwimmingObject.ShowTouchedFeedback(inputPosition, score);
			}

			// This runs after the view update, so the spawn delays follow the score.
			UpdateSwimmingObjectsSpeed();
		}
	}

	private void UpdateSwimmingObjectsSpeed()
	{
		// The delays shrink linearly with the score and stop at the end values. For example, with
		// start 3, decrease 0.5 and end 1, a scoreOnSlider of 2 gives max(1, 2) = 2, and a
		// scoreOnSlider of 6 gives max(1, 0) = 1.
		float scoreOnSlider = MiniGamesManager.Instance.CurrentMiniGameScore / gameplayData.speedScoreDelta;

		duck1Delay = Mathf.Max(gameplayData.duck1EndDelay, gameplayData.duck1StartDelay - (scoreOnSlider * gameplayData.duck1DelayDecrease));
		duck2Delay = Mathf.Max(gameplayData.duck2EndDelay, gameplayData.duck2StartDelay - (scoreOnSlider * gameplayData.duck2DelayDecrease));
		fishDelay = Mathf.Max(gameplayData.fishEndDelay, gameplayData.fishStartDelay - (scoreOnSlider * gameplayData.fishDelayDecrease));

		duck1ScreenTime = Mathf.Max(gameplayData.duck1EndScreenTime, gameplayData.duck1StartScreenTime - (scoreOnSlider * gameplayData.duck1ScreenTimeDecrease));
		duck2ScreenTime = Mathf.Max(gameplayData.duck2EndScreenTime, gameplayData.duck2StartScreenTime - (scoreOnSlider * gameplayData.duck2ScreenTimeDecrease));
		fishScreenTime = Mathf.Max(gameplayData.fishEndScreenTime, gameplayData.fishStartScreenTime - (scoreOnSlider * gameplayData.fishScreenTimeDecrease));
	}

	private IEnumerator ShowTouchedFeedback(Vector2 inputPosition, SwimmingObject swimmingObject, int score) {

		moveCounter++;

		// The tap's x is converted into the gun parent's local space and clamped, and the gun's
		// target is raised to its rest Y.
		float localX = gun.parent.InverseTransformPoint(inputPosition.x, 0,0).x;
		float clampX = Mathf.Clamp(localX, playingAreaXMin, playingAreaXMax);
		currentGunLocalPosition = new Vector3(clampX, gunY, gun.localPosition.z);

		// updating inputPosition in case model does not match input
		inputPosition.x = gun.parent.TransformPoint(currentGunLocalPosition).x;

		// If every effect is busy, the tap still moves the gun, but no effect plays.
		if(swimmingFxs.Count > 0) {

			SwimmingFx swimmingFx = swimmingFxs[0];
			swimmingFxs.RemoveAt(0);

			// Positive scores get a leading plus sign. Zero and negative scores print as they are,
			// for example "-5".
			if(score > 0) {
				swimmingFx.scoreFX.text = PlusSign + score;
			}
			else {
				swimmingFx.scoreFX.text = score.ToString();
			}

			swimmingFx.gunFX.transform.position = new Vector3(inputPosition.x, swimmingFx.gunFX.transform.position.y, swimmingFx.gunFX.transform.position.z);
			swimmingFx.splashFX.transform.position = new Vector3(inputPosition.x, inputPosition.y, swimmingFx.splashFX.transform.position.z);

			bool hit = swimmingObject != null;

			if(hit) {
				swimmingFx.scoreFX.transform.SetParent(swimmingObject.transform.parent);
				swimmingFx.scoreFX.transform.SetSiblingIndex(swimmingObject.transform.GetSiblingIndex());
				swimmingFx.scoreFX.transform.position = new Vector3(inputPosition.x, swimmingObject.swimmingPoint.transform.position.y, swimmingFx.scoreFX.transform.position.z);
				swimmingFx.scoreFX.color = Yellow;
			}
			else {
				swimmingFx.scoreFX.transform.position = new Vector3(inputPosition.x, inputPosition.y, swimmingFx.scoreFX.transform.position.z);
				swimmingFx.scoreFX.color = Red;
			}

			// Every image is reset to opaque white because the previous use of this pooled effect
			// faded it to zero alpha.
			swimmingFx.scoreFXOutline.effectColor = Color.white;
			swimmingFx.gunFX.color = Color.white;
			swimmingFx.splashFX.color = Color.white;

			swimmingFx.gunFX.enabled = false;
			swimmingFx.splashFX.enabled = false;
			swimmingFx.scoreFX.gameObject.SetActive(false);
			
			swimmingFx.gameObject.SetActive(true);

			swimmingFx.gunFX.transform.localScale = Vector3.zero;
			swimmingFx.gunFX.enabled = true;
			Tween gunFXTween = swimmingFx.gunFX.transform.DOScale(Vector3.one, 0.2f)
				.SetEase(Ease.OutBack);

			yield return null; // waiting 1 frame to avoid a UI bug displaying a big image at the end of DOTween animation
			Tween splashFXTween = null;
			if(hit) {
				swimmingFx.splashFX.transform.localScale = Vector3.zero;
				swimmingFx.splashFX.enabled = true;
				splashFXTween = swimmingFx.splashFX.transform.DOScale(Vector3.one, 0.2f)
					.SetEase(Ease.OutBack);

				yield return null; // waiting 1 frame to avoid a UI bug displaying a big image at the end of DOTween animation
			}

			// The score text appears 0.1 s after the squirt and rises 275 units over 0.5 s. In
			// parallel, the gun and splash finish their 0.2 s scale-in and then fade.
			yield return new WaitForSeconds(0.1f);

			swimmingFx.scoreFX.gameObject.SetActive(true);

			Tween scoreFXTween = swimmingFx.scoreFX.transform.DOLocalMoveY(swimmingFx.scoreFX.transform.localPosition.y + 275f, 0.5f)
				.SetEase(Ease.OutCubic);

			yield return gunFXTween.WaitForCompletion();
			gunFXTween = swimmingFx.gunFX.DOFade(0, 0.1f);
			
			if(hit) {
				yield return splashFXTween.WaitForCompletion();
				splashFXTween = swimmingFx.splashFX.DOFade(0, 0.2f);
			}

			yield return gunFXTween.WaitForCompletion();
			swimmingFx.gunFX.enabled = false;

			if(hit) {
				yield return splashFXTween.WaitForCompletion();
				swimmingFx.splashFX.enabled = false;
			}

			// The score text and its outline fade only after the rise ends, so an effect lasts
			// roughly 0.8 s plus the waited frames.
			yield return scoreFXTween.WaitForCompletion();

			scoreFXTween = swimmingFx.scoreFX.DOFade(0, 0.2f);
			gunFXTween = swimmingFx.scoreFXOutline.DOFade(0, 0.2f);

			yield return scoreFXTween.WaitForCompletion();
			yield return gunFXTween.WaitForCompletion();

			swimmingFx.scoreFX.gameObject.SetActive(false);
			swimmingFx.gameObject.SetActive(false);

			swimmingFx.scoreFX.transform.SetParent(swimmingFx.transform);

			// Returning the effect to the end of the list makes the pool cycle in first-in,
			// first-out order.
			swimmingFxs.Add(swimmingFx);
		}

		// The gun target drops back to the hidden position only once no other tap effect is still
		// running.
		moveCounter--;
		if(moveCounter == 0) {
			currentGunLocalPosition = new Vector3(gun.localPosition.x, gunY + gunYOffset, gun.localPosition.z);
		}
	}

	private void Update() {

		// The gun moves at most 7000 units per second, so the 1000-unit rise takes about 0.14 s.
		gun.localPosition = Vector3.MoveTowards(gun.localPosition, currentGunLocalPosition, 7000 * Time.deltaTime);

		// clouds
		for(int i = 0; i < cloud1.Length; i++) {

			// Clouds drift right at 40 and 30 units per second, and each one jumps back 6000 units
			// once it passes x = 0. Because cloud2 is indexed with cloud1's length, cloud2 needs
			// at least as many entries as cloud1.
			cloud1[i].Translate(40 * Time.deltaTime, 0, 0);
			if(cloud1[i].localPosition.x > 0) {
				cloud1[i].localPosition -= 6000 * Vector3.right;
			}

			cloud2[i].Translate(30 * Time.deltaTime, 0, 0);
			if(cloud2[i].localPosition.x > 0) {
				cloud2[i].localPosition -= 6000 * Vector3.right;
			}
		}

		// waves
		float t = 2 * Time.time;
		// The period index changes each time t passes a multiple of 2π, which is every π seconds
		// (about 3.14 s) here. New drift directions are chosen only at those changes.
		int p = (int)(t / (2.0f * Mathf.PI));
		if(p != lastp1) {
			lastp1 = p;

			// Beyond ±400 in x or ±25 in y, the direction is forced back toward the centre. Inside
			// those bounds it is chosen at random.
			if(wave1.localPosition.x > 400) {
				rwave[0] = -1;
			}
			else if(wave1.localPosition.x < -400) {
				rwave[0] = +1;
			}
			else {
				rwave[0] = RandomNumberGenerator.Instance.Range(0, 2) == 0 ? -1 : +1;
			}

			if(wave1.localPosition.y > 25) {
				rwave[1] = -1;
			}
			else if(wave1.localPosition.y < -25) {
				rwave[1] = +1;
			}
			else {
				rwave[1] = RandomNumberGenerator.Instance.Range(0, 2) == 0 ? -1 : +1;
			}
		}

		// The offset is applied per frame and scaled by the sign multipliers.
		float x =  0.2f * Mathf.Sin(t);
		float y = 0.035f * Mathf.Cos(t);
		wave1.Translate(rwave[0] * x, rwave[1] * y, 0);

		// Wave2 runs slower, with a period of 2π/0.8 (about 7.85 s). It is shifted by a quarter
		// period here and by a further half period in its sine and cosine.
		float t2 = 0.8f * Time.time + (0.5f * Mathf.PI);
		int p2 = (int)(t2 / (2.0f * Mathf.PI));
		if(p2 != lastp2) {
			lastp2 = p2;
			if(wave2.localPosition.x > 400) {
				rwave[2] = -1;
			}
			else if(wave2.localPosition.x < -400) {
				rwave[2] = +1;
			}
			else {
				rwave[2] = RandomNumberGenerator.Instance.Range(0, 2) == 0 ? -1 : +1;
			}
			if(wave2.localPosition.y > 25) {
				rwave[3] = -1;
			}
			else if(wave2.localPosition.y < -25) {
				rwave[3] = +1;
			}
			else {
				rwave[3] = RandomNumberGenerator.Instance.Range(0, 2) == 0 ? -1 : +1;
			}
		}

		float x2 =  0.3f * Mathf.Sin(t2 + Mathf.PI);
		float y2 = 0.05f * Mathf.Cos(t2 + Mathf.PI);
		wave2.Translate(rwave[2] * x2, rwave[3] * y2, 0);

		if(MiniGamesManager.Instance.IsMiniGameInProgress) {

			// The timer is reset only after a successful spawn. If no point or object of this type
			// is free, the spawn is retried every frame until one frees up.
			if(nextDuck1Time == 0.0f) {
				nextDuck1Time = Time.time + duck1Delay;
			}
			else if(nextDuck1Time <= Time.time) {

				SwimmingPoint point = GetRandomSwimmingPoint();
				if(point != null) {

					SwimmingObject swimmingObjectPrefab = GetSwimmingObjectOfType(SwimmingObject.SwimmingObjectType.Duck1);
					if(swimmingObjectPrefab != null) {

						AddSwimmingObject(point, swimmingObjectPrefab);
						nextDuck1Time = Time.time + duck1Delay;
					}
				}
			}

			if(nextDuck2Time == 0.0f) {
				nextDuck2Time = Time.time + duck2Delay;
			}
			else if(nextDuck2Time <= Time.time) {

				SwimmingPoint point = GetRandomSwimmingPoint();
				if(point != null) {

					SwimmingObject swimmingObjectPrefab = GetSwimmingObjectOfType(SwimmingObject.SwimmingObjectType.Duck2);
					if(swimmingObjectPrefab != null) {

						AddSwimmingObject(point, swimmingObjectPrefab);
						nextDuck2Time = Time.time + duck2Delay;
					}
				}
			}

			if(nextFishTime == 0.0f) {
				nextFishTime = Time.time + fishDelay;
			}
			else if(nextFishTime <= Time.time) {

				SwimmingPoint point = GetRandomSwimmingPoint();
				if(point != null) {

					SwimmingObject swimmingObjectPrefab = GetSwimmingObjectOfType(SwimmingObject.SwimmingObjectType.Fish);
					if(swimmingObjectPrefab != null) {

						AddSwimmingObject(point, swimmingObjectPrefab);
						nextFishTime = Time.time + fishDelay;
					}
				}
			}
		}
	}

	/// <summary>
	/// The two references link the point and the object, which takes both out of the free lookups
	/// until RemoveSwimmingObject clears them.
	/// </summary>
	public void AddSwimmingObject(SwimmingPoint swimmingPoint, SwimmingObject swimmingObject) {
		swimmingObject.swimmingPoint = swimmingPoint;
		swimmingPoint.swimmingObject = swimmingObject;
		swimmingObject.ShowSwimmingObject();
	}

	/// <summary>
	/// The object must still be linked to a point, because its swimmingPoint is dereferenced first.
	/// </summary>
	public void RemoveSwimmingObject(SwimmingObject swimmingObject) {
		swimmingObject.swimmingPoint.swimmingObject = null;
		swimmingObject.swimmingPoint = null;
	}

	/// <summary>
	/// The result is chosen uniformly among points with no object, or is null when every point is
	/// occupied.
	/// </summary>
	private SwimmingPoint GetRandomSwimmingPoint() {

		List<SwimmingPoint> availablePoints = new List<SwimmingPoint>();

		for (int i = 0, c = swimmingPoints.Length; i < c; i++) {
			SwimmingPoint swimmingPoint = swimmingPoints[i];
			if (swimmingPoint.swimmingObject == null) {
				availablePoints.Add(swimmingPoint);
			}
		}

		if (availablePoints.Count > 0) {
			return availablePoints[RandomNumberGenerator.Instance.Range(0, availablePoints.Count)];
		}

		return null;
	}

	/// <summary>
	/// This returns the first free object of the type in list order, so the scene originals are
	/// reused before the clones.
	/// </summary>
	private SwimmingObject GetSwimmingObjectOfType(SwimmingObject.SwimmingObjectType swimmingObjectType) {

		for (int i = 0, c = swimmingObjects.Count; i < c; i++) {
			SwimmingObject swimmingObject = swimmingObjects[i];
			if(swimmingObject.swimmingPoint == null && swimmingObject.type == swimmingObjectType) {
				return swimmingObject;
			}
		}

		return null;
	}
}
