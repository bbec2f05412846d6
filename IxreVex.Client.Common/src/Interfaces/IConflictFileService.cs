/*
 * Declares a path-keyed store of conflict envelopes with add, remove, retrieval and a removal
 * event.
 */
using IxreVex.Client.Common.Models.DTOs;

namespace IxreVex.Client.Common.Interfaces;

public interface IConflictFileService
{
    void AddToDictionary(string path, Envelope envelope);

    void RemoveFromDictionary(string path);

    event Action<string, Envelope> ConflictFileRemoved;

    Dictionary<string, Envelope> GetDictionary();
}
