/*
 * Fires the OnComplete callbacks once every joined IFutureCompletable task is done. Run sets a
 * countdown to the task count, subscribes to each task's completion event and then starts the
 * tasks. Each completion lowers the count, and at zero Complete unsubscribes and invokes the
 * callbacks. With nothing joined, the callbacks fire at once inside Run.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Runs a group of joined tasks together and calls the completion callbacks once every one of them has completed.
/// </summary>
public class Future
{
    private List<IFutureCompletable> _tasks = new List<IFutureCompletable>();
    private int _pendingCount;
    private event Action _onComplete;

    public void Join(IFutureCompletable task)
    {
        _tasks.Add(task);
    }

    public void OnComplete(Action callback)
    {
        _onComplete += callback;
    }

    public void Run()
    {
        _pendingCount = _tasks.Count;
        if (_pendingCount == 0)
        {
            Complete();
            return;
        }

        // All tasks are subscribed before any starts, so a task that finishes inside its own Run
        // is still counted.
        foreach (IFutureCompletable task in _tasks)
        {
            task.OnTaskCompletedForFuture += OnTaskCompleted;
        }
        foreach (IFutureCompletable task in new List<IFutureCompletable>(_tasks))
        {
            task.Run();
        }
    }

    private void OnTaskCompleted()
    {
        _pendingCount--;
        if (_pendingCount == 0)
        {
            Complete();
        }
    }

    private void Complete()
    {
        foreach (IFutureCompletable task in _tasks)
        {
            task.OnTaskCompletedForFuture -= OnTaskCompleted;
        }
        if (_onComplete != null)
        {
            _onComplete();
        }
    }
}
