// Stand-in for the game's Localization: English words for $tokens, and key names for $KEY_ tokens.
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class Localization
{
    public static Localization instance = new Localization();

    private static readonly Dictionary<string, string> s_keys = new Dictionary<string, string>
        { { "Use", "E" }, { "AltPlace", "Left Shift" } };
    private readonly Dictionary<string, string> m_words = new Dictionary<string, string>();

    public void AddWord(string key, string value)
    {
        m_words[key] = value;
    }

    // Unknown tokens stay as they are.
    public string Localize(string text)
    {
        return Regex.Replace(text, @"\$(\w+)", m =>
        {
            string token = m.Groups[1].Value;
            string word;
            if (token.StartsWith("KEY_") && s_keys.TryGetValue(token.Substring(4), out word)) return word;
            return m_words.TryGetValue(token, out word) ? word : m.Value;
        });
    }
}
