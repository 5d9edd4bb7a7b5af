/*
 * Drives the settings view end to end. The constructor resets the engine loop, points persistent
 * data at a fresh temporary folder, and clears the static instance fields of the view, sound and
 * localization singletons so each test builds them anew. It then registers the settings prefab
 * with the view manager. The test opens the view through the top bar's handler, turns sound off
 * and selects a language, then runs frames so the language change can finish. Finally it checks
 * both the live singletons and the values written to PlayerPrefs.
 */
using System.IO;
using System.Reflection;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Game.Tests.Social
{
    // The settings view, opened from the main HUD's top bar: the player turns the sound off and picks another
    // language; both are kept for the next start.
    public class SettingsViewTests
    {
        public SettingsViewTests()
        {
            EngineLoop.Reset();
            EngineLoop.PersistentDataPath = Directory.CreateTempSubdirectory("settings-view-").FullName;
            // Setting each private static instance field to null makes the next Instance access
            // build a new singleton, so no state from an earlier test is reused.
            foreach (var single in new[] { typeof(ViewManager), typeof(SoundManager), typeof(Localization) })
                single.GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            SoundManager.Instance.Initialize();
            Localization.Instance.Initialize();
            // Three frames let the initialization started just above run before any view is
            // registered.
            EngineLoop.RunFrames(3);
            var registrar = new GameObject("Views").AddComponent<ViewRegistrar>();
            var prefab = Resources.Load<GameObject>("SettingsView");
            prefab.AddComponent<SettingsView>();
            registrar.views.Add(new ViewRegistration { id = (int)ViewEnum.SettingsView, prefab = prefab });
            ViewManager.Instance.RegisterViews(registrar);
        }

        [Fact]
        public void SoundAndLanguageAreChangedFromTheSettingsView()
        {
            var topBar = new GameObject("TopBar");
            // The top bar is left inactive; the test calls its open-settings handler directly
            // rather than through a button.
            topBar.SetActive(false);
            topBar.AddComponent<MainHudTopUIBars>().UI_OpenSettings();
            var settings = ViewManager.Instance.GetActiveView<SettingsView>(ViewEnum.SettingsViewKey);

            settings.UI_SoundToggle(false);
            settings.UI_SelectLanguage((int)Localization.Language.French);
            // The frames let the language switch complete, which the isLoadingLanguage assertion
            // below depends on.
            EngineLoop.RunFrames(3);

            Assert.True(SoundManager.Instance.IsSfxMuted);
            // The defaults passed to GetInt (0 here, -1 for the language key) differ from the
            // expected values, so a key that was never written fails the assertion rather than
            // passing by chance.
            Assert.Equal(1, PlayerPrefs.GetInt("IsSfxMuted", 0));
            Assert.False(Localization.Instance.isLoadingLanguage);
            Assert.Equal(Localization.Language.French, Localization.Instance.CurrentLanguage);
            Assert.Equal((int)Localization.Language.French, PlayerPrefs.GetInt(Localization.LANGUAGE_SETTING_KEY, -1));
        }
    }
}
