namespace IxreVex.Client.CloudDriveLibrary.Helpers;

/// <summary>
/// Class that implements <see cref="IDisposable"/> that executes a given <see cref="Action"/> when disposed.
/// </summary>
public class Disposable : IDisposable
{
    private readonly Action dispose;
    private bool _disposed;

    /// <summary>
    /// Initializes a new instance of the <see cref="Disposable"/> class.
    /// </summary>
    /// <param name="dispose">Action to call on dispose.</param>
    public Disposable(Action dispose) => this.dispose = dispose;

    /// <inheritdoc/>
    public void Dispose()
    {
        // This makes Dispose idempotent. The flag is set only after the action returns, so if the
        // action throws, a later Dispose runs it again.
        if (_disposed)
        {
            return;
        }

        dispose();
        _disposed = true;
        GC.SuppressFinalize(this);
    }
}

/// <summary>
/// Class that implements <see cref="IDisposable"/> with a generic type that executes a given
/// <see cref="Action{T}"/> that has the generic type as an argument when disposed.
/// </summary>
/// <typeparam name="T">Type of the watched object.</typeparam>
public class Disposable<T> : Disposable
{
    private readonly T source;

    /// <summary>
    /// Initializes a new instance of the <see cref="Disposable{T}"/> class.
    /// </summary>
    /// <param name="source">Source object.</param>
    /// <param name="dispose">Action to call with the source object on dispose.</param>
    public Disposable(T source, Action<T> dispose) : base(() => dispose(source)) => this.source = source;

    /// <summary>
    /// Gets the source object that will has the generic type.
    /// </summary>
    public T Source => source;

    /// <summary>
    /// Implicit conversion from <see cref="Disposable{T}"/> to its source type T.
    /// </summary>
    /// <param name="safeOf">Safe object.</param>
    public static implicit operator T(Disposable<T> safeOf) => safeOf.Source;
}
