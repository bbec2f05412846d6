/*
 * Exception raised when no client journal URL is available; it carries no custom message.
 */
namespace IxreVex.Client.Common.Models.Exceptions;

[Serializable]
public class NoClientJournalUrlProvidedException : Exception
{
    public NoClientJournalUrlProvidedException()
    {
    }
}
