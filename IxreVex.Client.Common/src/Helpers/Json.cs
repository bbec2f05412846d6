/*
 * Wraps Newtonsoft.Json conversion in synchronous forms and async forms that run on the thread
 * pool.
 */
using Newtonsoft.Json;

namespace IxreVex.Client.Common.Helpers;

public static class Json
{
    /// <summary>
    /// Null input throws at once. Text that deserializes to null, such as "null", throws
    /// InvalidOperationException with the input in its message, and malformed JSON surfaces
    /// Newtonsoft's exception through the task.
    /// </summary>
    public static async Task<T> ToObjectAsync<T>(string value)
    {
        if (value == null)
        {
            throw new ArgumentNullException(nameof(value), "value can not be null");
        }

        return await Task.Run(() =>
        {
            T? result = JsonConvert.DeserializeObject<T>(value);

            return result is not null ? result : throw new InvalidOperationException("value can not be deserialized: " + value);
        });
    }

    /// <summary>
    /// Task.Run only moves the work off the caller's thread; the resulting string is the same as
    /// Stringify's.
    /// </summary>
    public static async Task<string?> StringifyAsync(object value)
    {
        return await Task.Run(() =>
        {
            return JsonConvert.SerializeObject(value);
        });
    }

    public static T ToObject<T>(string value)
    {
        if (value == null)
        {
            throw new ArgumentNullException(nameof(value), "value can not be null");
        }

        T? result = JsonConvert.DeserializeObject<T>(value);

        return result is not null ? result : throw new InvalidOperationException("value can not be deserialized " + value);
    }

    public static string? Stringify(object value)
    {
        return JsonConvert.SerializeObject(value);
    }
}
