using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;

namespace Base.API.Jobs;

public abstract class JobBase : IHostedService, IDisposable
{
    private Timer _timer;
    private bool _isDisposed;
    private bool _isStopped;
    public abstract Task DoWork(object state);
    protected virtual bool RunImmediately { get; set; }
    
    protected IServiceScopeFactory ServiceScopeFactory { get; init; }
    protected ILogger<JobBase> Logger { get; init; }

    // Off-peak window: 00:00-02:00
    private static readonly TimeSpan OffPeakStart = TimeSpan.Zero;  // 12:00 AM
    private static readonly TimeSpan OffPeakEnd = TimeSpan.FromHours(2);  // 2:00 AM
    protected virtual TimeSpan INTERVAL_TO_RUN { get; } = TimeSpan.FromDays(1);
    private readonly Random _random = new();
    private DateTime _lastRun = DateTime.MinValue;

    protected JobBase(IServiceScopeFactory serviceScopeFactory, ILogger<JobBase> logger)
    {
        ServiceScopeFactory = serviceScopeFactory;
        Logger = logger;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        _isStopped = false;
        ScheduleNextRun(DateTime.Now);
        return Task.CompletedTask;
    }

    private void ScheduleNextRun(DateTime fromTime)
    {
        DateTime scheduledTime;
        TimeSpan delay;

        // Only the first run starts immediately; later runs keep to the off-peak schedule.
        if (RunImmediately && _lastRun == DateTime.MinValue)
        {
            delay = TimeSpan.Zero;
            scheduledTime = DateTime.Now;
        }
        else
        {
            // The first run counts from now. Later runs count from the last start plus the
            // interval, so a daily job started at 00:40 looks for tomorrow's window.
            DateTime nextWindow = GetNextOffPeakWindow(_lastRun == DateTime.MinValue ? fromTime : _lastRun + INTERVAL_TO_RUN);
            
            // Add some random jitter within the off-peak window to avoid all jobs starting at 00:00
            int randomMinutes = _random.Next(0, (int)OffPeakEnd.TotalMinutes);
            // Jitter is 0 to 119 minutes, so starts fall between 00:00 and 01:59.
            scheduledTime = nextWindow.AddMinutes(randomMinutes);
            
            // If the jittered time has already passed, the run moves a day later. From 01:30 with
            // 20 minutes of jitter, 00:20 is gone, so the delay is 22 h 50 min.
            delay = scheduledTime > fromTime ? scheduledTime - fromTime : scheduledTime.AddDays(1) - fromTime;
        }

        // One-shot timer: the period is infinite and each run schedules the next one itself,
        // releasing the timer of the run before.
        _timer?.Dispose();
        _timer = new Timer(
            async state => await TimerCallbackAsync(state),
            null,
            delay,
            Timeout.InfiniteTimeSpan
        );

        Logger.LogInformation("{TypeName} scheduled to start at {ScheduledTime} (in {DelayMinutes} minutes) and will only run in off-peak window.", 
            GetType().Name, scheduledTime, delay.TotalMinutes);
    }

    /// <summary>
    /// Returns today's midnight before 02:00, otherwise tomorrow's.
    /// </summary>
    private static DateTime GetNextOffPeakWindow(DateTime fromTime)
    {
        DateTime today = fromTime.Date;
        TimeSpan currentTime = fromTime.TimeOfDay;

        // If before off-peak window, schedule for today's off-peak start
        if (currentTime < OffPeakStart)
        {
            return today.Add(OffPeakStart);
        }
        // If within off-peak window, use today's off-peak start
        else if (currentTime < OffPeakEnd)
        {
            return today.Add(OffPeakStart);
        }
        // If after off-peak window, schedule for tomorrow
        else
        {
            return today.AddDays(1).Add(OffPeakStart);
        }
    }

    private async Task TimerCallbackAsync(object state)
    {
        try
        {
            // Recorded before the work, so the interval is measured from the start of a run, not
            // its finish.
            _lastRun = DateTime.Now;
            
            await DoWork(state);
        }
        catch (Exception e)
        {
            // The timer's callback has no caller to take the exception; it would end the process.
            Logger.LogError(e, "{TypeName} failed.", GetType().Name);
        }
        finally
        {
            // Schedule next run regardless of success/failure, unless the host is stopping
            if (!_isStopped)
            {
                ScheduleNextRun(DateTime.Now);
            }
        }
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        Logger.LogInformation("{TypeName} is stopping.", GetType().Name);

        // This only stops a pending fire; a run already in progress is not cancelled, but it
        // schedules no next run.
        _isStopped = true;
        _timer?.Change(Timeout.Infinite, 0);

        return Task.CompletedTask;
    }

    protected virtual void Dispose(bool disposing)
    {
        if (_isDisposed)
        {
            return;
        }

        if (disposing)
        {
            _timer?.Dispose();
        }

        _isDisposed = true;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
