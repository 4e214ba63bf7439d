/*
 * Exposes the user's saved language and security server settings as static properties over a
 * user-scoped settings store. It also holds the auto-export folder and the security service in
 * memory only. Changes to saved settings reach disk only when Save is called.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using SecurityInterfaces;

namespace Pegasus.Client.Core.Infrastructure;

public static class GlobalSettings
{
    public static string Language
    {
        get => UserSettings.Default.Language;
        set => UserSettings.Default.Language = value;
    }

    /// <summary>
    /// Empty when no security server is set, never null.
    /// </summary>
    public static string DataSecurityServerName
    {
        get => UserSettings.Default.DataSecurityServerName ?? string.Empty;
        set => UserSettings.Default.DataSecurityServerName = value;
    }

    /// <summary>
    /// The supported culture names, joined by ';'.
    /// </summary>
    public static string SupportedLanguagesGroup
    {
        get => UserSettings.Default.SupportedLanguagesGroup;
        set => UserSettings.Default.SupportedLanguagesGroup = value;
    }

    /// <summary>
    /// For example, "en-US;;de-DE" gives en-US and de-DE with the empty entry dropped, while a null
    /// group gives null rather than an empty sequence.
    /// </summary>
    public static IEnumerable<string> SupportedLanguages =>
        SupportedLanguagesGroup?.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

    /// <summary>
    /// True when no server name is set. A stored null also counts, because the getter turns it into
    /// empty.
    /// </summary>
    public static bool HasNoSecurity => string.IsNullOrEmpty(DataSecurityServerName);

    public static string AutoExportFolder { get; set; }

    public static ISecurityService SecurityService { get; set; }

    public static void Save()
    {
        UserSettings.Default.Save();
    }
}

internal sealed class UserSettings : ApplicationSettingsBase
{
    /// <summary>
    /// A single shared instance, wrapped by Synchronized so that access to it is synchronized
    /// across threads.
    /// </summary>
    public static UserSettings Default { get; } = (UserSettings)Synchronized(new UserSettings());

    /// <summary>
    /// Language has no default value attribute, so it starts null, and Main then keeps the system
    /// culture.
    /// </summary>
    [UserScopedSetting]
    public string Language
    {
        get => (string)this[nameof(Language)];
        set => this[nameof(Language)] = value;
    }

    [UserScopedSetting]
    [DefaultSettingValue("")]
    public string DataSecurityServerName
    {
        get => (string)this[nameof(DataSecurityServerName)];
        set => this[nameof(DataSecurityServerName)] = value;
    }

    [UserScopedSetting]
    public string SupportedLanguagesGroup
    {
        get => (string)this[nameof(SupportedLanguagesGroup)];
        set => this[nameof(SupportedLanguagesGroup)] = value;
    }
}
