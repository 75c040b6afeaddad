// Stand-in for Unity Localization: the locale that the game has selected.
#nullable enable
namespace UnityEngine.Localization
{
    public struct LocaleIdentifier { public string Code; }
    public class Locale { public LocaleIdentifier Identifier; }
}

namespace UnityEngine.Localization.Settings
{
    public static class LocalizationSettings { public static Locale? SelectedLocale { get; set; } }
}
