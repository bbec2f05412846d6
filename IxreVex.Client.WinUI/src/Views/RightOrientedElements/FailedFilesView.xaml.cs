/*
 * Page code-behind that takes its view model from the toolkit's default service provider and
 * forwards load, unload and button clicks to it.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using IxreVex.Client.WinUI.CustomElements;
using IxreVex.Client.WinUI.ViewModels.RightOrientedElements;
using IxreVex.Client.Common.Models.DTOs;
namespace IxreVex.Client.WinUI.Views.RightOrientedElements;
public sealed partial class FailedFilesView : Page
{
    public FailedFilesViewModel ViewModel { get; private set; }

    public FailedFilesView()
    {
        this.InitializeComponent();
        ViewModel = CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.GetService<FailedFilesViewModel>();
        // Gives the view model a back-reference to this page.
        ViewModel.Page = this;
    }

    private void Page_Loaded(object sender, RoutedEventArgs e)
    {
        // IsActive is set before OnPageLoaded, so the view model is already active when its load
        // logic runs; Page_Unloaded clears it again.
        ViewModel.IsActive = true;
        ViewModel.OnPageLoaded();
    }

    private void Page_Unloaded(object sender, RoutedEventArgs e)
    {
        ViewModel.IsActive = false;
    }

    private void ButtonWithPointer_Click(object sender, RoutedEventArgs e)
    {
        // Each row button's DataContext is its bound SessionEventDto; a click whose DataContext is
        // anything else is ignored.
        var selectedSession = (sender as ButtonWithPointer)?.DataContext as SessionEventDto;
        if (selectedSession is not null)
        {
            ViewModel.OnOpenSelectedFolder(selectedSession);
        }
    }

    private void RecoverAllButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.RecoverAllFailedFiles();
    }
}
