/*
 * Purges soft-deleted data on a timer. It removes video complexes deleted more than a day ago, or
 * whose secure object was, together with their logs, and secure objects deleted more than a day
 * ago. When enabled, it also removes logs older than three months. Each removal is only marked on
 * the context, and one SaveChangesAsync at the end writes them all, so a pass that fails earlier
 * deletes nothing.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ElmeRex.Context;

namespace ElmeRex.BackgroundServices
{
    public class CleanUpDbService : LoopBackgroundServiceBase
    {
        private readonly ElmeRexContext _context;
        private readonly CleanUpDbServiceOptions _opts;

        public CleanUpDbService(
            ILogger<CleanUpDbService> logger,
            ElmeRexContext context,
            CleanUpDbServiceOptions opts
        ) : base(logger, opts.PeriodMs)
        {
            _context = context;
            _opts = opts;
        }

        public override async Task Loop()
        {
            _logger.LogInformation("Start executing CleanUpDbService");
            // The context lives as long as the service, so the removals of a failed pass are still
            // tracked; they are dropped, or the next save would repeat them.
            _context.ChangeTracker.Clear();
            // Cutoff one day back: at 12:00 UTC on the 10th, rows deleted up to 12:00 on the 9th
            // qualify.
            var removeUntilDate = DateTime.UtcNow.AddDays(-1);
            await RemoveComplexesAndTheirLogs(removeUntilDate);
            await RemoveSecureObjects(removeUntilDate);

            if (_opts.DeleteOldLogs)
            {
                // Example: on 31 May the cutoff is 28 February, since AddMonths clamps to the
                // month's last day.
                var removeLogUntilDate = DateTime.UtcNow.AddMonths(-3);
                await RemoveLogs(removeLogUntilDate);
            }
            await _context.SaveChangesAsync();
        }

        private async Task RemoveComplexesAndTheirLogs(DateTime untilDate)
        {
            var unexistedVideoComplexes = _context.VideoComplexes
                .Where(item => (!item.IsActive && item.DateDeleted <= untilDate) ||
                    (!item.SecureObject.IsActive && item.SecureObject.DateDeleted <= untilDate));

            // Left as a query, so the IDs are used as a subquery in the logs filter rather than
            // loaded.
            var complexIds = unexistedVideoComplexes.Select(item => item.Id);

            var logs = _context.VideoComplexLogs
                .Where(item => complexIds.Any(id => id == item.VideoComplexId));

            // Removing from a query loads the matching entities and marks them deleted; nothing is
            // sent to the database until the save below.
            _context.RemoveRange(logs);
            _context.RemoveRange(unexistedVideoComplexes);

            // These counts query the database before the save, so they report the rows about to be
            // deleted.
            var complexesToRemoveCount = await unexistedVideoComplexes.CountAsync();
            var logsToRemoveCount = await logs.CountAsync();
            _logger.LogInformation($"Remove {complexesToRemoveCount} complexes and {logsToRemoveCount} their logs");
        }

        private async Task RemoveSecureObjects(DateTime untilDate)
        {
            var secureObjectsQuery = _context.SecureObjects
                .Where(item => !item.IsActive && item.DateDeleted <= untilDate);

            _context.RemoveRange(secureObjectsQuery);

            var secureObjectsToRemoveCount = await secureObjectsQuery.CountAsync();
            _logger.LogInformation($"Remove {secureObjectsToRemoveCount} secure objects");
        }

        private async Task RemoveLogs(DateTime untilDate)
        {
            var oldLogsToDelete = _context.VideoComplexLogs
                .Where(item => item.DateTime <= untilDate);

            _context.RemoveRange(oldLogsToDelete);

            var logsToRemoveCount = await oldLogsToDelete.CountAsync();
            _logger.LogInformation($"Remove {logsToRemoveCount} old logs");
        }
    }
}
