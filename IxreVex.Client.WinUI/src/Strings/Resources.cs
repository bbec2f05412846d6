using IxreVex.Client.WinUI.Extensions;

namespace IxreVex.Client.WinUI.Strings;

/// <summary>
/// Typed access to the keys of Strings/&lt;language&gt;/Resources.resw that the code names.
/// </summary>
public static class Resources
{
    public static string l_online => StringResourceExtension.ProvideValue(nameof(l_online));

    public static string l_progress_offline => StringResourceExtension.ProvideValue(nameof(l_progress_offline));
}
