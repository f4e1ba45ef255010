/*
 * Describes one sub-group of tweak items: its titles, three strengths of one accent colour, an
 * info bar's severity, description and hint, an optional tamper guide, expand state and two
 * optional commands. Plain get/set pairs raise no notification, while the generated observable
 * properties do, and two of them also notify a Visibility derived from them.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.UI;

namespace Bririmex.ViewModels;

public partial class TweakSubGroupViewModel : ObservableObject
{
    private string _subGroupTitle = Guid.NewGuid().ToString();

    private string _subGroupSubtitle = Guid.NewGuid().ToString();

    private Color _accentColor = Color.FromArgb(255, 79, 195, 247);

    /// <summary>
    /// Same RGB as _accentColor at alpha 12 of 255; the muted variant below uses alpha 40.
    /// </summary>
    private Color _accentSoftColor = Color.FromArgb(12, 79, 195, 247);

    private Color _accentMutedColor = Color.FromArgb(40, 79, 195, 247);

    private readonly ObservableCollection<TweakItemViewModel> _items = new();

    public string GetSubGroupTitle() => _subGroupTitle;

    public void SetSubGroupTitle(string value) => _subGroupTitle = value;

    public string GetSubGroupSubtitle() => _subGroupSubtitle;

    public void SetSubGroupSubtitle(string value) => _subGroupSubtitle = value;

    public Color GetAccentColor() => _accentColor;

    public void SetAccentColor(Color value) => _accentColor = value;

    public Color GetAccentSoftColor() => _accentSoftColor;

    public void SetAccentSoftColor(Color value) => _accentSoftColor = value;

    public Color GetAccentMutedColor() => _accentMutedColor;

    public void SetAccentMutedColor(Color value) => _accentMutedColor = value;

    /// <summary>
    /// Starts false, so TamperGuideVisibility starts Collapsed; each change also notifies it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(TamperGuideVisibility))]
    public partial bool IsTamperGuideVisible { get; set; }

    public Visibility TamperGuideVisibility => GetTamperGuideVisibility();

    public Visibility GetTamperGuideVisibility() =>
        IsTamperGuideVisible ? Visibility.Visible : Visibility.Collapsed;

    [ObservableProperty]
    public partial bool IsTamperGuideOn { get; set; }

    [ObservableProperty]
    public partial InfoBarSeverity InfoSeverity { get; set; } = InfoBarSeverity.Warning;

    [ObservableProperty]
    public partial string Description { get; set; } = Guid.NewGuid().ToString();

    [ObservableProperty]
    public partial string Hint { get; set; } = Guid.NewGuid().ToString();

    /// <summary>
    /// Starts true, so SubGroupVisibility starts Visible; each change also notifies it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SubGroupVisibility))]
    public partial bool IsSubGroupExpanded { get; set; } = true;

    public Visibility SubGroupVisibility => GetSubGroupVisibility();

    public Visibility GetSubGroupVisibility() =>
        IsSubGroupExpanded ? Visibility.Visible : Visibility.Collapsed;


    /// <summary>
    /// Plain auto-properties, so assigning a command after a view has bound raises no
    /// PropertyChanged.
    /// </summary>
    public ICommand? PrimaryCommand { get; set; }

    public ICommand? SecondaryCommand { get; set; }


    /// <summary>
    /// The collection reference never changes; adding or removing items raises CollectionChanged
    /// through ObservableCollection.
    /// </summary>
    public ObservableCollection<TweakItemViewModel> GetItems() => _items;
}
