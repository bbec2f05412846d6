/*
 * Code-behind for a page that resolves its StorageViewModel from the default IoC container, marks
 * it active and calls OnLoad when the page loads, then marks it inactive when the page unloads.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using IxreVex.Client.WinUI.Controls;
using IxreVex.Client.WinUI.ViewModels.LeftOrientedElements;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using CommunityToolkit.Mvvm.DependencyInjection;

namespace IxreVex.Client.WinUI.Views.LeftOrientedElements
{
    /// <summary>
    /// Instance of storage view.
    /// </summary>
    public sealed partial class StorageView : Page
    {
        public StorageViewModel ViewModel
        {
            get;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StorageView"/> class.
        /// </summary>
        public StorageView()
        {
            // Assigned before InitializeComponent so the view model exists before the XAML markup
            // is built; GetService yields null if the type is unregistered.
            ViewModel = Ioc.Default.GetService<StorageViewModel>();
            this.InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Activated before OnLoad so loading runs on an already active view model.
            ViewModel.IsActive = true;
            ViewModel.OnLoad();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            ViewModel.IsActive = false;
        }
    }
}
