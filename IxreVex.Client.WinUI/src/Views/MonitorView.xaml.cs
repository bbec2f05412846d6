/*
 * Code-behind for a page that gets its view model from the default service container, links the
 * two both ways, and switches the view model's active flag on as the page loads and off as it
 * unloads.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using IxreVex.Client.WinUI.CustomElements;
using IxreVex.Client.WinUI.ViewModels;
using IxreVex.Client.WinUI.Views.LeftOrientedElements;

namespace IxreVex.Client.WinUI.Views;

public sealed partial class MonitorView
{
   public MonitorView()
   {
      InitializeComponent();
      // GetService returns null when no MonitorViewModel is registered; the null-forgiving
      // operator only hides the warning, so the next line would throw.
      ViewModel = Ioc.Default.GetService<MonitorViewModel>()!;
      ViewModel.Page = this;
      DataContext = ViewModel;
   }

   public MonitorViewModel ViewModel { get; }

   private void Page_Loaded(object sender, RoutedEventArgs e)
   {
      ViewModel.IsActive = true;
      ViewModel.OnPageLoaded();
   }

   private void Page_Unloaded(object sender, RoutedEventArgs e)
   {
      ViewModel.IsActive = false;
   }
}
