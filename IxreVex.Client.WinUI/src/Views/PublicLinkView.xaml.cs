/*
 * Shows a public-link window bound to a view model from the service container. The constructor
 * fits the window to the display's work area, centers it, and makes it fixed-size and always on
 * top. The first activation loads the view model and applies its date bounds to the expiration
 * picker, and closing resets the shared open flag in PublicLinksHelper.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using IxreVex.Client.Common.Helpers;
using IxreVex.Client.WinUI.ViewModels;
using WinRT;
using WinRT.Interop;

namespace IxreVex.Client.WinUI.Views;

public sealed partial class PublicLinkView : Window
{
    public PublicLinkViewModel ViewModel { get; private set; }

    public PublicLinkView()
    {
        InitializeComponent();

        ViewModel = Ioc.Default.GetService<PublicLinkViewModel>();
        // The view model holds a reference to this window, and bindings in the content resolve
        // against it.
        ViewModel.PublicLinkWindow = this;
        Content.DataContext = ViewModel;

        var hWnd = WindowNative.GetWindowHandle(this);
        var windowId = Microsoft.UI.Win32Interop.GetWindowIdFromWindow(hWnd);
        var appWindow = AppWindow.GetFromWindowId(windowId);

        // === پیدا کردن اندازهٔ واقعی مانیتور (کل صفحه) ===
        var display = DisplayArea.GetFromWindowId(appWindow.Id, DisplayAreaFallback.Primary);
        var area = display.WorkArea;

        // ارتفاع و عرض جدید (با حاشیهٔ 20 پیکسل از هر طرف)
        int maxWidth = Math.Max(320, area.Width - 40);
        // For example, a 1366x728 work area gives limits of 1326x688, so the window becomes
        // 620x688. The 320 floor stops small areas from giving tiny or negative sizes.
        int maxHeight = Math.Max(320, area.Height - 40);

        // مقدار پیش‌فرض و حد مجاز برای ارتفاع ~ 800
        int desiredWidth = Math.Min(620, maxWidth);
        int desiredHeight = Math.Min(815, maxHeight);

        // اعمال ابعاد جدید
        appWindow.Resize(new global::Windows.Graphics.SizeInt32(desiredWidth, desiredHeight));

        // === مرکز دقیق وسط صفحه ===
        int posX = area.X + (area.Width - desiredWidth) / 2;
        // Offsets start at the work area's origin, so in that example posX is area.X plus 373.
        int posY = area.Y + (area.Height - desiredHeight) / 2;
        appWindow.Move(new global::Windows.Graphics.PointInt32(posX, posY));

        // The overlapped presenter must be set before the cast below, which relies on it.
        appWindow.SetPresenter(AppWindowPresenterKind.Overlapped);
        appWindow.TitleBar.ExtendsContentIntoTitleBar = true;

        // خاصیت بالای همه بودن
        var presenter = appWindow.Presenter.As<OverlappedPresenter>();
        presenter.IsAlwaysOnTop = true;
        presenter.IsResizable = false;

        this.Activated += PublicLinkView_Activated;
        this.Closed += PublicLinkView_Closed;
    }

    private void PublicLinkView_Activated(object sender, WindowActivatedEventArgs e)
    {        
        //when activated to run once
        this.Activated -= PublicLinkView_Activated;

        //active
        ViewModel.IsActive = true;
        ViewModel.OnLoad();

        // Bounds are read after OnLoad, and a null bound leaves the picker's limit as it was.
        if (ExpirationDatePicker != null)
        {
            if (ViewModel.DisplayDateStart != null)
            {
                ExpirationDatePicker.MinDate = ViewModel.DisplayDateStart.Value;
            }
            if (ViewModel.DisplayDateEnd != null)
            {
                ExpirationDatePicker.MaxDate = ViewModel.DisplayDateEnd.Value;
            }
        }
    }
    private void PublicLinkView_Closed(object sender, WindowEventArgs args)
    {
        PublicLinksHelper.IsOpenPublicLinkViewPage = false;
    }
    private void Email_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        // Key presses in the email field go straight to the view model.
        ViewModel.Input(e);
    }

}
