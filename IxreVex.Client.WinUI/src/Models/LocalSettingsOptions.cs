/*
 * Holds two optional strings naming a folder and a settings file.
 */
namespace IxreVex.Client.WinUI.Models;

public class LocalSettingsOptions
{
    public string? ApplicationDataFolder
    {
        get; set;
    }

    public string? LocalSettingsFile
    {
        get; set;
    }
}
