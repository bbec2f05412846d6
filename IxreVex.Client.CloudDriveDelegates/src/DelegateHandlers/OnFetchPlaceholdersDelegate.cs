/*
 * Supplies placeholders for a relative path and id. Every call returns a new empty list, so a
 * caller receives no placeholder entries from this handler. Each of the three dependencies is
 * checked for null when the handler is constructed.
 */
using AutoMapper;
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveDelegates.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Models.DTOs;
using IxreVex.Client.Common.Helpers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IxreVex.Client.CloudDriveDelegates.DelegateHandlers
{
    internal class OnFetchPlaceholdersDelegate : IOnFetchPlaceholdersDelegate
    {
        #region Fields

        private readonly IMediator _mediator;
        private readonly IMapper _mapper;
        private readonly ILogger<OnFetchPlaceholdersDelegate> _logger;

        #endregion

        #region Constructor

        /// <summary>
        /// Each dependency is required; passing null for any of them throws ArgumentNullException
        /// naming that parameter.
        /// </summary>
        public OnFetchPlaceholdersDelegate(IMediator mediator, IMapper mapper, ILogger<OnFetchPlaceholdersDelegate> logger)
        {
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Declared async with no await, so it completes synchronously and the returned Task is
        /// already finished.
        /// </summary>
        public async Task<List<Placeholder>> HandleFetchingPlaceholders(string relativePath, string id)
        {
            return new List<Placeholder>();
        }

        #endregion

        #region Private Methods

        #endregion
    }
}
