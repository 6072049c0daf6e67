/*
 * Returns video complex log entries in a date range, newest first, optionally narrowed to one
 * secure object or complex and by a text search.
 */
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ElmeRex.Context;
using ElmeRex.Context.Models;
using ElmeRex.Web.API.Output.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ElmeRex.Web.API.Controllers
{
    public class LogsController : ApiBaseController
    {
        public LogsController(
            ILogger<ApiBaseController> logger,
            ElmeRexContext context,
            IMapper mapper) : base(logger, context, mapper)
        {
        }

        [AllowAnonymous]
        [HttpGet]
        public async Task<ActionResult<List<LogOutputModel>>> GetLogs(DateTime startDate, DateTime endDate, int? objectId = null, int? complexId = null, string search = null)
        {
            // An Unspecified DateTime is treated as local time when converted, and the range
            // includes both ends.
            startDate = startDate.ToUniversalTime();
            endDate = endDate.ToUniversalTime();
            // A missing search becomes the empty string, which every message contains, so nothing
            // is dropped by text.
            search = search == null ? string.Empty : search.ToLower();
            var outputLogs = await _mapper.ProjectTo<LogOutputModel>(_context.VideoComplexLogs
                .AsNoTracking()
                .Where(item => item.DateTime >= startDate && item.DateTime <= endDate)
                .Where(item => item.VideoComplex.SecureObject.IsActive)
                .Where(item => objectId == null || item.VideoComplex.SecureObjectId == objectId)
                .Where(item => item.VideoComplex.IsActive)
                .Where(item => complexId == null || item.VideoComplexId == complexId)
                .OrderByDescending(item => item.DateTime))
                .ToListAsync();
            // Because && binds tighter than ||, complex names are searched only without complexId,
            // and object names only without either id. With complexId 5 and search "cam", only
            // messages containing "cam" are kept.
            var filteredLogs = outputLogs
                .Where(item => item.Message.ToLower().Contains(search) ||
                               item.VideoComplex.Name.ToLower().Contains(search) && !complexId.HasValue ||
                               item.SecureObject.Name.ToLower().Contains(search) && !objectId.HasValue && !complexId.HasValue)
                .ToList();
            return Ok(filteredLogs);
        }
    }
}
