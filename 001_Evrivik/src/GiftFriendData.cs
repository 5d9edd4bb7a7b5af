/*
 * Drives one row in the received-gifts list: it holds the gift's item and amounts, shows the
 * sender, and plays the claim animations. Initialize must run before any Start…Ceremony method,
 * because each one returns early while the initialized flag, reset in Awake, is false. Each
 * ceremony plays the claim sound, finds the main HUD, launches a flying effect from this row
 * toward the matching HUD counter, and, for most currencies, animates that counter from the
 * wallet's current value up to that value plus the gift. Both the claim and card buttons share
 * listeners and the enabled state.
 */
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Data;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Views;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;

public class GiftFriendData : MonoBehaviour
{
    private ItemInstance itemInstance;
    [SerializeField] private Button claimButton;
    [SerializeField] private Text claimButtonText;
    [SerializeField] private Button cardButton;

    [SerializeField] private Image giftTypeImage;

    [SerializeField] private Text giftAmountText;

    [SerializeField] private Image profileImage;
    [SerializeField] private Text playerNameText;
    [SerializeField] private GameObject profileGameObject;

    private string playerName;
    private string playfabId;

    /// <summary>
    /// Public but not serialized, so these are set only through Initialize at runtime and never
    /// from the inspector.
    /// </summary>
    [System.NonSerialized] public SocialGiftView socialGiftView;

    [System.NonSerialized] public string giftCardPack;
    [System.NonSerialized] public int giftTicketAmount;
    [System.NonSerialized] public uint giftCoinAmount;
    [System.NonSerialized] public int giftXpAmount;
    [System.NonSerialized] public int giftXpAddAmount;
    [System.NonSerialized] public int giftHeartAmount;
    [System.NonSerialized] public bool giftVIP;

    public ItemInstance ItemInstance
    {
        get { return itemInstance; }
    }

    private bool initialized = false;

    /// <summary>
    /// Localization key for the "more" label shown in place of a sender name.
    /// </summary>
    private static readonly string MoreDisplayName = "view__gift_received__more";
    private static readonly string MoreClaimAll = "view__gift_received__claim_all";

    public void Awake()
    {
        // Clears the flag so a freshly created row ignores ceremony calls until Initialize fills
        // its data.
        initialized = false;
    }

    public void Initialize(ItemInstance itemInstance, SocialGiftView socialGiftView,
        string giftCardPack, int giftTicketAmount, uint giftCoinAmount, int giftXpAmount, int giftXpAddAmount, int giftHeartAmount, bool giftVIP)
    {
        this.itemInstance = itemInstance;
        this.socialGiftView = socialGiftView;
        
        this.giftCardPack = giftCardPack;
        this.giftTicketAmount = giftTicketAmount;
        this.giftCoinAmount = giftCoinAmount;
        this.giftXpAmount = giftXpAmount;
        this.giftXpAddAmount = giftXpAddAmount;
        this.giftHeartAmount = giftHeartAmount;
        this.giftVIP = giftVIP;

        initialized = true;
    }

    public void SetGiftTypeImage(Sprite sprite)
    {
        giftTypeImage.sprite = sprite;
    }

    public void SetGiftAmountText(string amount)
    {
        giftAmountText.text = amount;
    }

    public void SetPlayerInfo(string name, string playfabId)
    {
        // Stored only; the name text changes when SetPlayerName or SetPlayerProfileImageAndName
        // runs.
        playerName = name;
        this.playfabId = playfabId;
    }

    /// <summary>
    /// Turns the row into a summary entry: the sender is cleared so GetPlayfabId returns null, the
    /// profile is hidden, and the button reads "claim all".
    /// </summary>
    public void SetMoreItemInfo()
    {
        playerNameText.text = Localization.Instance.GetLocalizedString(MoreDisplayName);
        playfabId = null;
        profileGameObject.SetActive(false);
        claimButtonText.text = Localization.Instance.GetLocalizedString(MoreClaimAll);
    }

    public void SetPlayerProfileImageAndName(Sprite sprite)
    {
        profileImage.sprite = sprite;
        // Shows the profile again, undoing SetMoreItemInfo if the row was used as a summary
        // before.
        profileGameObject.SetActive(true);
        playerNameText.text = playerName;
    }

    public void SetPlayerName()
    {
        playerNameText.text = playerName;
    }

    public string GetPlayerName()
    {
        return playerName;
    }

    public string GetPlayfabId()
    {
        return playfabId;
    }

