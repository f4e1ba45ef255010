using Bririmex.ViewModels;
using Microsoft.UI.Xaml.Controls;

namespace Bririmex.Views;

public sealed partial class TweaksPage : Page
{
    public TweaksViewModel ViewModel { get; } = new TweaksViewModel(App.GetGamingMode().Catalog);

    public TweaksPage()
    {
        InitializeComponent();
    }
}
