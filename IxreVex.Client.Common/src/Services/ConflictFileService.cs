/*
 * Keeps conflict-file envelopes keyed by path. Adding overwrites any envelope already stored for
 * that path. Removing raises ConflictFileRemoved with the removed envelope, and only when the path
 * was present. GetDictionary returns the live dictionary, so changes made through it raise no
 * event.
 */
using IxreVex.Client.Common.Interfaces;
using IxreVex.Client.Common.Models.DTOs;

namespace IxreVex.Client.Common.Services;

public class ConflictFileService : IConflictFileService
{
    public event Action<string, Envelope> ConflictFileRemoved;

    private Dictionary<string, Envelope> conflictFilesEnvelopes = [];

    public Dictionary<string, Envelope> GetDictionary()
    {
        return conflictFilesEnvelopes;
    }

    public void AddToDictionary(
        string path,
        Envelope envelope)
    {
        conflictFilesEnvelopes[path] = envelope;
    }

    public void RemoveFromDictionary(string path)
    {
        if (conflictFilesEnvelopes.TryGetValue(path, out var value))
        {
            conflictFilesEnvelopes.Remove(path);
            ConflictFileRemoved?.Invoke(path, value);
        }
    }
}
