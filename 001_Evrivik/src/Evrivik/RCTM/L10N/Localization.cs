/*
 * Loads localized strings for the selected language and formats numbers, currency, percentages and
 * durations for display. A lazily created singleton keeps one string table. Initialize picks the
 * saved or system language and starts ChangeLanguage as a coroutine. That coroutine refills the
 * table from the English database list, then overlays the chosen language's non-empty entries.
 * GetLocalizedString reads the table and falls back to the key itself. The formatting methods read
 * the current language and the thousand separator cached at the end of each load, so their output
 * can differ before and after a load finishes.
 */
using System;
using System.Text;
using Copper.Utils;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using UnityEngine;
using Evrivik.RCTM.Social;
using System.Collections;
using System.Collections.Generic;

namespace Evrivik.RCTM.L10N
{
    public class Localization
    {
        /// <summary>
        /// The numeric values are what CurrentLanguage stores in PlayerPrefs, so reordering members
        /// changes what saved settings mean; Count sits after the last real language and None marks
        /// that no table has been loaded yet.
        /// </summary>
        public enum Language
        {
            Base = 0,

            English = Base,
            French,
            PortugueseBR,
            German,
            Spanish,
            Dutch,
            Russian,
            Italian,
            Swedish,
            Korean,
            Japanese,

            Count,

            None,
        }

        private static Localization instance;
        public static Localization Instance
        {
            get
            {
                // Created on first access; the constructor only prepares an empty table, so
                // Initialize must still be called to load strings.
                if (instance == null)
                {
                    instance = new Localization();
                }

                return instance;
            }
        }

        public static readonly string LANGUAGE_SETTING_KEY = "CurrentLanguage";

        private Localization()
        {
            localizedValues = new Dictionary<string, string>();

            // None differs from every real language, so the first ChangeLanguage call always
            // loads.
            currentLanguage = Language.None;
        }

        public static readonly string LANGUAGE_CODE_ENGLISH = "en";
        public static readonly string LANGUAGE_CODE_FRENCH = "fr";
        public static readonly string LANGUAGE_CODE_ITALIAN = "it";
        public static readonly string LANGUAGE_CODE_GERMAN = "de";
        public static readonly string LANGUAGE_CODE_SPANISH = "es";
        public static readonly string LANGUAGE_CODE_PORTUGUESE_BR = "ptBR";
        public static readonly string LANGUAGE_CODE_DUTCH = "nl";
        public static readonly string LANGUAGE_CODE_RUSSIAN = "ru";
        public static readonly string LANGUAGE_CODE_SWEDISH = "sv";
        public static readonly string LANGUAGE_CODE_JAPANESE = "ja";
        public static readonly string LANGUAGE_CODE_KOREAN = "ko";

        public static readonly string LANGUAGE_FILE_NAME_PREFIX = "L10N_";

        private Language currentLanguage;
        public Language CurrentLanguage
        {
            get { return currentLanguage; }
            // Each assignment also writes the value to PlayerPrefs, so the choice survives
            // restarts.
            private set
            {
                currentLanguage = value;
                PlayerPrefs.SetInt(LANGUAGE_SETTING_KEY, (int)currentLanguage);
            }
        }

        private static readonly string DEFAULT_THOUSAND_SEPARATOR_CHAR = ",";
        private static readonly string DEFAULT_DECIMAL_SEPARATOR_CHAR = ".";
        /// <summary>
        /// Table entry that lets a translation supply its own one-character thousand separator.
        /// </summary>
        private static readonly string THOUSAND_SEPARATOR_KEY = "generic__thousand_separator_char";

        private static readonly string FORMAT_DOTZERO_CHAR = ".0";
        private static readonly string FORMAT_DOTZEROZERO_CHAR = ".00";
        private static readonly string FORMAT_3NUMBERS_CHAR = "D3";
        private static readonly string FORMAT_4NUMBERS_CHAR = "D4";
        private static readonly string FORMAT_PERCENTAGE_CHAR = "%";
        private static readonly string FORMAT_MILLION_CHAR = "M";
        private static readonly string FORMAT_THOUSAND_CHAR = "K";
        private static readonly string FORMAT_CURRENCY_MARKER = " $";

