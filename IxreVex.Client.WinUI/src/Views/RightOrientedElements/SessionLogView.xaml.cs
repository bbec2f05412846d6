/*
 * Hosts a session log page whose view model is resolved from the toolkit's default service
 * container, linked back to the page and used as its binding source, then switched active and
 * inactive as the page loads and unloads.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.ApplicationModel.DataTransfer;
using IxreVex.Client.WinUI.ViewModels.RightOrientedElements;
using System.Diagnostics.CodeAnalysis;
using Microsoft.UI.Xaml.Navigation;
using CommunityToolkit.Mvvm.DependencyInjection;
namespace IxreVex.Client.WinUI.Views.RightOrientedElements;

[SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1401:Fields should be private", Justification = "By Design")]
[SuppressMessage("StyleCop.CSharp.SpacingRules", "SA1010:Opening square brackets should be spaced correctly", Justification = "By Design")]
[SuppressMessage("StyleCop.CSharp.SpacingRules", "SA1027:Use tabs correctly", Justification = "By Design")]
[SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1204:Static elements should appear before instance elements", Justification = "By Design")]
[SuppressMessage("StyleCop.CSharp.CodeGenerationRules", "SA1201:Elements should appear in the correct order", Justification = "By Design")]
[SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1405:Debug.Assert should provide message text", Justification = "By Design")]
public sealed partial class SessionLogView : Page
{
    public SessionLogViewModel ViewModel { get; private set; }

    public SessionLogView()
    {
        this.InitializeComponent();
        ViewModel = Ioc.Default.GetService<SessionLogViewModel>();
        // The back-reference is assigned before DataContext, so the view model already holds its
        // page when bindings first read it.
        ViewModel.Page = this;
        DataContext = ViewModel;
    }

    private void Page_Loaded(object sender, RoutedEventArgs e)
    {
        // Marked active first, so the load work in OnPageLoaded runs with the view model already
        // active.
        ViewModel.IsActive = true;
        ViewModel.OnPageLoaded();
    }

    private void Page_Unloaded(object sender, RoutedEventArgs e)
    {
        // Only the flag is cleared here; a later Loaded event reactivates the same view model and
        // runs OnPageLoaded again.
        ViewModel.IsActive = false;
    }
}
