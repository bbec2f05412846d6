/*
 * Carries no data; sending it runs the dehydration of stale hydrated files.
 */
using MediatR;

namespace IxreVex.Client.Core.Controls.Commands.CloudDrive;

public class CleanupHydratedFilesCommand : IRequest;
