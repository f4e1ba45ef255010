/*
 * Holds the display state of one tweak entry. Three observable flags trigger change notifications
 * for the derived ItemVisibility and IsUnlocked properties.
 */
using Windows.Storage.Streams;
using Microsoft.UI;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media.Imaging;
using App.Accounts;

namespace Bririmex.ViewModels
{
    public partial class TweakItemViewModel : ObservableObject
    {
        [ObservableProperty]
        private bool _isEnabled = true;

        /// <summary>
        /// New items start hidden, so ItemVisibility is Collapsed until IsHidden becomes false.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ItemVisibility))]
        private bool _isHidden = true;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsUnlocked))]
        private bool _isLocked;

        /// <summary>
        /// Title and the other text properties are plain auto-properties, so bindings do not see
        /// changes made after they first read them.
        /// </summary>
        public string Title { get; set; } = Defaults.Strings.Bq();
        public string Description { get; set; } = Defaults.Strings.Bq();
        public string Key { get; set; } = Defaults.Strings.Bq();
        public string Tooltip { get; set; } = Defaults.Strings.Bq();
        public TweakCategory Category { get; set; }
        public string Subtitle { get; set; } = Defaults.Strings.Bq();
        public bool HasSubtitle => !string.IsNullOrEmpty(this.Subtitle);
        /// <summary>
        /// IsUnlocked and ItemVisibility are recomputed on every read.
        /// </summary>
        public bool IsUnlocked => !this.IsLocked;
        public Visibility ItemVisibility => this.IsHidden ? Visibility.Collapsed : Visibility.Visible;
    }
}
