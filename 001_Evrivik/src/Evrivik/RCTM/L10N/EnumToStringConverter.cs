/*
 * Turns game enum values into display text by mapping each value to a localization key and passing
 * that key to Localization.Instance.GetLocalizedString. The keys are private static readonly
 * fields whose text matches their own field names. Every public static method except the
 * achievement one is a switch from one enum to those keys, so the class holds no state and needs
 * no setup or call order of its own. Any value a switch does not list yields string.Empty rather
 * than an error or null. Achievement filters take a different path: their key comes from an entry
 * in AchievementDatabase.AchievementFilterDatabase instead of a field here.
 */
using Evrivik.RCTM.AI.Peeps;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.GeneratedEnums;

namespace Evrivik.RCTM.L10N
{
    /// <summary>
    /// Has only static members and no instance state, so nothing is gained by creating an instance.
    /// Each call looks the key up in Localization.Instance again; no text is cached here.
    /// </summary>
    public class EnumToStringConverter
    {
        /// <summary>
        /// Singular rarity keys, one per CardRarityEnum case handled below. Each field's value
        /// repeats its own name, so a key can be found in the localization data by searching for
        /// the field name.
        /// </summary>
        private static readonly string enum__card_rarity__common = "enum__card_rarity__common";
        private static readonly string enum__card_rarity__epic = "enum__card_rarity__epic";
        private static readonly string enum__card_rarity__legendary = "enum__card_rarity__legendary";
        private static readonly string enum__card_rarity__rare = "enum__card_rarity__rare";
        private static readonly string enum__card_rarity__special = "enum__card_rarity__special";

        /// <summary>
        /// Plural rarity keys. They are kept separate from the singular ones so that each language
        /// can supply its own plural form instead of having an ending appended in code.
        /// </summary>
        private static readonly string enum__plural__card_rarity__common = "enum__plural__card_rarity__common";
        private static readonly string enum__plural__card_rarity__epic = "enum__plural__card_rarity__epic";
        private static readonly string enum__plural__card_rarity__legendary = "enum__plural__card_rarity__legendary";
        private static readonly string enum__plural__card_rarity__rare = "enum__plural__card_rarity__rare";
        private static readonly string enum__plural__card_rarity__special = "enum__plural__card_rarity__special";

        /// <summary>
        /// Colored rarity keys. They are separate from the plain ones, so the plain and colored
        /// texts for one rarity can differ in each translation.
        /// </summary>
        private static readonly string enum__card_rarity__common_colored = "enum__card_rarity__common_colored";
        private static readonly string enum__card_rarity__epic_colored = "enum__card_rarity__epic_colored";
        private static readonly string enum__card_rarity__legendary_colored = "enum__card_rarity__legendary_colored";
        private static readonly string enum__card_rarity__rare_colored = "enum__card_rarity__rare_colored";
        private static readonly string enum__card_rarity__special_colored = "enum__card_rarity__special_colored";

        /// <summary>
        /// Plural colored rarity keys. Together the four rarity blocks form a two-by-two grid
        /// (singular or plural, plain or colored) and each of the four rarity methods reads exactly
        /// one block. Adding a rarity therefore takes four new fields and four new cases, or the
        /// missing methods return string.Empty for it.
        /// </summary>
        private static readonly string enum__plural__card_rarity__common_colored = "enum__plural__card_rarity__common_colored";
        private static readonly string enum__plural__card_rarity__epic_colored = "enum__plural__card_rarity__epic_colored";
        private static readonly string enum__plural__card_rarity__legendary_colored = "enum__plural__card_rarity__legendary_colored";
        private static readonly string enum__plural__card_rarity__rare_colored = "enum__plural__card_rarity__rare_colored";
        private static readonly string enum__plural__card_rarity__special_colored = "enum__plural__card_rarity__special_colored";

