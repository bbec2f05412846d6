/*
 * Defines sharing-right and link-option enums; ShareShareRights adds None to the two sharing
 * rights, and link types default to PreviewDownload.
 */
namespace IxreVex.Client.Common.Models.DTOs;

#pragma warning disable CA1720 // Identifier contains type name
[Serializable]
public enum FileShareRights
{
    ShareInternal,
    ShareExternal
}

[Serializable]
public enum ShareShareRights
{
    ShareInternal,
    ShareExternal,
    None
}

public enum LinkSharingOptions
{
    AnyoneWithLink,
    CollaboratorsOnly
}

public enum LinkTypes
{
    PreviewDownload,
    Preview,
    Download,
}

#pragma warning restore CA1720 // Identifier contains type name
