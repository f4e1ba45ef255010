namespace App.ObservableModels;

/// <summary>
/// The interface language LocalizationManager picks its string table by.
/// </summary>
public enum ThemeMode
{
    English,
    Japanese
}
