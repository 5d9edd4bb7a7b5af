/*
 * Spawns celebration effects for rewards: looping fireworks and confetti particle systems, an
 * achievement medal, and 2D currency bursts (coins, tickets, XP, hearts, fame) that fly from an
 * origin point to a HUD destination. Every burst method follows one recipe. It clones the
 * vfx2DParent template and configures its VFX2DAnimationController with the destination and
 * callbacks. It fills each child slot of the template with a currency clone scaled by the factor
 * computed in Awake, places the clone at the origin, reparents it and plays the explosion
 * animation. Start callbacks go to the HUD or the player level, and finish callbacks notify gift,
 * casino or mini-game code. Achievement playback allows one watcher coroutine at a time,
 * coordinated through a shared field and a stop flag.
 */
using System.Collections;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Views;
using UnityEngine;

/// <summary>
/// Awake must run before any burst for the screen scale to apply; a burst spawned earlier uses the
/// prefab's own scale.
/// </summary>
public class CelebrationFXManager : MonoBehaviour
{
    // Explosion Animation name from Animation Component on FX2D_Currencies_Template prefab
    private static readonly string VFX_2D_EXPLOSION_ANIMATION_NAME = "anim_UI_VFX_Explosion";

    // the screen height in which prefabs were designed (iPhone 5c)
    private static readonly int BASE_SCREEN_SIZE_HEIGHT = 1136;

    /// <summary>
    /// Template whose direct children are slots: each burst puts one currency clone under every
    /// child, so the child count sets how many icons fly. Every burst calls GetComponent for a
    /// VFX2DAnimationController and an Animator on it with no null check, so both must be present
    /// on the template.
    /// </summary>
    [SerializeField] private GameObject vfx2DParent;
    /// <summary>
    /// Currency icon prefabs cloned into the template's slots; a burst method spawns nothing when
    /// its prefab or vfx2DParent is unassigned.
    /// </summary>
    [SerializeField] private GameObject vfx2DCoin;
    [SerializeField] private GameObject vfx2DTicket;
    [SerializeField] private GameObject vfx2DXp;
    [SerializeField] private GameObject vfx2DHeart;
    [SerializeField] private GameObject vfx2DFame;
    /// <summary>
    /// Looping celebration particle systems; every method that touches them skips silently when
    /// they are unassigned.
    /// </summary>
    [SerializeField] private ParticleSystem fireworksVFX;
    [SerializeField] private ParticleSystem confettiVFX;
    /// <summary>
    /// Medal particle system for achievements; IsPlayingVFX reads its play time, and the
    /// achievement watcher waits for it to stop.
    /// </summary>
    [SerializeField] private ParticleSystem achievementMedalVFX;

    /// <summary>
    /// A single WaitForSeconds instance shared by both delayed-stop coroutines, so each waits 20
    /// seconds and changing it changes both.
    /// </summary>
    private WaitForSeconds loopingFXDurationSeconds = new WaitForSeconds(20f);
    /// <summary>
    /// Window measured from the start of the medal effect during which IsPlayingVFX reports true;
    /// past 1.2 s of medal play time the medal alone no longer counts.
    /// </summary>
    private float missionVFXMainDurationSeconds = 1.2f;

    public void Awake()
    {
        // The float cast avoids integer division, which would turn 1920 / 1136 into 1. Example: a
        // screen 1920 pixels high gives h ≈ 1.69, so clones scale to 1.69. A screen of 1136 pixels
        // or fewer leaves vfx2DScale null, and clones keep their prefab scale, so effects are only
        // enlarged and never shrunk. The two-argument Vector3 constructor sets z to 0.
        float h = (float)Screen.height / BASE_SCREEN_SIZE_HEIGHT;
        if (h > 1)
            vfx2DScale = new Vector3(h, h);
    }

    // end of day mission report

    public void PlayFireworks()
    {
        // Starts the particles and a looping fireworks sound together.
        if (null != fireworksVFX)
        {
            fireworksVFX.Play();
            // StopFireworks is the only method here that stops this looping sound.
            SoundManager.Instance.PlayLoopingSoundFX(SoundManager.Instance.SoundBank.LevelUpFireworks, 1);
        }
    }

    public void StopFireworks()
    {
        if (null != fireworksVFX)
        {
            // Stops particles and sound together; ParticleSystem.Stop by default halts emission
            // and lets particles already alive finish.
            fireworksVFX.Stop();
            SoundManager.Instance.StopLoopingSoundFX(SoundManager.Instance.SoundBank.LevelUpFireworks);
        }
    }

    /// <summary>
    /// Removes particles already emitted at once and leaves the looping sound untouched.
    /// </summary>
    public void ClearFireworks()
    {
        if (null != fireworksVFX)
            fireworksVFX.Clear();
    }