        /// <summary>
        /// Card type keys, fourteen in all, one for each CardTypeEnum case in
        /// GetStringValueForCardType.
        /// </summary>
        private static readonly string enum__card_type__base_set = "enum__card_type__base_set";
        private static readonly string enum__card_type__blueprint = "enum__card_type__blueprint";
        private static readonly string enum__card_type__byo = "enum__card_type__byo";
        private static readonly string enum__card_type__color = "enum__card_type__color";
        private static readonly string enum__card_type__flat_ride = "enum__card_type__flat_ride";
        private static readonly string enum__card_type__prop = "enum__card_type__prop";
        private static readonly string enum__card_type__resto = "enum__card_type__resto";
        private static readonly string enum__card_type__shop = "enum__card_type__shop";
        private static readonly string enum__card_type__special_insert = "enum__card_type__special_insert";
        private static readonly string enum__card_type__station = "enum__card_type__station";
        private static readonly string enum__card_type__track_modifier = "enum__card_type__track_modifier";
        private static readonly string enum__card_type__train = "enum__card_type__train";
        private static readonly string enum__card_type__utilities = "enum__card_type__utilities";
        private static readonly string enum__card_type__skin = "enum__card_type__skin";

        /// <summary>
        /// Coaster type keys, nine in all, one for each case in GetStringValueForCoasterType.
        /// </summary>
        private static readonly string enum__coaster_type__accelerator = "enum__coaster_type__accelerator";
        private static readonly string enum__coaster_type__dive = "enum__coaster_type__dive";
        private static readonly string enum__coaster_type__hyper = "enum__coaster_type__hyper";
        private static readonly string enum__coaster_type__inverted = "enum__coaster_type__inverted";
        private static readonly string enum__coaster_type__metallic = "enum__coaster_type__metallic";
        private static readonly string enum__coaster_type__winged = "enum__coaster_type__winged";
        private static readonly string enum__coaster_type__wooden = "enum__coaster_type__wooden";
        private static readonly string enum__coaster_type__aquatube = "enum__coaster_type__aquatube";
        private static readonly string enum__coaster_type__logflume = "enum__coaster_type__logflume";

        /// <summary>
        /// Entrance price keys, listed from the cheapest to the most expensive label. They are read
        /// only by GetStringForEntrancePriceBonusType.
        /// </summary>
        private static readonly string enum__entrance_price_bonus__very_cheap = "enum__entrance_price_bonus__very_cheap";
        private static readonly string enum__entrance_price_bonus__cheap = "enum__entrance_price_bonus__cheap";
        private static readonly string enum__entrance_price_bonus__good_value = "enum__entrance_price_bonus__good_value";
        private static readonly string enum__entrance_price_bonus__expensive = "enum__entrance_price_bonus__expensive";
        private static readonly string enum__entrance_price_bonus__very_expensive = "enum__entrance_price_bonus__very_expensive";
        private static readonly string enum__entrance_price_bonus__too_expensive = "enum__entrance_price_bonus__too_expensive";

        /// <summary>
        /// Only three age keys exist although GetStringForPeepAgeType handles six
        /// PeepAgeProfileTypeEnum values, because that method folds each pair of profiles into one
        /// label.
        /// </summary>
        private static readonly string enum__age_type__kid = "enum__age_type__kid";
        private static readonly string enum__age_type__teen = "enum__age_type__teen";
        private static readonly string enum__age_type__adult = "enum__age_type__adult";

        /// <summary>
        /// Intensity keys for PeepCategory.RidePreference, five levels from low to extreme.
        /// </summary>
        private static readonly string enum__intensity_type_preference__low = "enum__intensity_type_preference__low";
        private static readonly string enum__intensity_type_preference__medium = "enum__intensity_type_preference__medium";
        private static readonly string enum__intensity_type_preference__high = "enum__intensity_type_preference__high";
        private static readonly string enum__intensity_type_preference__veryhigh = "enum__intensity_type_preference__veryhigh";
        private static readonly string enum__intensity_type_preference__extreme = "enum__intensity_type_preference__extreme";

        /// <summary>
        /// Food type keys, including one for the All value of FoodTypeEnum.
        /// </summary>
        private static readonly string enum__food_type__asian = "enum__food_type__asian";
        private static readonly string enum__food_type__fastfood = "enum__food_type__fastfood";
        private static readonly string enum__food_type__healthy = "enum__food_type__healthy";
        private static readonly string enum__food_type__italian = "enum__food_type__italian";
        private static readonly string enum__food_type__mexican = "enum__food_type__mexican";
        private static readonly string enum__food_type__sweets = "enum__food_type__sweets";
        private static readonly string enum__food_type__all = "enum__food_type__all";

