/*
 * Values choosing whether session logs are rerendered in full or only new entries inserted.
 */
namespace IxreVex.Client.WinUI.ViewModels.RightOrientedElements;

public enum LoadSessionLogsAction
{
    RerenderAll,
    InsertNew,
}
