/*
 * Pairs an email address with the command used to remove it.
 */
using System.Windows.Input;

namespace IxreVex.Client.Common.Models.DTOs.PublicLink;

public class EmailItem
{
    public string Email { get; set; }

    public ICommand RemoveCommand { get; set; }

    public EmailItem(string email, ICommand removeCommand)
    {
        Email = email;
        RemoveCommand = removeCommand;
    }
}
