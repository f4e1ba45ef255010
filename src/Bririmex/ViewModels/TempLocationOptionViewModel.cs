/*
 * Holds one selectable location entry and turns its status text into a full or faint brush.
 * Selection is the only value that raises change notification, and each real change of it is
 * passed, with the location name, to the callback given to the constructor.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Xaml.Media;
using Color = Windows.UI.Color;

namespace Bririmex.ViewModels;

public class TempLocationOptionViewModel : ObservableObject
{
    private readonly Action<string, bool> _onSelectionChanged;
    private bool _isSelected;

    /// <summary>
    /// The random GUID defaults here and below are overwritten by the constructor's arguments
    /// before any caller can read them.
    /// </summary>
    private string _locationName = Guid.NewGuid().ToString();

    private string _locationPath = Guid.NewGuid().ToString();

    private string _locationDescription = Guid.NewGuid().ToString();

    private string? _locationStatus = "LOW";

    public string GetLocationName() => _locationName;

    /// <summary>
    /// These setters assign the field directly and raise no PropertyChanged, so a bound view will
    /// not refresh after them.
    /// </summary>
    public void SetLocationName(string value) => _locationName = value;

    public string GetLocationPath() => _locationPath;

    public void SetLocationPath(string value) => _locationPath = value;

    public string GetLocationDescription() => _locationDescription;

    public void SetLocationDescription(string value) => _locationDescription = value;

    public string? GetLocationStatus() => _locationStatus;

    public void SetLocationStatus(string? value) => _locationStatus = value;

    public string? GetStatusValue() => GetLocationStatus();

    /// <summary>
    /// The match is case-sensitive, so "low", null or any other text falls to the default branch,
    /// which returns the same colour as "LOW".
    /// </summary>
    public SolidColorBrush GetSoftStatusBrush()
    {
        switch (GetLocationStatus())
        {
            case "LOW":
                // Alpha 34 of 255 gives a faint fill with the same RGB values that GetStatusBrush
                // uses at full opacity.
                return new SolidColorBrush(Color.FromArgb(34, 16, 185, 129));
            case "HIGH":
                return new SolidColorBrush(Color.FromArgb(34, 245, 158, 11));
            case "CRITICAL":
                return new SolidColorBrush(Color.FromArgb(34, 239, 68, 68));
            default:
                return new SolidColorBrush(Color.FromArgb(34, 16, 185, 129));
        }
    }

    public SolidColorBrush GetStatusBrush()
    {
        switch (GetLocationStatus())
        {
            case "LOW":
                return new SolidColorBrush(Color.FromArgb(255, 16, 185, 129));
            case "HIGH":
                return new SolidColorBrush(Color.FromArgb(255, 245, 158, 11));
            case "CRITICAL":
                return new SolidColorBrush(Color.FromArgb(255, 239, 68, 68));
            default:
                return new SolidColorBrush(Color.FromArgb(255, 16, 185, 129));
        }
    }

    public bool GetIsSelected() => _isSelected;

    public void SetIsSelected(bool value)
    {
        // SetProperty returns false when the value is unchanged, so setting true twice invokes the
        // callback only once.
        if (SetProperty(ref _isSelected, value, "IsSelected"))
        {
            _onSelectionChanged(GetLocationName(), value);
        }
    }

    public TempLocationOptionViewModel(
        string locationName,
        string locationPath,
        string locationDescription,
        string? locationStatus,
        bool isSelected,
        Action<string, bool> onSelectionChanged)
    {
        SetLocationName(locationName);
        SetLocationPath(locationPath);
        SetLocationDescription(locationDescription);
        SetLocationStatus(locationStatus);
        // Assigned to the field rather than through SetIsSelected, so the initial state never
        // triggers the callback.
        _isSelected = isSelected;
        _onSelectionChanged = onSelectionChanged;
    }
}
