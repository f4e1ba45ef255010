using System.Collections.ObjectModel;
using App.ObservableModels;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Bririmex.ViewModels;

/// <summary>
/// The Other page: temporary-file locations with their measured size and status, and a Clean
/// command for the selected ones.
/// </summary>
public partial class OtherViewModel : ObservableObject
{
    private readonly IReadOnlyList<(string Name, string Path)> locations;
    private readonly HashSet<string> selected = new HashSet<string>();
    private readonly Dictionary<string, long> sizes = new Dictionary<string, long>();

    public ObservableCollection<TempLocationOptionViewModel> Options { get; } = new ObservableCollection<TempLocationOptionViewModel>();

    [ObservableProperty]
    public partial string FreedText { get; set; } = string.Empty;

    public OtherViewModel(IReadOnlyList<(string Name, string Path)> locations)
    {
        this.locations = locations;
    }

    /// <summary>
    /// The user's temp folder and Windows' Temp and Prefetch folders.
    /// </summary>
    public static List<(string Name, string Path)> DefaultLocations()
    {
        var windows = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
        return new List<(string Name, string Path)>
        {
            ("User temp", Path.GetTempPath()),
            ("Windows temp", Path.Combine(windows, "Temp")),
            ("Prefetch", Path.Combine(windows, "Prefetch"))
        };
    }

    /// <summary>
    /// Measures every location on the thread pool, then shows one option per location.
    /// </summary>
    [RelayCommand]
    private async Task Refresh()
    {
        var measured = await Task.Run(() => locations.Select(location => (location.Name, location.Path, Size: TempCleaner.Measure(location.Path))).ToList());
        Options.Clear();
        foreach (var (name, path, size) in measured)
        {
            sizes[name] = size;
            Options.Add(new TempLocationOptionViewModel(name, path, TempCleaner.FormatSize(size), TempCleaner.StatusFor(size), selected.Contains(name), OnSelectionChanged));
        }
    }

    [RelayCommand]
    private async Task Clean()
    {
        var chosen = locations.Where(location => selected.Contains(location.Name)).ToList();
        var before = chosen.Sum(location => sizes.GetValueOrDefault(location.Name));
        await Task.Run(() => chosen.ForEach(location => TempCleaner.Clean(location.Path)));
        await Refresh();
        var after = chosen.Sum(location => sizes[location.Name]);
        FreedText = TempCleaner.FormatSize(Math.Max(0, before - after)) + " freed";
    }

    private void OnSelectionChanged(string name, bool isSelected)
    {
        if (isSelected)
        {
            selected.Add(name);
        }
        else
        {
            selected.Remove(name);
        }
    }
}