        private static readonly long DEFAULT_NUMERIC_SPLIT = 1000;
        /// <summary>
        /// Digit group sizes: three groups of 1000 for western languages and three groups of 10000
        /// for Japanese; the array length caps how many magnitude steps StringFormatParkValue
        /// takes.
        /// </summary>
        private static readonly long[] FORMAT_NUMERIC_OCCIDENT = { 1000, 1000, 1000 };
        private static readonly long[] FORMAT_NUMERIC_JAPANESE = { 10000, 10000, 10000 };
        private static readonly string[] FORMAT_NUMERIC_CHAR = { "generic__thousands", "generic__millions", "generic__billions" };
        /// <summary>
        /// Static scratch buffer for StringFormatParkValue's digit groups, shared by all calls and
        /// cleared at the start of each.
        /// </summary>
        private static long[] tempValues = new long[ 8 ];

        /// <summary>
        /// In these custom formats each comma directly before the decimal point divides the value
        /// by 1000, so the k formats show thousands and the m formats millions; the other commas in
        /// m3 only group digits, and the trailing letter is copied literally.
        /// </summary>
        private static readonly string k1 = "{0:#,.##}K";
        private static readonly string k2 = "{0:#,.#}K";
        private static readonly string k3 = "{0:#,.}K";
        private static readonly string m1 = "{0:#,,.##}M";
        private static readonly string m2 = "{0:#,,.#}M";
        private static readonly string m3 = "{0:##,###,###,###,###,,.}M";

        public void Initialize()
        {
            // -1 is the default returned when no language has been stored yet.
            int savedLanguageId = PlayerPrefs.GetInt(LANGUAGE_SETTING_KEY, -1);

            Language savedLanguage = Language.None;

            // First launch: derive the language from the device, mapping any Portuguese to
            // PortugueseBR and unsupported languages to English.
            if (savedLanguageId == -1)
            {
                SystemLanguage currentSystemLanguage = Application.systemLanguage;

                switch (currentSystemLanguage)
                {
                    case SystemLanguage.English:
                        savedLanguage = Language.English;
                        break;

                    case SystemLanguage.French:
                        savedLanguage = Language.French;
                        break;

                    case SystemLanguage.Portuguese:
                        savedLanguage = Language.PortugueseBR;
                        break;

                    case SystemLanguage.German:
                        savedLanguage = Language.German;
                        break;

                    case SystemLanguage.Spanish:
                        savedLanguage = Language.Spanish;
                        break;

                    case SystemLanguage.Dutch:
                        savedLanguage = Language.Dutch;
                        break;

                    case SystemLanguage.Russian:
                        savedLanguage = Language.Russian;
                        break;

                    case SystemLanguage.Italian:
                        savedLanguage = Language.Italian;
                        break;

                    case SystemLanguage.Swedish:
                        savedLanguage = Language.Swedish;
                        break;

                    case SystemLanguage.Japanese:
                        savedLanguage = Language.Japanese;
                        break;

                    case SystemLanguage.Korean:
                        savedLanguage = Language.Korean;
                        break;

                    default:
                        savedLanguage = Language.English;
                        break;
                }
            }
            else
            {
                // The stored int is cast without a range check; values with no case in
                // GetLanguageCode still load the English table through its default branch.
                savedLanguage = (Language)savedLanguageId;
            }

            // Resetting to None makes ChangeLanguage reload even if the saved language equals the
            // one already in memory.
            currentLanguage = Language.None;
            // Loading runs over several frames, so strings are not available when Initialize
            // returns; isLoadingLanguage and the LanguageChanged event tell when it is done.
            CoroutineRunner.RunCoroutine( ChangeLanguage( savedLanguage ) );
        }

        public string GetLocalizedString(string stringId)
        {
            // Missing keys come back as the key itself rather than as an empty string.
            GetLocalizedString(stringId, false, out string result);
            return result;
        }

