using System;

/// <summary>
/// A piece of work a Future waits on: started with Run, it raises OnTaskCompletedForFuture once it is done.
/// </summary>
public interface IFutureCompletable
{
    event Action OnTaskCompletedForFuture;

    void Run();
}
