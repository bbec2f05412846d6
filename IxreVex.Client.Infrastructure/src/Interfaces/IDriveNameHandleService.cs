/*
 * Contract for a drive name that is loaded once, exposed as a property, and changed through an
 * asynchronous setter.
 */
using System.Threading.Tasks;

namespace IxreVex.Client.Infrastructure.Interfaces;

public interface IDriveNameHandleService
{
    #region Properties

    /// <summary>
    /// Current name, expected to be filled by InitializeDriveNameAsync.
    /// </summary>
    string DriveName { get; }

    #endregion Properties

    #region Public Methods

    Task InitializeDriveNameAsync();

    Task SetDriveNameAsync(string newName);

    #endregion Public Methods
}
