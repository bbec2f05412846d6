/*
 * Carries no data; handling it disconnects every hub connection.
 */
using MediatR;

namespace IxreVex.Client.Core.Controls.Commands.SignalR;

public class DisconnectFromAllHubComand : IRequest
{

}