    /// <summary>
    /// Coroutine body only, so the caller must start it on a runner. After the shared 20-second
    /// wait it calls StopFireworks, which ends the sound as well as the particles.
    /// </summary>
    public IEnumerator DelayStopFireworks()
    {
        yield return loopingFXDurationSeconds;
        StopFireworks();
    }

    public void PlayConfetti()
    {
        if (null != confettiVFX)
            confettiVFX.Play();
    }

    public void StopConfetti()
    {
        if (null != confettiVFX)
            confettiVFX.Stop();
    }

    public void ClearConfetti()
    {
        if (null != confettiVFX)
            confettiVFX.Clear();
    }

    /// <summary>
    /// Same 20-second delay as DelayStopFireworks, then stops confetti emission; no sound is
    /// involved for confetti.
    /// </summary>
    public IEnumerator DelayStopConfetti()
    {
        yield return loopingFXDurationSeconds;
        StopConfetti();
    }

    // scaling fx to resolution
    private Vector3? vfx2DScale;

    /// <summary>
    /// Clones the coin prefab with no parent and applies the screen scale when Awake computed one;
    /// vfx2DScale being null means no scaling. Callers check the prefab for null first. The helpers
    /// that follow differ only in which prefab they clone.
    /// </summary>
    private GameObject GetVfx2DCoinInstance()
    {
        GameObject clone = Instantiate(vfx2DCoin);
        // The cast is safe only inside this null check, because the nullable holds a value only
        // when the screen was taller than 1136 pixels.
        if (null != vfx2DScale) {
            clone.transform.localScale = (Vector3)vfx2DScale;
        }
        return clone;
    }

    private GameObject GetVfx2DTicketInstance()
    {
        GameObject clone = Instantiate(vfx2DTicket);
        if (null != vfx2DScale) {
            clone.transform.localScale = (Vector3)vfx2DScale;
        }
        return clone;
    }

    /// <summary>
    /// Clones vfx2DXp, which every XP burst uses.
    /// </summary>
    private GameObject GetVfx2DStarInstance()
    {
        GameObject clone = Instantiate(vfx2DXp);
        if (null != vfx2DScale) {
            clone.transform.localScale = (Vector3)vfx2DScale;
        }
        return clone;
    }

    private GameObject GetVfx2DHeartInstance()
    {
        GameObject clone = Instantiate(vfx2DHeart);
        if (null != vfx2DScale) {
            clone.transform.localScale = (Vector3)vfx2DScale;
        }
        return clone;
    }

    private GameObject GetVfx2DFameInstance()
    {
        GameObject clone = Instantiate(vfx2DFame);
		if (null != vfx2DScale) {
            clone.transform.localScale = (Vector3)vfx2DScale;
        }
        return clone;
    }

    public void PlayMissionCoinsVFX(Vector3 fxOriginPos, Vector3 fxDestinationPos, Transform parent, MainHUDView mainHUDView)
    {
        // If the template or the coin prefab is unassigned, nothing spawns and the HUD start
        // callback never fires.
        if (null != vfx2DParent && null != vfx2DCoin) {
            GameObject vfx2DParentClone = Instantiate(vfx2DParent);
            VFX2DAnimationController controller = vfx2DParentClone.GetComponent<VFX2DAnimationController>();
            // The controller carries the burst to fxDestinationPos and invokes onStartedCallback,
            // here the HUD soft-currency handler. mainHUDView is dereferenced to build the
            // delegate, so it must not be null.
            controller.fxDestinationPos = fxDestinationPos;
            controller.onStartedCallback = mainHUDView.OnSoftCurrency2DVFXStarted;
            Transform cloneTransform = vfx2DParentClone.transform;
            int childCount = cloneTransform.childCount;
            // Fills every child slot of the template with a coin; a template with 10 slots spawns
            // 10 coins. SetParent with worldPositionStays false keeps the clone's local position
            // and screen scale relative to its slot instead of converting them from world space.
            for (int i = 0; i < childCount; i++) {
                Transform child = cloneTransform.GetChild(i);
                GameObject clone = GetVfx2DCoinInstance();
                clone.transform.SetParent(child, false);
            }
            // Position is set in world space before reparenting. SetParent with its default keeps
            // that world position, so the burst starts at fxOriginPos under the new parent.
            cloneTransform.position = fxOriginPos;
            cloneTransform.SetParent(parent);
            // Animator.Play looks up the state by name, so the constant must match a state on the
            // template's Animator or nothing animates.
            vfx2DParentClone.GetComponent<Animator>().Play(VFX_2D_EXPLOSION_ANIMATION_NAME);
        }
    }

