/*
 * Contract for the file-messages-disabled flag, loaded by an initialize call and changed through
 * an asynchronous setter.
 */
using System.Threading.Tasks;

namespace IxreVex.Client.Infrastructure.Interfaces;

public interface IFileMessagesDisabledHandleService
{
    #region Properties

    bool FileMessagesDisabled { get; }

    #endregion Properties

    #region Public Methods

    Task InitializeFileMessagesDisabledAsync();

    Task SetFileMessagesDisabledAsync(bool newValue);

    #endregion Public Methods
}