        private Dictionary<string, string> localizedValues;

        public bool GetLocalizedString(string stringId, bool silent, out string localizedString)
        {
            if (!localizedValues.TryGetValue(stringId, out localizedString))
            {
                localizedString = stringId;

                return false;
            }

            return true;
        }

        /// <summary>
        /// Does nothing when lang is already current. Otherwise it saves the choice, empties the
        /// table and rebuilds it: the English list first, then the chosen language's list on top,
        /// then the separator cache, and finally it dispatches LanguageChanged.
        /// </summary>
        public IEnumerator ChangeLanguage(Language lang)
        {
            if (currentLanguage != lang)
            {
                isLoadingLanguage = true;

                CurrentLanguage = lang;

                // From here until the loops refill the table, every lookup returns its key.
                localizedValues.Clear();

                // Load L10N strings from the database
                List<LocalizationData> localizedDbContent = GameDataManager.GetListFromDatabase<LocalizationData>(GetLanguageCode( Localization.Language.English), true, GameStatus.MainPark);

                int n = localizedDbContent.Count;

                for (int index = 0; index < n; index++)
                {
                    // Yields once every 500 entries to spread the load over frames; index 0 also
                    // matches, so the first entry is read only after one frame has passed.
                    if (index % 500 == 0)
                    {
                        yield return null;
                    }

                    LocalizationData locData = localizedDbContent[index];

                    // Null values are stored as empty strings so the key still exists and
                    // GetLocalizedString reports success.
                    if (locData.strValue != null)
                    {
                        localizedValues[locData.strId] =  locData.strValue;
                    }
                    else
                    {
                        localizedValues[locData.strId] =  string.Empty;
                    }
                }

                // Overlay pass: the English entries stay in place wherever the chosen language has
                // no row.
                if (currentLanguage != Language.English)
                {
                    localizedDbContent = GameDataManager.GetListFromDatabase<LocalizationData>(Localization.GetLanguageCode(currentLanguage), true, GameStatus.MainPark);

                    n = localizedDbContent.Count;

                    for (int i = 0; i < n; i++)
                    {
                        // The i > 0 test avoids an extra yield before the overlay starts; it then
                        // pauses at 500, 1000 and so on.
                        if (i > 0 && i % 500 == 0)
                        {
                            yield return null;
                        }

                        LocalizationData locData = localizedDbContent[i];

                        // Null or empty translations do not overwrite, so untranslated keys keep
                        // their English text.
                        if (locData.strValue != null && locData.strValue.Length > 0)
                        {
                            localizedValues[locData.strId] =  locData.strValue;
                        }
                    }
                }

                // Special L10N value
                if (!localizedValues.TryGetValue(THOUSAND_SEPARATOR_KEY, out currentThousandSeparatorChar))
                {
                    currentThousandSeparatorChar = DEFAULT_THOUSAND_SEPARATOR_CHAR;
                }

                // Make sure the separator is somewhat usable
                int charLength = currentThousandSeparatorChar.Length;
                // Anything but exactly one character, such as an empty value or a two-character
                // string, falls back to a comma.
                if (charLength == 0 || charLength > 1)
                {
                    currentThousandSeparatorChar = DEFAULT_THOUSAND_SEPARATOR_CHAR;
                }

                // Cached so StringFormatParkValue can tell whether to swap its decimal point.
                isThousandSeparatorDefault = currentThousandSeparatorChar == DEFAULT_THOUSAND_SEPARATOR_CHAR;

                // Dispatched only after both tables and the separator are in place, so listeners
                // that refresh text see the complete table.
                EventSystem.Dispatch(LocalizationEvent.LanguageChanged);

                isLoadingLanguage = false;
            }
        }

        public bool isLoadingLanguage = false;

        private bool isLoadingGame;

        private string currentThousandSeparatorChar;
        private bool isThousandSeparatorDefault;

