/*
 * Issues admin access tokens. The login action checks the posted password against the admin hash
 * in application configuration and, on success, rewrites an unsalted stored hash as a salted one.
 * It then has the auth service create a token for the fixed subject "admin". The refresh action
 * gives an already authorized caller a fresh token.
 */
using AspNet.Helpers;
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using ElmeRex.Configuration;
using ElmeRex.Context;
using System;
using System.Threading.Tasks;

namespace ElmeRex.Web.API.Controllers
{
    public class AuthController : ApiBaseController
    {
        private readonly AuthService _authService;
        private readonly AppConfigHelper _appExternalConfig;
        private readonly DotNet.Helpers.PasswordHashHelper _passwordHash;

        public AuthController(
            ILogger<AuthController> logger, 
            ElmeRexContext context, 
            IMapper mapper, 
            AuthService authService, 
            AppConfigHelper appConfigHelper,
            DotNet.Helpers.PasswordHashHelper passwordHash) : base(logger, context, mapper)
        {
            _authService = authService;
            _appExternalConfig = appConfigHelper;
            _passwordHash = passwordHash;
        }

        [AllowAnonymous]
        [HttpPost]
        public async Task<ActionResult<AuthToken>> AuthenticateAdmin([FromBody] string password)
        {
            if(string.IsNullOrEmpty(password))
            {
                return BadRequest("Password is required");
            }

            var fromConfig = _appExternalConfig.GetConfig().Security.AdminPasswordHash;
            // A wrong password returns 400 with the error keyed to "password" in the model state,
            // not 401.
            if (!await _passwordHash.VerifyAsync(password, fromConfig))
            {
                ModelState.AddModelError("password", "Incorrect password");
                return BadRequest(ModelState);
            }

            // An older unsalted hash is replaced with a salted one once the password is known.
            if (!_passwordHash.IsSalted(fromConfig))
            {
                // The rewrite is saved before the token is issued; once the stored hash is salted,
                // later logins skip this branch.
                _appExternalConfig
                    .PrepareChange()
                    .SetAdminPasswordHash(_passwordHash.CalculateHash(password))
                    .Save();
            }

            var tokenObj = _authService.CreateToken("admin");
            return Ok(tokenObj);
        }

        [HttpGet("refresh")]
        public async Task<ActionResult<AuthToken>> RefreshAdminToken()
        {
            // The await only makes the method yield once. The token is built synchronously, and
            // without AllowAnonymous this action is reached only by callers the base controller's
            // authorization admits.
            await Task.Yield();

            var token = _authService.CreateToken("admin");
            return Ok(token);
        }
    }
}
