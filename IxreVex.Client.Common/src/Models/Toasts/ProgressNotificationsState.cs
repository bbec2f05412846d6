/*
 * Describes the state a progress toast is in. Each state supplies a text suffix, an icon path and
 * a severity, and the normal state supplies none of these. Suffixes start with the ' - ' divider,
 * giving ' - Cancelled' for the cancelled state; only the error state raises severity to Critical.
 */
using IxreVex.Client.Common.Enums;

namespace IxreVex.Client.Common.Models.Toasts;

public abstract class ProgressNotificationStateBase
{
    public virtual string StateText => "";
    public virtual string Icon => null;
    public virtual NotificationSeverity NotificationStateSeverity => NotificationSeverity.Normal;

    public ProgressNotificationStateBase Clone()
    {
        // Creates a new instance of the runtime type; this works because the states hold no data
        // and have parameterless constructors.
        return (ProgressNotificationStateBase)Activator.CreateInstance(GetType());
    }

    protected readonly string divider = " - ";
}

public class ProgressNotificationNormalState : ProgressNotificationStateBase
{
}

public class ProgressNotificationStoppedState : ProgressNotificationStateBase
{
    public override string StateText => $@"{divider}l_syncronizing_paused";
    public override string Icon => "/Assets/Toasts/Pause.png";
}

public class ProgressNotificationCancelledState : ProgressNotificationStateBase
{
    public override string StateText => $@"{divider}Cancelled";
    public override string Icon => "/Assets/Toasts/Cancel.png";
}

public class ProgressNotificationErrorState : ProgressNotificationStateBase
{
    public override string StateText => $@"{divider}Error";
    public override string Icon => "/Assets/Toasts/Error.png";
    public override NotificationSeverity NotificationStateSeverity => NotificationSeverity.Critical;
}
