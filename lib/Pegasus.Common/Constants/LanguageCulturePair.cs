/*
 * Maps seven culture names, of the form CultureInfo accepts such as "de-DE", to each language's
 * name as written in that language.
 */
using System.Collections.Generic;

namespace Pegasus.Common.Constants;

public static class LanguageCulturePair
{
    /// <summary>
    /// Culture name to the language's display name.
    /// </summary>
    public static readonly Dictionary<string, string> Pairs = new Dictionary<string, string>
    {
        { "en-US", "English" },
        { "de-DE", "Deutsch" },
        { "fr-FR", "Français" },
        { "es-ES", "Español" },
        { "it-IT", "Italiano" },
        { "ja-JP", "日本語" },
        { "zh-CN", "中文(简体)" }
    };
}
