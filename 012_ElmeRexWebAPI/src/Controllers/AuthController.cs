using AspNet.Helpers;
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using ElmeRex.Configuration;
using ElmeRex.Context;
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace ElmeRex.Web.API.Controllers
{
    public class AuthController : ApiBaseController
    {
        private readonly AuthService _authService;
        private readonly AppConfigHelper _appExternalConfig;
        private readonly DotNet.Helpers.Md5HashHelper _md5Hash;

        public AuthController(
            ILogger<AuthController> logger, 
            ElmeRexContext context, 
            IMapper mapper, 
            AuthService authService, 
            AppConfigHelper appConfigHelper,
            DotNet.Helpers.Md5HashHelper md5Hash) : base(logger, context, mapper)
        {
            _authService = authService;
            _appExternalConfig = appConfigHelper;
            _md5Hash = md5Hash;
        }

        [AllowAnonymous]
        [HttpPost]
        public async Task<ActionResult<AuthToken>> AuthenticateAdmin([FromBody] string password)
        {
            if(string.IsNullOrEmpty(password))
            {
                return BadRequest("Password is required");
            }

            var passwordHash = await _md5Hash.CalculateHashAsync(password);   
            var fromConfig = _appExternalConfig.GetConfig().Security.AdminPasswordHash;
            if (!HashesMatch(passwordHash, fromConfig))
            {
                ModelState.AddModelError("password", "Incorrect password");
                return BadRequest(ModelState);
            }

            var tokenObj = _authService.CreateToken("admin");
            return Ok(tokenObj);
        }

        private static bool HashesMatch(string computed, string expected)
        {
            if (computed == null || expected == null)
            {
                return false;
            }

            return CryptographicOperations.FixedTimeEquals(
                Encoding.UTF8.GetBytes(computed),
                Encoding.UTF8.GetBytes(expected));
        }

        [HttpGet("refresh")]
        public async Task<ActionResult<AuthToken>> RefreshAdminToken()
        {
            await Task.Yield();

            var token = _authService.CreateToken("admin");
            return Ok(token);
        }
    }
}
