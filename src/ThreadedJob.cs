using System.Threading;

/// <summary>
/// Work run on a background thread: Start runs ThreadFunction there, then OnFinished is queued
/// to run on the main thread. Start clears IsDone; the job sets it once it is done.
/// </summary>
public abstract class ThreadedJob
{
    private readonly object handle = new object();

    private bool isDone;

    public bool IsDone
    {
        get
        {
            lock (handle)
            {
                return isDone;
            }
        }
        protected set
        {
            lock (handle)
            {
                isDone = value;
            }
        }
    }

    public void Start()
    {
        IsDone = false;
        Thread thread = new Thread(Run);
        thread.IsBackground = true;
        thread.Start();
    }

    protected abstract void ThreadFunction();

    protected virtual void OnFinished()
    {
    }

    private void Run()
    {
        ThreadFunction();
        UnityRunner.QueueActionStatic(OnFinished);
    }
}
