using ActivationChecks;
using App.Accounts;
using Bririmex.ViewModels;
using Connectivity;

namespace App.ObservableModels;

/// <summary>
/// One action gaming mode can run, with the item the Tweaks page shows for it.
/// </summary>
public sealed class TweakEntry
{
    public TweakEntry(ActionBase action, AccessMode kind, string key, string title, string description, TweakCategory category)
    {
        Action = action;
        Kind = kind;
        Item = new TweakItemViewModel { Key = key, Title = title, Description = description, Category = category };
    }

    public ActionBase Action { get; }

    public AccessMode Kind { get; }

    public TweakItemViewModel Item { get; }
}

/// <summary>
/// The tweaks the program offers, in the order gaming mode applies them. Each item takes its key,
/// title, description and category from the action's own getters.
/// </summary>
public static class TweakCatalog
{
    public static List<TweakEntry> Create() => new List<TweakEntry>
    {
        Entry(new ProcessCloseAction("OneDrive", "OneDrive", "Closes cloud sync while you play.")),
        Entry(new ProcessCloseAction("ms-teams", "Microsoft Teams", "Closes Teams while you play.")),
        Entry(new ProcessActivator("SysMain", "SysMain", "Pauses memory prefetching.")),
        Entry(new ProcessActivator("WSearch", "Windows Search", "Pauses search indexing.")),
        Entry(new RegistryActivator("game_dvr_off", "Game DVR off", "Stops background game recording.", false, @"System\GameConfigStore", "GameDVR_Enabled", 0)),
        Entry(new RegistryActivator("game_mode_on", "Windows Game Mode on", "Lets Windows favour the game.", false, @"Software\Microsoft\GameBar", "AutoGameModeEnabled", 1)),
        Entry(new ConnectivityChecker()),
        Entry(new Connectivity.ProcessProbe()),
        Entry(new WirelessProbe())
    };

    public static TweakEntry Entry(ProcessCloseAction action) =>
        new TweakEntry(action, action.GetKind(), action.GetActionId(), action.GetDisplayName(), action.GetSummary(), action.GetCategory());

    public static TweakEntry Entry(ProcessActivator action) =>
        new TweakEntry(action, action.Kind, action.Key, action.Label, action.Description, action.Category);

    public static TweakEntry Entry(RegistryActivator action) =>
        new TweakEntry(action, action.Kind, action.Id, action.Label, action.Description, action.Category);

    public static TweakEntry Entry(ConnectivityChecker action) =>
        new TweakEntry(action, action.GetKind(), action.GetAgentName(), action.GetAgentName(), action.GetTargetHost(), action.GetCategory());

    public static TweakEntry Entry(Connectivity.ProcessProbe action) =>
        new TweakEntry(action, action.GetMode(), action.GetDisplayName(), action.GetDisplayName(), action.GetDescription(), action.GetLevel());

    public static TweakEntry Entry(WirelessProbe action) =>
        new TweakEntry(action, action.GetMode(), action.GetDisplayName(), action.GetDisplayName(), action.GetDescription(), action.GetLevel());
}
