/*
 * Fills in missing network parameters for Piran controllers. Each pass collects the distinct
 * controller IPs of active complexes, with an active secure object, that lack a gateway or net
 * mask. It asks the driver for each controller's configuration and copies the subnet mask and
 * gateway into every active complex on that IP. Each updated complex is saved and then announced
 * with an update event. Controllers that do not answer are only logged, and they are found again
 * on the next pass.
 */
using System.Linq;
using System.Threading.Tasks;
using JKang.EventBus;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ElmeRex.Context;
using ElmeRex.EventBus.Events;
using ElmeRex.Hardware;

namespace ElmeRex.BackgroundServices
{
    public class PiranComplexControllerParamsService : LoopBackgroundServiceBase
    {
        private readonly ElmeRexContext _context;
        private readonly IPiranComplexDriver _complexDriver;
        private readonly IEventPublisher _eventBus;

        public PiranComplexControllerParamsService(
            ILogger<PiranComplexControllerParamsService> logger,
            ElmeRexContext context,
            IPiranComplexDriver complexDriver,
            IEventPublisher eventBus,
            PiranComplexControllerParamsServiceOptions opts
        ) : base(logger, opts.PeriodMs)
        {
            _context = context;
            _complexDriver = complexDriver;
            _eventBus = eventBus;
        }

        public override async Task Loop()
        {
            _logger.LogInformation("Start execute PiranComplexControllerParamsService");
            // The context lives as long as the service, so the changes of a failed pass are still
            // tracked; they are dropped, or every later save would repeat them.
            _context.ChangeTracker.Clear();

            var controllersWithoutParams = await _context.PiranVideoComplexes
                .AsNoTracking()
                .Where(item => item.IsActive && item.SecureObject.IsActive)
                .Where(item => item.ControllerGateway == null || item.ControllerNetMask == null)
                .Select(item => item.ControllerIp)
                .Distinct()
                .ToListAsync();

            _logger.LogInformation($"{controllersWithoutParams.Count} were found with empty network parameters");

            // IPs are handled one after another, so a slow controller delays the rest of the pass.
            foreach(var ip in controllersWithoutParams)
            {
                var config = await _complexDriver.GetControllerConfigAsync(ip);

                if (config != null) {

                    // Tracked query, so the assignments below are written by SaveChangesAsync. It
                    // filters only the complex's own IsActive, so it also updates complexes on
                    // this IP whose secure object is inactive.
                    var complexes = await _context.PiranVideoComplexes
                        .Where(item => item.IsActive)
                        .Where(item => item.ControllerIp == ip)
                        .ToListAsync();
                    foreach(var complex in complexes)
                    {
                        complex.ControllerNetMask = config.SubnetMask;
                        complex.ControllerGateway = config.Gateway;
                        // Saving before publishing means each event follows a committed change to
                        // that complex.
                        await _context.SaveChangesAsync();
                        await _eventBus.PublishEventAsync(new VideoComplexUpdatedEvent(complex.Id));
                    }
                } else {
                    _logger.LogInformation($"Controller with ip {ip} didn't response");
                }
            }
        }
    }
}
