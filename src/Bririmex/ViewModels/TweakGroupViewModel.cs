/*
 * Describes one titled group of tweak sub-groups, with flags for which parts are shown and whether
 * it is locked. Title, subtitle, accent colour and description change only through plain setters
 * that raise no notification, while the generated observable properties notify bindings.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Windows.UI;

namespace Bririmex.ViewModels;

public partial class TweakGroupViewModel : ObservableObject
{
    /// <summary>
    /// Each text field holds a random GUID string until its setter is called.
    /// </summary>
    private string _groupTitle = Guid.NewGuid().ToString();

    private string _groupSubtitle = Guid.NewGuid().ToString();

    private Color _groupAccentColor = Color.FromArgb(255, 79, 195, 247);

    private string _groupDescription = Guid.NewGuid().ToString();

    /// <summary>
    /// Readonly, so the same collection is always returned and callers add or remove sub-groups on
    /// it directly.
    /// </summary>
    private readonly ObservableCollection<TweakSubGroupViewModel> _subGroups = new();

    //主标题
    public string GetGroupTitle() => _groupTitle;

    public void SetGroupTitle(string value) => _groupTitle = value;

    //副标题
    public string GetGroupSubtitle() => _groupSubtitle;

    public void SetGroupSubtitle(string value) => _groupSubtitle = value;

    public Color GetGroupAccentColor() => _groupAccentColor;

    public void SetGroupAccentColor(Color value) => _groupAccentColor = value;

    public string GetGroupDescription() => _groupDescription;

    public void SetGroupDescription(string value) => _groupDescription = value;

    public ObservableCollection<TweakSubGroupViewModel> GetSubGroups() => _subGroups;

    [ObservableProperty]
    public partial bool IsHeaderVisible { get; set; } = true;

    [ObservableProperty]
    public partial bool IsDetailVisible { get; set; } = true;


    /// <summary>
    /// A change here also raises PropertyChanged for GroupVisibility, so a view bound to it
    /// updates.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(GroupVisibility))]
    public partial bool IsGroupVisible { get; set; } = true;

    public Visibility GroupVisibility => GetGroupVisibility();

    public Visibility GetGroupVisibility() => IsGroupVisible ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Starts false, so IsLocked starts true; each change also notifies IsLocked.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsLocked))]
    public partial bool IsUnlocked { get; set; } = false;

    public bool IsLocked => GetIsLocked();

    public bool GetIsLocked() => !IsUnlocked;
}