        /// <summary>
        /// Ride type keys shared by GetStringForRideType and GetStringForPeepFavoriteIntensity. A
        /// change here alters the text of both, so a FilterEnum ride category and a peep's favorite
        /// category always show the same wording.
        /// </summary>
        private static readonly string enum__ride_type__junior = "enum__ride_type__junior";
        private static readonly string enum__ride_type__family = "enum__ride_type__family";
        private static readonly string enum__ride_type__thrill = "enum__ride_type__thrill";

        /// <summary>
        /// Theme keys shared by the theme, season and fence methods. The seasonal keys use the
        /// theme prefix too, so one entry serves both a season filter and a fence of that season.
        /// </summary>
        private static readonly string enum__theme__classic = "enum__theme__classic";
        private static readonly string enum__theme__adventure = "enum__theme__adventure";
        private static readonly string enum__theme__scifi = "enum__theme__scifi";
        private static readonly string enum__theme__western = "enum__theme__western";
        private static readonly string enum__theme__jurassic = "enum__theme__jurassic";
        private static readonly string enum__theme__christmas = "enum__theme__christmas";
        private static readonly string enum__theme__valentine = "enum__theme__valentine";
        private static readonly string enum__theme__easter = "enum__theme__easter";
        private static readonly string enum__theme__summer = "enum__theme__summer";
        private static readonly string enum__theme__halloween = "enum__theme__halloween";
        private static readonly string enum__theme__barbie = "enum__theme__barbie";
        /// <summary>
        /// Key for the Flag fence filter. Despite the card type prefix, only GetStringForFenceType
        /// reads it.
        /// </summary>
        private static readonly string enum__card_type__flag = "enum__card_type__flag";
        /// <summary>
        /// Key for the Statue fence filter; only GetStringForFenceType reads it.
        /// </summary>
        private static readonly string enum__theme__statue = "enum__theme__statue";

        /// <summary>
        /// Gives the singular display name of a card rarity. Example: Legendary selects
        /// enum__card_rarity__legendary, and the result is whatever text the current localization
        /// holds under that key.
        /// </summary>
        public static string GetStringValueForCardRarity(CardRarityEnum rarity)
        {
            switch (rarity)
            {
                case CardRarityEnum.Common:
                    return Localization.Instance.GetLocalizedString(enum__card_rarity__common);
                case CardRarityEnum.Epic:
                    return Localization.Instance.GetLocalizedString(enum__card_rarity__epic);
                case CardRarityEnum.Legendary:
                    return Localization.Instance.GetLocalizedString(enum__card_rarity__legendary);
                case CardRarityEnum.Rare:
                    return Localization.Instance.GetLocalizedString(enum__card_rarity__rare);
                case CardRarityEnum.Special:
                    return Localization.Instance.GetLocalizedString(enum__card_rarity__special);
            }
            // Reached for any CardRarityEnum value without a case above, such as an integer cast
            // to the enum. Callers get an empty string, not null, so text concatenation still
            // works but shows nothing for the rarity.
            return string.Empty;
        }

        /// <summary>
        /// Same five cases as GetStringValueForCardRarity but reads the plural keys, for text that
        /// speaks of several cards of one rarity.
        /// </summary>
        public static string GetPluralStringValueForCardRarity(CardRarityEnum rarity)
        {
            switch (rarity)
            {
                case CardRarityEnum.Common:
                    return Localization.Instance.GetLocalizedString(enum__plural__card_rarity__common);
                case CardRarityEnum.Epic:
                    return Localization.Instance.GetLocalizedString(enum__plural__card_rarity__epic);
                case CardRarityEnum.Legendary:
                    return Localization.Instance.GetLocalizedString(enum__plural__card_rarity__legendary);
                case CardRarityEnum.Rare:
                    return Localization.Instance.GetLocalizedString(enum__plural__card_rarity__rare);
                case CardRarityEnum.Special:
                    return Localization.Instance.GetLocalizedString(enum__plural__card_rarity__special);
            }
            // As in the singular method, an unlisted rarity gives string.Empty.
            return string.Empty;
        }

