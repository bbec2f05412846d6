/*
 * Models failure kinds as classes, each mapping to an ActionStatus through the virtual Status
 * property. The base reports Failed. NoInternetConnection, NoClientJournalUrlProvided, BadRequest
 * and NoParentFound report Pending, JournalAlreadyExists reports Complete, and UnknownError
 * inherits Failed.
 */
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Models.DTOs;

namespace IxreVex.Client.Common.Models;

public abstract class ApplicationErrorType
{
    /// <summary>
    /// Protected, so instances exist only as one of the subclasses.
    /// </summary>
    protected ApplicationErrorType()
    {
    }

    /// <summary>
    /// Default for subclasses that don't override it; UnknownError is the one shown that relies on
    /// it.
    /// </summary>
    public virtual ActionStatus Status => ActionStatus.Failed;
}

public class NoInternetConnectionError : ApplicationErrorType
{
    public override ActionStatus Status => ActionStatus.Pending;
}


public class StorageLimitExceededError : ApplicationErrorType
{
    public override ActionStatus Status => ActionStatus.Failed;
}

public class ShareLimitExceededError : ApplicationErrorType
{
    public override ActionStatus Status => ActionStatus.Failed;
}

public class DeniedAccessError : ApplicationErrorType
{
    public override ActionStatus Status => ActionStatus.Failed;
}

public class FileLockedError : ApplicationErrorType
{
    public override ActionStatus Status => ActionStatus.Failed;
}

public class JournalAlreadyExistsError : ApplicationErrorType
{
    /// <summary>
    /// An existing journal maps to Complete, so this error counts as a finished action rather than
    /// a failed one.
    /// </summary>
    public override ActionStatus Status => ActionStatus.Complete;
}

public class NoClientJournalUrlProvidedError : ApplicationErrorType
{
    public override ActionStatus Status => ActionStatus.Pending;
}

public class UnknownError : ApplicationErrorType
{
}

public class ForbiddenError : ApplicationErrorType
{
    public override ActionStatus Status => ActionStatus.Failed;
}

public class BadRequestError : ApplicationErrorType
{
    public override ActionStatus Status => ActionStatus.Pending;
}

public class NoParentFoundError : ApplicationErrorType
{
    public override ActionStatus Status => ActionStatus.Pending;
}

public class ServerUnavailableError : ApplicationErrorType
{
    public override ActionStatus Status => ActionStatus.Failed;
}