        /// <summary>
        /// Abbreviates a count with K or M, showing at most three significant digits and rounding
        /// down. Each range subtracts half a unit of its last shown digit before formatting, so the
        /// format's rounding acts as a floor: 1239 becomes 1234, is scaled to 1.234 and is shown as
        /// 1.23K.
        /// </summary>
        public string FormatFloorBigNumber(ulong n)
        {
            string res;
            if (n < 1000)
            {
                res = n.ToString();
            }
            else if (n < 10000)
            {
                res = String.Format(k1, (n - 5));
            }
            else if (n < 100000)
            {
                // Example: 12345 minus 50 is 12295, which is scaled to 12.295 and shown with one
                // decimal as 12.3K.
                res = String.Format(k2, (n - 50));
            }
            else if (n < 1000000)
            {
                res = String.Format(k3, (n - 500));
            }
            else if (n < 10000000)
            {
                res = String.Format(m1, (n - 5000));
            }
            else if (n < 100000000)
            {
                res = String.Format(m2, (n - 50000));
            }
            else
            {
                // From 100 million up the value is shown in whole millions with digit grouping:
                // 1234567890 minus 500000 is 1234067890, which is scaled to 1234.07, rounded to
                // 1234 and followed by M.
                res = String.Format(m3, (n - 500000));
            }

            // Commas in the formatted text are replaced by the translation's separator when it
            // differs from the default.
            if (DEFAULT_THOUSAND_SEPARATOR_CHAR != currentThousandSeparatorChar)
            {
                res = res.Replace(DEFAULT_THOUSAND_SEPARATOR_CHAR, currentThousandSeparatorChar);
            }

            return res;
        }

        /**
         * parkValue = value in dollar
         */
        public string StringFormatFloorParkValue(ulong parkValue)
        {
            return FormatFloorBigNumber(parkValue);
        }

