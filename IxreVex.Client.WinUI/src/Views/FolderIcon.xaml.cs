/*
 * Shows a folder's default Icon or, while something is in progress, an Image glyph for editing,
 * syncing or transfers. Five dependency properties share one change callback, and pointer enter
 * and exit handlers maintain a private hover flag. Both routes end in ToggleSymbol, which
 * recomputes visibility and glyph from all flags together. The hover flag makes the edit glyph
 * appear on mouse-over unless HideEditing is set. While IsEditing is true, property changes do not
 * trigger a refresh.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;

namespace IxreVex.Client.WinUI.Views;

public sealed partial class FolderIcon : UserControl
{
    /// <summary>
    /// These glyph characters are assigned to Image.Text. EditSymbolCode is used both for real
    /// editing and for hover.
    /// </summary>
    private const string EditSymbolCode = "\uE70F";
    private const string DownloadSymbolCode = "\uE896";
    private const string UploadSymbolCode = "\uE898";
    private const string UpDownSymbolCode = "\uE8CB";
    private const string SyncSymbolCode = "\uE895";

    public static readonly DependencyProperty IsDownloadingProperty = DependencyProperty.Register(
        nameof(IsDownloading), typeof(bool), typeof(FolderIcon), new PropertyMetadata(false, OnStateChanged));

    public static readonly DependencyProperty IsUploadingProperty = DependencyProperty.Register(
        nameof(IsUploading), typeof(bool), typeof(FolderIcon), new PropertyMetadata(false, OnStateChanged));

    public static readonly DependencyProperty IsEditingProperty = DependencyProperty.Register(
        nameof(IsEditing), typeof(bool), typeof(FolderIcon), new PropertyMetadata(false, OnStateChanged));

    public static readonly DependencyProperty IsSyncingProperty = DependencyProperty.Register(
        nameof(IsSyncing), typeof(bool), typeof(FolderIcon), new PropertyMetadata(false, OnStateChanged));

    /// <summary>
    /// When this is true, the pointer handlers return early, so hovering leaves IsEditingHover as
    /// it was.
    /// </summary>
    public static readonly DependencyProperty HideEditingProperty = DependencyProperty.Register(
        nameof(HideEditing), typeof(bool), typeof(FolderIcon), new PropertyMetadata(false, OnStateChanged));

    /// <summary>
    /// The pointer handlers set this plain field, which is not a dependency property. Changing it
    /// does not run OnStateChanged, so the handlers call ToggleSymbol themselves.
    /// </summary>
    private bool IsEditingHover = false;

    public FolderIcon()
    {
        InitializeComponent();
    }

    public bool IsDownloading
    {
        get => (bool)GetValue(IsDownloadingProperty);
        set => SetValue(IsDownloadingProperty, value);
    }

    public bool IsUploading
    {
        get => (bool)GetValue(IsUploadingProperty);
        set => SetValue(IsUploadingProperty, value);
    }

    public bool IsEditing
    {
        get => (bool)GetValue(IsEditingProperty);
        set => SetValue(IsEditingProperty, value);
    }

    public bool IsSyncing
    {
        get => (bool)GetValue(IsSyncingProperty);
        set => SetValue(IsSyncingProperty, value);
    }

    public bool HideEditing
    {
        get => (bool)GetValue(HideEditingProperty);
        set => SetValue(HideEditingProperty, value);
    }

    /// <summary>
    /// The refresh is skipped whenever IsEditing reads true after the change. The glyph then stays
    /// as last drawn until a change leaves IsEditing false or a pointer event redraws it.
    /// </summary>
    private static void OnStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var folderIcon = (FolderIcon)d;
        if (folderIcon.IsEditing == false)
        {
            folderIcon.ToggleSymbol();
        }
    }

    /// <summary>
    /// The enter and exit handlers flip the hover flag and redraw directly, bypassing the IsEditing
    /// check in OnStateChanged.
    /// </summary>
    private void UIElement_OnPointerEntered(object sender, PointerRoutedEventArgs e)
    {
        if (HideEditing)
        {
            return;
        }

        IsEditingHover = true;
        ToggleSymbol();
    }

    private void UIElement_OnPointerExited(object sender, PointerRoutedEventArgs e)
    {
        if (HideEditing)
        {
            return;
        }

        IsEditingHover = false;
        ToggleSymbol();
    }

    /// <summary>
    /// Any active flag swaps Icon for Image. Inside, the branch order sets the priority: edit or
    /// hover first, then sync, then both transfers together, then upload, then download. For
    /// example, IsSyncing and IsUploading both true shows the sync glyph, and IsDownloading plus
    /// IsUploading shows the combined glyph. Each branch copies the control's own Foreground onto
    /// Image.
    /// </summary>
    private void ToggleSymbol()
    {
        if (IsEditing || IsSyncing || IsDownloading || IsUploading || IsEditingHover)
        {
            Icon.Visibility = Visibility.Collapsed;
            Image.Visibility = Visibility.Visible;
            if (IsEditing || IsEditingHover)
            {
                Image.Text = EditSymbolCode;
                Image.Foreground = Foreground;
            }
            else if (IsSyncing)
            {
                Image.Text = SyncSymbolCode;
                Image.Foreground = Foreground;
            }
            else if (IsDownloading && IsUploading)
            {
                Image.Text = UpDownSymbolCode;
                Image.Foreground = Foreground;
            }
            else if (IsUploading)
            {
                Image.Text = UploadSymbolCode;
                Image.Foreground = Foreground;
            }
            else if (IsDownloading)
            {
                Image.Text = DownloadSymbolCode;
                Image.Foreground = Foreground;
            }
        }
        else
        {
            // With no flag set, the plain folder Icon is restored and the glyph is hidden.
            Icon.Visibility = Visibility.Visible;
            Image.Visibility = Visibility.Collapsed;
        }
    }
}
