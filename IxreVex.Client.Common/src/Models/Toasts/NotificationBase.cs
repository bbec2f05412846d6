/*
 * Models toast notifications. The base stores a title, at most two messages, branding, a
 * per-instance tag and a severity. The abstract general and file branches each answer true to one
 * of two type predicates, and each concrete class fixes an icon path and a group name. Concrete
 * constructors take one or two message arguments and wrap them into the array that the base
 * checks. Equality compares runtime type, title, severity and joined messages, and ignores tag,
 * branding and the localization flag.
 */
using IxreVex.Client.Common.Enums;

namespace IxreVex.Client.Common.Models.Toasts;

public abstract class NotificationBase
{
    public string Title { get; protected set; }
    public string[] Messages { get; protected set; }

    public string Branding { get; protected set; }
    public string Tag { get; protected set; }

    /// <summary>
    /// The base icon is empty; every concrete class shown overrides it with an asset path under
    /// /Assets/Toasts.
    /// </summary>
    public virtual string Icon { get { return string.Empty; } }
    public virtual string Group { get; protected set; }

    public bool IsLocalizedStrings { get; protected set; }

    public NotificationSeverity Severity { get; protected set; }

    /// <summary>
    /// Group is first set to the severity's name. Each concrete class shown overrides only the
    /// getter with a fixed string, so that stored value is visible only in a subclass that doesn't
    /// override Group.
    /// </summary>
    public NotificationBase(string title, string[] messages, bool isLocalizedStrings, NotificationSeverity severity)
    {
        Title = title;
        // A null array becomes empty, so the length check and the string.Join calls in the
        // operators never see null.
        Messages = messages ?? [];
        IsLocalizedStrings = isLocalizedStrings;
        Group = severity.ToString();
        Severity = severity;
        Branding = string.Empty;

        // A fresh GUID per instance makes every Tag unique, even for two notifications that
        // compare equal.
        Tag = Guid.NewGuid().ToString();
        
        // More than two messages throws, after all properties are assigned; the concrete
        // constructors pass one or two, so they never reach it.
        if (Messages.Length > 2)
            throw new InvalidOperationException("The maximum number of messages + files is 3");
    }

    /// <summary>
    /// Default false. GeneralNotification and FileNotification each override one of the two
    /// predicates, so every concrete class answers true to exactly one.
    /// </summary>
    public virtual bool IsGeneralNotification()
    {
        return false;
    }

    public virtual bool IsFileNotification()
    {
        return false;
    }

    /// <summary>
    /// Branding starts empty and changes only here; it takes no part in equality.
    /// </summary>
    public void SetBranding(string branding)
    {
        Branding = branding;
    }

    /// <summary>
    /// Two nulls are equal and one null is not. Otherwise messages are joined with a space before
    /// comparing, so ['a b'] equals ['a','b'] because both give 'a b'. Equals and GetHashCode
    /// aren't overridden, so Equals calls and collections still compare by reference.
    /// </summary>
    public static bool operator ==(NotificationBase obj1, NotificationBase obj2)
    {
        if (obj1 is null && obj2 is null)
            return true;
        if (obj1 is null || obj2 is null)
            return false;
        return obj1.GetType() == obj2.GetType() && obj1.Title == obj2.Title && obj1.Severity == obj2.Severity &&
            string.Join(' ', obj1.Messages) == string.Join(' ', obj2.Messages);
    }

    /// <summary>
    /// Exact negation of ==, written out so that the null cases mirror it.
    /// </summary>
    public static bool operator !=(NotificationBase obj1, NotificationBase obj2)
    {
        if (obj1 is null && obj2 is null)
            return false;
        if (obj1 is null || obj2 is null)
            return true;
        return obj1.GetType() != obj2.GetType() || obj1.Title != obj2.Title || obj1.Severity != obj2.Severity
            || string.Join(' ', obj1.Messages) != string.Join(' ', obj2.Messages);
    }
}

/// <summary>
/// Branch that answers true to IsGeneralNotification; severity defaults to Normal.
/// </summary>
public abstract class GeneralNotification : NotificationBase
{
    protected GeneralNotification(string title, string[] messages, bool isLocalizedStrings, NotificationSeverity severity = NotificationSeverity.Normal)
        : base(title, messages, isLocalizedStrings, severity)
    {
    }

    public override bool IsGeneralNotification()
    {
        return true;
    }
}

/// <summary>
/// Branch that answers true to IsFileNotification; severity defaults to Normal unless a subclass
/// chooses otherwise.
/// </summary>
public abstract class FileNotification : NotificationBase
{
    protected FileNotification(string title, string[] messages, bool isLocalizedStrings, NotificationSeverity severity = NotificationSeverity.Normal)
        : base(title, messages, isLocalizedStrings, severity)
    {
    }

    public override bool IsFileNotification()
    {
        return true;
    }
}

