/*
 * Declares an empty class with no members of its own.
 */
namespace IxreVex.Client.WinUI.Models
{
    public class NotificationCollection
    {
    }
}
