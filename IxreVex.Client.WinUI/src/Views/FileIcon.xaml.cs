/*
 * Shows either a default Icon element or a FileSymbol glyph, depending on three boolean dependency
 * properties that describe a file's state. A change to any of them fires the shared OnStateChanged
 * callback. That callback calls ToggleSymbol, which sets both elements' visibility and the glyph
 * from all three current values together.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace IxreVex.Client.WinUI.Views;



public sealed partial class FileIcon : UserControl
{
    /// <summary>
    /// Each constant is written into FileSymbol.Text as a single glyph character. ToggleSymbol's
    /// state checks decide which one is shown.
    /// </summary>
    private const string DocumentSymbolCode = "\uE8A5";
    private const string LockedSymbolCode = "\uE72E";
    private const string EditableSymbolCode = "\uE70F";

    public static readonly DependencyProperty IsLockedProperty = DependencyProperty.Register(
        nameof(IsLocked), typeof(bool), typeof(FileIcon), new PropertyMetadata(false, OnStateChanged));

    public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register(
        nameof(IsEditable), typeof(bool), typeof(FileIcon), new PropertyMetadata(false, OnStateChanged));

    /// <summary>
    /// This defaults to true, while the other two default to false. So a control with neither the
    /// lock nor the edit flag set falls to the read-only glyph once a refresh runs.
    /// </summary>
    public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(
        nameof(IsReadOnly), typeof(bool), typeof(FileIcon), new PropertyMetadata(true, OnStateChanged));

    public FileIcon()
    {
        InitializeComponent();
    }

    public bool IsLocked
    {
        get => (bool)GetValue(IsLockedProperty);
        set => SetValue(IsLockedProperty, value);
    }

    public bool IsEditable
    {
        get => (bool)GetValue(IsEditableProperty);
        set => SetValue(IsEditableProperty, value);
    }

    public bool IsReadOnly
    {
        get => (bool)GetValue(IsReadOnlyProperty);
        set => SetValue(IsReadOnlyProperty, value);
    }

    /// <summary>
    /// All three properties share this callback, and WinUI calls it only when a value actually
    /// changes. It ignores e and redraws from the full current state.
    /// </summary>
    private static void OnStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var appControl = (FileIcon)d;
        appControl.ToggleSymbol();
    }

    /// <summary>
    /// Flags are checked in a fixed priority: Locked, then Editable, then ReadOnly. For example,
    /// IsLocked=true with IsEditable=true shows the locked glyph. Only when all three are false
    /// does Icon show and FileSymbol collapse.
    /// </summary>
    private void ToggleSymbol()
    {
        if (IsLocked)
        {
            Icon.Visibility = Visibility.Collapsed;
            FileSymbol.Visibility = Visibility.Visible;
            FileSymbol.Text = LockedSymbolCode;
        }
        else if (IsEditable)
        {
            Icon.Visibility = Visibility.Collapsed;
            FileSymbol.Visibility = Visibility.Visible;
            FileSymbol.Text = EditableSymbolCode;
        }
        else if (IsReadOnly)
        {
            Icon.Visibility = Visibility.Collapsed;
            FileSymbol.Visibility = Visibility.Visible;
            FileSymbol.Text = DocumentSymbolCode;
        }
        else
        {
            Icon.Visibility = Visibility.Visible;
            FileSymbol.Visibility = Visibility.Collapsed;
        }
    }
}