        /// <summary>
        /// Shortens a park value to its top digit group plus a localized magnitude word. Values are
        /// split into groups of 1000, or 10000 for Japanese. For 12345678 the groups are 678, 345
        /// and 12, so the top group is 12 and the group below it is 345; this gives 12.3 followed
        /// by the text of generic__millions.
        /// </summary>
        public string StringFormatParkValue(long parkValue, bool dropDecimal = false)
        {
            // Special case for japanese, ignore anything below 10K, and drop decimals
            dropDecimal = CurrentLanguage == Language.Japanese;
            long[] numberSplit = CurrentLanguage == Language.Japanese ? FORMAT_NUMERIC_JAPANESE : FORMAT_NUMERIC_OCCIDENT;
            string splitString = CurrentLanguage == Language.Japanese ? FORMAT_4NUMBERS_CHAR : FORMAT_3NUMBERS_CHAR;

            // Values below the first group size, including negatives, are printed whole without a
            // suffix.
            if (parkValue < numberSplit[0])
            {
                return Mathf.FloorToInt( parkValue ).ToString();
            }

            for (int i = 0; i < tempValues.Length; i++)
            {
                tempValues[i] = 0;
            }
            StringBuilder valueStringBuilder = new StringBuilder();

            int zeroReached = 0;

            // Each pass stores the remainder of one group and divides, stopping once the rest is
            // below the group size or after three divisions; zeroReached ends as the number of
            // divisions made, which is at least one here.
            for (; zeroReached < numberSplit.Length && parkValue >= numberSplit[zeroReached]; parkValue /= numberSplit[zeroReached], zeroReached++)
            {
                tempValues[zeroReached] = parkValue % numberSplit[zeroReached];
            }

            // The remaining quotient is the top group, which can exceed the group size only after
            // all three divisions.
            tempValues[zeroReached] = parkValue;

            if (parkValue == 0)
            {
                zeroReached--;
            }

            // Top groups of one or two digits get decimals from the next group down: two digits
            // when the top is below 10, one when it is 10 to 99.
            if (tempValues[zeroReached] < 100)
            {
                valueStringBuilder.Append( Mathf.Floor( tempValues[ zeroReached ] ).ToString() );
                if ( !dropDecimal )
                {
                    long topR = tempValues[ zeroReached - 1 ];
                    // For 1234567 the top is 1 and the next group is 234, so 234/10 gives 23,
                    // printed by D2 as .23; a next group of 45 gives 4, printed as .04, and one of
                    // 5 gives 0, so no decimal is shown.
                    topR /= ( parkValue < 10 ) ? 10 : 100;

                    if ( topR > 0 )
                    {
                        valueStringBuilder.Append( DEFAULT_DECIMAL_SEPARATOR_CHAR );
                        valueStringBuilder.Append( topR.ToString( ( parkValue < 10 ) ? "D2" : string.Empty ) );

                        // Replace only the decimal part so it can accomodate different decimal/thousand separators
                        // Keep all occurences of DEFAULT_DECIMAL_SEPARATOR_CHAR in case they're given as 2nd and 3rd parameters in Localization.GetString(...)
                        if ( !isThousandSeparatorDefault )
                        {
                            // With a non-comma thousand separator the decimal point becomes a
                            // comma, so 1.23 is shown as 1,23.
                            valueStringBuilder = valueStringBuilder.Replace( DEFAULT_DECIMAL_SEPARATOR_CHAR, DEFAULT_THOUSAND_SEPARATOR_CHAR );
                        }
                    }
                }
            }
            else if (CurrentLanguage == Language.Japanese)
            {
                // Japanese top groups of 100 or more are printed as one number with no separators.
                valueStringBuilder.Insert(0, tempValues[zeroReached]);
            }
            else
            {
                // Western top groups of 100 or more are rebuilt in threes with the translation's
                // separator, padding inner groups to three digits; the top reaches 1000 only after
                // three divisions, as in 1234 billions printed as 1,234.
                long fromValue = tempValues[zeroReached];
                while (fromValue > 0)
                {
                    if (valueStringBuilder.Length > 0)
                    {
                        valueStringBuilder.Insert(0, currentThousandSeparatorChar);
                    }

                    valueStringBuilder.Insert( 0, ( fromValue % DEFAULT_NUMERIC_SPLIT ).ToString( ( fromValue < DEFAULT_NUMERIC_SPLIT ) ? string.Empty : splitString ) );
                    fromValue = fromValue / (DEFAULT_NUMERIC_SPLIT);
                }
            }

            if (zeroReached > 0)
            {
                // Appends the localized magnitude word: one division picks generic__thousands, two
                // pick generic__millions and three pick generic__billions.
                valueStringBuilder.Append(instance.GetLocalizedString(FORMAT_NUMERIC_CHAR[Mathf.Min(zeroReached - 1, FORMAT_NUMERIC_CHAR.Length - 1)]));
            }

            return valueStringBuilder.ToString();
        }

        public string StringFormatGameCurrency(float currencyValue, bool addLeadingZeros = false)
        {
            // The cast drops the fractional part, so 12.9 formats as 12.
            return StringFormatGameCurrency((ulong)currencyValue, addLeadingZeros);
        }

