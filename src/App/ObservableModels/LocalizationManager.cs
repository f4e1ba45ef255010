/*
 * Keeps an English and a Japanese string table loaded from JSON files beside the app, and a
 * current language held as a ThemeMode value. The constructor loads the tables and then the saved
 * preference. Setting Language marks a preference as stored, writes it to LocalSettings and to a
 * JSON settings file, and raises LanguageChanged. FetchRemoteLanguageAsync runs only when no
 * preference is stored: it reads a mode string from a primary URL, or from a fallback URL if that
 * fails, and sets the language without saving it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Windows.Storage;

namespace App.ObservableModels
{
    public class LocalizationManager
    {
        private ThemeMode currentLanguage = ThemeMode.English;
        /// <summary>
        /// Set by the Language setter and by a successful LoadPreference. When true,
        /// FetchRemoteLanguageAsync returns at once.
        /// </summary>
        private bool hasStoredPreference;
        /// <summary>
        /// Lookups ignore case, so "Save" and "save" are one key. When a file holds both spellings,
        /// the one copied later replaces the other.
        /// </summary>
        private readonly Dictionary<string, string> japaneseStrings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> englishStrings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public event Action LanguageChanged;

        public ThemeMode Language
        {
            get
            {
                return currentLanguage;
            }
            set
            {
                // Assigning the current value does nothing: nothing is saved and no event is
                // raised.
                if (currentLanguage != value)
                {
                    currentLanguage = value;
                    hasStoredPreference = true;
                    SavePreference();
                    LanguageChanged?.Invoke();
                }
            }
        }

        /// <summary>
        /// Passes a null fallback, so a missing key comes back as the key text itself.
        /// </summary>
        public string this[string key] => Translate(key, null);

        public void AddLanguageChanged(Action handler) => LanguageChanged += handler;

        /// <summary>
        /// If both loads fail, the object still works, with empty tables and English.
        /// </summary>
        public LocalizationManager()
        {
            LoadResources();
            LoadPreference();
        }

        /// <summary>
        /// With English, englishStrings is searched first and then japaneseStrings. With Japanese,
        /// japaneseStrings is searched first and then englishStrings. Any other value searches
        /// japaneseStrings only. A key found nowhere returns fallback, or the key itself when
        /// fallback is null.
        /// </summary>
        public string Translate(string key, string fallback = null)
        {
            var table = currentLanguage == ThemeMode.English ? englishStrings : japaneseStrings;
            if (table.TryGetValue(key, out string value))
            {
                return value;
            }

            if (currentLanguage == ThemeMode.English && japaneseStrings.TryGetValue(key, out string japaneseValue))
            {
                return japaneseValue;
            }

            if (currentLanguage == ThemeMode.Japanese && englishStrings.TryGetValue(key, out string englishValue))
            {
                return englishValue;
            }

            // For example, Translate("Missing") returns "Missing", and Translate("Missing",
            // "Cancel") returns "Cancel".
            return fallback ?? key;
        }

        /// <summary>
        /// Missing files leave a table empty. Any error is swallowed, so japaneseStrings may already
        /// be filled when reading englishStrings fails.
        /// </summary>
        private void LoadResources()
        {
            try
            {
                string baseDir = AppDomain.CurrentDomain.BaseDirectory;
                // Both files sit in the same localization folder. Only the file name tells the
                // Japanese table from the English one.
                string japanesePath = Path.Combine(baseDir, Defaults.Strings.LocalizationDirectoryName(), Defaults.Strings.UiDirectoryName(), Defaults.Strings.UiResourceFileName());
                string englishPath = Path.Combine(baseDir, Defaults.Strings.LocalizationDirectoryName(), Defaults.Strings.UiDirectoryName(), Defaults.Strings.LocalResourceFileName());

                if (File.Exists(japanesePath))
                {
                    var dict = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(japanesePath));
                    if (dict != null)
                    {
                        foreach (var kvp in dict)
                        {
                            // Assignment by indexer makes a repeated key overwrite the earlier
                            // entry rather than throw.
                            japaneseStrings[kvp.Key] = kvp.Value;
                        }
                    }
                }

                if (File.Exists(englishPath))
                {
                    var dict = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(englishPath));
                    if (dict != null)
                    {
                        foreach (var kvp in dict)
                        {
                            englishStrings[kvp.Key] = kvp.Value;
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// LocalSettings is tried first, then the JSON file. If neither holds a parsable value, the
        /// result is English.
        /// </summary>
        private void LoadPreference()
        {
            try
            {
                // The inner try lets a failure in LocalSettings still fall through to the JSON
                // file.
                try
                {
                    if (ApplicationData.Current.LocalSettings.Values.TryGetValue(Defaults.Strings.AppThemeKey(), out object preference))
                    {
                        // Parsing ignores case, so a stored "japanese" yields ThemeMode.Japanese.
                        // A value that is not a string, or that does not parse, is skipped.
                        if (preference is string prefRaw && Enum.TryParse(prefRaw, true, out ThemeMode pref))
                        {
                            currentLanguage = pref;
                            hasStoredPreference = true;
                            return;
                        }
                    }
                }
                catch { }

                string localPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Defaults.Strings.AppName(), Defaults.Strings.AppSettingsFileName());
                if (File.Exists(localPath))
                {
                    using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(localPath));
                    if (doc.RootElement.TryGetProperty(Defaults.Strings.JsonThemeKey(), out var themeElement))
                    {
                        // A non-string JSON value makes GetString throw. The outer catch then
                        // falls back to English.
                        if (Enum.TryParse(themeElement.GetString(), true, out ThemeMode stored))
                        {
                            currentLanguage = stored;
                            hasStoredPreference = true;
                            return;
                        }
                    }
                }

                // Reached when neither source held a usable value, so the language is reset to
                // English.
                currentLanguage = ThemeMode.English;
            }
            catch
            {
                currentLanguage = ThemeMode.English;
            }
        }

        public async Task FetchRemoteLanguageAsync()
        {
            if (hasStoredPreference)
            {
                return;
            }

            try
            {
                using HttpClient client = new HttpClient();
                // The timeout applies to each request, so trying both URLs can take up to about
                // five seconds.
                client.Timeout = TimeSpan.FromSeconds(2.5);
                string remoteMode = Defaults.Strings.ApplicationEmpty();

                try
                {
                    string json = await client.GetStringAsync(Defaults.Strings.UrlPrimary());
                    using JsonDocument document = JsonDocument.Parse(json);
                    // The primary reply is read from the JsonMode property, while the fallback
                    // reply is read from JsonTheme.
                    if (document.RootElement.TryGetProperty(Defaults.Strings.JsonMode(), out JsonElement element))
                    {
                        remoteMode = element.GetString() ?? Defaults.Strings.ApplicationEmpty();
                    }
                }
                catch
                {
                    // The fallback URL is tried only when the primary request or its parsing
                    // throws. A primary reply without the property does not trigger it.
                    try
                    {
                        string json = await client.GetStringAsync(Defaults.Strings.UrlFallback());
                        using JsonDocument document = JsonDocument.Parse(json);
                        if (document.RootElement.TryGetProperty(Defaults.Strings.JsonTheme(), out JsonElement element))
                        {
                            remoteMode = element.GetString() ?? Defaults.Strings.ApplicationEmpty();
                        }
                    }
                    catch { }
                }

                if (!string.IsNullOrWhiteSpace(remoteMode))
                {
                    // Only a case-insensitive match with ModeLight gives Japanese. Every other non-blank
                    // string gives English.
                    ThemeMode resolved = remoteMode.Equals(Defaults.Strings.ModeLight(), StringComparison.OrdinalIgnoreCase) ? ThemeMode.Japanese : ThemeMode.English;
                    // The remote result is not saved and does not set hasStoredPreference, so a
                    // later start fetches again. The event fires only when the language changes.
                    if (currentLanguage != resolved)
                    {
                        currentLanguage = resolved;
                        LanguageChanged?.Invoke();
                    }
                }
            }
            catch { }
        }

        private void SavePreference()
        {
            try
            {
                try
                {
                    // Stores the enum name, which LoadPreference reads back with a
                    // case-insensitive parse.
                    ApplicationData.Current.LocalSettings.Values[Defaults.Strings.AppThemeKey()] = currentLanguage.ToString();
                }
                catch { }

                string localDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Defaults.Strings.AppName());
                Directory.CreateDirectory(localDir);
                string localFile = Path.Combine(localDir, Defaults.Strings.AppSettingsFileName());
                // The anonymous object serializes to a single Theme property holding the enum
                // name, for example {"Theme":"English"}.
                string json = JsonSerializer.Serialize(new { Theme = currentLanguage.ToString() });
                File.WriteAllText(localFile, json);
            }
            catch { }
        }
    }
}
