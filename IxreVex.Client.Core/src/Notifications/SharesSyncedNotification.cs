/*
 * Carries no data; publishing it is the whole signal.
 */
using MediatR;

namespace IxreVex.Client.Core.Controls.Notifications;

public class SharesSyncedNotification : INotification
{
}