        /// <summary>
        /// Prints the full amount in digit groups, building from the lowest group upward. Western
        /// languages join groups of three with the translation's separator. Japanese uses groups of
        /// four joined by the localized magnitude words, so 123456789 becomes 1, the millions text,
        /// 2345, the thousands text, then 6789.
        /// </summary>
        public string StringFormatGameCurrency(ulong currencyValue, bool addLeadingZeros = false)
        {
            long[] numberSplit = CurrentLanguage == Language.Japanese ? FORMAT_NUMERIC_JAPANESE : FORMAT_NUMERIC_OCCIDENT;
            string splitString = CurrentLanguage == Language.Japanese ? FORMAT_4NUMBERS_CHAR : FORMAT_3NUMBERS_CHAR;

            // Small amounts skip grouping unless leading zeros are requested.
            if (currencyValue < (ulong)numberSplit[0] && !addLeadingZeros)
            {
                return currencyValue.ToString();
            }

            int tempInt = 0;

            StringBuilder valueStringBuilder = new StringBuilder();

            if (currencyValue <= UInt64.MaxValue)
            {
                // With addLeadingZeros at least three groups are produced, so 5 prints as
                // 000,000,005 in a western language; otherwise the loop stops when no digits
                // remain.
                for (ulong fromValue = currencyValue; fromValue > 0 || (addLeadingZeros && tempInt < 3);
                        tempInt++)
                {
                    if (valueStringBuilder.Length > 0)
                    {
                        if (currentLanguage == Language.Japanese)
                        {
                            // Only three magnitude keys exist, so in Japanese no word is inserted
                            // before the fifth group or any group above it.
                            if (tempInt - 1 < FORMAT_NUMERIC_CHAR.Length)
                            {
                                valueStringBuilder.Insert(0, GetLocalizedString(FORMAT_NUMERIC_CHAR[tempInt - 1]));
                            }
                        }
                        else
                        {
                            valueStringBuilder.Insert(0, currentThousandSeparatorChar);
                        }
                    }
                    // Every group except the top one is zero-padded to the group width; the top is
                    // padded too when leading zeros are requested.
                    valueStringBuilder.Insert( 0, ( fromValue % (ulong)numberSplit[ 0 ] ).ToString( ( fromValue < (ulong)numberSplit[ 0 ] ) && !addLeadingZeros ? string.Empty : splitString ) );

                    fromValue = fromValue / (ulong)numberSplit[0];
                }
            }
            else
            {
                ulong topBase = (currencyValue / 1000000000U);
                ulong bottomBase = currencyValue - (topBase * 1000000000U);

                valueStringBuilder.Append(StringFormatGameCurrency(topBase));
                valueStringBuilder.Append(currentThousandSeparatorChar);
                valueStringBuilder.Append(StringFormatGameCurrency(bottomBase, true));
            }

            return valueStringBuilder.ToString();
        }

        public string StringFormatGameCurrencyWithSign(float currencyValue)
        {
            return StringFormatGameCurrency(currencyValue) + FORMAT_CURRENCY_MARKER;
        }

        /// <summary>
        /// Rounds down, so 99.9 shows as 99%.
        /// </summary>
        public string StringFormatPercentage(float percentageValue)
        {

            return Mathf.FloorToInt(percentageValue).ToString() + FORMAT_PERCENTAGE_CHAR;
        }

        public string StringFormatIntPercentage(int percentageValue)
        {
            return percentageValue.ToString() + FORMAT_PERCENTAGE_CHAR;
        }

        /// <summary>
        /// Builds the table name from the prefix plus the language code, so French gives L10N_fr;
        /// English, Count, None and any unlisted value give the English table.
        /// </summary>
        public static string GetLanguageCode(Language language)
        {
            StringBuilder languageCode = new StringBuilder(LANGUAGE_FILE_NAME_PREFIX);
            switch (language)
            {

                case Language.French:
                    languageCode.Append(LANGUAGE_CODE_FRENCH);
                    break;

                case Language.Italian:
                    languageCode.Append(LANGUAGE_CODE_ITALIAN);
                    break;

                case Language.German:
                    languageCode.Append(LANGUAGE_CODE_GERMAN);
                    break;

                case Language.Spanish:
                    languageCode.Append(LANGUAGE_CODE_SPANISH);
                    break;

                case Language.PortugueseBR:
                    languageCode.Append(LANGUAGE_CODE_PORTUGUESE_BR);
                    break;

                case Language.Dutch:
                    languageCode.Append(LANGUAGE_CODE_DUTCH);
                    break;

                case Language.Russian:
                    languageCode.Append(LANGUAGE_CODE_RUSSIAN);
                    break;

                case Language.Swedish:
                    languageCode.Append(LANGUAGE_CODE_SWEDISH);
                    break;

                case Language.Japanese:
                    languageCode.Append(LANGUAGE_CODE_JAPANESE);
                    break;

                case Language.Korean:
                    languageCode.Append(LANGUAGE_CODE_KOREAN);
                    break;

                case Language.English:
                case Language.Count:
                case Language.None:
                default:
                    languageCode.Append(LANGUAGE_CODE_ENGLISH);
                    break;
            }

            return languageCode.ToString();
        }

