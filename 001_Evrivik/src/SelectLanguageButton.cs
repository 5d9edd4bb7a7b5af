/*
 * A language option button that shows its selection background and checkmark only while its
 * language is the current one. Clicking a non-current language sends an analytics event, shows the
 * loading view and starts the language change. It also starts a coroutine that removes the loading
 * view once loading ends. The resulting LanguageChanged event refreshes each button that is
 * enabled and registered at that time.
 */
using System.Collections;
using System.Collections.Generic;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.L10N;
using UnityEngine;

public class SelectLanguageButton : MonoBehaviour, IEventObserver
{
    [SerializeField]
    private Localization.Language buttonLanguage;

    [Header("UI Components")]
    [SerializeField]
    private GameObject selectionBackground;
    [SerializeField]
    private GameObject selectionCheckmark;


    private void Awake()
    {
        UpdateUI();
    }

    void OnEnable()
    {
        // Registration lasts only while the button is enabled, which is why Awake calls UpdateUI
        // to set the initial state.
        EventSystem.Register(this, typeof(LocalizationEvent));
    }

    void OnDisable()
    {
        EventSystem.Unregister(this, typeof(LocalizationEvent));
    }

    public void OnClick()
    {
        if (Localization.Instance.CurrentLanguage != buttonLanguage)
        {
            ApplyLanguageChange(buttonLanguage);
        }
    }

    private void ApplyLanguageChange(Localization.Language languageToApply)
    {
        Dictionary<string, object> eventParam = new Dictionary<string, object>
        {
            { "language", languageToApply.ToString() },
        };
        AnalyticsWrapper.SendEvent(AnalyticsConstants.ChangeLanguageEventName, eventParam, false);

        ViewManager.Instance.AddView((System.IComparable)Evrivik.RCTM.GeneratedEnums.ViewEnum.LoadingView, null);
        // Both coroutines are started through a static runner instead of StartCoroutine on this
        // component.
        Copper.Utils.CoroutineRunner.RunCoroutine(Localization.Instance.ChangeLanguage(languageToApply));
        Copper.Utils.CoroutineRunner.RunCoroutine(WaitForLanguageToBeApplied());
    }

    private IEnumerator WaitForLanguageToBeApplied()
    {
        // Polls once per frame until loading finishes; if the flag is already false, the loading
        // view is removed on the first run.
        while (Localization.Instance.isLoadingLanguage)
        {
            yield return null;
        }

        ViewManager.Instance.RemoveView((System.IComparable)Evrivik.RCTM.GeneratedEnums.ViewEnum.LoadingView);
    }

    public void HandleEvent(System.IComparable gameEvent, object data)
    {
        if (gameEvent is LocalizationEvent && (LocalizationEvent)gameEvent == LocalizationEvent.LanguageChanged)
        {
            UpdateUI();
        }
    }

    private void UpdateUI()
    {
        bool isCurrentLanguage = Localization.Instance.CurrentLanguage == buttonLanguage;

        selectionBackground.SetActive(isCurrentLanguage);
        selectionCheckmark.SetActive(isCurrentLanguage);
    }
}
