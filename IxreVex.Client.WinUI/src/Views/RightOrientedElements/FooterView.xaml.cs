/*
 * Resolves the footer page's view model from the default service container, gives it the page, and
 * ties its IsActive flag to the page being loaded.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using IxreVex.Client.WinUI.ViewModels.RightOrientedElements;

namespace IxreVex.Client.WinUI.Views.RightOrientedElements;

public sealed partial class FooterView : Page
{
    public FooterView()
    {
        this.InitializeComponent();
        // FooterViewModel must be registered in Ioc.Default, because GetService returns null
        // otherwise and the next line throws.
        this.ViewModel = Ioc.Default.GetService<FooterViewModel>();
        this.ViewModel.Page = this;
    }

    public FooterViewModel ViewModel { get; private set; }
    private void Page_Loaded(object sender, RoutedEventArgs e)
    {
        this.ViewModel.IsActive = true;
    }

    private void Page_Unloaded(object sender, RoutedEventArgs e)
    {
        this.ViewModel.IsActive = false;
    }
}
