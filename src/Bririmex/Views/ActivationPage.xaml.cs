using Bririmex.ViewModels;
using Microsoft.UI.Xaml.Controls;

namespace Bririmex.Views;

public sealed partial class ActivationPage : Page
{
    public ActivationViewModel ViewModel { get; }

    public ActivationPage()
    {
        ViewModel = new ActivationViewModel(App.GetAccountService(), DispatcherQueue);
        InitializeComponent();
    }
}