        /// <summary>
        /// Reads the colored variant of the singular rarity name. The case list must stay in step
        /// with the plain method, or one rarity would show text in one form and nothing in the
        /// other.
        /// </summary>
        public static string GetStringValueForCardRarityColored(CardRarityEnum rarity)
        {
            switch (rarity)
            {
                case CardRarityEnum.Common:
                    return Localization.Instance.GetLocalizedString(enum__card_rarity__common_colored);
                case CardRarityEnum.Epic:
                    return Localization.Instance.GetLocalizedString(enum__card_rarity__epic_colored);
                case CardRarityEnum.Legendary:
                    return Localization.Instance.GetLocalizedString(enum__card_rarity__legendary_colored);
                case CardRarityEnum.Rare:
                    return Localization.Instance.GetLocalizedString(enum__card_rarity__rare_colored);
                case CardRarityEnum.Special:
                    return Localization.Instance.GetLocalizedString(enum__card_rarity__special_colored);
            }
            return string.Empty;
        }

        /// <summary>
        /// Plural form of the colored rarity name. It completes the four-way set, so every rarity
        /// needs a case in all four methods.
        /// </summary>
        public static string GetPluralStringValueForCardRarityColored(CardRarityEnum rarity)
        {
            switch (rarity)
            {
                case CardRarityEnum.Common:
                    return Localization.Instance.GetLocalizedString(enum__plural__card_rarity__common_colored);
                case CardRarityEnum.Epic:
                    return Localization.Instance.GetLocalizedString(enum__plural__card_rarity__epic_colored);
                case CardRarityEnum.Legendary:
                    return Localization.Instance.GetLocalizedString(enum__plural__card_rarity__legendary_colored);
                case CardRarityEnum.Rare:
                    return Localization.Instance.GetLocalizedString(enum__plural__card_rarity__rare_colored);
                case CardRarityEnum.Special:
                    return Localization.Instance.GetLocalizedString(enum__plural__card_rarity__special_colored);
            }
            return string.Empty;
        }

        /// <summary>
        /// Maps each of the fourteen CardTypeEnum cases to its key. A new card type that is not
        /// added here shows an empty label.
        /// </summary>
        public static string GetStringValueForCardType(CardTypeEnum cardType)
        {
            switch (cardType)
            {
                case CardTypeEnum.BaseSet:
                    return Localization.Instance.GetLocalizedString(enum__card_type__base_set);
                case CardTypeEnum.Blueprint:
                    return Localization.Instance.GetLocalizedString(enum__card_type__blueprint);
                case CardTypeEnum.BYO:
                    return Localization.Instance.GetLocalizedString(enum__card_type__byo);
                case CardTypeEnum.Color:
                    return Localization.Instance.GetLocalizedString(enum__card_type__color);
                case CardTypeEnum.FlatRide:
                    return Localization.Instance.GetLocalizedString(enum__card_type__flat_ride);
                case CardTypeEnum.Prop:
                    return Localization.Instance.GetLocalizedString(enum__card_type__prop);
                case CardTypeEnum.Resto:
                    return Localization.Instance.GetLocalizedString(enum__card_type__resto);
                case CardTypeEnum.Shop:
                    return Localization.Instance.GetLocalizedString(enum__card_type__shop);
                case CardTypeEnum.SpecialInsert:
                    return Localization.Instance.GetLocalizedString(enum__card_type__special_insert);
                case CardTypeEnum.Station:
                    return Localization.Instance.GetLocalizedString(enum__card_type__station);
                case CardTypeEnum.TrackModifier:
                    return Localization.Instance.GetLocalizedString(enum__card_type__track_modifier);
                case CardTypeEnum.Train:
                    return Localization.Instance.GetLocalizedString(enum__card_type__train);
                case CardTypeEnum.Utilities:
                    return Localization.Instance.GetLocalizedString(enum__card_type__utilities);
                case CardTypeEnum.Skin:
                    return Localization.Instance.GetLocalizedString(enum__card_type__skin);
            }
            // Any card type without a case, such as a value added to CardTypeEnum later, ends here
            // with an empty string.
            return string.Empty;
        }

