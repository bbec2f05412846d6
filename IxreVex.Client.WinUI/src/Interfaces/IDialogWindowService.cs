/*
 * Asynchronous folder and single-file pickers that return the chosen item as a string.
 */
using System.Threading.Tasks;

namespace IxreVex.Client.WinUI.Interfaces;

public interface IDialogWindowService
{
    Task<string> OpenFolderPickerWindowAsync();
    Task<string> OpenSingleFilePickerWindowAsync(params string[] allowedFileTypes);
}
