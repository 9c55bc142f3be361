namespace LuxMod.Modules
{
    public static class Language
    {
        // Registers the English text of a token with the game's language system.
        public static void Add(string token, string text)
        {
            R2API.LanguageAPI.Add(token, text);
        }
    }
}
