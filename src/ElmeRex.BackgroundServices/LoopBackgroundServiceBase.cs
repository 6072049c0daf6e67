/*
 * Base class for hosted services that run Loop repeatedly. StartAsync first awaits the
 * StartInnerAsync hook and then lets the host start ExecuteAsync, which runs the loop on a
 * thread-pool task. Each pass increments LoopNumber, runs Loop, and then waits, so that pass
 * starts are at least the configured minimum apart. StopAsync cancels the loop's own token source,
 * and the loop checks it before each pass.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace ElmeRex.BackgroundServices
{
    public abstract class LoopBackgroundServiceBase : BackgroundService
    {
        /// <summary>
        /// Minimum milliseconds between the starts of two passes.
        /// </summary>
        private readonly int _minLoopDelay;
        protected readonly ILogger<LoopBackgroundServiceBase> _logger;

        private CancellationTokenSource _cancellationTokenSource;

        public LoopBackgroundServiceBase(
            ILogger<LoopBackgroundServiceBase> logger,
            int minLoopDelayMs
        )
        {
            _minLoopDelay = minLoopDelayMs;
            _logger = logger;
        }

        /// <summary>
        /// Starts at 0 and counts passes; a failed pass gives its number back, so the next pass
        /// runs under the same number.
        /// </summary>
        public int LoopNumber { get; set; }

        public override async Task StartAsync(CancellationToken cancellationToken)
        {
            // Awaited before base.StartAsync, so no pass can run until the hook has finished.
            await StartInnerAsync();
            await base.StartAsync(cancellationToken);
        }

        protected virtual Task StartInnerAsync()
        {
            return Task.CompletedTask;
        }

        protected override Task ExecuteAsync(CancellationToken stoppingToken)
        {
            _cancellationTokenSource = new CancellationTokenSource();

            return Task.Run(() =>
            {
                RunLoop(_cancellationTokenSource.Token);
            }, _cancellationTokenSource.Token);
        }

        private async void RunLoop(CancellationToken cancellationToken)
        {
            while(true)
            {
                if (cancellationToken.IsCancellationRequested) {
                    break;
                }

                LoopNumber++;
                var start = DateTime.Now;
                try
                {
                    await Loop();
                } catch(Exception ex)
                {
                    // Undo the increment so that the failed pass's number is reused.
                    LoopNumber--;
                    
                    // Errors raised while the service is stopping are not logged.
                    if (!cancellationToken.IsCancellationRequested) {
                        _logger.LogError(ex, "An error occured while executing background service loop");
                    }
                }

                var executionTime = DateTime.Now - start;

                // With a 5000 ms minimum and a 1200 ms pass the loop waits 3800 ms; a pass of 5000
                // ms or longer is followed immediately.
                if (executionTime.TotalMilliseconds < _minLoopDelay)
                {
                    await Task.Delay((int)(_minLoopDelay - executionTime.TotalMilliseconds));
                }
            }
        }

        public override Task StopAsync(CancellationToken cancellationToken)
        {
            _cancellationTokenSource.Cancel();
            return base.StopAsync(cancellationToken);
        }

        public abstract Task Loop();
    }
}
