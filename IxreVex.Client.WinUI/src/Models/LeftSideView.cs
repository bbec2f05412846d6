/*
 * Values naming which view the left side shows: storage or about.
 */
namespace IxreVex.Client.WinUI.Models;

public enum LeftSideView
{
    Storage,
    About,
}
