/*
 * A popup shows the player's level: a star badge with a level number, an XP line or progress bar,
 * a title, and the cards unlocked at the shown level. Left and right buttons let the player browse
 * levels 1 to 100. ResetCustomLevel, UI_PreviousLevel and UI_NextLevel set the shared fields
 * customLevel and useCustomLevel, then Refresh redraws everything from those fields and from
 * Account. The view also works inside a LevelUpView, where it draws from that view's previous
 * level. Refresh checks most serialized references before use, so prefabs can leave some of them
 * unassigned.
 */
using UnityEngine;
using UnityEngine.UI;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Sound;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.Player;

namespace Evrivik.RCTM.Views
{
    public class LevelBubble : global::Evrivik.RCTM.Views.BaseView
    {
        /// <summary>
        /// Spacing given to the background layout by Start when the center content is hidden
        /// outside the main park.
        /// </summary>
        private const float LayoutSpacingWP = 50;
        [SerializeField] private Text title;
        [SerializeField] private Text xpText;
        [SerializeField] private Text totalXpText;
        [SerializeField] private Scrollbar bar;
        /// <summary>
        /// Card slots, filled in order by Refresh; matching cards beyond the last slot are not
        /// shown.
        /// </summary>
        public LevelUnlockedItem[] img;
        /// <summary>
        /// Indexed by the coaster type's enum value minus one; a type at or below zero, or past the
        /// end of the array, hides the marker.
        /// </summary>
        [SerializeField] private Sprite[] coasterMarkersSprites;
        [SerializeField] private Text nextLevelUnlock;
        [SerializeField] private Text nextLevelUnlockNothing;
        /// <summary>
        /// When true, adds one to the player level for both the badge label and the card filter, so
        /// the bubble previews the next level rather than the current one.
        /// </summary>
        [SerializeField] private bool showNextLevelUnlock = true;
        [SerializeField] private Image bubbleStar;
        [SerializeField] private Text bubbleStarLabel;
        [SerializeField] private Image bubbleStarLock;
        [SerializeField] private Image bubbleStarCenter;
        [SerializeField] private Text bubbleStarLabelCenter;
        [SerializeField] private Image bubbleStarLockCenter;
        [SerializeField] private Button leftButton;
        [SerializeField] private Button rightButton;
        [SerializeField] private Material desaturateMaterial;
        [SerializeField] private Image headerStar;
        /// <summary>
        /// When assigned, Refresh reads prevPlayerLevel from it instead of the account level, and
        /// Start draws the view once.
        /// </summary>
        [SerializeField] private LevelUpView levelUpView;
        [SerializeField] private Sprite iconStar;
        [SerializeField] private Sprite iconVIP;

        [Space]
        [SerializeField] private VerticalLayoutGroup background;
        [SerializeField] private GameObject centerContent;

        /// <summary>
        /// Level being browsed, kept in 1..100; it also drives the title and button visibility even
        /// when useCustomLevel is false.
        /// </summary>
        private int customLevel;
        /// <summary>
        /// True once the player has browsed with the arrows, or when the clamp in ResetCustomLevel
        /// changed the level.
        /// </summary>
        private bool useCustomLevel;

        public override void TransitionIn(ViewTransitionComplete onInComplete)
        {
            // The HUD gives up focus while the bubble is open; TransitionOut gives it back.
            ViewManager.Instance.GetStayAliveView<global::Evrivik.RCTM.Views.MainHUDView>(ViewEnum.View_Main_HUD).ViewLostFocus();
            EventSystem.Dispatch(UIEvent.MainHUDUIButtonPressed);
            // Resetting before Refresh makes each opening start at the next level instead of the
            // last level browsed.
            this.ResetCustomLevel();
            this.Refresh();
            base.TransitionIn(onInComplete);
        }

        public override void TransitionOut(ViewTransitionComplete onOutComplete)
        {
            global::Evrivik.RCTM.Sound.SoundManager.Instance.PlaySoundFX(global::Evrivik.RCTM.Sound.SoundManager.Instance.SoundBank.PopupClose, 1);
            // Mirrors TransitionIn: the HUD regains focus and the game goes back to its normal
            // state.
            ViewManager.Instance.GetStayAliveView<global::Evrivik.RCTM.Views.MainHUDView>(ViewEnum.View_Main_HUD).ViewGainedFocus();
            EventSystem.Dispatch(GameStateEvent.NormalGameState);
            base.TransitionOut(onOutComplete);
        }