    public void PlayMissionTicketsVFX(Vector3 fxOriginPos, Vector3 fxDestinationPos, Transform parent, MainHUDView mainHUDView)
    {
        // Same recipe as the coin burst, with ticket icons and the HUD hard-currency start
        // handler.
        if (null != vfx2DParent && null != vfx2DTicket) {
            GameObject vfx2DParentClone = Instantiate(vfx2DParent);
            VFX2DAnimationController controller = vfx2DParentClone.GetComponent<VFX2DAnimationController>();
            controller.fxDestinationPos = fxDestinationPos;
            controller.onStartedCallback = mainHUDView.OnHardCurrency2DVFXStarted;
            Transform cloneTransform = vfx2DParentClone.transform;
            int childCount = cloneTransform.childCount;
            for (int i = 0; i < childCount; i++) {
                Transform child = cloneTransform.GetChild(i);
                GameObject clone = GetVfx2DTicketInstance();
                clone.transform.SetParent(child, false);
            }
            cloneTransform.position = fxOriginPos;
            cloneTransform.SetParent(parent);
            vfx2DParentClone.GetComponent<Animator>().Play(VFX_2D_EXPLOSION_ANIMATION_NAME);
        }
    }

    /// <summary>
    /// The XP burst takes no HUD view. Its start callback goes to the PlayerLevel singleton when
    /// one exists, and otherwise to the local handler that only plays the XP collect sound.
    /// </summary>
    public void PlayMissionXpVFX(Vector3 fxOriginPos, Vector3 fxDestinationPos, Transform parent)
    {
        if (null != vfx2DParent && null != vfx2DXp) {
            GameObject vfx2DParentClone = Instantiate(vfx2DParent);
            VFX2DAnimationController controller = vfx2DParentClone.GetComponent<VFX2DAnimationController>();
            controller.fxDestinationPos = fxDestinationPos;
            PlayerLevel playerLevel = PlayerLevel.playerLevel;
            if (playerLevel != null) {
                controller.onStartedCallback = playerLevel.OnXP2DVFXStarted;
            } else {
                controller.onStartedCallback = OnXp2DVFXStarted;
            }
            Transform cloneTransform = vfx2DParentClone.transform;
            int childCount = cloneTransform.childCount;
            for (int i = 0; i < childCount; i++) {
                Transform child = cloneTransform.GetChild(i);
                GameObject clone = GetVfx2DStarInstance();
                clone.transform.SetParent(child, false);
            }
            cloneTransform.position = fxOriginPos;
            cloneTransform.SetParent(parent);
            vfx2DParentClone.GetComponent<Animator>().Play(VFX_2D_EXPLOSION_ANIMATION_NAME);
        }
    }

    /// <summary>
    /// Unlike the other mission bursts, this one has no parent argument, because the burst is
    /// parented under the HUD view's own transform.
    /// </summary>
    public void PlayHeartsVFX(Vector3 fxOriginPos, Vector3 fxDestinationPos, MainHUDView mainHUDView)
    {
        if (null != vfx2DParent && null != vfx2DHeart) {
            GameObject vfx2DParentClone = Instantiate(vfx2DParent);
            VFX2DAnimationController controller = vfx2DParentClone.GetComponent<VFX2DAnimationController>();
            controller.fxDestinationPos = fxDestinationPos;
            controller.onStartedCallback = mainHUDView.OnHeartCurrency2DVFXStarted;
            Transform cloneTransform = vfx2DParentClone.transform;
            int childCount = cloneTransform.childCount;
            for (int i = 0; i < childCount; i++) {
                Transform child = cloneTransform.GetChild(i);
                GameObject clone = GetVfx2DHeartInstance();
                clone.transform.SetParent(child, false);
            }
            cloneTransform.position = fxOriginPos;
            cloneTransform.SetParent(mainHUDView.transform);
            vfx2DParentClone.GetComponent<Animator>().Play(VFX_2D_EXPLOSION_ANIMATION_NAME);
        }
    }

