using Bririmex.ViewModels;
using Microsoft.UI.Xaml.Controls;

namespace Bririmex.Views;

public sealed partial class OtherPage : Page
{
    public OtherViewModel ViewModel { get; } = new OtherViewModel(OtherViewModel.DefaultLocations());

    public OtherPage()
    {
        InitializeComponent();
        ViewModel.RefreshCommand.Execute(null);
    }
}