        public override void OnBackButtonPressedCallBack()
        {
            base.OnBackButtonPressedCallBack();
            UI_CloseView();
        }

        public void Start()
        {
            // Inside a level-up screen TransitionIn may never run, so the level is reset and drawn
            // here.
            if (levelUpView != null)
            {
                ResetCustomLevel();
                Refresh();
            }
            else if (!SystemManager.IsPlayingMainPark() && centerContent != null)
            {
                centerContent.SetActive(false);
                if (background != null)
                {
                    background.spacing = LevelBubble.LayoutSpacingWP;
                }
            }
        }

        public void Refresh()
        {
            int playerLevel = Account.Instance.PlayerLevel;
            // During a level-up the account already holds the new level, so the previous level is
            // used as the base.
            if ((bool)levelUpView)
            {
                playerLevel = this.levelUpView.prevPlayerLevel;
            }

            if (useCustomLevel)
            {
                if (bubbleStarLabel)
                {
                    bubbleStarLabel.text = customLevel.ToString();
                    if (bubbleStarLabelCenter)
                    {
                        bubbleStarLabelCenter.text = customLevel.ToString();
                    }
                }
            }
            else
            {
                if (bubbleStarLabel)
                {
                    // Example: at player level 7 with showNextLevelUnlock on, both labels read
                    // "8".
                    bubbleStarLabel.text = (playerLevel + (showNextLevelUnlock ? 1 : 0)).ToString();
                    if (bubbleStarLabelCenter)
                    {
                        bubbleStarLabelCenter.text = (playerLevel + (showNextLevelUnlock ? 1 : 0)).ToString();
                    }
                }
            }
            
            // VIP players see the VIP icon on all three stars instead of the regular star.
            if (IAP.InAppPurchaseManager.Instance.isVIP)
            {
                if (bubbleStar != null)
                {
                    bubbleStar.sprite = iconVIP;
                }
                if (bubbleStarCenter != null)
                {
                    bubbleStarCenter.sprite = iconVIP;
                }
                if (headerStar != null)
                {
                    headerStar.sprite = iconVIP;
                }
            }
            else
            {
                if (bubbleStar != null)
                {
                    bubbleStar.sprite = iconStar;
                }
                if (bubbleStarCenter != null)
                {
                    bubbleStarCenter.sprite = iconStar;
                }
                if (headerStar != null)
                {
                    headerStar.sprite = iconStar;
                }
            }

            if (desaturateMaterial != null && bubbleStar != null)
            {
                // Greyed only beyond the next level. Example: at player level 7, browsing level 9
                // or higher greys the star, but level 8 does not.
                if (this.useCustomLevel && customLevel > Account.Instance.PlayerLevel + 1)
                {
                    bubbleStar.material = desaturateMaterial;
                    if (bubbleStarCenter)
                    {
                        bubbleStarCenter.material = desaturateMaterial;
                    }
                }
                else
                {
                    bubbleStar.material = null;
                    if (bubbleStarCenter)
                    {
                        bubbleStarCenter.material = null;
                    }
                }
            }

            // The lock icon uses the same "beyond the next level" rule as the grey material above.
            if (bubbleStarLock != null)
            {
                if (this.useCustomLevel && customLevel > Account.Instance.PlayerLevel + 1)
                {
                    bubbleStarLock.enabled = true;
                    if (bubbleStarLockCenter)
                    {
                        bubbleStarLockCenter.enabled = true;
                    }
                }
                else
                {
                    bubbleStarLock.enabled = false;
                    if (bubbleStarLockCenter)
                    {
                        bubbleStarLockCenter.enabled = false;
                    }
                }
            }

            // Default layout: side star, label and lock shown, and the center copies hidden. The
            // completed-level branch below swaps them.
            if (bubbleStar)
            {
                bubbleStar.gameObject.SetActive(true);
            }
            if (bubbleStarLabel)
            {
                bubbleStarLabel.gameObject.SetActive(true);
            }
            if (bubbleStarLock)
            {
                bubbleStarLock.gameObject.SetActive(true);
            }
            if (bubbleStarCenter)
            {
                bubbleStarCenter.gameObject.SetActive(false);
            }
            if (bubbleStarLabelCenter)
            {
                bubbleStarLabelCenter.gameObject.SetActive(false);
            }
            if (bubbleStarLockCenter)
            {
                bubbleStarLockCenter.gameObject.SetActive(false);
            }

            // Three XP cases. A browsed level below the next level shows no XP line and uses the
            // center star. A level beyond the next one shows a cumulative XP target. Anything
            // else, including the unbrowsed default, shows current progress with the bar.
            if (this.useCustomLevel && customLevel < Account.Instance.PlayerLevel + 1)
            {
                if (xpText)
                {
                    xpText.enabled = false;
                }
                if (totalXpText)
                {
                    // Total XP is shown only for the current level; earlier completed levels show
                    // no XP text at all.
                    if (customLevel == Account.Instance.PlayerLevel)
                    {
                        totalXpText.text = Localization.Instance.GetLocalizedString("view__main_hud__tooltip__player_level__xp_total") + " " + Localization.Instance.StringFormatGameCurrency(PlayerLevel.GetPreviousXpNeeded(0) + Account.Instance.PlayerXP);
                        totalXpText.enabled = true;
                    }
                    else
                    {
                        totalXpText.enabled = false;
                    }
                }
                if (bar)
                {
                    bar.gameObject.SetActive(false);
                }

                if (bubbleStar)
                {
                    bubbleStar.gameObject.SetActive(false);
                }
                if (bubbleStarLabel)
                {
                    bubbleStarLabel.gameObject.SetActive(false);
                }
                if (bubbleStarLock)
                {
                    bubbleStarLock.gameObject.SetActive(false);
                }
                if (bubbleStarCenter)
                {
                    bubbleStarCenter.gameObject.SetActive(true);
                }
                if (bubbleStarLabelCenter)
                {
                    bubbleStarLabelCenter.gameObject.SetActive(true);
                }
                if (bubbleStarLockCenter)
                {
                    bubbleStarLockCenter.gameObject.SetActive(true);
                }
            }
            else if (this.useCustomLevel && customLevel > Account.Instance.PlayerLevel + 1)
            {
                if (xpText)
                {
                    // Passes customLevel - 1, so for browsed level 10 it sums
                    // GetPreviousXpNeeded(9) and GetXpNeeded(9).
                    xpText.text = Localization.Instance.GetLocalizedString("view__main_hud__tooltip__player_level__xp_needed") + " " + Localization.Instance.StringFormatGameCurrency(PlayerLevel.GetPreviousXpNeeded(customLevel - 1) + PlayerLevel.GetXpNeeded(customLevel - 1));
                    xpText.enabled = true;
                }
                if (totalXpText)
                {
                    totalXpText.enabled = false;
                }
                if (bar)
                {
                    bar.gameObject.SetActive(false);
                }
            }
            else
            {
                if (xpText)
                {
                    // Reads as the XP label, then PlayerXP, a slash, and the GetXpNeeded(0) value,
                    // matching the bar fill below.
                    xpText.text = Localization.Instance.GetLocalizedString("view__main_hud__tooltip__player_level__xp") + " " + Localization.Instance.StringFormatGameCurrency(Account.Instance.PlayerXP) + "/" + Localization.Instance.StringFormatGameCurrency(PlayerLevel.GetXpNeeded(0));
                    xpText.enabled = true;
                }
                if (totalXpText)
                {
                    totalXpText.enabled = false;
                }
                if (bar)
                {
                    // Fill fraction of the bar. Example: 300 XP against a GetXpNeeded(0) of 1200
                    // gives a size of 0.25.
                    bar.size = ((float)Account.Instance.PlayerXP) / ((float)PlayerLevel.GetXpNeeded(0));
                    bar.gameObject.SetActive(true);
                }
            }

            if (title)
            {
                // Compares customLevel, not the level used for the label. After a reset it equals
                // PlayerLevel + 1, so the default title is "to next level".
                if (customLevel < Account.Instance.PlayerLevel)
                {
                    title.text = Localization.Instance.GetLocalizedString("view__main_hud__tooltip__player_level__level_completed");
                    title.enabled = true;
                }
                else if (customLevel == Account.Instance.PlayerLevel)
                {
                    title.text = Localization.Instance.GetLocalizedString("view__main_hud__tooltip__player_level__current_level");
                    title.enabled = true;
                }
                else if (customLevel == Account.Instance.PlayerLevel + 1)
                {
                    title.text = Localization.Instance.GetLocalizedString("view__main_hud__tooltip__player_level__to_next_level");
                    title.enabled = true;
                }
                else
                {
                    title.text = Localization.Instance.GetLocalizedString("view__main_hud__tooltip__player_level__level_locked");
                    title.enabled = true;
                }
            }

            // The card preview is built only in the main park; elsewhere the slots and unlock
            // texts are left as they are.
            if (GameSystem.SystemManager.IsPlayingMainPark())
            {
                // Every slot is cleared first, so slots not refilled for this level stay hidden.
                foreach (var texture in img)
                {
                    texture.SecondIcon.enabled = false;
                    texture.CoasterMarkers.enabled = false;
                    texture.CoasterMarkers.material = null;
                    texture.Icon.enabled = false;
                    texture.gameObject.SetActive(false);
                }
                
                int numberOfItem = 0;
                for (int i = 0, length = CardDatabase.AllCardDatabase.Count; i < length; ++i)
                {
                    BaseCardData item = CardDatabase.AllCardDatabase[i];
                    // Target unlock level: customLevel - 1 when browsing, or playerLevel
                    // otherwise, plus one if showNextLevelUnlock is set. Example: browsing level 8
                    // with the flag on matches cards with levelUnlock 8.
                    if (item.levelUnlock == (useCustomLevel ? customLevel - 1 : playerLevel) + (showNextLevelUnlock ? 1 : 0))
                    {
                        // Slots are full; any remaining matching cards are dropped.
                        if (numberOfItem >= img.Length)
                        {
                            break;
                        }
                        // A seasonal card from a season other than the current one is listed only
                        // if the player already owns it.
                        if (item.seasonal != FilterEnum.None && item.seasonal != SeasonalManager.Instance.SeasonEnum)
                        {
                            if (!item.IsCardOwned())
                            {
                                continue;
                            }
                        }

                        LevelUnlockedItem levelUnlockedItem = img[numberOfItem];
                        levelUnlockedItem.gameObject.SetActive(true);
                        if (levelUnlockedItem.Icon)
                        {
                            levelUnlockedItem.Icon.enabled = true;
                            levelUnlockedItem.Icon.gameObject.SetActive(true);
                            Sprite imageCard = item.GetImage();
                            if (imageCard)
                            {
                                levelUnlockedItem.Icon.sprite = imageCard;
                                if (desaturateMaterial != null)
                                {
                                    // Icons grey for any level above the current one, so the next
                                    // level's cards are greyed even though its star is not.
                                    if (this.customLevel > Account.Instance.PlayerLevel)
                                    {
                                        levelUnlockedItem.Icon.material = desaturateMaterial;
                                    }
                                    else
                                    {
                                        levelUnlockedItem.Icon.material = null;
                                    }
                                }

                                CoasterTypeEnum type = item.GetCoasterType();
                                // Coaster type values start at 1 for the first marker sprite, so
                                // one is subtracted to get an array index.
                                int index = ((int)type) - 1;
                                if (index >= 0 && this.coasterMarkersSprites != null && this.coasterMarkersSprites.Length > index)
                                {
                                    levelUnlockedItem.CoasterMarkers.sprite = this.coasterMarkersSprites[index];
                                    // The marker copies the icon's material, so it greys together
                                    // with the icon.
                                    levelUnlockedItem.CoasterMarkers.material = levelUnlockedItem.Icon.material;
                                    levelUnlockedItem.CoasterMarkers.enabled = true;
                                }
                                else
                                {
                                    levelUnlockedItem.CoasterMarkers.enabled = false;
                                }
                                
                                if (levelUnlockedItem.SecondIcon)
                                {
                                    // Only Color cards use the second icon, which is tinted with
                                    // the card's color.
                                    if (item.cardType == CardTypeEnum.Color)
                                    {
                                        levelUnlockedItem.SecondIcon.enabled = true;
                                        Sprite imageCardSec = item.GetSecondaryImage();
                                        if (imageCardSec)
                                        {
                                            levelUnlockedItem.SecondIcon.sprite = imageCardSec;
                                            if (desaturateMaterial != null)
                                            {
                                                // A greyed color swatch is kept white so the
                                                // desaturate material is not mixed with the card
                                                // tint.
                                                if (this.customLevel > Account.Instance.PlayerLevel)
                                                {
                                                    levelUnlockedItem.SecondIcon.material = desaturateMaterial;
                                                    levelUnlockedItem.SecondIcon.color = Color.white;
                                                }
                                                else
                                                {
                                                    levelUnlockedItem.SecondIcon.material = null;
                                                    ColorData colorData = item as ColorData;
                                                    if (colorData != null)
                                                    {
                                                        levelUnlockedItem.SecondIcon.color = colorData.GetCardColor();
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Without a desaturate material, the swatch is
                                                // tinted only when shown inside the level-up screen.
                                                if (this.levelUpView != null)
                                                {
                                                    ColorData colorData = item as ColorData;
                                                    if (colorData != null)
                                                    {
                                                        levelUnlockedItem.SecondIcon.color = colorData.GetCardColor();
                                                    }
                                                }
                                            }
                                            
                                        }
                                    }
                                    else
                                    {
                                        levelUnlockedItem.SecondIcon.enabled = false;
                                    }
                                }
                            }
                            else
                            {
                                // A card without an image hides its slot, but the slot is still
                                // counted below and stays used.
                                levelUnlockedItem.gameObject.SetActive(false);
                            }
                            
                        }

                        // Counts the slot even when its icon is missing or hidden, so the
                        // "nothing" text below depends on matches placed, not on visible icons.
                        ++numberOfItem;
                    }
                }

                // No matching card was placed, so the "nothing unlocks" text replaces the unlock
                // heading.
                if (numberOfItem == 0)
                {
                    if (nextLevelUnlock)
                    {
                        nextLevelUnlock.enabled = false;
                    }
                    if (nextLevelUnlockNothing)
                    {
                        nextLevelUnlockNothing.enabled = true;
                    }
                }
                else
                {
                    if (nextLevelUnlock)
                    {
                        // Levels already reached, and the level-up screen, read as unlocked;
                        // levels ahead read as upcoming unlocks.
                        if (this.levelUpView || customLevel < Account.Instance.PlayerLevel + 1)
                        {
                            nextLevelUnlock.text = Localization.Instance.GetLocalizedString("view__main_hud__tooltip__player_level__you_ve_unlocked");
                        }
                        else
                        {
                            nextLevelUnlock.text = Localization.Instance.GetLocalizedString("view__main_hud__tooltip__player_level__next_level_unlock");
                        }
                        nextLevelUnlock.enabled = true;
                    }
                    if (nextLevelUnlockNothing)
                    {
                        nextLevelUnlockNothing.enabled = false;
                    }
                }
            }

            if (leftButton)
            {
                // The arrows hide at the ends of the 1..100 range, matching the clamps in
                // UI_PreviousLevel and UI_NextLevel.
                leftButton.gameObject.SetActive(this.customLevel > 1);
            }
            if (rightButton)
            {
                rightButton.gameObject.SetActive(this.customLevel < 100);
            }
        }

        private void ResetCustomLevel()
        {
            // Starts at the next level. At player level 100 the clamp keeps it at 100, which no
            // longer equals 101, so useCustomLevel becomes true.
            customLevel = Mathf.Clamp(Account.Instance.PlayerLevel + 1, 1, 100);
            useCustomLevel = !customLevel.Equals(Account.Instance.PlayerLevel + 1);
        }

        public void UI_PreviousLevel()
        {
            customLevel--;
            // The clamp keeps browsing inside 1..100 even if this is called while the arrow is
            // visible at an edge.
            customLevel = Mathf.Clamp(customLevel, 1, 100);
            useCustomLevel = true;
            Refresh();
            // The click sound is skipped while another sound effect is playing.
            if (!global::Evrivik.RCTM.Sound.SoundManager.Instance.IsSoundFXPlaying())
            {
                global::Evrivik.RCTM.Sound.SoundManager.Instance.PlaySoundFX(global::Evrivik.RCTM.Sound.SoundManager.Instance.SoundBank.ButtonClick, 1f);
            }
        }

        public void UI_NextLevel()
        {
            customLevel++;
            // Same clamp as UI_PreviousLevel, for the upper bound of 100.
            customLevel = Mathf.Clamp(customLevel, 1, 100);
            useCustomLevel = true;
            Refresh();
            if (!global::Evrivik.RCTM.Sound.SoundManager.Instance.IsSoundFXPlaying())
            {
                global::Evrivik.RCTM.Sound.SoundManager.Instance.PlaySoundFX(global::Evrivik.RCTM.Sound.SoundManager.Instance.SoundBank.ButtonClick, 1f);
            }
        }

        public void UI_CloseView()
        {
            // Removing the view through the manager triggers TransitionOut, which restores the HUD
            // focus.
            ViewManager.Instance.RemoveView(ViewEnum.View_LevelBubble);
        }
    }
}