    /// <summary>
    /// Fallback start callback used when PlayerLevel.playerLevel is null; it plays the collect
    /// sound and does nothing else.
    /// </summary>
    private void OnXp2DVFXStarted()
    {
        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.XpCollect, 1);
    }

    // Achievements

    private IEnumerator currentAchievementAnimation;
    /// <summary>
    /// currentAchievementAnimation holds the single running watcher coroutine, or null when none
    /// runs. The watcher clears it on exit, and a new achievement waits for that. The flag asks the
    /// running watcher to end early.
    /// </summary>
    private bool shouldStopCurrentAchievementAnimation;

    /// <summary>
    /// Returns true while the medal effect is in its first 1.2 s of play, or while
    /// MainHUDView.ceremonyLock is set and the completed-shop-item dialog is not the active view.
    /// Example: medal time 0.8 returns true; medal time 1.5 with no lock returns false, even if
    /// particles are still visible.
    /// </summary>
    public bool IsPlayingVFX()
    {
        if (null != achievementMedalVFX && achievementMedalVFX.isPlaying && achievementMedalVFX.time <= missionVFXMainDurationSeconds) {
            return true;
        } else if (MainHUDView.ceremonyLock && !ViewManager.Instance.IsActiveView(ViewEnum.COMPLETED_SHOP_ITEM_DIALOG_VIEW_4)) {
            return true;
        }
        return false;
    }

    public void PlayAchievementVFX(GameObject canvasVFX, Vector3 fxOriginPos, Vector3 fxDestinationPos, Transform parent, MainHUDView mainHUDView)
    {
        // Runs through CoroutineRunner, so the caller gets no handle to the coroutine and cannot
        // tell when the effect starts.
        CoroutineRunner.RunCoroutine(DoPlayAchievementVFX(canvasVFX, fxOriginPos, fxDestinationPos, parent, mainHUDView));
    }

    private IEnumerator DoPlayAchievementVFX(GameObject canvasVFX, Vector3 fxOriginPos, Vector3 fxDestinationPos, Transform parent, MainHUDView mainHUDView)
    {
        // Needs both the medal system and the caller's canvas; without either, neither the medal
        // nor the ticket burst plays.
        if (null != achievementMedalVFX && null != canvasVFX) {
            // stop and wait until current achievement animation is done
            shouldStopCurrentAchievementAnimation = true;
            // With the flag raised, a running watcher leaves its loop on its next check, hides its
            // own canvas and nulls the field, which ends this wait. With no watcher running, the
            // loop exits at once.
            while (null != currentAchievementAnimation) {
                yield return null;
            }
            canvasVFX.SetActive(true);
            achievementMedalVFX.Play();
            // The reset comes after the wait and before the new watcher starts. Reset before the
            // wait, and the old watcher would only end once the medal stopped; reset after
            // starting the watcher, and the new watcher would quit on its first check and hide the
            // canvas immediately.
            shouldStopCurrentAchievementAnimation = false;
            // The field is set before the watcher starts, so a later achievement always finds it
            // non-null and waits.
            currentAchievementAnimation = DisableCanvasForAchievementVFXWhenDone(canvasVFX);
            CoroutineRunner.RunCoroutine(currentAchievementAnimation);
            // Every achievement also sends a ticket burst toward fxDestinationPos through the
            // shop-item ticket path.
            PlayShopItemTicketsVFX(fxOriginPos, fxDestinationPos, parent, mainHUDView);
        }
    }

    private IEnumerator DisableCanvasForAchievementVFXWhenDone(GameObject canvasVFX)
    {
        // Keeps the canvas visible, checking once per frame, until the medal stops playing or a
        // newer achievement raises the stop flag.
        while (!shouldStopCurrentAchievementAnimation && achievementMedalVFX.isPlaying) {
            yield return null;
        }
        // The canvas is hidden only if it still exists, but the field is cleared on either exit,
        // and that is what releases a waiting DoPlayAchievementVFX.
        if (null != canvasVFX) {
            canvasVFX.SetActive(false);
        }
        currentAchievementAnimation = null;
    }

    // Gifts

    public void PlayTicketsGiftVFX(GiftFriendData giftData, Vector3 fxOriginPos, Vector3 fxDestinationPos, Transform parent, MainHUDView mainHUDView)
    {
        // Gift bursts add a finish callback: the controller hands onFinishedCallbackParameter back
        // to OnGiftVFXDone, so the gift ceremony ends only once the burst finishes.
        if (null != vfx2DParent && null != vfx2DTicket) {
            GameObject vfx2DParentClone = Instantiate(vfx2DParent);
            VFX2DAnimationController controller = vfx2DParentClone.GetComponent<VFX2DAnimationController>();
            controller.fxDestinationPos = fxDestinationPos;
            controller.onStartedCallback = mainHUDView.OnHardCurrency2DVFXStarted;
            controller.onFinishedCallback = OnGiftVFXDone;
            // Stored as object; OnGiftVFXDone casts it back to GiftFriendData, so only that type
            // belongs here.
            controller.onFinishedCallbackParameter = giftData;
            Transform cloneTransform = vfx2DParentClone.transform;
            int childCount = cloneTransform.childCount;
            for (int i = 0; i < childCount; i++) {
                Transform child = cloneTransform.GetChild(i);
                GameObject clone = GetVfx2DTicketInstance();
                clone.transform.SetParent(child, false);
            }
            cloneTransform.position = fxOriginPos;
            cloneTransform.SetParent(parent);
            vfx2DParentClone.GetComponent<Animator>().Play(VFX_2D_EXPLOSION_ANIMATION_NAME);
        }
    }

    public void PlayCoinsGiftVFX(GiftFriendData giftData, Vector3 fxOriginPos, Vector3 fxDestinationPos, Transform parent, MainHUDView mainHUDView)
    {
        if (null != vfx2DParent && null != vfx2DCoin) {
            GameObject vfx2DParentClone = Instantiate(vfx2DParent);
            VFX2DAnimationController controller = vfx2DParentClone.GetComponent<VFX2DAnimationController>();
            controller.fxDestinationPos = fxDestinationPos;
            controller.onStartedCallback = mainHUDView.OnSoftCurrency2DVFXStarted;
            controller.onFinishedCallback = OnGiftVFXDone;
            controller.onFinishedCallbackParameter = giftData;
            Transform cloneTransform = vfx2DParentClone.transform;
            int childCount = cloneTransform.childCount;
            for (int i = 0; i < childCount; i++) {
                Transform child = cloneTransform.GetChild(i);
                GameObject clone = GetVfx2DCoinInstance();
                clone.transform.SetParent(child, false);
            }
            cloneTransform.position = fxOriginPos;
            cloneTransform.SetParent(parent);
            vfx2DParentClone.GetComponent<Animator>().Play(VFX_2D_EXPLOSION_ANIMATION_NAME);
        }
    }

    public void PlayFameGiftVFX(GiftFriendData giftData, Vector3 fxOriginPos, Vector3 fxDestinationPos, Transform parent, MainHUDView mainHUDView)
    {
        if (null != vfx2DParent && null != vfx2DFame) {
            GameObject vfx2DParentClone = Instantiate(vfx2DParent);
            VFX2DAnimationController controller = vfx2DParentClone.GetComponent<VFX2DAnimationController>();
            controller.fxDestinationPos = fxDestinationPos;
            controller.onStartedCallback = mainHUDView.OnFameCurrency2DVFXStarted;
            controller.onFinishedCallback = OnGiftVFXDone;
            controller.onFinishedCallbackParameter = giftData;
            Transform cloneTransform = vfx2DParentClone.transform;
            int childCount = cloneTransform.childCount;
            for (int i = 0; i < childCount; i++) {
                Transform child = cloneTransform.GetChild(i);
                GameObject clone = GetVfx2DFameInstance();
                clone.transform.SetParent(child, false);
            }
            cloneTransform.position = fxOriginPos;
            cloneTransform.SetParent(parent);
            vfx2DParentClone.GetComponent<Animator>().Play(VFX_2D_EXPLOSION_ANIMATION_NAME);
        }
    }

    public void PlayXPGiftVFX(GiftFriendData giftData, Vector3 fxOriginPos, Vector3 fxDestinationPos, Transform parent, MainHUDView mainHUDView)
    {
        if (null != vfx2DParent && null != vfx2DXp) {
            GameObject vfx2DParentClone = Instantiate(vfx2DParent);
            VFX2DAnimationController controller = vfx2DParentClone.GetComponent<VFX2DAnimationController>();
            controller.fxDestinationPos = fxDestinationPos;
            // Same PlayerLevel fallback as PlayMissionXpVFX, plus the gift finish callback.
            PlayerLevel playerLevel = PlayerLevel.playerLevel;
            if (playerLevel != null) {
                controller.onStartedCallback = playerLevel.OnXP2DVFXStarted;
            } else {
                controller.onStartedCallback = OnXp2DVFXStarted;
            }
            controller.onFinishedCallback = OnGiftVFXDone;
            controller.onFinishedCallbackParameter = giftData;
            Transform cloneTransform = vfx2DParentClone.transform;
            int childCount = cloneTransform.childCount;
            for (int i = 0; i < childCount; i++) {
                Transform child = cloneTransform.GetChild(i);
                GameObject clone = GetVfx2DStarInstance();
                clone.transform.SetParent(child, false);
            }
            cloneTransform.position = fxOriginPos;
            cloneTransform.SetParent(parent);
            vfx2DParentClone.GetComponent<Animator>().Play(VFX_2D_EXPLOSION_ANIMATION_NAME);
        }
    }

    public void PlayHeartGiftVFX(GiftFriendData giftData, Vector3 fxOriginPos, Vector3 fxDestinationPos, Transform parent, MainHUDView mainHUDView)
    {
        // Unlike PlayHeartsVFX, this heart burst is parented under the parent argument rather than
        // the HUD.
        if (null != vfx2DParent && null != vfx2DHeart) {
            GameObject vfx2DParentClone = Instantiate(vfx2DParent);
            VFX2DAnimationController controller = vfx2DParentClone.GetComponent<VFX2DAnimationController>();
            controller.fxDestinationPos = fxDestinationPos;
            controller.onStartedCallback = mainHUDView.OnHeartCurrency2DVFXStarted;
            controller.onFinishedCallback = OnGiftVFXDone;
            controller.onFinishedCallbackParameter = giftData;
            Transform cloneTransform = vfx2DParentClone.transform;
            int childCount = cloneTransform.childCount;
            for (int i = 0; i < childCount; i++) {
                Transform child = cloneTransform.GetChild(i);
                GameObject clone = GetVfx2DHeartInstance();
                clone.transform.SetParent(child, false);
            }
            cloneTransform.position = fxOriginPos;
            cloneTransform.SetParent(parent);
            vfx2DParentClone.GetComponent<Animator>().Play(VFX_2D_EXPLOSION_ANIMATION_NAME);
        }
    }

    private void OnGiftVFXDone(object giftData)
    {
        // The cast from object throws for a payload of any other type; null passes the cast and
        // reaches OnGiftCeremonyFinish as null.
        SocialGiftView.OnGiftCeremonyFinish((GiftFriendData)giftData);
    }

    // shop items
    
    public void PlayShopItemCoinsVFX(Vector3 fxOriginPos, Vector3 fxDestinationPos, Transform parent, MainHUDView mainHUDView)
    {
        // Shop-item bursts follow the mission recipe with no finish callback. The tickets variant
        // is also the one every achievement triggers.
        if (null != vfx2DParent && null != vfx2DCoin) {
            GameObject vfx2DParentClone = Instantiate(vfx2DParent);
            VFX2DAnimationController controller = vfx2DParentClone.GetComponent<VFX2DAnimationController>();
            controller.fxDestinationPos = fxDestinationPos;
            controller.onStartedCallback = mainHUDView.OnSoftCurrency2DVFXStarted;
            Transform cloneTransform = vfx2DParentClone.transform;
            int childCount = cloneTransform.childCount;
            for (int i = 0; i < childCount; i++) {
                Transform child = cloneTransform.GetChild(i);
                GameObject clone = GetVfx2DCoinInstance();
                clone.transform.SetParent(child, false);
            }
            cloneTransform.position = fxOriginPos;
            cloneTransform.SetParent(parent);
            vfx2DParentClone.GetComponent<Animator>().Play(VFX_2D_EXPLOSION_ANIMATION_NAME);
        }
    }

    public void PlayShopItemTicketsVFX(Vector3 fxOriginPos, Vector3 fxDestinationPos, Transform parent, MainHUDView mainHUDView)
    {
        if (null != vfx2DParent && null != vfx2DTicket) {
            GameObject vfx2DParentClone = Instantiate(vfx2DParent);
            VFX2DAnimationController controller = vfx2DParentClone.GetComponent<VFX2DAnimationController>();
            controller.fxDestinationPos = fxDestinationPos;
            controller.onStartedCallback = mainHUDView.OnHardCurrency2DVFXStarted;
            Transform cloneTransform = vfx2DParentClone.transform;
            int childCount = cloneTransform.childCount;
            for (int i = 0; i < childCount; i++) {
                Transform child = cloneTransform.GetChild(i);
                GameObject clone = GetVfx2DTicketInstance();
                clone.transform.SetParent(child, false);
            }
            cloneTransform.position = fxOriginPos;
            cloneTransform.SetParent(parent);
            vfx2DParentClone.GetComponent<Animator>().Play(VFX_2D_EXPLOSION_ANIMATION_NAME);
        }
    }

    public void PlayShopItemHeartsVFX(Vector3 fxOriginPos, Vector3 fxDestinationPos, Transform parent, MainHUDView mainHUDView)
    {
        if (null != vfx2DParent && null != vfx2DHeart) {
            GameObject vfx2DParentClone = Instantiate(vfx2DParent);
            VFX2DAnimationController controller = vfx2DParentClone.GetComponent<VFX2DAnimationController>();
            controller.fxDestinationPos = fxDestinationPos;
            controller.onStartedCallback = mainHUDView.OnHeartCurrency2DVFXStarted;
            Transform cloneTransform = vfx2DParentClone.transform;
            int childCount = cloneTransform.childCount;
            for (int i = 0; i < childCount; i++) {
                Transform child = cloneTransform.GetChild(i);
                GameObject clone = GetVfx2DHeartInstance();
                clone.transform.SetParent(child, false);
            }
            cloneTransform.position = fxOriginPos;
            cloneTransform.SetParent(parent);
            vfx2DParentClone.GetComponent<Animator>().Play(VFX_2D_EXPLOSION_ANIMATION_NAME);
        }
    }

    public void PlayShopItemFameVFX(Vector3 fxOriginPos, Vector3 fxDestinationPos, Transform parent, MainHUDView mainHUDView)
    {
        if (null != vfx2DParent && null != vfx2DFame) {
            GameObject vfx2DParentClone = Instantiate(vfx2DParent);
            VFX2DAnimationController controller = vfx2DParentClone.GetComponent<VFX2DAnimationController>();
            controller.fxDestinationPos = fxDestinationPos;
            controller.onStartedCallback = mainHUDView.OnFameCurrency2DVFXStarted;
            Transform cloneTransform = vfx2DParentClone.transform;
            int childCount = cloneTransform.childCount;
            for (int i = 0; i < childCount; i++) {
				Transform child = cloneTransform.GetChild(i);
				GameObject clone = GetVfx2DFameInstance();
				clone.transform.SetParent(child, false);
			}
            cloneTransform.position = fxOriginPos;
            cloneTransform.SetParent(parent);
            vfx2DParentClone.GetComponent<Animator>().Play(VFX_2D_EXPLOSION_ANIMATION_NAME);
        }
    }

    // casino

    public void PlayCasinoCoinsVFX(Vector3 fxOriginPos, Vector3 fxDestinationPos, MainHUDView mainHUDView)
    {
        // Casino bursts are always parented under the HUD view itself and report completion
        // through OnCasinoVFXDone. No finish parameter is set for them.
        if (null != vfx2DParent && null != vfx2DCoin) {
            GameObject vfx2DParentClone = Instantiate(vfx2DParent);
            VFX2DAnimationController controller = vfx2DParentClone.GetComponent<VFX2DAnimationController>();
            controller.fxDestinationPos = fxDestinationPos;
            controller.onStartedCallback = mainHUDView.OnSoftCurrency2DVFXStarted;
            controller.onFinishedCallback = OnCasinoVFXDone;
            Transform cloneTransform = vfx2DParentClone.transform;
            int childCount = cloneTransform.childCount;
            for (int i = 0; i < childCount; i++) {
                Transform child = cloneTransform.GetChild(i);
                GameObject clone = GetVfx2DCoinInstance();
                clone.transform.SetParent(child, false);
            }
            cloneTransform.position = fxOriginPos;
            cloneTransform.SetParent(mainHUDView.transform);
            vfx2DParentClone.GetComponent<Animator>().Play(VFX_2D_EXPLOSION_ANIMATION_NAME);
        }
    }

    public void PlayCasinoTicketsVFX(Vector3 fxOriginPos, Vector3 fxDestinationPos, MainHUDView mainHUDView)
    {
        if (null != vfx2DParent && null != vfx2DTicket) {
            GameObject vfx2DParentClone = Instantiate(vfx2DParent);
            VFX2DAnimationController controller = vfx2DParentClone.GetComponent<VFX2DAnimationController>();
            controller.fxDestinationPos = fxDestinationPos;
            controller.onStartedCallback = mainHUDView.OnHardCurrency2DVFXStarted;
            controller.onFinishedCallback = OnCasinoVFXDone;
            Transform cloneTransform = vfx2DParentClone.transform;
            int childCount = cloneTransform.childCount;
            for (int i = 0; i < childCount; i++) {
                Transform child = cloneTransform.GetChild(i);
                GameObject clone = GetVfx2DTicketInstance();
                clone.transform.SetParent(child, false);
            }
            cloneTransform.position = fxOriginPos;
            cloneTransform.SetParent(mainHUDView.transform);
            vfx2DParentClone.GetComponent<Animator>().Play(VFX_2D_EXPLOSION_ANIMATION_NAME);
        }
    }

    public void PlayCasinoHeartsVFX(Vector3 fxOriginPos, Vector3 fxDestinationPos, MainHUDView mainHUDView)
    {
        if (null != vfx2DParent && null != vfx2DHeart) {
            GameObject vfx2DParentClone = Instantiate(vfx2DParent);
            VFX2DAnimationController controller = vfx2DParentClone.GetComponent<VFX2DAnimationController>();
            controller.fxDestinationPos = fxDestinationPos;
            controller.onStartedCallback = mainHUDView.OnHeartCurrency2DVFXStarted;
            controller.onFinishedCallback = OnCasinoVFXDone;
            Transform cloneTransform = vfx2DParentClone.transform;
            int childCount = cloneTransform.childCount;
            for (int i = 0; i < childCount; i++) {
                Transform child = cloneTransform.GetChild(i);
                GameObject clone = GetVfx2DHeartInstance();
                clone.transform.SetParent(child, false);
            }
            cloneTransform.position = fxOriginPos;
            cloneTransform.SetParent(mainHUDView.transform);
            vfx2DParentClone.GetComponent<Animator>().Play(VFX_2D_EXPLOSION_ANIMATION_NAME);
        }
    }

    private void OnCasinoVFXDone(object data)
    {
        // Broadcasts a landmark event with a null payload, so listeners learn only that a casino
        // burst ended, not which currency it carried.
        Evrivik.RCTM.Events.EventSystem.Dispatch<LandmarksEvents>(LandmarksEvents.OnCasinoVFXDone, null);
    }
    
    // mini games
    
    public void PlayMiniGamesRewardVFX(CurrencyTypeEnum currencyType, Vector3 fxOriginPos, Transform parent)
    {
        // The HUD is looked up on every call, before the switch. Coin rewards fly to the
        // soft-currency counter and ticket rewards to the hard-currency counter, so for those two
        // types the HUD must exist. Any other currency type plays nothing.
        MainHUDView mainHUDView = ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewEnum.MAIN_HUD_VIEW_10);
        switch (currencyType) {
            case CurrencyTypeEnum.Coin:
                PlayMiniGamesCoinsVFX(fxOriginPos, mainHUDView.GetSoftCurrencyHUDPos(), mainHUDView, parent);
                break;
            case CurrencyTypeEnum.Ticket:
                PlayMiniGamesTicketsVFX(fxOriginPos, mainHUDView.GetHardCurrencyHUDPos(), mainHUDView, parent);
                break;
        }
    }

    /// <summary>
    /// Mini-game bursts take an explicit parent and report completion through OnMiniGamesVFXDone.
    /// </summary>
    public void PlayMiniGamesCoinsVFX(Vector3 fxOriginPos, Vector3 fxDestinationPos, MainHUDView mainHUDView, Transform parent)
    {
        if (null != vfx2DParent && null != vfx2DCoin) {
            GameObject vfx2DParentClone = Instantiate(vfx2DParent);
            VFX2DAnimationController controller = vfx2DParentClone.GetComponent<VFX2DAnimationController>();
            controller.fxDestinationPos = fxDestinationPos;
            controller.onStartedCallback = mainHUDView.OnSoftCurrency2DVFXStarted;
            controller.onFinishedCallback = OnMiniGamesVFXDone;
            Transform cloneTransform = vfx2DParentClone.transform;
            int childCount = cloneTransform.childCount;
            for (int i = 0; i < childCount; i++) {
                Transform child = cloneTransform.GetChild(i);
                GameObject clone = GetVfx2DCoinInstance();
                clone.transform.SetParent(child, false);
            }
            cloneTransform.position = fxOriginPos;
            cloneTransform.SetParent(parent);
            vfx2DParentClone.GetComponent<Animator>().Play(VFX_2D_EXPLOSION_ANIMATION_NAME);
        }
    }

    /// <summary>
    /// Ticket counterpart of PlayMiniGamesCoinsVFX, aimed at whatever destination the caller
    /// passes.
    /// </summary>
    public void PlayMiniGamesTicketsVFX(Vector3 fxOriginPos, Vector3 fxDestinationPos, MainHUDView mainHUDView, Transform parent)
    {
        if (null != vfx2DParent && null != vfx2DTicket) {
            GameObject vfx2DParentClone = Instantiate(vfx2DParent);
            VFX2DAnimationController controller = vfx2DParentClone.GetComponent<VFX2DAnimationController>();
            controller.fxDestinationPos = fxDestinationPos;
            controller.onStartedCallback = mainHUDView.OnHardCurrency2DVFXStarted;
            controller.onFinishedCallback = OnMiniGamesVFXDone;
            Transform cloneTransform = vfx2DParentClone.transform;
            int childCount = cloneTransform.childCount;
            for (int i = 0; i < childCount; i++) {
                Transform child = cloneTransform.GetChild(i);
                GameObject clone = GetVfx2DTicketInstance();
                clone.transform.SetParent(child, false);
            }
            cloneTransform.position = fxOriginPos;
            cloneTransform.SetParent(parent);
            vfx2DParentClone.GetComponent<Animator>().Play(VFX_2D_EXPLOSION_ANIMATION_NAME);
        }
    }

    private void OnMiniGamesVFXDone(object data)
    {
        // Dispatches the mini-game event with a null payload, so listeners cannot tell a coin
        // burst from a ticket burst.
        Evrivik.RCTM.Events.EventSystem.Dispatch<MiniGamesEvents>(MiniGamesEvents.OnRewardVFXDone, null);
    }
}
