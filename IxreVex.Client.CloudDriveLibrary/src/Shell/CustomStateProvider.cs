/*
 * Attaches Locked and Failed state properties to a file or folder through the Windows storage
 * provider item-property API, then tells the shell to refresh that path. SetItemStatesAsync builds
 * the property list from the two flags, so passing both as false hands the API an empty list. For
 * files, it clears the ReadOnly attribute for the write and restores the original attributes
 * afterwards. For folders, it can first recurse into every child. A path that is neither a file
 * nor a folder returns without setting anything or notifying the shell.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Vanara.PInvoke;
using Windows.Storage;
using Windows.Storage.Provider;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using FileAttributes = System.IO.FileAttributes;

namespace IxreVex.Client.CloudDriveLibrary.Shell;

[Guid("9558eb44-90e5-476f-8421-a636c080b075")]
[ComVisible(true)]
public class CustomStateProvider
{
#nullable enable
    public async Task SetItemStatesAsync(string itemPath, bool isLocked, bool isFailed, bool setChildren = false)
    {
        try
        {
            // Create properties for the item
            var properties = new List<StorageProviderItemProperty>();
            
            // Both flags may be set, which yields two properties, with Locked added before Failed.
            if (isLocked)
            {
                properties.Add(new StorageProviderItemProperty
                {
                    Id = 1006,
                    Value = "Locked",
                    IconResource = "shell32.dll,-48" // Lock icon
                });
            }
            
            if (isFailed)
            {
                properties.Add(new StorageProviderItemProperty
                {
                    Id = 1007,
                    Value = "Failed",
                    IconResource = "shell32.dll,-240" // Error icon
                });
            }

            // Check if the item is a file or directory
            if (File.Exists(itemPath))
            {
                var fileAttributes = File.GetAttributes(itemPath);
                // The full original attribute set is kept so the finally block can put back
                // exactly what was there, not only the ReadOnly bit.
                bool wasReadOnly = fileAttributes.HasFlag(FileAttributes.ReadOnly);
                
                try
                {
                    // ReadOnly is cleared before the property write, and the finally block
                    // restores it even if the write throws.
                    if (wasReadOnly)
                        File.SetAttributes(itemPath, fileAttributes & ~FileAttributes.ReadOnly);

                    var file = await StorageFile.GetFileFromPathAsync(itemPath);
                    if (file != null)
                    {
                        await StorageProviderItemProperties.SetAsync(file, properties);
                    }
                    else
                    {
                        return;
                    }
                }
                catch (COMException ex) when (ex.HResult == unchecked((int)0x80030005))
                {
                    throw;
                }
                finally
                {
                    // The existence check skips the restore if the file vanished during the
                    // awaits; SetAttributes on a missing file would throw from the finally block
                    // and hide the original exception.
                    if (wasReadOnly && File.Exists(itemPath))
                        File.SetAttributes(itemPath, fileAttributes);
                }
            }
            else if (Directory.Exists(itemPath))
            {
                var folder = await StorageFolder.GetFolderFromPathAsync(itemPath);
                if (folder != null)
                {
                    // Optionally, mark child files and folders if needed
                    if (setChildren)
                    {
                        // Directories are listed before files. Each child recurses with
                        // setChildren true, so the whole subtree is marked depth-first before this
                        // folder's own properties are set below. Every child call also sends its
                        // own shell notification.
                        var childItems = new List<string>();
                        childItems.AddRange(Directory.GetDirectories(itemPath));
                        childItems.AddRange(Directory.GetFiles(itemPath));

                        foreach (var childItemPath in childItems)
                        {
                            await SetItemStatesAsync(childItemPath, isLocked, isFailed, setChildren:true);
                        }
                    }

                    await StorageProviderItemProperties.SetAsync(folder, properties);
                }
                else
                {
                    return;
                }
            }
            else
            {
                return;
            }
            // This is reached only after properties were set on an existing file or folder,
            // because every early return skips it. SHCNF_PATHW passes the path as a wide string so
            // Explorer re-reads that item.
            Shell32.SHChangeNotify(Shell32.SHCNE.SHCNE_UPDATEITEM, Shell32.SHCNF.SHCNF_PATHW, itemPath);
        }
        catch (Exception)
        {
            throw;
        }
    }
#nullable disable
}