        /// <summary>
        /// Maps each of the nine CoasterTypeEnum cases to its key. Aquatube and LogFlume are
        /// handled the same way as the other coaster types.
        /// </summary>
        public static string GetStringValueForCoasterType(CoasterTypeEnum coasterType)
        {
            switch (coasterType)
            {
                case CoasterTypeEnum.Accelerator:
                    return Localization.Instance.GetLocalizedString(enum__coaster_type__accelerator);
                case CoasterTypeEnum.Dive:
                    return Localization.Instance.GetLocalizedString(enum__coaster_type__dive);
                case CoasterTypeEnum.Hyper:
                    return Localization.Instance.GetLocalizedString(enum__coaster_type__hyper);
                case CoasterTypeEnum.Inverted:
                    return Localization.Instance.GetLocalizedString(enum__coaster_type__inverted);
                case CoasterTypeEnum.Metallic:
                    return Localization.Instance.GetLocalizedString(enum__coaster_type__metallic);
                case CoasterTypeEnum.Winged:
                    return Localization.Instance.GetLocalizedString(enum__coaster_type__winged);
                case CoasterTypeEnum.Wooden:
                    return Localization.Instance.GetLocalizedString(enum__coaster_type__wooden);
                case CoasterTypeEnum.Aquatube:
                    return Localization.Instance.GetLocalizedString(enum__coaster_type__aquatube);
                case CoasterTypeEnum.LogFlume:
                    return Localization.Instance.GetLocalizedString(enum__coaster_type__logflume);
            }
            // An unlisted coaster type yields string.Empty.
            return string.Empty;
        }

        /// <summary>
        /// Gives the label for an entrance price rating, for example Expensive selects
        /// enum__entrance_price_bonus__expensive. The mapping is one to one, and the enum's order
        /// plays no part in it.
        /// </summary>
        public static string GetStringForEntrancePriceBonusType(EntrancePriceBonusTypeEnum entrancePriceBonus)
        {
            switch (entrancePriceBonus)
            {
                case EntrancePriceBonusTypeEnum.VeryCheap:
                    return Localization.Instance.GetLocalizedString(enum__entrance_price_bonus__very_cheap);
                case EntrancePriceBonusTypeEnum.Cheap:
                    return Localization.Instance.GetLocalizedString(enum__entrance_price_bonus__cheap);
                case EntrancePriceBonusTypeEnum.GoodValue:
                    return Localization.Instance.GetLocalizedString(enum__entrance_price_bonus__good_value);
                case EntrancePriceBonusTypeEnum.Expensive:
                    return Localization.Instance.GetLocalizedString(enum__entrance_price_bonus__expensive);
                case EntrancePriceBonusTypeEnum.VeryExpensive:
                    return Localization.Instance.GetLocalizedString(enum__entrance_price_bonus__very_expensive);
                case EntrancePriceBonusTypeEnum.TooExpensive:
                    return Localization.Instance.GetLocalizedString(enum__entrance_price_bonus__too_expensive);
            }
            return string.Empty;
        }

        /// <summary>
        /// Folds the six age profiles into three labels by stacked case labels: KidLow and
        /// KidMedium give the kid text, TeenHigh and TeenVeryHigh the teen text, AdultMedium and
        /// AdultHigh the adult text. The intensity half of the profile is ignored here.
        /// </summary>
        public static string GetStringForPeepAgeType(PeepAgeProfileTypeEnum peepProfileType)
        {
            switch (peepProfileType)
            {
                case PeepAgeProfileTypeEnum.KidLow:
                case PeepAgeProfileTypeEnum.KidMedium:
                    return Localization.Instance.GetLocalizedString(enum__age_type__kid);
                case PeepAgeProfileTypeEnum.TeenHigh:
                case PeepAgeProfileTypeEnum.TeenVeryHigh:
                    return Localization.Instance.GetLocalizedString(enum__age_type__teen);
                case PeepAgeProfileTypeEnum.AdultMedium:
                case PeepAgeProfileTypeEnum.AdultHigh:
                    return Localization.Instance.GetLocalizedString(enum__age_type__adult);
            }
            // Any profile outside those six, including one added to the enum later, gets an empty
            // label.
            return string.Empty;
        }

