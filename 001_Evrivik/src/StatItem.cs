/*
 * Fills one row of a stat list. A caller sets statName, fvalue, fnextValue and isDayHour, then
 * calls Refresh. Refresh maps the name to a localized label, an icon sprite and a tooltip title
 * and description, writes the current value into stat and the change toward the next value into
 * add, and picks the row's background and text colors. All number and unit text goes through
 * Localization.Instance, and the tooltip keys are handed to the StatTooltip in statTooltip. When
 * withAdd is true, a coroutine waits for a parent Animator's layer-0 transition and then
 * re-enables the LayoutMaxSize on the add text.
 */
using Carbon.UI;
using Copper;
using Evrivik.RCTM;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.IAP;
using Evrivik.RCTM.L10N;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class StatItem : MonoBehaviour {
    /// <summary>
    /// Background behind the add text; Refresh hides it first and enables it only when it writes a
    /// change text.
    /// </summary>
    [SerializeField]
    Image addBack;

    [SerializeField]
    Image back;

    [SerializeField]
    Image icon;

    [SerializeField]
    Text label;

    /// <summary>
    /// Current value text; Refresh overwrites both its text and its color on every call.
    /// </summary>
    [SerializeField]
    public Text stat;

    /// <summary>
    /// Optional change text; when it is unassigned, Refresh skips the whole change display and the
    /// resize coroutine.
    /// </summary>
    [SerializeField]
    public Text add;

    /// <summary>
    /// Icon sprites chosen by statName in Refresh. Some are shared: StorageSprite serves
    /// MaxStorage, BonusStorage and Storage, LengthSprite serves LengthBonus, MaxLength and
    /// CurrentLength, and MaxCapacitySprite serves MaxLoad, BonusLoad and Load.
    /// </summary>
    [SerializeField]
    Sprite ExcitementSprite;

    [SerializeField]
    Sprite IntensitySprite;

    [SerializeField]
    Sprite NauseaSprite;

    [SerializeField]
    Sprite FunSprite;

    [SerializeField]
    Sprite FoodSprite;

    [SerializeField]
    Sprite HygieneSprite;

    [SerializeField]
    Sprite StorageSprite;

    /// <summary>
    /// Used by both the Durability and DurabilityBonus rows.
    /// </summary>
    [SerializeField]
    Sprite DurabilitySprite;

    [SerializeField]
    Sprite MaxCapacitySprite;

    [SerializeField]
    Sprite DecorationSprite;

    [SerializeField]
    Sprite RevenueBonusSprite;

    [SerializeField]
    Sprite RangeSprite;

    [SerializeField]
    Sprite LengthSprite;

    [SerializeField]
    Sprite DurationSprite;

    [SerializeField]
    Sprite AverageHeightSprite;

    [SerializeField]
    Sprite AverageSpeedSprite;

    [SerializeField]
    Sprite AverageBankingSprite;

    [SerializeField]
    Sprite DropCountSprite;

    [SerializeField]
    Sprite AirTimeCountSprite;

    [SerializeField]
    Sprite InversionCountSprite;

    /// <summary>
    /// Shared icon for the Collector, FoodGod and LoveBirdShop rows.
    /// </summary>
    [SerializeField]
    Sprite starSprite;

    /// <summary>
    /// Icon for the SecurityGuard row.
    /// </summary>
    [SerializeField]
    Sprite heartRevenue;

    /// <summary>
    /// Receives the same name key as the label plus a description key through SetString; the
    /// default branch of Refresh deactivates its GameObject instead.
    /// </summary>
    [SerializeField]
    StatTooltip statTooltip;

    /// <summary>
    /// Row background for every case except a VIP player's Durability row, which gets
    /// backSpriteVIP.
    /// </summary>
    [SerializeField]
    Sprite backSprite;

    [SerializeField]
    Sprite backSpriteVIP;

    /// <summary>
    /// Decorations switched on only for the VIP Durability row and switched off for every other
    /// row.
    /// </summary>
    [SerializeField]
    GameObject sparkleLeft;

    [SerializeField]
    GameObject sparkleRight;

    /// <summary>
    /// Separator put before unit suffixes, and also the character that the change text later
    /// replaces with color_zero.
    /// </summary>
    static readonly string space = " ";
    static readonly string plus = "+";
    static readonly string minus = "-";
    static readonly string curly_zero = "{0}";
    static readonly string zero_one = "{0}{1}";
    /// <summary>
    /// Unity rich-text dash with zero alpha. It takes each space's place in add, so that text keeps
    /// no space characters while nothing visible is drawn there.
    /// </summary>
    static readonly string color_zero = "<color=#00000000>-</color>";
    static readonly string generic__meter = "generic__meter";
    /// <summary>
    /// Value text color for non-VIP rows, where the label itself is black.
    /// </summary>
    private static readonly Color GRAY = new Color(0.321f, 0.321f, 0.321f);
    private static readonly string FORMAT_PERCENTAGE_CHAR = "%";
    /// <summary>
    /// Background tint for the RevenueBonus, Collector, SecurityGuard, FoodGod and LoveBirdShop
    /// rows whenever the VIP Durability styling does not apply.
    /// </summary>
    public static readonly Color YELLOW = new Color(1f, 0.847f, 0f);

    /// <summary>
    /// Localization keys in pairs: the name key feeds both the label and the tooltip title, and the
    /// desc key feeds the tooltip body.
    /// </summary>
    static readonly string view__stats__name__building__excitement = "view__stats__name__building__excitement";
    static readonly string view__stats__desc__building__excitement = "view__stats__desc__building__excitement";
    static readonly string view__stats__name__building__intensity = "view__stats__name__building__intensity";
    static readonly string view__stats__desc__building__intensity = "view__stats__desc__building__intensity";
    static readonly string view__stats__name__building__nausea = "view__stats__name__building__nausea";
    static readonly string view__stats__desc__building__nausea = "view__stats__desc__building__nausea";
    static readonly string view__stats__name__building__fun = "view__stats__name__building__fun";
    static readonly string view__stats__desc__building__fun = "view__stats__desc__building__fun";
    static readonly string view__stats__name__building__food = "view__stats__name__building__food";
    static readonly string view__stats__desc__building__food = "view__stats__desc__building__food";
    static readonly string view__stats__name__building__hygiene = "view__stats__name__building__hygiene";
    static readonly string view__stats__desc__building__hygiene = "view__stats__desc__building__hygiene";
    static readonly string view__stats__name__building__max_storage = "view__stats__name__building__max_storage";
    static readonly string view__stats__desc__building__max_storage = "view__stats__desc__building__max_storage";
    static readonly string view__stats__name__building__durability = "view__stats__name__building__durability";
    static readonly string view__stats__desc__building__durability = "view__stats__desc__building__durability";
    static readonly string view__stats__name__building__durability_bonus = "view__stats__name__building__durability_bonus";
    static readonly string view__stats__desc__building__durability_bonus = "view__stats__desc__building__durability_bonus";
    static readonly string view__stats__name__building__max_load = "view__stats__name__building__max_load";
    static readonly string view__stats__desc__building__max_load = "view__stats__desc__building__max_load";
    static readonly string view__stats__name__building__bonus_storage = "view__stats__name__building__bonus_storage";
    static readonly string view__stats__desc__building__bonus_storage = "view__stats__desc__building__bonus_storage";
    static readonly string view__stats__name__building__bonus_load = "view__stats__name__building__bonus_load";
    static readonly string view__stats__desc__building__bonus_load = "view__stats__desc__building__bonus_load";
    static readonly string view__stats__name__building__decoration_bonus = "view__stats__name__building__decoration_bonus";
    static readonly string view__stats__desc__building__decoration_bonus = "view__stats__desc__building__decoration_bonus";
    static readonly string view__stats__name__building__range = "view__stats__name__building__range";
    static readonly string view__stats__desc__building__range = "view__stats__desc__building__range";
    static readonly string view__stats__name__building__length_bonus = "view__stats__name__building__length_bonus";
    static readonly string view__stats__desc__building__length_bonus = "view__stats__desc__building__length_bonus";
    static readonly string view__stats__name__building__max_length = "view__stats__name__building__max_length";
    static readonly string view__stats__desc__building__max_length = "view__stats__desc__building__max_length";
    /// <summary>
    /// These fields keep the building naming but hold coaster_result keys; each name and desc pair
    /// still matches.
    /// </summary>
    static readonly string view__stats__name__building__length = "view__stats__name__coaster_result__length";
    static readonly string view__stats__desc__building__length = "view__stats__desc__coaster_result__length";
    static readonly string view__stats__name__building__duration = "view__stats__name__coaster_result__duration";
    static readonly string view__stats__desc__building__duration = "view__stats__desc__coaster_result__duration";
    static readonly string view__stats__name__building__average_height = "view__stats__name__coaster_result__average_height";
    static readonly string view__stats__desc__building__average_height = "view__stats__desc__coaster_result__average_height";
    static readonly string view__stats__name__building__average_speed = "view__stats__name__coaster_result__speed";
    static readonly string view__stats__desc__building__average_speed = "view__stats__desc__coaster_result__speed";
    static readonly string view__stats__name__building__average_banking = "view__stats__name__coaster_result__average_banking";
    static readonly string view__stats__desc__building__average_banking = "view__stats__desc__coaster_result__average_banking";
    static readonly string view__stats__name__building__drop_count = "view__stats__name__coaster_result__drop_count";
    static readonly string view__stats__desc__building__drop_count = "view__stats__desc__coaster_result__drop_count";
    static readonly string view__stats__name__building__air_time_count = "view__stats__name__coaster_result__air_time_count";
    static readonly string view__stats__desc__building__air_time_count = "view__stats__desc__coaster_result__air_time_count";
    static readonly string view__stats__name__building__inversion_count = "view__stats__name__coaster_result__inversion_count";
    static readonly string view__stats__desc__building__inversion_count = "view__stats__desc__coaster_result__inversion_count";
    static readonly string view__stats__name__building__load = "view__stats__name__building__load";
    static readonly string view__stats__desc__building__load = "view__stats__desc__building__load";
    static readonly string view__stats__name__building__storage = "view__stats__name__building__storage";
    static readonly string view__stats__desc__building__storage = "view__stats__desc__building__storage";
    static readonly string view__stats__name__building__decoration = "view__stats__name__building__decoration";
    static readonly string view__stats__desc__building__decoration = "view__stats__desc__building__decoration";
    static readonly string view__stats__name__building__hourly_revenue = "view__stats__name__building__hourly_revenue";
    static readonly string view__stats__desc__building__hourly_revenue = "view__stats__desc__building__hourly_revenue";
    static readonly string view__stats__name__building__quality_price = "view__stats__name__building__quality_price";
    static readonly string view__stats__desc__building__quality_price = "view__stats__desc__building__quality_price";

    /// <summary>
    /// Water park descriptions for the three storage stats, chosen when
    /// SystemManager.IsPlayingWaterPark() is true; their name keys are not varied.
    /// </summary>
    static readonly string view__stats__desc__building__max_storage__wp = "view__stats__desc__building__max_storage__wp";
    static readonly string view__stats__desc__building__storage__wp = "view__stats__desc__building__storage__wp";
    static readonly string view__stats__desc__building__bonus_storage__wp = "view__stats__desc__building__bonus_storage__wp";

    static readonly string view__stats__name__revenue_bonus = "view__stats__name__revenue_bonus";
    static readonly string view__stats__desc__revenue_bonus = "view__stats__desc__revenue_bonus";

    static readonly string view__stats__name__coin_collection = "view__stats__name__coin_collection";
    static readonly string view__stats__desc__coin_collection = "view__stats__desc__coin_collection";

    static readonly string view__stats__name__heart_generation = "view__stats__name__heart_generation";
    static readonly string view__stats__desc__heart_generation = "view__stats__desc__heart_generation";

    static readonly string view__stats__name__food_combo = "view__stats__name__food_combo";
    static readonly string view__stats__desc__food_combo = "view__stats__desc__food_combo";

    static readonly string view__stats__name__double_heart_bonus = "view__stats__name__double_heart_bonus";
    static readonly string view__stats__desc__double_heart_bonus = "view__stats__desc__double_heart_bonus";

    /// <summary>
    /// Stat identifiers matched against statName in Refresh's switch; a name matching none of them
    /// falls to the default branch.
    /// </summary>
    private const string string_Intensity = "Intensity";
    private const string string_Excitement = "Excitement";
    private const string string_Nausea = "Nausea";
    private const string string_Fun = "";
    private const string string_Food = "Food";
    private const string string_Hygiene = "Hygiene";
    private const string string_DecorationBonus = "DecorationBonus";
    private const string string_Range = "Range";
    private const string string_LengthBonus = "LengthBonus";
    private const string string_MaxLength = "MaxLength";
    private const string string_MaxLoad = "MaxLoad";
    private const string string_BonusStorage = "BonusStorage";
    private const string string_BonusLoad = "BonusLoad";
    private const string string_MaxStorage = "MaxStorage";
    private const string string_Durability = "Durability";
    private const string string_DurabilityBonus = "DurabilityBonus";
    private const string string_CurrentLength = "CurrentLength";
    private const string string_Duration = "Duration";
    private const string string_AvHeight = "AvHeight";
    private const string string_AvSpeed = "AvSpeed";
    private const string string_AvBanking = "AvBanking";
    private const string string_DropCount = "DropCount";
    private const string string_AirTimeCount = "AirTimeCount";
    private const string string_InversionCount = "InversionCount";
    /// <summary>
    /// These four are public, unlike the rest, and together with RevenueBonus they also decide the
    /// yellow background.
    /// </summary>
    public const string string_Collector = "Collector";
    public const string string_SecurityGuard = "SecurityGuard";
    public const string string_FoodGod = "FoodGod";
    public const string string_LoveBirdShop = "LoveBirdShop";
    private const string string_Load = "Load";
    private const string string_Storage = "Storage";
    private const string string_Decoration = "Decoration";
    private const string string_HourlyRevenue = "HourlyRevenue";
    private const string string_QualityPrice = "QualityPrice";
    private const string string_RevenueBonus = "RevenueBonus";

    /// <summary>
    /// Set by the caller before Refresh; it picks the label, icon, tooltip, unit suffix and
    /// background. NonSerialized keeps these public inputs out of Unity's serialized data and the
    /// Inspector.
    /// </summary>
    [NonSerialized]
    public string statName;
    [NonSerialized]
    public float fvalue;
    [NonSerialized]
    public float fnextValue;
    [NonSerialized]
    public int level;
    [NonSerialized]
    public bool isDayHour = false;

    /// <summary>
    /// Rebuilds the whole row from the fields above. Passing withAdd as false still clears add and
    /// hides addBack, but writes no change and starts no coroutine.
    /// </summary>
    public void Refresh(bool withAdd = true) {
        // Re-enabled first because SetParameters can only disable it, for a null sprite, and the
        // default branch disables it too. Without this step, a row reused for another stat could
        // keep a hidden icon.
        icon.enabled = true;
        switch (statName) {
            case string_Excitement:
                SetParameters(view__stats__name__building__excitement, ExcitementSprite, view__stats__desc__building__excitement);
                break;
            case string_Intensity:
                SetParameters(view__stats__name__building__intensity, IntensitySprite, view__stats__desc__building__intensity);
                break;
            case string_Nausea:
                SetParameters(view__stats__name__building__nausea, NauseaSprite, view__stats__desc__building__nausea);
                break;
            case string_Fun:
                SetParameters(view__stats__name__building__fun, FunSprite, view__stats__desc__building__fun);
                break;
            case string_Food:
                SetParameters(view__stats__name__building__food, FoodSprite, view__stats__desc__building__food);
                break;
            case string_Hygiene:
                SetParameters(view__stats__name__building__hygiene, HygieneSprite, view__stats__desc__building__hygiene);
                break;
            case string_MaxStorage:
                // Only the description differs in the water park; the label and icon stay the
                // same.
                if (SystemManager.IsPlayingWaterPark()) {
                    SetParameters(view__stats__name__building__max_storage, StorageSprite, view__stats__desc__building__max_storage__wp);
                } else {
                    SetParameters(view__stats__name__building__max_storage, StorageSprite, view__stats__desc__building__max_storage);
                }
                break;
            case string_Durability:
                SetParameters(view__stats__name__building__durability, DurabilitySprite, view__stats__desc__building__durability);
                break;
            case string_DurabilityBonus:
                SetParameters(view__stats__name__building__durability_bonus, DurabilitySprite, view__stats__desc__building__durability_bonus);
                break;
            case string_MaxLoad:
                SetParameters(view__stats__name__building__max_load, MaxCapacitySprite, view__stats__desc__building__max_load);
                break;
            case string_BonusStorage:
                if (SystemManager.IsPlayingWaterPark()) {
                    SetParameters(view__stats__name__building__bonus_storage, StorageSprite, view__stats__desc__building__bonus_storage__wp);
                } else {
                    SetParameters(view__stats__name__building__bonus_storage, StorageSprite, view__stats__desc__building__bonus_storage);
                }
                break;
            case string_BonusLoad:
                SetParameters(view__stats__name__building__bonus_load, MaxCapacitySprite, view__stats__desc__building__bonus_load);
                break;
            case string_DecorationBonus:
                SetParameters(view__stats__name__building__decoration_bonus, DecorationSprite, view__stats__desc__building__decoration_bonus);
                break;

            case string_RevenueBonus:
                SetParameters(view__stats__name__revenue_bonus, RevenueBonusSprite, view__stats__desc__revenue_bonus);
                break;
            case string_Range:
                SetParameters(view__stats__name__building__range, RangeSprite, view__stats__desc__building__range);
                break;
            case string_LengthBonus:
                SetParameters(view__stats__name__building__length_bonus, LengthSprite, view__stats__desc__building__length_bonus);
                break;
            case string_MaxLength:
                SetParameters(view__stats__name__building__max_length, LengthSprite, view__stats__desc__building__max_length);
                break;
            case string_Load:
                SetParameters(view__stats__name__building__load, MaxCapacitySprite, view__stats__desc__building__load);
                break;
            case string_Storage:
                if (SystemManager.IsPlayingWaterPark()) {
                    SetParameters(view__stats__name__building__storage, StorageSprite, view__stats__desc__building__storage__wp);
                } else {
                    SetParameters(view__stats__name__building__storage, StorageSprite, view__stats__desc__building__storage);
                }
                break;
            case string_Decoration:
                SetParameters(view__stats__name__building__decoration, DecorationSprite, view__stats__desc__building__decoration);
                break;
            case string_HourlyRevenue:
                // No sprite is passed, so SetParameters hides the icon for the hourly revenue and
                // quality-price rows.
                SetParameters(view__stats__name__building__hourly_revenue, null, view__stats__desc__building__hourly_revenue);
                break;
            case string_QualityPrice:
                SetParameters(view__stats__name__building__quality_price, null, view__stats__desc__building__quality_price);
                break;
            case string_CurrentLength:
                SetParameters(view__stats__name__building__length, LengthSprite, view__stats__desc__building__length);
                break;
            case string_Duration:
                SetParameters(view__stats__name__building__duration, DurationSprite, view__stats__desc__building__duration);
                break;
            case string_AvHeight:
                SetParameters(view__stats__name__building__average_height, AverageHeightSprite, view__stats__desc__building__average_height);
                break;
            case string_AvSpeed:
                SetParameters(view__stats__name__building__average_speed, AverageSpeedSprite, view__stats__desc__building__average_speed);
                break;
            case string_AvBanking:
                SetParameters(view__stats__name__building__average_banking, AverageBankingSprite, view__stats__desc__building__average_banking);
                break;
            case string_DropCount:
                SetParameters(view__stats__name__building__drop_count, DropCountSprite, view__stats__desc__building__drop_count);
                break;
            case string_AirTimeCount:
                SetParameters(view__stats__name__building__air_time_count, AirTimeCountSprite, view__stats__desc__building__air_time_count);
                break;
            case string_InversionCount:
                SetParameters(view__stats__name__building__inversion_count, InversionCountSprite, view__stats__desc__building__inversion_count);
                break;
            case string_Collector:
                SetParameters(view__stats__name__coin_collection, starSprite, view__stats__desc__coin_collection);
                break;
            case string_SecurityGuard:
                SetParameters(view__stats__name__heart_generation, heartRevenue, view__stats__desc__heart_generation);
                break;
            case string_FoodGod:
                SetParameters(view__stats__name__food_combo, starSprite, view__stats__desc__food_combo);
                break;
            case string_LoveBirdShop:
                SetParameters(view__stats__name__double_heart_bonus, starSprite, view__stats__desc__double_heart_bonus);
                break;
            // Unknown names show the raw statName as the label, with no icon and no tooltip.
            default:
                label.text = statName;
                icon.enabled = false;
                statTooltip.gameObject.SetActive(false);
                break;
        }
        // Example: fvalue 90.4 rounds to 90 and becomes a 90-minute TimeSpan, and TotalMinutes
        // hands 90 back to StringFormatMinutes. Mathf.RoundToInt rounds halves to the even
        // integer, so 2.5 shows as 2 and 3.5 as 4.
        if (isDayHour) {
            var timespan = TimeSpan.FromMinutes(Mathf.RoundToInt(fvalue));
            stat.text = string.Format(curly_zero, Localization.Instance.StringFormatMinutes(Mathf.RoundToInt((float)timespan.TotalMinutes), true, false));
        } else if (fvalue != 0) {
            stat.text = Localization.Instance.StringFormatGameCurrency(Mathf.RoundToInt(fvalue), false);
        } else {
            stat.text = string.Empty;
        }
        // Unit suffixes, each after a space: the localized meter word for the two length stats,
        // and a percent sign for RevenueBonus and LoveBirdShop.
        if (statName == string_LengthBonus || statName == string_MaxLength) {
            stat.text = stat.text + space + Localization.Instance.GetLocalizedString(generic__meter);
        } else if (statName == string_RevenueBonus) {
            stat.text = stat.text + space + FORMAT_PERCENTAGE_CHAR;
        } else if (statName == string_LoveBirdShop) {
            stat.text = stat.text + space + FORMAT_PERCENTAGE_CHAR;
        }

        // Unity's implicit bool on the Text reference makes the change display optional.
        if (add) {
            // Reset before any decision, so a previous change never stays visible once the values
            // match or withAdd is false.
            add.text = string.Empty;
            addBack.enabled = false;
            if (withAdd) {
                // Rounded values are compared, so fractional drift such as 10.2 against 10.4
                // counts as no change.
                if (Mathf.RoundToInt(fnextValue) != Mathf.RoundToInt(fvalue)) {
                    if (isDayHour) {
                        // Day-hour changes are shown only when positive; a decrease leaves add
                        // empty and addBack hidden.
                        var timespan = TimeSpan.FromMinutes(Mathf.RoundToInt(fnextValue) - Mathf.RoundToInt(fvalue));
                        float minutes = Mathf.RoundToInt((float)timespan.TotalMinutes);
                        if (minutes > 0) {
                            add.text = string.Format(curly_zero, Localization.Instance.StringFormatMinutes(minutes, true, false));
                            addBack.enabled = true;
                        }
                    } else {
                        // Example: fvalue 10.4 and fnextValue 7.6 round to 10 and 8, so diff is
                        // -2; the sign becomes minus and diff becomes 2. diff is never 0 here
                        // because of the enclosing check, so zero never reaches the minus branch.
                        int diff = Mathf.RoundToInt(fnextValue) - Mathf.RoundToInt(fvalue);
                        string sign = string.Empty;
                        if (diff > 0) {
                            sign = plus;
                        } else {
                            sign = minus;
                            diff = Math.Abs(diff);
                        }
                        // The sign is a separate string because StringFormatGameCurrency is given
                        // only the absolute value.
                        add.text = string.Format(zero_one, sign, Localization.Instance.StringFormatGameCurrency(diff, false));
                        if (statName == string_LengthBonus || statName == string_MaxLength) {
                            add.text = add.text + space + Localization.Instance.GetLocalizedString(generic__meter);
                        }
                        addBack.enabled = true;
                    }
                    // Runs after both branches and turns every space, including the one before the
                    // meter suffix, into the transparent dash.
                    add.text = add.text.Replace(space, color_zero);
                }
                // Started whenever withAdd is true and add exists, even when no change was
                // written; StartCoroutine needs this GameObject to be active.
                StartCoroutine(DelayResizeAfterAnim());
            }
        }

        // The VIP Durability row gets white label and value text, the VIP background and both
        // sparkles; SetActive is called only for a sparkle that is not already active.
        if (InAppPurchaseManager.Instance.isVIP && statName == string_Durability) {
            label.color = Color.white;
            stat.color = Color.white;
            back.sprite = backSpriteVIP;
            back.color = Color.white;
            if (!sparkleLeft.activeSelf) {
                sparkleLeft.SetActive(true);
            }
            if (!sparkleRight.activeSelf) {
                sparkleRight.SetActive(true);
            }
        } else {
            // Every other row resets its colors, background and sparkles, so a row reused after
            // VIP Durability loses that styling.
            label.color = Color.black;
            stat.color = GRAY;
            back.sprite = backSprite;
            back.color = Color.white;
            sparkleLeft.SetActive(false);
            sparkleRight.SetActive(false);

            // Yellow overrides the white set just above, so these rows differ from the rest only
            // by background tint.
            if (statName == string_RevenueBonus || statName == string_Collector || statName == string_SecurityGuard || statName == string_FoodGod || statName == string_LoveBirdShop) {
                back.color = YELLOW;
            }
        }

    }

    /// <summary>
    /// Writes the label from the name key, then sets the icon sprite or hides the icon. It passes
    /// the raw keys to the tooltip, which localizes them itself. It never enables the icon; Refresh
    /// does that before its switch.
    /// </summary>
    private void SetParameters(string name, Sprite sprite, string desc) {
        label.text = Localization.Instance.GetLocalizedString(name);
        if (sprite == null) {
            icon.enabled = false;
        } else {
            icon.sprite = sprite;
        }
        statTooltip.SetString(name, desc);
    }

    /// <summary>
    /// Does nothing when no Animator is found on this object or its parents, so the LayoutMaxSize
    /// toggle only happens under an animator.
    /// </summary>
    IEnumerator DelayResizeAfterAnim() {
        Animator animator = GetComponentInParent<Animator>();
        if (animator) {
            // Wait for animation start before we check for animation status
            yield return null;

            // Keeps waiting while the animator still exists, layer 0's normalized time is at most
            // 1 and layer 0 is in a transition; the animator test ends the loop if it is destroyed
            // meanwhile.
            while (animator && (animator.GetCurrentAnimatorStateInfo(0).normalizedTime <= 1.0f && animator.IsInTransition(0))) {
                yield return null;
            }

            // add is checked again because frames have passed since Refresh started this
            // coroutine.
            if (add) {
                LayoutMaxSize lms = add.GetComponent<LayoutMaxSize>();
                if (lms) {
                    // Disabling and re-enabling makes Unity call the component's OnDisable and
                    // OnEnable, which reruns its enable logic against the text as it now stands.
                    lms.enabled = false;
                    lms.enabled = true;
                }
            }
        }
    }

}
