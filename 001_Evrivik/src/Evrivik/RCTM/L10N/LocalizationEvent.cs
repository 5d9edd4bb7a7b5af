/*
 * Localization events: LanguageChanged is the only member and equals 0.
 */
namespace Evrivik.RCTM.L10N
{
    public enum LocalizationEvent
    {
        LanguageChanged = 0,
    }
}
