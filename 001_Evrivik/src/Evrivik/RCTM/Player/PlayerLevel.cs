/*
 * Drives the player's level badge: a ring whose fill shows XP progress within the current level, a
 * level number, and a VIP or star icon, plus static lookups over level tables from the game
 * database. LoadPlayerLevelDatabase and LoadPlayerLevelRelatedDatabases must run before the static
 * queries, which read the loaded list, multiplier row and dictionary directly. Start registers the
 * instance in the static playerLevel field. Refresh either snaps the ring or starts RefreshLerp,
 * which animates from the XP, level and span stored in the static last* fields to the account's
 * current values, then stores those. OnEnable completes a lerp that deactivation interrupted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Copper.Data;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.IAP;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Sound;
using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.Player
{
  public class PlayerLevel : MonoBehaviour
  {
    /// <summary>
    /// Maps a fill fraction to degrees around Z, so 0.25 turns the FX pivot -90 degrees, matching
    /// the ring's fill.
    /// </summary>
    private const float RING_FX_ROTATION_MULTIPLIER = -360f;
    [SerializeField]
    private Button button;
    [SerializeField]
    private Image icon;
    [SerializeField]
    private Sprite iconStar;
    [SerializeField]
    private Sprite iconVIP;
    [SerializeField]
    private Text level;
    [SerializeField]
    private Image ring;
    [SerializeField]
    private Transform ringFXPivot;
    [SerializeField]
    private TapAnim tapAnim;
    private static readonly string RING_VFX_ANIMATION_STATE = "anim_UI_RingVFX";
    [SerializeField]
    private Animator ringFXAnimator;
    /// <summary>
    /// Set in Start, so StartRefreshLerp and OnXP2DVFXStarted act on whichever instance started
    /// last.
    /// </summary>
    public static PlayerLevel playerLevel;
    /// <summary>
    /// Values recorded at the end of the last completed RefreshLerp; the next animation starts from
    /// them. All start at zero, so lastXpNeeded is zero until one lerp has finished.
    /// </summary>
    public static int lastPlayerLevel = 0;
    public static int lastPlayerXP = 0;
    public static int lastXpNeeded = 0;
    public static int lastXpGiven = 0;
    public static bool isVIP;
    [NonSerialized]
    public static List<PlayerLevelData> playerLevelData;
    [NonSerialized]
    private static PlayerLevelMultiplierData playerLevelMultiplierData;
    [NonSerialized]
    private static Dictionary<CardRarityEnum, int> cardRarityUnlockLevel;
    /// <summary>
    /// Static and true while a RefreshLerp is running; OnEnable reads it to finish a lerp whose
    /// coroutine stopped when the object was deactivated.
    /// </summary>
    public static bool isRefreshLerp;

    public Button PlayerLevelButton => button;

    public TapAnim TapAnim => tapAnim;

    public static void LoadPlayerLevelDatabase() => playerLevelData = GameDataManager.GetListFromDatabase<PlayerLevelData>("PlayerLevel");

    /// <summary>
    /// Returns the row for the level after the given one, or an empty row whose xpNeeded is zero
    /// when none exists. A level of zero means the account's current level, so level zero itself
    /// can't be asked for.
    /// </summary>
    private static PlayerLevelData GetPlayerLevelData(int level = 0)
    {
      if (level == 0)
        level = Account.Instance.PlayerLevel;
      var playerLevelData1 = playerLevelData.Find(e => e.playerLevel.Equals(level + 1));
      return playerLevelData1 == null ? new PlayerLevelData() : playerLevelData1;
    }

    public static int GetPreviousXpNeeded(int level = 0)
    {
      if (level == 0)
        level = Account.Instance.PlayerLevel;
      var playerLevelData1 = playerLevelData.Find(e => e.playerLevel.Equals(level));
      return playerLevelData1?.xpNeeded ?? 0;
    }

    /// <summary>
    /// Rows hold the XP at which each level begins, so the span of a level is the next row minus
    /// its own row; e.g. rows 300 for level 3 and 500 for level 4 give 200 for level 3. The ring
    /// fill is PlayerXP divided by this span.
    /// </summary>
    public static int GetXpNeeded(int level = 0)
    {
      if (level == 0)
        level = Account.Instance.PlayerLevel;
      return GetPlayerLevelData(level).xpNeeded - GetPreviousXpNeeded(level);
    }

    /// <summary>
    /// Equals the number of rows loaded, not the highest playerLevel value in them.
    /// </summary>
    public static int GetMaxPlayerLevel() => playerLevelData.Count;

    public static void LoadPlayerLevelRelatedDatabases()
    {
      playerLevelMultiplierData = GameDataManager.GetInstanceFromDatabase<PlayerLevelMultiplierData>("PlayerLevelMultiplier");
      List<CardRarityUnlockLevel> fromDatabase = GameDataManager.GetListFromDatabase<CardRarityUnlockLevel>("CardRarityUnlockLevel");
      cardRarityUnlockLevel = new Dictionary<CardRarityEnum, int>();
      int index = 0;
      // If a rarity appears in several rows, the last row wins.
      for (int count = fromDatabase.Count; index < count; ++index)
      {
        CardRarityUnlockLevel rarityUnlockLevel = fromDatabase[index];
        cardRarityUnlockLevel[rarityUnlockLevel.cardRarity] = rarityUnlockLevel.levelUnlock;
      }
    }

    /// <summary>
    /// Returns 1 unless the pack scales with level; then 1 + ratio*L*L + ratio2*L. With ratio 0.01,
    /// ratio2 0.1 and L 5 this gives 1 + 0.25 + 0.5 = 1.75. A curLevel of zero or below means the
    /// account's level.
    /// </summary>
    public static float GetCardAmountMultiplierForPlayerLevel(CardPack pack, int curLevel = -1)
    {
      float num = 1f;
      if (pack != null && pack.pLevelScale)
      {
        float level = curLevel > 0 ? curLevel : Account.Instance.PlayerLevel;
        num += playerLevelMultiplierData.ratio * Mathf.Pow(level, 2f) + playerLevelMultiplierData.ratio2 * level;
      }
      return num;
    }

    public static float GetRewardAmountMultiplierForPlayerLevel()
    {
      var num = 1f;
      // Linear in level: level 10 with ratio3 20 gives 1.5.
      num += (float) Account.Instance.PlayerLevel/ playerLevelMultiplierData.ratio3;
      return num;
    }

    public static bool IsCardRarityUnlocked(CardRarityEnum rarity)
    {
      int num = 0;
      // Rarities without a table row count as locked.
      if (!cardRarityUnlockLevel.TryGetValue(rarity, out num))
        return false;
      // Also needs at least one card of that rarity to exist.
      return Account.Instance.PlayerLevel >= num && CardDatabase.GetWeightedRandomCardOfRarity(rarity) != null;
    }

    public void Start()
    {
      playerLevel = this;
      // First display snaps without animating.
      Refresh(false);
    }

    private void OnEnable()
    {
      // Unity stops coroutines when the object is deactivated, so a lerp cut short is completed
      // here by snapping the ring and hiding the FX. The last* fields are not updated in this
      // path.
      if (!isRefreshLerp)
        return;
      isRefreshLerp = false;
      if ((bool) ring)
        ring.fillAmount = Account.Instance.PlayerXP / (float) GetXpNeeded();
      if (ringFXAnimator != null)
        ringFXAnimator.enabled = false;
      if (ringFXPivot != null)
        ringFXPivot.gameObject.SetActive(false);
    }

    public void Refresh(bool shouldLerp = true)
    {
      if (icon != null)
      {
        if (InAppPurchaseManager.Instance.isVIP)
        {
          isVIP = true;
          icon.sprite = iconVIP;
        }
        else
        {
          isVIP = false;
          icon.sprite = iconStar;
        }
      }
      // Coroutines can only start on an enabled component on an active object; otherwise the ring
      // is snapped. The snap leaves the last* fields unchanged, so a later lerp still begins from
      // the values it recorded.
      if (shouldLerp && enabled && gameObject.activeSelf && gameObject.activeInHierarchy)
      {
        isRefreshLerp = true;
        StartCoroutine(RefreshLerp());
      }
      else
      {
        if ((bool) ring)
          ring.fillAmount = Account.Instance.PlayerXP / (float) GetXpNeeded();
        if (ringFXAnimator != null)
          ringFXAnimator.enabled = false;
        if (ringFXPivot != null)
          ringFXPivot.gameObject.SetActive(false);
      }
      // The level number is set immediately, even while the ring is still animating.
      var playerLevel = Account.Instance.PlayerLevel;
      if ((bool) level)
        level.text = playerLevel.ToString();
    }

    public void StartRefreshLerp()
    {
      // Refreshes the registered instance, not necessarily this one; nothing happens if none has
      // started.
      PlayerLevel playerLevel = PlayerLevel.playerLevel;
      if (!(playerLevel != null))
        return;
      playerLevel.Refresh();
    }

    public IEnumerator RefreshLerp()
    {
      if ((bool) ring)
      {
        // Nothing animates if XP and level match the recorded values; the flag is still cleared at
        // the end.
        if (lastPlayerXP != Account.Instance.PlayerXP || lastPlayerLevel != Account.Instance.PlayerLevel)
        {
          float initialFXRotation = lastPlayerXP;
          if (lastXpNeeded > 0) initialFXRotation /= lastXpNeeded;
          if (ringFXPivot != null)
          {
            ringFXPivot.rotation = Quaternion.identity;
            ringFXPivot.RotateAround(ringFXPivot.position, Vector3.forward, RING_FX_ROTATION_MULTIPLIER * initialFXRotation);
            ringFXPivot.gameObject.SetActive(true);
          }
          if (ringFXAnimator != null)
          {
            if (!ringFXAnimator.enabled)
              ringFXAnimator.enabled = true;
            ringFXAnimator.Play(RING_VFX_ANIMATION_STATE);
          }
          // The progress loop starts only when no other sound effect is playing, but it is stopped
          // at the end in every case.
          if (!SoundManager.Instance.IsSoundFXPlaying())
            SoundManager.Instance.PlayLoopingSoundFX(SoundManager.Instance.SoundBank.ProgressBar);
          // Before any lerp has finished, lastXpNeeded is zero, so the animation is skipped and
          // the ring jumps straight to the final state below.
          if ((bool) level && lastXpNeeded != 0)
          {
            // On a level change, the ring fills to full for the old span, then fills from empty
            // within the new span; a jump of several levels still plays one full phase. E.g. 150
            // of 200 rising to 50 of 300 goes 0.75 to 1, then 0 to about 0.17.
            if (lastPlayerLevel != Account.Instance.PlayerLevel)
            {
              {
                var startXpValue = lastPlayerXP;
                {
                  var endXpValue = lastXpNeeded;
                  {
                    var totalTime = 0.5f;
                    {
                      var timeElapsed = 0.0f;
                      // Each phase takes about half a second; Mathf.Lerp clamps t, so the last
                      // frame lands exactly on the end value.
                      while (timeElapsed < totalTime)
                      {
                        timeElapsed += Time.deltaTime;
                        var newXp = Mathf.Lerp(startXpValue, endXpValue, timeElapsed / totalTime);
                        if (lastXpNeeded > 0) newXp /= lastXpNeeded;
                        ring.fillAmount = newXp;
                          if (ringFXPivot != null)
                          {
                            ringFXPivot.rotation = Quaternion.identity;
                            ringFXPivot.RotateAround(ringFXPivot.position, Vector3.forward, RING_FX_ROTATION_MULTIPLIER * newXp);
                          }
                        yield return null;
                      }
                    }
                  }
                }
              }
              {
                var startXpValue = 0.0f;
                var endXpValue = Account.Instance.PlayerXP;
                var totalTime = 0.5f;
                var timeElapsed = 0.0f;
                while (timeElapsed < totalTime)
                {
                  timeElapsed += Time.deltaTime;
                  var newXp = Mathf.Lerp(startXpValue, endXpValue, timeElapsed / totalTime)/GetXpNeeded();
                  ring.fillAmount = newXp;
                  if (ringFXPivot != null)
                  {
                    ringFXPivot.rotation = Quaternion.identity;
                    ringFXPivot.RotateAround(ringFXPivot.position, Vector3.forward, RING_FX_ROTATION_MULTIPLIER * newXp);
                  }
                  yield return null;
                }
              }
            }
            else
            {
              // Same level: fill moves from the recorded XP to the current XP over the current
              // span.
              var startXpValue = lastPlayerXP;
              var endXpValue = Account.Instance.PlayerXP;
              var totalTime = 0.5f;
              var timeElapsed = 0.0f;
              while (timeElapsed < totalTime)
              {
                timeElapsed += Time.deltaTime;
                var newXp = Mathf.Lerp(startXpValue, endXpValue, timeElapsed / totalTime)/GetXpNeeded();
                ring.fillAmount = newXp;
                if (ringFXPivot != null)
                {
                  ringFXPivot.rotation = Quaternion.identity;
                  ringFXPivot.RotateAround(ringFXPivot.position, Vector3.forward, RING_FX_ROTATION_MULTIPLIER * newXp);
                }
                yield return null;
              }
            }
          }
          // Snaps to the exact value and records the state that the next lerp starts from.
          ring.fillAmount = Account.Instance.PlayerXP / (float) GetXpNeeded();
          lastPlayerXP = Account.Instance.PlayerXP;
          lastXpNeeded = GetXpNeeded();
          lastPlayerLevel = Account.Instance.PlayerLevel;
          SoundManager.Instance.StopLoopingSoundFX(SoundManager.Instance.SoundBank.ProgressBar);

          if (ringFXAnimator != null)
            ringFXAnimator.enabled = false;
          if (ringFXPivot != null)
            ringFXPivot.gameObject.SetActive(false);
        }
      }
      isRefreshLerp = false;
      yield return null;
    }

    /// <summary>
    /// Plays the open sound and adds the profile view; it does not close anything.
    /// </summary>
    public void UI_OpenCloseBubble()
    {
	    SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen);
			Copper.Module.ViewManagerSystem.ViewManager.Instance.AddView(ViewEnum.PLAYER_PROFILE_VIEW);
    }

	    public void OnXP2DVFXStarted()
	    {
		    SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.XpCollect);
		    // Triggers the ring animation on the registered instance.
		    StartRefreshLerp();
	    }
  }

  [Serializable]
  public class PlayerLevelData
  {
    public int playerLevel;
    /// <summary>
    /// Read as the XP at which this level begins; GetXpNeeded subtracts consecutive rows.
    /// </summary>
    public int xpNeeded;
  }

  [Serializable]
  public class PlayerLevelMultiplierData
  {
    /// <summary>
    /// ratio and ratio2 are the squared and linear terms of the card-amount multiplier; ratio3
    /// divides the level in the reward multiplier.
    /// </summary>
    public float ratio;
    public float ratio2;
    public float ratio3;
  }
}
