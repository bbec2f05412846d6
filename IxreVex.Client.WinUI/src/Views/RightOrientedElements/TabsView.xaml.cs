using System;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using IxreVex.Client.WinUI.ViewModels.RightOrientedElements;


namespace IxreVex.Client.WinUI.Views.RightOrientedElements; 

public sealed partial class TabsView : Page {
    public TabsView() {
        this.InitializeComponent();
        ViewModel = Ioc.Default.GetService<TabsViewModel>()!;
        DataContext = ViewModel;

        ViewModel.Page = this;
    }

    public TabsViewModel ViewModel { get; private set; }

    /// <summary>
    /// The page must be marked active before a default tab is chosen, because the view model is
    /// only active while the page is loaded.
    /// </summary>
    private void Page_Loaded(object sender, RoutedEventArgs e) {
        ViewModel.IsActive = true;
        ViewModel.SetDefaultActiveTab();
    }

    private void Page_Unloaded(object sender, RoutedEventArgs e) {
        ViewModel.IsActive = false;
    }

    private void TabsItems_SizeChanged(object sender, SizeChangedEventArgs e) {
        // Calculate max tab width based on available space and number of tabs
        if (ViewModel?.Tabs == null || ViewModel.Tabs.Count == 0) return;

        // 40 pixels are held back from the measured width before sharing it between the tabs.
        var availableWidth = e.NewSize.Width - 40;
        var tabCount = ViewModel.Tabs.Count;

        // Use a reasonable max width that allows tabs to grow but prevents one tab from dominating
        var maxWidth = availableWidth / tabCount;

        // Clamp between reasonable values
        maxWidth = Math.Clamp(maxWidth, 80, 220);

        // The clamped width goes into Tag rather than a property, so the XAML must read
        // TabsItems.Tag to apply it. For example, 600 wide with 4 tabs gives (600-40)/4 = 140.
        TabsItems.Tag = maxWidth;
    }
}
