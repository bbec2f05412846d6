/*
 * Shows the WinRT folder and file pickers for the desktop app, binding each picker to the root
 * window's handle first so it can be shown. Each returns the chosen path, or null when the user
 * cancels.
 */
using IxreVex.Client.WinUI.Interfaces;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace IxreVex.Client.WinUI.Services;

public class DialogWindowService : IDialogWindowService
{
    public async Task<string> OpenFolderPickerWindowAsync()
    {
        var folderPicker = new FolderPicker();
        var hwnd = WindowNative.GetWindowHandle(App.RootWindow);
        InitializeWithWindow.Initialize(folderPicker, hwnd);
        // A folder picker needs at least one filter entry before it can be shown.
        folderPicker.FileTypeFilter.Add("*");
        var result = await folderPicker.PickSingleFolderAsync();
        return result?.Path;
    }

    public async Task<string> OpenSingleFilePickerWindowAsync(params string[] allowedFileTypes)
    {
        var filePicker = new FileOpenPicker();
        var hwnd = WindowNative.GetWindowHandle(App.RootWindow);
        InitializeWithWindow.Initialize(filePicker, hwnd);

        // Because "*" is always added, every file stays selectable and the extra types only add
        // entries to the filter list.
        filePicker.FileTypeFilter.Add("*");
        foreach (var item in allowedFileTypes)
        {
            filePicker.FileTypeFilter.Add(item);
        }

        var result = await filePicker.PickSingleFileAsync();
        return result?.Path;
    }
}
