/*
 * An Explorer command whose title and tooltip are fixed at construction and whose action is a
 * parameterless callback. Because the callback takes no arguments, Invoke passes each selected
 * path through the static SelectedFilePath property: it sets the property, then fires the callback
 * once per item with a non-empty file-system path. The command always reports itself enabled,
 * supplies no icon, canonical name or sub-commands, and simply stores whatever site the shell
 * gives it.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Vanara.PInvoke;

namespace IxreVex.Client.CloudDriveLibrary.Shell;

using Ole32 = Vanara.PInvoke.Ole32;
using Shell32 = Vanara.PInvoke.Shell32;

[System.Runtime.InteropServices.ComVisible(true)]
internal class DynamicExplorerCommand : Shell32.IExplorerCommand, Ole32.IObjectWithSite
{
    private readonly string _name;
    private readonly string _tooltip;
    private readonly Action _callback;
    private object _site;

    /// <summary>
    /// Shared by every instance and overwritten for each selected item, so a callback has to read
    /// it before returning; after Invoke it holds the last item's path.
    /// </summary>
    public static string SelectedFilePath { get;  private set; }
    
    // ReSharper disable once ConvertToPrimaryConstructor
    public DynamicExplorerCommand(string name, string tooltip, Action callback)
    {
        this._name = name;
        this._tooltip = tooltip;
        this._callback = callback;
    }

    public HRESULT GetTitle(Shell32.IShellItemArray psiItemArray, out string ppszName)
    {
        ppszName = this._name;
        return HRESULT.S_OK;
    }

    public HRESULT GetIcon(Shell32.IShellItemArray psiItemArray, out string ppszIcon)
    {
        ppszIcon = null;
        return HRESULT.E_NOTIMPL;
    }

    public HRESULT GetToolTip(Shell32.IShellItemArray psiItemArray, out string ppszInfotip)
    {
        ppszInfotip = this._tooltip;
        return HRESULT.S_OK;
    }

    public HRESULT GetCanonicalName(out Guid pguidCommandName)
    {
        pguidCommandName = Guid.Empty;
        return HRESULT.E_NOTIMPL;
    }

    public HRESULT GetState(Shell32.IShellItemArray psiItemArray, bool fOkToBeSlow, out Shell32.EXPCMDSTATE pCmdState)
    {
        // Reported as enabled whatever the selection; fOkToBeSlow is ignored.
        pCmdState = Shell32.EXPCMDSTATE.ECS_ENABLED;
        return HRESULT.S_OK;
    }

    public HRESULT Invoke(Shell32.IShellItemArray psiItemArray, IBindCtx pbc)
    {
        // A null array fires no callback and still returns S_OK.
        if (psiItemArray != null)
        {
            uint count = psiItemArray.GetCount();
            
            for (uint i = 0; i < count; i++)
            {
                var shellItem = psiItemArray.GetItemAt(i);
                if (shellItem != null)
                {
                    // Items whose file-system path comes back null or empty are skipped without
                    // firing the callback.
                    string displayName = shellItem.GetDisplayName(Shell32.SIGDN.SIGDN_FILESYSPATH);
                    if (!string.IsNullOrEmpty(displayName))
                    {
                        // For example, selecting three files fires the callback three times, with
                        // SelectedFilePath set to each path in array order.
                        SelectedFilePath = displayName;
                        this._callback?.Invoke();
                    }
                }
            }     
        }

        return HRESULT.S_OK;
    }

    public HRESULT GetFlags(out Shell32.EXPCMDFLAGS pFlags)
    {
        pFlags = Shell32.EXPCMDFLAGS.ECF_DEFAULT;
        return HRESULT.S_OK;
    }

    public HRESULT EnumSubCommands(out Shell32.IEnumExplorerCommand ppEnum)
    {
        ppEnum = null;
        return HRESULT.E_NOTIMPL;
    }

    public HRESULT SetSite(object pUnkSite)
    {
        // The site is kept only so GetSite can hand it back, and the riid requested there is not
        // used to query it.
        this._site = pUnkSite;
        return HRESULT.S_OK;
    }

    public HRESULT GetSite(in Guid riid, out object ppvSite)
    {
        ppvSite = this._site;
        return HRESULT.S_OK;
    }
}
