/*
 * Carries no data; handling it connects the hub for each user domain.
 */
using MediatR;

namespace IxreVex.Client.Core.Controls.Commands.SignalR;
public class ConnectToAllHubCommand : IRequest
{

}
