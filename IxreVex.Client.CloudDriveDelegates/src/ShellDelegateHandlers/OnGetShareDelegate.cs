/*
 * Returns the local share entity for a path through a mediator query. Any exception thrown during
 * the query is turned into a null result, so callers only ever see a share or null.
 */
using AutoMapper;
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveDelegates.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Core.Controls.Queries.Shares;
using System;
using System.Threading.Tasks;
using IxreVex.Client.Common.Extensions;
using IxreVex.Client.Data.Entities;

namespace IxreVex.Client.CloudDriveDelegates.ShellDelegateHandlers;

    public class OnGetShareDelegate: IOnGetShareDelegate
    {
        private readonly ILogger<OnGetShareDelegate> _logger;
        private readonly IMediator _mediator;

        public OnGetShareDelegate(
            IMediator mediator,
            ILogger<OnGetShareDelegate> logger)
        {
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Null here covers two cases: the query returned no share, or the query threw. The
        /// exception is caught without being logged, so callers cannot tell a failed lookup from a
        /// path that has no share.
        /// </summary>
        public async Task<Share?> HandleGetShareDelegate(string relativeFilePath)
        {
            try
            {
                   return await _mediator.Send(new GetLocalShareByPathQuery()
                   {
                        Path = relativeFilePath
                   });
            }
            catch (Exception e)
            {
                return null;
            }
        }
    }
