/*
 * Exception marking a missing internet connection; it carries no message of its own.
 */
namespace IxreVex.Client.Common.Models.Exceptions;

[Serializable]
public class NoInternetConnectionException : Exception
{
    public NoInternetConnectionException()
    {
    }
}
