/*
 * Declares an awaitable lookup from a relative file path to a ShareAndCompanyAssociation. Unlike
 * the Share lookup, its result type has no nullable marker.
 */
using IxreVex.Client.Common.Models.DTOs;

namespace IxreVex.Client.CloudDriveDelegates.Interfaces;

public interface IOnGetShareAndCompanyAssociationDelegate
{
    Task<ShareAndCompanyAssociation> HandleGetShareAndCompanyAssociationDelegate(string relativeFilePath);
}
