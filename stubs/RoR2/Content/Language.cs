// Stand-in for RoR2.Language: plain C#, no game here. It holds the game's own English strings the
// stand-in uses and those registered through R2API's LanguageAPI.
using System.Collections.Generic;

namespace RoR2
{
    public partial class Language
    {
        internal static readonly Dictionary<string, string> english = new Dictionary<string, string>
        {
            { "DEFAULT_SKIN", "Default" },
            { "LOADOUT_SKIN", "Skin" },
        };

        /// <summary>The English text of a token, or the token itself when it is unknown.</summary>
        public static string GetString(string token) => token != null && english.TryGetValue(token, out var text) ? text : token;
    }
}