    public void StartCoinCeremony(ulong giftAmount)
    {
        if(!initialized)
        {
            return;
        }


        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.ClaimReward, 1.0f);
        var mainHUD = ViewManager.Instance.GetStayAliveView<MainHUDView>(Evrivik.RCTM.GeneratedEnums.ViewEnum.MainHUDView);
        if(mainHUD)
        {
            // Unity's overloaded equality makes this false for a destroyed component, so the
            // effect is skipped if the row is already gone.
            if(this != null)
            {
                var currentTransform = transform;
                // The effect is parented under the gift view when one was supplied, and otherwise
                // under this row.
                CelebrationManager.celebrationFXManager.PlayCoinsGiftVFX(this, currentTransform.position, mainHUD.GetSoftCurrencyHUDPos(), socialGiftView != null ? socialGiftView.transform : currentTransform, mainHUD);
            }

            //To avoid problem in trial charges
            var originalCoins = Wallet.Instance.SoftCurrency;

            // Only the HUD display is animated, not the wallet. For example, 1200 coins and a 300
            // gift lerp the counter from 1200 to 1500.
            mainHUD.StartRefreshLerpSoftCurrency(originalCoins, originalCoins + giftAmount);
        }
    }

    public void StartTicketCeremony(int giftAmount)
    {
        if(!initialized)
        {
            return;
        }

        var soundMng = SoundManager.Instance;
        soundMng.PlaySoundFX(soundMng.SoundBank.ClaimReward, 1.0f);
        var hud = ViewManager.Instance.GetStayAliveView<MainHUDView>(Evrivik.RCTM.GeneratedEnums.ViewEnum.MainHUDView);

        if(hud)
        {
            if(this != null)
            {
                var currentTransform = transform;
                CelebrationManager.celebrationFXManager.PlayTicketsGiftVFX(this, currentTransform.position, hud.GetHardCurrencyHUDPos(), socialGiftView != null ? socialGiftView.transform : currentTransform, hud);
            }

            var originalTickets = Wallet.Instance.HardCurrency;

            // The int amount is widened to ulong to add it to the ticket balance.
            hud.StartRefreshLerpHardCurrency(originalTickets, originalTickets + (ulong)giftAmount);
        }
    }

    public void StartXPCeremony(int giftAmount)
    {
        if(!initialized)
        {
            return;
        }

        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.ClaimReward, 1.0f);
        var mainHUD = ViewManager.Instance.GetStayAliveView<MainHUDView>(Evrivik.RCTM.GeneratedEnums.ViewEnum.MainHUDView);

        // XP only plays the effect; no HUD counter is animated here.
        if(mainHUD && this != null)
        {
            var currentTransform = transform;
            CelebrationManager.celebrationFXManager.PlayXPGiftVFX(this, currentTransform.position, mainHUD.GetXpHUDPos(), socialGiftView != null ? socialGiftView.transform : currentTransform, mainHUD);
        }
    }

    public void StartHeartCeremony(int giftAmount)
    {
        if(!initialized)
        {
            return;
        }

        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.ClaimReward, 1.0f);
        var mainHUD = ViewManager.Instance.GetStayAliveView<MainHUDView>(Evrivik.RCTM.GeneratedEnums.ViewEnum.MainHUDView);

        if(mainHUD)
        {
            if(this != null)
            {
                var currentTransform = transform;
                CelebrationManager.celebrationFXManager.PlayHeartGiftVFX(this, currentTransform.position, mainHUD.GetHeartHUDPos(), socialGiftView != null ? socialGiftView.transform : currentTransform, mainHUD);
            }
            var originalHearts = Wallet.Instance.HeartCurrency;

            // Hearts are added as int, e.g. 5 stored plus 2 gifted animates from 5 to 7.
            mainHUD.StartRefreshLerpHeartCurrency(originalHearts, originalHearts + giftAmount);
        }
    }

    public void StartFameCeremony(ulong giftAmount)
    {
        if(!initialized)
        {
            return;
        }

        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.ClaimReward, 1.0f);
        var mainHUD = ViewManager.Instance.GetStayAliveView<MainHUDView>(Evrivik.RCTM.GeneratedEnums.ViewEnum.MainHUDView);

        if(mainHUD)
        {
            //To avoid problem in trial charges
            var originalFame = Wallet.Instance.FameCurrency;
            // Unlike the other ceremonies, the counter animation starts before the effect is
            // launched.
            mainHUD.StartRefreshLerpFameCurrency(originalFame, originalFame + giftAmount);

            if(this != null)
            {
                var currentTransform = transform;
                CelebrationManager.celebrationFXManager.PlayFameGiftVFX(this, currentTransform.position, mainHUD.GetSoftCurrencyHUDPos(), socialGiftView != null ? socialGiftView.transform : currentTransform, mainHUD);
            }
        }
    }
    
    public void EnableButton(bool enable)
    {
        // Both buttons are toggled together, so neither can claim while the other is disabled.
        claimButton.interactable = enable;
        cardButton.interactable = enable;
    }

    public void AddButtonListener(UnityEngine.Events.UnityAction action)
    {
        // The same action is attached to both buttons, and repeated calls add further listeners
        // rather than replacing them.
        claimButton.onClick.AddListener(action);
        cardButton.onClick.AddListener(action);
    }
}
