using Bririmex.ViewModels;
using Microsoft.UI.Xaml.Controls;

namespace Bririmex.Views;

public sealed partial class SettingsPage : Page
{
    public SettingsViewModel ViewModel { get; }

    public SettingsPage()
    {
        ViewModel = new SettingsViewModel(App.GetAccountService(), App.GetLocalization(), DispatcherQueue);
        InitializeComponent();
    }
}
