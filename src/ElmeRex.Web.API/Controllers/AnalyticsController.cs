/*
 * Serves three read-only analytics endpoints over the video complex event log. Each one converts
 * its date bounds to UTC and loads the matching log rows. The rows are limited to active complexes
 * on active secure objects, with optional secure object and complex filters. The rows are then
 * aggregated in memory: per day for connection losses, per day for power and temperature problems,
 * and per complex for connection losses. No state is kept between requests beyond the context and
 * mapper inherited from the base controller.
 */
using AutoMapper;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ElmeRex.Context;
using ElmeRex.Context.Models;
using ElmeRex.Web.API.Models.Output;
using ElmeRex.Web.API.Output.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ElmeRex.Web.API.Controllers
{
    public class AnalyticsController : ApiBaseController
    {
        public AnalyticsController(ILogger<ApiBaseController> logger, ElmeRexContext context, IMapper mapper) : base(logger, context, mapper)
        {
        }

        /// <summary>
        /// Returns one entry per calendar day that has at least one camera connection loss; days
        /// without events are absent rather than reported as zero.
        /// </summary>
        [HttpGet("connection-loss")]
        public async Task<ActionResult<List<ConnectionLossCountOutputModel>>> GetConnectionLossCount(DateTime startDate, DateTime endDate, int? secureObjectId = null, int? complexId = null)
        {
            // ToUniversalTime treats an unspecified-kind value as local time and leaves a UTC
            // value unchanged, so the inclusive bounds below are compared in UTC.
            startDate = startDate.ToUniversalTime();
            endDate = endDate.ToUniversalTime();

            // A null secureObjectId or complexId makes its condition true for every row, so
            // omitting a parameter disables that filter instead of matching nothing.
            var dbLogs = await _context
                .VideoComplexLogs
                .AsNoTracking()
                .Where(item => item.DateTime >= startDate && item.DateTime <= endDate)
                .Where(item => item.MessageId == (int)VideoComplexLogType.CameraConnectionOff)
                .Where(item => item.VideoComplex.SecureObject.IsActive)
                .Where(item => item.VideoComplex.IsActive)
                .Where(item => secureObjectId == null || item.VideoComplex.SecureObjectId == secureObjectId)
                .Where(item => complexId == null || item.VideoComplexId == complexId)
                .OrderBy(item => item.DateTime)
                .ToListAsync();

            // GroupBy keeps keys in first-seen order, so the earlier OrderBy yields days in
            // ascending order. Days split at midnight of the stored timestamp: events at 23:30 and
            // at 00:10 the next morning give two entries with Count 1 each.
            var result = dbLogs
                .GroupBy(item => item.DateTime.Date)
                .Select(group => new ConnectionLossCountOutputModel
                {
                    Date = group.Key,
                    Count = group.Count()
                })
                .ToList();

            return Ok(result);
        }

        /// <summary>
        /// Counts power-supply losses, overheating and undercooling per day in one pass; a day
        /// appears if it has any of the three events.
        /// </summary>
        [HttpGet("problems")]
        public async Task<ActionResult<List<ProblemCountOutputModel>>> GetProblemCount(DateTime startDate, DateTime endDate, int? secureObjectId = null, int? complexId = null)
        {
            startDate = startDate.ToUniversalTime();
            endDate = endDate.ToUniversalTime();

            var dbLogs = await _context
                .VideoComplexLogs
                .AsNoTracking()
                .Where(item => item.DateTime >= startDate && item.DateTime <= endDate)
                .Where(item => item.MessageId == (int)VideoComplexLogType.PowerSupplyOff ||
                               item.MessageId == (int)VideoComplexLogType.TemperatureRoseAboveNormal ||
                               item.MessageId == (int)VideoComplexLogType.TemperatureDroppedBelowNormal)
                .Where(item => item.VideoComplex.SecureObject.IsActive)
                .Where(item => item.VideoComplex.IsActive)
                .Where(item => secureObjectId == null || item.VideoComplex.SecureObjectId == secureObjectId)
                .Where(item => complexId == null || item.VideoComplexId == complexId)
                .OrderBy(item => item.DateTime)
                .ToListAsync();

            // Each day's group is filtered once per log type, so a day with two overheating events
            // and one power loss gives OverheatingCount 2, UndercoolingCount 0 and PowerLossCount
            // 1.
            var result = dbLogs
                .GroupBy(item => item.DateTime.Date)
                .Select(group => new ProblemCountOutputModel
                {
                    Date = group.Key,
                    OverheatingCount = group.Where(item => item.LogType == VideoComplexLogType.TemperatureRoseAboveNormal).Count(),
                    UndercoolingCount = group.Where(item => item.LogType == VideoComplexLogType.TemperatureDroppedBelowNormal).Count(),
                    PowerLossCount = group.Where(item => item.LogType == VideoComplexLogType.PowerSupplyOff).Count()
                });

            return Ok(result);
        }

        /// <summary>
        /// Returns one entry per complex with at least one camera connection loss in the range,
        /// carrying the mapped complex and its secure object.
        /// </summary>
        [HttpGet("complex-connection-loss")]
        public async Task<ActionResult<List<ComplexConnectionLossCountOutputModel>>> GetConnectionLossByComplex(DateTime startDate, DateTime endDate, int? secureObjectId = null, int? complexId = null)
        {
            startDate = startDate.ToUniversalTime();
            endDate = endDate.ToUniversalTime();

            var logs = await _context
                .VideoComplexLogs
                .AsNoTracking()
                .Where(item => item.DateTime >= startDate && item.DateTime <= endDate)
                .Where(item => item.MessageId == (int)VideoComplexLogType.CameraConnectionOff)
                .Where(item => item.VideoComplex.SecureObject.IsActive)
                .Where(item => item.VideoComplex.IsActive)
                .Where(item => secureObjectId == null || item.VideoComplex.SecureObjectId == secureObjectId)
                .Where(item => complexId == null || item.VideoComplexId == complexId)
                .OrderBy(item => item.DateTime)
                .ToListAsync();

            // Active complexes are loaded once, with their secure objects, so the per-group
            // lookups below run in memory.
            var complexes = await _context
                .VideoComplexes
                .AsNoTracking()
                .Include(item => item.SecureObject)
                .Where(item => item.IsActive)
                .ToListAsync();

            // Logs were already limited to active complexes, so each group key has a match in this
            // list for Single. Entries follow the time of each complex's first loss, because the
            // logs are time-ordered.
            var result = logs
                .GroupBy(item => item.VideoComplexId)
                .Select(group => new ComplexConnectionLossCountOutputModel
                {
                    ConnectioLossCount = group.Count(),
                    VideoComplex = _mapper.Map<VideoComplexOutputModel>(complexes.Single(item => item.Id == group.Key)),
                    SecureObject = _mapper.Map<SecureObjectOutputModel>(complexes.Single(item => item.Id == group.Key).SecureObject)
                })
                .ToList();

            return Ok(result);
        }
    }
}
