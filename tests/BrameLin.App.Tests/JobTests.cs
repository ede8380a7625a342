using Base.API.Jobs;
using Microsoft.Extensions.Logging.Abstractions;

namespace BrameLin.App.Tests;

/// <summary>Base.API's scheduled jobs, as the API stand-in's nightly purge of archived accounts runs on them.</summary>
public class JobTests
{
    private sealed class FailingJob() : JobBase(null!, NullLogger<JobBase>.Instance)
    {
        public int Runs;
        protected override bool RunImmediately { get; set; } = true;
        public override Task DoWork(object state) => throw new InvalidOperationException($"Run {++Runs} failed.");
    }

    /// <summary>A job set to run at once runs once, then keeps to its schedule; its failure is logged, not fatal.</summary>
    [Fact]
    public async Task A_job_set_to_run_immediately_runs_once_and_outlives_its_failure()
    {
        using var job = new FailingJob();

        await job.StartAsync(CancellationToken.None);
        await Task.Delay(500);
        await job.StopAsync(CancellationToken.None);

        Assert.Equal(1, job.Runs);
    }
}
