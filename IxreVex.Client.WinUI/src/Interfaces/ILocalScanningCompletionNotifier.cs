/*
 * Exposes a task to await completion and a method that marks it completed.
 */
using System.Threading.Tasks;

namespace IxreVex.Client.WinUI.Interfaces;

public interface ILocalScanningCompletionNotifier
{
    Task ScanningCompleted { get; }

    void MarkCompleted();
}
