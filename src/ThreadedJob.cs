using System.Threading;

/// <summary>
/// ThreadFunction runs on a worker thread; OnFinished runs on the thread that calls Update once the
/// work is done.
/// </summary>
public abstract class ThreadedJob
{
    private volatile bool IsDone;

    protected abstract void ThreadFunction();
    protected abstract void OnFinished();

    public void Start()
    {
        new Thread(() => {
            ThreadFunction();
            IsDone = true;
        }).Start();
    }

    /// <summary>
    /// Call every frame; it tells whether the job has finished.
    /// </summary>
    public bool Update()
    {
        if (IsDone)
        {
            OnFinished();
        }
        return IsDone;
    }
}
