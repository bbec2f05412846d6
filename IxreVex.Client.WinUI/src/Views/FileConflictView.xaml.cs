/*
 * Shows a fixed-size 850 by 350 window, centered on its display's work area, for a conflict view
 * model taken from the default service container, and hands the window back to that model. The
 * window cannot be resized, minimized or maximized, and it stays above other windows.
 */
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using IxreVex.Client.WinUI.Converters;
using IxreVex.Client.WinUI.ViewModels;
using Windows.Graphics;
using WinRT;

namespace IxreVex.Client.WinUI.Views;

public sealed partial class FileConflictView : Window
{
    public FileConflictViewModel ViewModel { get; private set; }
    private readonly KeyToLocalizationConverter _localizationConverter = new();

    public FileConflictView()
    {
        InitializeComponent();

        // The null-forgiving operator assumes the view model is registered; if it is not, the next
        // line throws.
        ViewModel = CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.GetService<FileConflictViewModel>()!;
        ViewModel.FileConflictWindow = this;

        Content.DataContext = ViewModel;

        var windowHandler = WinRT.Interop.WindowNative.GetWindowHandle(this);
        var windowId = Win32Interop.GetWindowIdFromWindow(windowHandler);
        var appWindow = AppWindow.GetFromWindowId(windowId);

        appWindow.Resize(new global::Windows.Graphics.SizeInt32 { Width = 850, Height = 350 });

        var displayArea = DisplayArea.GetFromWindowId(appWindow.Id, DisplayAreaFallback.Primary);
        // On a 1920 by 1040 work area, this places the window at (535, 345).
        appWindow.Move(new PointInt32((displayArea.WorkArea.Width - 850) / 2, (displayArea.WorkArea.Height - 350) / 2));
        
        var presenter = appWindow.Presenter.As<OverlappedPresenter>();
        
        presenter.IsResizable = false;
        presenter.IsMinimizable = false;
        presenter.IsMaximizable = false;
        presenter.IsAlwaysOnTop = true;
        
        appWindow.TitleBar.ExtendsContentIntoTitleBar = true;
        
        appWindow.Closing += (sender, args) =>
        {
            // Every close request raised through this event is cancelled, so the window stays
            // open.
            args.Cancel = true;
        };
    }
}
