using System.Reflection;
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
            for (int i = 0; i < 10 && loc.isLoadingLanguage; i++) EngineLoop.Step();
        }

        [Fact]
        public void EnglishPlayerSeesEnglishTextAndTheLanguageIsKept()
        {
            Assert.False(loc.isLoadingLanguage);
            Assert.Equal("OK", loc.GetLocalizedString("generic__ok"));
            Assert.Equal(Localization.Language.English, loc.CurrentLanguage);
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

        [Theory]
        [InlineData(999ul, false, "999")]
        [InlineData(1005ul, false, "1,005")]
        [InlineData(1234567ul, false, "1,234,567")]
        [InlineData(5ul, true, "000,000,005")]
        public void CurrencyIsGroupedByThousandsWithTheLanguageSeparator(ulong amount, bool leadingZeros, string shown)
        {
            Assert.Equal(shown, loc.StringFormatGameCurrency(amount, leadingZeros));
        }

        [Theory]
        [InlineData(999ul, "999")]
        [InlineData(1239ul, "1.23K")]
        [InlineData(99999ul, "99.9K")]
        [InlineData(1999999ul, "1.99M")]
        public void BigNumbersAreShortenedRoundingDown(ulong n, string shown)
        {
            Assert.Equal(shown, loc.FormatFloorBigNumber(n));
        }
    }
}
