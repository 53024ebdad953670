using System;

/// <summary>
/// A file fetched by RemoteAssetManager. OnComplete is raised once, on a later frame, with the
/// asset: its content is set when the fetch (or the copy kept on disk) gave one.
/// </summary>
public abstract class RemoteAsset : IDisposable
{
    public string Url { get; internal set; }
    public bool IsDone { get; private set; }
    public event Action<RemoteAsset> OnComplete;

    /// <summary>
    /// Reads the content from the file's bytes.
    /// </summary>
    protected abstract void Parse(byte[] bytes);

    internal void Complete(byte[] bytes)
    {
        if (bytes != null)
        {
            Parse(bytes);
        }
        IsDone = true;
        if (OnComplete != null)
        {
            OnComplete(this);
        }
    }

    public virtual void Dispose()
    {
        OnComplete = null;
    }
}
