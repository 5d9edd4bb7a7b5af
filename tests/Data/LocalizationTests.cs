/*
 * Exercises the localization singleton with a new player's prefs; the constructor clears its
 * private static instance by reflection, initializes a new one and steps until the language has
 * loaded. Besides lookups and number formats, one test scans the game's source and shipped tables
 * for text ids, counting formatted values with FormatValues and gathering table ids with Values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;
using Evrivik.RCTM.L10N;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Game.Tests.Data
{
    // The game's text: the language picked at start, strings looked up by id, numbers shown with the language's separator.
    public class LocalizationTests
    {
        readonly Localization loc;

        public LocalizationTests()
        {
            EngineLoop.Reset();
            EngineLoop.PersistentDataPath = System.IO.Directory.CreateTempSubdirectory("loc-").FullName;   // a new player's prefs
            typeof(Localization).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            loc = Localization.Instance;
            loc.Initialize();
            // The loop runs at most ten frames and stops as soon as the language is loaded, which
            // the first test asserts.
            for (int i = 0; i < 10 && loc.isLoadingLanguage; i++) EngineLoop.Step();
        }

        [Fact]
        public void EnglishPlayerSeesEnglishTextAndTheLanguageIsKept()
        {
            Assert.False(loc.isLoadingLanguage);
            Assert.Equal("OK", loc.GetLocalizedString("generic__ok"));
            Assert.Equal(Localization.Language.English, loc.CurrentLanguage);
            // A default of -1 makes a language that was never stored fail the check.
            Assert.Equal((int)Localization.Language.English, PlayerPrefs.GetInt(Localization.LANGUAGE_SETTING_KEY, -1));
        }

        [Fact]
        public void MissingIdShowsTheIdItselfAndReportsTheMiss()
        {
            Assert.False(loc.GetLocalizedString("no__such_string", true, out string text));
            Assert.Equal("no__such_string", text);
            Assert.True(loc.GetLocalizedString("generic__error", true, out text));
            Assert.Equal("Error", text);
        }

        // Every text id that the game's code names (a literal id, or a string constant handed to the lookup) and every id
        // built from the shipped tables has an English row, with a placeholder for each value that the code formats in.
        [Fact]
        public void EveryTextIdOfTheCodeAndOfTheShippedTablesHasEnglishTextWithTheFormattedPlaceholders()
        {
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Game.slnx"))) root = Path.GetDirectoryName(root);
            // Each Include="../path" in Pending.props is taken relative to the solution folder,
            // and that full path is left out of the scan.
            string[] pending = Regex.Matches(File.ReadAllText(Path.Combine(root, "Game", "Pending.props")), "Include=\"../([^\"]+)\"").Select(m => Path.GetFullPath(Path.Combine(root, m.Groups[1].Value))).ToArray();
            var ids = new Dictionary<string, int>();   // id -> values formatted in (-1: shown as it is)
            foreach (string file in new[] { "001_Evrivik/src", "002_part/src" }.SelectMany(d => Directory.GetFiles(Path.Combine(root, d), "*.cs", SearchOption.AllDirectories)).Except(pending))
            {
                string code = Regex.Replace(Regex.Replace(File.ReadAllText(file), @"//[^\n]*|/\*.*?\*/", "", RegexOptions.Singleline), "\"\\s*\\+\\s*\"", "");   // "a" + "b" is one literal
                // Only constants declared in the same file are known, and the first declaration of
                // a name wins.
                var constants = Regex.Matches(code, "string\\s+(\\w+)\\s*=\\s*\"([^\"]*)\"\\s*;").GroupBy(m => m.Groups[1].Value).ToDictionary(g => g.Key, g => g.First().Groups[2].Value);
                // Any literal that starts lowercase, holds a double underscore and ends in a
                // letter or digit counts as an id shown as it is.
                foreach (Match m in Regex.Matches(code, "\"([a-z][\\w-]*__[\\w-]*[A-Za-z0-9])\"")) ids.TryAdd(m.Groups[1].Value, -1);
                // Group 1 marks a call inside Format(, group 3 is a literal id and group 4 the
                // last name of a constant; only calls with a single argument match.
                foreach (Match m in Regex.Matches(code, "(Format\\s*\\(\\s*)?[\\w.]*GetLocalizedString\\s*\\(\\s*(\"([^\"]*)\"|[\\w.]*?(\\w+))\\s*\\)"))
                {
                    string id = m.Groups[3].Success ? m.Groups[3].Value : constants.GetValueOrDefault(m.Groups[4].Value);
                    if (id == null) continue;   // an id read from data or handed in
                    // m.Index + m.Length is just past the lookup's closing parenthesis, inside
                    // Format's argument list.
                    int values = m.Groups[1].Success ? FormatValues(code, m.Index + m.Length) : -1;
                    ids[id] = Math.Max(values, ids.GetValueOrDefault(id, -1));
                }
            }
            var tables = new Dictionary<string, string[]> { ["PB_Strings"] = new[] { "stringID" }, ["TutorialSequence"] = new[] { "text" }, ["MissionTable"] = new[] { "locId" },
                ["ScenarioObjectiveLoc"] = new[] { "locId" }, ["ShopPack"] = new[] { "displayName" }, ["ShopCategory"] = new[] { "displayName" }, ["BuildMenuFilter"] = new[] { "displayName" },
                ["AchievementFilter"] = new[] { "displayName" }, ["Achievement"] = new[] { "titleLoc", "objectiveLoc" }, ["ScenarioTable"] = new[] { "locNameID", "locDescID", "locExtendedDescID" },
                ["ScenarioResearch"] = new[] { "title" }, ["PictureFrame"] = new[] { "locid", "lockLocid" }, ["Hammer_Gameplay"] = new[] { "loc" }, ["TipList"] = new[] { "tip" }, ["ShopBanner"] = new[] { "titleLocId" } };
            foreach (string file in Directory.GetFiles(Path.Combine(root, "001_Evrivik", "Resources", "JSONFiles"), "*.json"))
            {
                // Every table is also searched for locNameId and locDescId; a table not listed
                // here has only those two keys.
                string[] keys = tables.GetValueOrDefault(Path.GetFileNameWithoutExtension(file), Array.Empty<string>()).Concat(new[] { "locNameId", "locDescId" }).ToArray();
                foreach (string id in Values(JsonDocument.Parse(File.ReadAllText(file)).RootElement, keys).Where(v => v != "")) ids.TryAdd(id, -1);
            }
            Assert.True(ids.Count > 700, ids.Count.ToString());

            // An id fails if it has no English row, lacks one of {0} to {n-1} for n counted
            // values, or holds a {k} with k of n or more; for -1 both placeholder checks are
            // skipped. Format(GetLocalizedString(id), a, b) gives 2, so the text needs {0} and {1}
            // and no {2}.
            var wrong = ids.Where(e => !loc.GetLocalizedString(e.Key, true, out string text)
                || Enumerable.Range(0, Math.Max(e.Value, 0)).Any(i => !text.Contains("{" + i + "}")) || (e.Value >= 0 && Regex.Matches(text, @"\{(\d+)").Any(p => int.Parse(p.Groups[1].Value) >= e.Value)));
            Assert.Empty(wrong.Select(e => e.Key + " " + e.Value));
        }

        // The values that follow a format text in string.Format(text, a, b): the commas at the call's own depth.
        static int FormatValues(string code, int at)
        {
            int values = 0;
            // Depth goes up on ( [ { and down on ) ] }, and the loop ends when Format's own
            // closing parenthesis takes it below 0. For ", a, f(b, c))" the two commas at depth 0
            // count and the one inside f does not, giving 2.
            for (int depth = 0; depth >= 0; at++)
            {
                if (code[at] == '"') at = code.IndexOf('"', at + 1);
                else if ("([{".Contains(code[at])) depth++;
                else if (")]}".Contains(code[at])) depth--;
                else if (code[at] == ',' && depth == 0) values++;
            }
            return values;
        }

        /// <summary>
        /// Arrays are flattened and scalars give nothing. A property under a listed key gives its
        /// string, or each element of its array as text, and is not searched further. Other
        /// properties are searched recursively.
        /// </summary>
        static IEnumerable<string> Values(JsonElement e, string[] keys) =>
            e.ValueKind == JsonValueKind.Array ? e.EnumerateArray().SelectMany(x => Values(x, keys))
            : e.ValueKind != JsonValueKind.Object ? Enumerable.Empty<string>()
            : e.EnumerateObject().SelectMany(p => !keys.Contains(p.Name) ? Values(p.Value, keys)
                : p.Value.ValueKind == JsonValueKind.String ? new[] { p.Value.GetString() } : p.Value.ValueKind == JsonValueKind.Array ? p.Value.EnumerateArray().Select(x => x.ToString()) : Enumerable.Empty<string>());

        [Theory]
        [InlineData(999ul, false, "999")]
        [InlineData(1005ul, false, "1,005")]
        [InlineData(1234567ul, false, "1,234,567")]
        [InlineData(5ul, true, "000,000,005")]
        public void CurrencyIsGroupedByThousandsWithTheLanguageSeparator(ulong amount, bool leadingZeros, string shown)
        {
            // English groups digits with commas, and leading zeros pad to nine digits, so 5 shows
            // as 000,000,005.
            Assert.Equal(shown, loc.StringFormatGameCurrency(amount, leadingZeros));
        }

        /// <summary>
        /// Numbers keep three significant digits, cut and not rounded: 1239 shows as 1.23K and
        /// 1999999 as 1.99M, and below 1000 the number shows as it is.
        /// </summary>
        [Theory]
        [InlineData(999ul, "999")]
        [InlineData(1239ul, "1.23K")]
        [InlineData(99999ul, "99.9K")]
        [InlineData(1999999ul, "1.99M")]
        public void BigNumbersAreShortenedRoundingDown(ulong n, string shown)
        {
            Assert.Equal(shown, loc.FormatFloorBigNumber(n));
        }

        // A park value of 1,050 shows as 1.05K: the zero of the hundredths stays.
        [Fact]
        public void ParkValueKeepsTheZeroOfItsHundredths()
        {
            Assert.Equal("1.05K", loc.StringFormatParkValue(1050));
        }
    }
}
