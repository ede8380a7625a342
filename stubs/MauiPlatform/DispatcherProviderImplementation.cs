// Stand-in for the MAUI platform's dispatcher: the app has one UI thread, which this stand-in
// starts and which runs the actions dispatched to it in order. Every thread gets that thread's
// dispatcher, so work from elsewhere is queued to it.
using System.Collections.Concurrent;
using Microsoft.Maui.Dispatching;

namespace MauiPlatform;

sealed class DispatcherProviderImplementation : IDispatcherProvider
{
    readonly UiThreadDispatcher _dispatcher = new();

    public IDispatcher? GetForCurrentThread() => _dispatcher;
}

sealed class UiThreadDispatcher : IDispatcher
{
    readonly BlockingCollection<Action> _queue = new();
    readonly Thread _thread;

    public UiThreadDispatcher()
    {
        _thread = new Thread(() =>
        {
            foreach (var action in _queue.GetConsumingEnumerable())
                action();
        })
        { IsBackground = true, Name = "UI thread" };
        _thread.Start();
    }

    public bool IsDispatchRequired => Thread.CurrentThread != _thread;

    public bool Dispatch(Action action)
    {
        _queue.Add(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        _ = Task.Delay(delay).ContinueWith(_ => Dispatch(action), TaskScheduler.Default);
        return true;
    }

    public IDispatcherTimer CreateTimer() => throw new NotSupportedException();
}