        /// <summary>
        /// Uses the same profiles as GetStringForPeepAgeType but groups them by intensity, so the
        /// result does not follow age. For example, KidMedium and AdultMedium both give the family
        /// ride type text, while KidLow alone gives junior. TeenHigh, TeenVeryHigh and AdultHigh
        /// all give thrill. Because the keys are the ride type keys, the text matches what
        /// GetStringForRideType shows for the Junior, Family and Thrill filters.
        /// </summary>
        public static string GetStringForPeepFavoriteIntensity(PeepAgeProfileTypeEnum peepProfileType)
        {
            switch (peepProfileType)
            {
                case PeepAgeProfileTypeEnum.KidLow:
                    return Localization.Instance.GetLocalizedString(enum__ride_type__junior);
                case PeepAgeProfileTypeEnum.KidMedium:
                case PeepAgeProfileTypeEnum.AdultMedium:
                    return Localization.Instance.GetLocalizedString(enum__ride_type__family);
                case PeepAgeProfileTypeEnum.TeenHigh:
                case PeepAgeProfileTypeEnum.TeenVeryHigh:
                case PeepAgeProfileTypeEnum.AdultHigh:
                    return Localization.Instance.GetLocalizedString(enum__ride_type__thrill);
            }
            // A profile without a case gives string.Empty.
            return string.Empty;
        }