/// <summary>
/// Informational general toast; both constructors wrap their messages into the base array, so the
/// two-message limit holds by construction.
/// </summary>
public class Information : GeneralNotification
{
    public Information(string title, string message, bool isLocalizedStrings = true, NotificationSeverity severity = NotificationSeverity.Normal)
        : base(title, [message], isLocalizedStrings, severity)
    { }

    public Information(string title, string message, string message2, bool isLocalizedStrings = true, NotificationSeverity severity = NotificationSeverity.Normal)
        : base(title, [message, message2], isLocalizedStrings, severity)
    { }

    public override string Icon => "/Assets/Toasts/Information.png";
    public override string Group => "InformationHeader";
}

public class Success : GeneralNotification
{
    public Success(string title, string message, bool isLocalizedStrings = true, NotificationSeverity severity = NotificationSeverity.Normal)
        : base(title, [message], isLocalizedStrings, severity)
    { }

    public Success(string title, string message, string message2, bool isLocalizedStrings = true, NotificationSeverity severity = NotificationSeverity.Normal)
        : base(title, [message, message2], isLocalizedStrings, severity)
    { }

    public override string Icon => "/Assets/Toasts/Success.png";
    /// <summary>
    /// Same group string as FileOperationSuccess, so both share one group value.
    /// </summary>
    public override string Group => "l_Success";
}

public class Warning : GeneralNotification
{
    public Warning(string title, string message, bool isLocalizedStrings = true, NotificationSeverity severity = NotificationSeverity.Normal)
        : base(title, [message], isLocalizedStrings, severity)
    { }

    public Warning(string title, string message, string message2, bool isLocalizedStrings = true, NotificationSeverity severity = NotificationSeverity.Normal)
        : base(title, [message, message2], isLocalizedStrings, severity)
    { }

    public override string Icon => "/Assets/Toasts/Warning.png";
    public override string Group => "WarningHeader";
}

/// <summary>
/// Error keeps the Normal severity default; only the file-operation error and warning classes
/// default to Critical.
/// </summary>
public class Error : GeneralNotification
{
    public Error(string title, string message, bool isLocalizedStrings = true, NotificationSeverity severity = NotificationSeverity.Normal)
        : base(title, [message], isLocalizedStrings, severity)
    { }

    public Error(string title, string message, string message2, bool isLocalizedStrings = true, NotificationSeverity severity = NotificationSeverity.Normal)
        : base(title, [message, message2], isLocalizedStrings, severity)
    { }

    public override string Icon => "/Assets/Toasts/Error.png";
    public override string Group => "ErrorHeader";
}

public class FileOperationSuccess : FileNotification
{
    public FileOperationSuccess(string title, string message, bool isLocalizedStrings = true, NotificationSeverity severity = NotificationSeverity.Normal)
        : base(title, [message], isLocalizedStrings, severity)
    { }

    public FileOperationSuccess(string title, string message, string message2, bool isLocalizedStrings = true, NotificationSeverity severity = NotificationSeverity.Normal)
        : base(title, [message, message2], isLocalizedStrings, severity)
    { }

    public override string Icon => "/Assets/Toasts/Success.png";
    public override string Group => "l_Success";
}

public class FileOperationError : FileNotification
{
    /// <summary>
    /// Defaults to Critical, unlike the general Error, which defaults to Normal.
    /// </summary>
    public FileOperationError(string title, string message, bool isLocalizedStrings = true, NotificationSeverity severity = NotificationSeverity.Critical)
        : base(title, [message], isLocalizedStrings, severity)
    { }

    public FileOperationError(string title, string message, string message2, bool isLocalizedStrings = true, NotificationSeverity severity = NotificationSeverity.Critical)
        : base(title, [message, message2], isLocalizedStrings, severity)
    { }

    public override string Icon => "/Assets/Toasts/Error.png";
    public override string Group => "ErrorHeader";
}

public class FileOperationWarning : FileNotification
{
    /// <summary>
    /// Also defaults to Critical, while FileOperationInformation and FileOperationSuccess keep
    /// Normal.
    /// </summary>
    public FileOperationWarning(string title, string message, bool isLocalizedStrings = true, NotificationSeverity severity = NotificationSeverity.Critical)
        : base(title, [message], isLocalizedStrings, severity)
    { }

    public FileOperationWarning(string title, string message, string message2, bool isLocalizedStrings = true, NotificationSeverity severity = NotificationSeverity.Critical)
        : base(title, [message, message2], isLocalizedStrings, severity)
    { }

    public override string Icon => "/Assets/Toasts/Warning.png";
    public override string Group => "WarningHeader";
}

public class FileOperationInformation : FileNotification
{
    public FileOperationInformation(string title, string message, bool isLocalizedStrings = true, NotificationSeverity severity = NotificationSeverity.Normal)
        : base(title, [message], isLocalizedStrings, severity)
    { }

    public FileOperationInformation(string title, string message, string message2, bool isLocalizedStrings = true, NotificationSeverity severity = NotificationSeverity.Normal)
        : base(title, [message, message2], isLocalizedStrings, severity)
    { }

    public override string Icon => "/Assets/Toasts/Information.png";
    public override string Group => "InformationHeader";
}
