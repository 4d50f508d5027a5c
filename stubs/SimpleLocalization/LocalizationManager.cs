// Stand-in for Simple Localization (LocalizationManager): looks keys up in the game's language table (Resources/Localization.csv) in the language chosen in the settings; not the real library.
namespace Assets.SimpleLocalization
{
    public static class LocalizationManager
    {
        // The text of the key in the chosen language (the game's Localization reads the same table); the key itself when there is none.
        public static string Localize(string localizationKey)
        {
            return localizationKey == null ? null : Localization.Instance.Get(localizationKey);
        }
    }
}
