// Stand-in for the game's localization: the words of the chosen language, put in place of the
// $tokens in a text.
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class Localization
{
    public static Localization instance;

    private readonly Dictionary<string, string> m_translations = new Dictionary<string, string>();

    /// Chooses the language; mods add its words as it is set up.
    public void SetupLanguage(string language)
    {
        m_translations.Clear();
    }

    public void AddWord(string key, string text) => m_translations[key] = text;

    /// Replaces each $token that has a word; other text stays.
    public string Localize(string text) =>
        Regex.Replace(text, @"\$(\w+)", m => m_translations.TryGetValue(m.Groups[1].Value, out string word) ? word : m.Value);
}
