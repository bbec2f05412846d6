namespace IxreVex.Client.Infrastructure.Interfaces;

using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Enums.Shares;
using IxreVex.Client.Common.Models.DTOs;

/// <summary>
/// Service that returns lock / unlock permission
/// </summary>
public interface ILockOrUnlockService
{
	/// <param name="shareRights">Rights on share</param>
	/// <param name="companyRights">Rights for the company (if any) that the user works for</param>
	/// <param name="isFileLockedByUser">Is the file even locked to start with, by the current user</param>
	/// <returns>All the permissions from UnlockAndLockPermission Enum</returns>
	Permissions GetFilePermissions(
		ShareAssociationType shareRights,
		AssociationType companyRights,
		bool isFileLockedByUser
		);
}