        /// <summary>
        /// Maps the five RidePreference levels to their keys, one to one. Unlike most methods here,
        /// the fallback sits in a default branch inside the switch; the result for an unlisted
        /// value is the same empty string.
        /// </summary>
        public static string GetStringForRideIntensity(PeepCategory.RidePreference rideIntensity)
        {
            switch (rideIntensity)
            {
                case PeepCategory.RidePreference.Low:
                    return Localization.Instance.GetLocalizedString(enum__intensity_type_preference__low);
                case PeepCategory.RidePreference.Medium:
                    return Localization.Instance.GetLocalizedString(enum__intensity_type_preference__medium);
                case PeepCategory.RidePreference.High:
                    return Localization.Instance.GetLocalizedString(enum__intensity_type_preference__high);
                case PeepCategory.RidePreference.VeryHigh:
                    return Localization.Instance.GetLocalizedString(enum__intensity_type_preference__veryhigh);
                case PeepCategory.RidePreference.Extreme:
                    return Localization.Instance.GetLocalizedString(enum__intensity_type_preference__extreme);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Maps each FoodTypeEnum case to its key. All has a key of its own, so a 'show everything'
        /// option gets localized text too.
        /// </summary>
        public static string GetStringForFoodType(FoodTypeEnum foodType)
        {
            switch (foodType)
            {
                case FoodTypeEnum.Asian:
                    return Localization.Instance.GetLocalizedString(enum__food_type__asian);
                case FoodTypeEnum.FastFood:
                    return Localization.Instance.GetLocalizedString(enum__food_type__fastfood);
                case FoodTypeEnum.Healthy:
                    return Localization.Instance.GetLocalizedString(enum__food_type__healthy);
                case FoodTypeEnum.Italian:
                    return Localization.Instance.GetLocalizedString(enum__food_type__italian);
                case FoodTypeEnum.Mexican:
                    return Localization.Instance.GetLocalizedString(enum__food_type__mexican);
                case FoodTypeEnum.Sweets:
                    return Localization.Instance.GetLocalizedString(enum__food_type__sweets);
                case FoodTypeEnum.All:
                    return Localization.Instance.GetLocalizedString(enum__food_type__all);
            }
            // An unlisted food type gives string.Empty.
            return string.Empty;
        }

        /// <summary>
        /// Handles only the three ride category values of FilterEnum. Any other FilterEnum value
        /// passed in, such as a theme or season, gives string.Empty.
        /// </summary>
        public static string GetStringForRideType(FilterEnum rideType)
        {
            switch (rideType)
            {
                case FilterEnum.Junior:
                    return Localization.Instance.GetLocalizedString(enum__ride_type__junior);
                case FilterEnum.Family:
                    return Localization.Instance.GetLocalizedString(enum__ride_type__family);
                case FilterEnum.Thrill:
                    return Localization.Instance.GetLocalizedString(enum__ride_type__thrill);
            }
            return string.Empty;
        }

        /// <summary>
        /// Handles the five theme values of FilterEnum (Adventure, Classic, SciFi, Western,
        /// Jurassic). Season values such as Xmas give string.Empty here even though
        /// GetStringForFenceType maps them.
        /// </summary>
        public static string GetStringForThemeType(FilterEnum themeType)
        {
            switch (themeType)
            {
                case FilterEnum.Adventure:
                    return Localization.Instance.GetLocalizedString(enum__theme__adventure);
                case FilterEnum.Classic:
                    return Localization.Instance.GetLocalizedString(enum__theme__classic);
                case FilterEnum.SciFi:
                    return Localization.Instance.GetLocalizedString(enum__theme__scifi);
                case FilterEnum.Western:
                    return Localization.Instance.GetLocalizedString(enum__theme__western);
                case FilterEnum.Jurassic:
                    return Localization.Instance.GetLocalizedString(enum__theme__jurassic);
            }
            // Reached by every FilterEnum value that is not one of the five themes above.
            return string.Empty;
        }

        /// <summary>
        /// Handles the five seasonal FilterEnum values, reading the theme keys. For example, Hlwn
        /// selects enum__theme__halloween, so a Halloween season filter and a Halloween fence show
        /// the same text.
        /// </summary>
        public static string GetStringForSeasonType(FilterEnum themeType)
        {
            switch (themeType)
            {
                case FilterEnum.Xmas:
                    return Localization.Instance.GetLocalizedString(enum__theme__christmas);
                case FilterEnum.Vltine:
                    return Localization.Instance.GetLocalizedString(enum__theme__valentine);
                case FilterEnum.Easter:
                    return Localization.Instance.GetLocalizedString(enum__theme__easter);
                case FilterEnum.Summer:
                    return Localization.Instance.GetLocalizedString(enum__theme__summer);
                case FilterEnum.Hlwn:
                    return Localization.Instance.GetLocalizedString(enum__theme__halloween);
            }
            // Any non-seasonal FilterEnum value gives string.Empty.
            return string.Empty;
        }

        /// <summary>
        /// Covers twelve FilterEnum values: the themes without Jurassic, all five seasons, plus
        /// Flag, Barbie and Statue. A Jurassic value therefore gives string.Empty here although
        /// GetStringForThemeType labels it.
        /// </summary>
        public static string GetStringForFenceType(FilterEnum fenceType)
        {
            switch (fenceType)
            {
                case FilterEnum.Adventure:
                    return Localization.Instance.GetLocalizedString(enum__theme__adventure);
                case FilterEnum.Classic:
                    return Localization.Instance.GetLocalizedString(enum__theme__classic);
                case FilterEnum.SciFi:
                    return Localization.Instance.GetLocalizedString(enum__theme__scifi);
                case FilterEnum.Western:
                    return Localization.Instance.GetLocalizedString(enum__theme__western);
                case FilterEnum.Xmas:
                    return Localization.Instance.GetLocalizedString(enum__theme__christmas);
                case FilterEnum.Flag:
                    return Localization.Instance.GetLocalizedString(enum__card_type__flag);
                case FilterEnum.Vltine:
                    return Localization.Instance.GetLocalizedString(enum__theme__valentine);
                case FilterEnum.Easter:
                    return Localization.Instance.GetLocalizedString(enum__theme__easter);
                case FilterEnum.Summer:
                    return Localization.Instance.GetLocalizedString(enum__theme__summer);
                case FilterEnum.Hlwn:
                    return Localization.Instance.GetLocalizedString(enum__theme__halloween);
                case FilterEnum.Barbie:
                    return Localization.Instance.GetLocalizedString(enum__theme__barbie);
                case FilterEnum.Statue:
                    return Localization.Instance.GetLocalizedString(enum__theme__statue);
            }
            // Values with no fence case above, such as ride categories or Jurassic, give an empty
            // label.
            return string.Empty;
        }

        /// <summary>
        /// Unlike the other methods, this one has no switch or key fields: the localization key
        /// comes from data held in AchievementDatabase.AchievementFilterDatabase.
        /// </summary>
        public static string GetStringForAchievementFilter(AchievementFilterEnum filter)
        {
            AchievementFilter achievementFilter;
            // Fetches the entry stored under this filter. If there is none, the method falls
            // through to the empty string.
            if (AchievementDatabase.AchievementFilterDatabase.TryGetValue(filter, out achievementFilter))
            {
                // Uses the entry only when its own filter field equals the filter it was found
                // under. An entry stored under one key but describing another filter is therefore
                // treated like a missing one.
                if (achievementFilter.filter == filter)
                {
                    // The entry's displayName is treated as a localization key and not as ready
                    // text, so it must name a key that exists in the localization data.
                    return Localization.Instance.GetLocalizedString(achievementFilter.displayName);
                }
            }
            // Returned both when the filter has no entry and when the entry's filter field does
            // not match the lookup key; callers cannot tell the two cases apart.
            return string.Empty;
        }

    }

}