        private static readonly String generic__day = "generic__day";
        private static readonly String generic__hour = "generic__hour";
        private static readonly String generic__minute = "generic__minute";
        private static readonly String generic__second = "generic__second";

        /// <summary>
        /// Days are not capped, so 90061 seconds yields 1 day, 1 hour, 1 minute and 1 second before
        /// PrepareTimeString chooses which parts to show.
        /// </summary>
        public string StringFormatSeconds(double totalTimeInSeconds, bool onlyOneValue = false)
        {
            TimeSpan remainingTimeSpan = TimeSpan.FromSeconds(totalTimeInSeconds);

            int days = remainingTimeSpan.Days;
            int hours = remainingTimeSpan.Hours;
            int minutes = remainingTimeSpan.Minutes;
            int seconds = remainingTimeSpan.Seconds;

            return PrepareTimeString( days, hours, minutes, seconds, false, onlyOneValue );
        }

        /// <summary>
        /// Seconds are passed as 0; with isDurability the seconds part is never shown.
        /// </summary>
        public string StringFormatMinutes(double totalTimeInMinutes, bool isDurability = false, bool onlyOneValue = false )
        {
            TimeSpan remainingTimeSpan = TimeSpan.FromMinutes(totalTimeInMinutes);

            int days = remainingTimeSpan.Days;
            int hours = remainingTimeSpan.Hours;
            int minutes = remainingTimeSpan.Minutes;

            return PrepareTimeString(days, hours, minutes, 0, isDurability, onlyOneValue );
        }

        /// <summary>
        /// Joins at most two units, starting from the largest nonzero of days or hours. In the
        /// normal mode each unit is followed by a space, including the last one. So 3725 seconds
        /// gives 1 hour then 2 minutes, and 45 seconds gives 0 minutes then 45 seconds, because
        /// minutes always print when no larger unit did. With onlyOneValue only the largest nonzero
        /// unit is shown, with no space, or seconds when everything is zero.
        /// </summary>
        private string PrepareTimeString( int days, int hours, int minutes, int seconds, bool isDurability, bool onlyOneValue )
        {
            int totalTimeValues = 0;
            StringBuilder timeStringBuilder = new StringBuilder();

            string joinStr = ( onlyOneValue ) ? string.Empty : " ";

            if (days > 0)
            {
                timeStringBuilder.Append(string.Format("{0}" + Instance.GetLocalizedString(Localization.generic__day) + joinStr, days));
                totalTimeValues++;
            }

            // Hours also print, even as 0, right after a day, so a day count is always followed by
            // hours.
            if (( hours > 0 && ( !onlyOneValue || totalTimeValues == 0 ) ) || ( totalTimeValues == 1 && !onlyOneValue ) )
            {
                timeStringBuilder.Append(string.Format("{0}" + Instance.GetLocalizedString(Localization.generic__hour) + joinStr, hours));
                totalTimeValues++;
            }

            if (( totalTimeValues == 0 && ( !onlyOneValue || minutes > 0 ) ) || ( totalTimeValues == 1 && !onlyOneValue ) )
            {
                timeStringBuilder.Append(string.Format("{0}" + Instance.GetLocalizedString(Localization.generic__minute) + joinStr, minutes));
                totalTimeValues++;
            }

            // Seconds fill the second slot or the only slot, but are dropped entirely for
            // durability; with onlyOneValue and all parts zero this leaves an empty string.
            if ((totalTimeValues == 0) ||
                (totalTimeValues == 1 && !onlyOneValue))
            {
                if (!isDurability)
                    timeStringBuilder.Append(string.Format("{0}" + Instance.GetLocalizedString(Localization.generic__second) + joinStr, seconds));
            }

            return timeStringBuilder.ToString();
        }
    }
}
