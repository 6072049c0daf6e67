/*
 * Base for the API controllers: it sets the route prefix and requires authorization for every
 * derived action not marked AllowAnonymous, and it holds the logger, database context and mapper
 * that derived constructors pass in.
 */
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using ElmeRex.Configuration;
using ElmeRex.Context;

namespace ElmeRex.Web.API.Controllers
{
    [ApiController]
    [Route("api/{controller}")]
    [Authorize]
    public class ApiBaseController : ControllerBase
    {

        protected readonly ILogger<ApiBaseController> _logger;
        protected readonly ElmeRexContext _context;
        protected readonly IMapper _mapper;

        public ApiBaseController(
            ILogger<ApiBaseController> logger,
            ElmeRexContext context,
            IMapper mapper)
        {
            _logger = logger;
            _context = context;
            _mapper = mapper;
        }
    }
}
