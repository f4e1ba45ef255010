using Bririmex.ViewModels;
using Microsoft.UI.Xaml.Controls;

namespace Bririmex.Views;

public sealed partial class GamingModePage : Page
{
    public GamingModeViewModel ViewModel { get; } = App.GetGamingModeViewModel();

    public GamingModePage()
    {
        InitializeComponent();
    }
}
