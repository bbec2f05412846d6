/*
 * Walks a fixed array of Explorer commands for the shell, with _currentIndex as the one cursor
 * shared by Next, Skip and Reset. Next copies up to celt commands into the caller's array and
 * advances the cursor, returning S_FALSE when fewer were available.
 */
using Vanara.Collections;
using Vanara.PInvoke;
using System.Runtime.InteropServices;

namespace IxreVex.Client.CloudDriveLibrary.Shell;

using Shell32 = Vanara.PInvoke.Shell32;

[System.Runtime.InteropServices.ComVisible(true)]
[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
internal class ExplorerCommandEnumerator : Shell32.IEnumExplorerCommand, ICOMEnum<Shell32.IExplorerCommand>
{
    private readonly Shell32.IExplorerCommand[] _commands;
    private int _currentIndex;

    public ExplorerCommandEnumerator(Shell32.IExplorerCommand[] commands)
    {
        _commands = commands;
    }

    public HRESULT Next(uint celt, Shell32.IExplorerCommand[] pUICommand, out uint pceltFetched)
    {
        pceltFetched = 0;
        while (_currentIndex < _commands.Length && pceltFetched < celt)
        {
            pUICommand[pceltFetched] = _commands[_currentIndex];
            pceltFetched++;
            _currentIndex++;
        }
        // For example, with 3 commands and celt 2, the first call returns two and S_OK, the second
        // returns one and S_FALSE, and later calls return zero and S_FALSE.
        return pceltFetched == celt ? HRESULT.S_OK : HRESULT.S_FALSE;
    }

    public HRESULT Skip(uint celt)
    {
        // Returns S_FALSE when the cursor lands at or past the end, after which Next fetches
        // nothing.
        _currentIndex += (int)celt;
        return _currentIndex >= _commands.Length ? HRESULT.S_FALSE : HRESULT.S_OK;
    }

    public void Reset()
    {
        _currentIndex = 0;
    }

    public Shell32.IEnumExplorerCommand Clone()
    {
        // The clone starts at index zero over the same array, not at this enumerator's current
        // position.
        return new ExplorerCommandEnumerator(_commands); // Creates a copy with the same commands.
    }
}
