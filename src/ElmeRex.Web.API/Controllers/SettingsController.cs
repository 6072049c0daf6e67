/*
 * Reads and changes server settings kept in two configuration stores, an application store and a
 * host store, and lets the admin password be changed. Every write follows the same chain:
 * PrepareChange, then setters, then Save. Changes to server settings schedule a server restart
 * that runs only after the response has been sent. A password change saves the new hash without
 * restarting.
 */
using System.Threading.Tasks;
using AutoMapper;
using DotNet.Helpers;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using ElmeRex.Configuration;
using ElmeRex.Context;
using ElmeRex.Server.Utils;
using ElmeRex.Web.API.Models.Input;
using ElmeRex.Web.API.Models.Output;

namespace ElmeRex.Web.API.Controllers
{
    public class SettingsController : ApiBaseController
    {
        private readonly AppConfigHelper _appExternalConfig;
        private readonly HostConfigHelper _hostExternalConfig;
        private readonly ServerRestartSender _serverRestarter;
        private readonly PasswordHashHelper _passwordHash;

        public SettingsController(
            ILogger<SettingsController> logger,
            ElmeRexContext context,
            IMapper mapper,
            AppConfigHelper appConfigHelper,
            HostConfigHelper hostConfigHelper,
            ServerRestartSender restarter,
            PasswordHashHelper passwordHash) : base(logger, context, mapper)
        {
            _appExternalConfig = appConfigHelper;
            _hostExternalConfig = hostConfigHelper;
            _serverRestarter = restarter;
            _passwordHash = passwordHash;
        }

        [HttpGet("server")]
        public async Task<ActionResult<ServerConfigOutputModel>> GetServerConfig()
        {
            // Task.Yield keeps the method asynchronous, although the config reads below are
            // synchronous.
            await Task.Yield();

            var config = _appExternalConfig.GetConfig();
            var hostConfig = _hostExternalConfig.GetConfig();

            // The response merges values from both stores: the port comes from host config and the
            // rest from app config.
            var outputModel = new ServerConfigOutputModel
            {
                ComplexResponseTimeout = config.Hardware.Network.ResponseTimeout,
                Port = hostConfig.Port,
                RemoveOldLogs = config.CleanUpDbService.DeleteOldLogs,
                ComplexAutoReloading = config.ComplexAutoReloading.ReloadComplexAutomatically,
                ComplexAutoReloadingTimeoutMinutes = config.ComplexAutoReloading.ReloadTimeoutMinutes
            };

            return Ok(outputModel);
        }

        [HttpPost("server")]
        public async Task<ActionResult> UpdateServerConfig([FromBody] ServerConfigUpdateViewModel model)
        {
            await Task.Yield();

            // When auto-reloading is off, the stored timeout is reset to 10 whatever the client
            // sent. For example, ComplexAutoReloading false with a timeout of 30 stores 10.
            var timeout = model.ComplexAutoReloading ? model.ComplexAutoReloadingTimeoutMinutes : 10;

            _appExternalConfig
                .PrepareChange()
                .SetDeleteOldLogs(model.RemoveOldLogs)
                .SetHardwareResponseTimeout(model.ComplexResponseTimeout)
                .SetComplexAutoReloading(model.ComplexAutoReloading)
                .SetComplexAutoReloadingTimeout(timeout)
                .Save();

            // The port lives in the host store, which is saved separately after the app store.
            _hostExternalConfig
                .PrepareChange()
                .SetPort(model.Port)
                .Save();

            // Both stores are saved before the restart is scheduled, so the restarted server reads
            // the new values.
            return ReturnResultAndRestartServer(Ok());
        }

        [HttpPost("server/default")]
        public async Task<ActionResult> SetDefaultServerConfig()
        {
            await Task.Yield();

            // Both stores are reset and saved before the restart is scheduled.
            _appExternalConfig
                .PrepareChange()
                .SetWithoutPasswordDefault()
                .Save();

            _hostExternalConfig
                .PrepareChange()
                .SetDefault()
                .Save();

            return ReturnResultAndRestartServer(Ok());
        }

        [HttpPost("password")]
        public async Task<ActionResult> UpdateAdminPassword([FromBody] PasswordUpdateViewModel model)
        {
            // The submitted current password is checked against the hash stored in app config.
            // Only after it matches is anything written.
            var isCurrentPasswordCorrect = await _passwordHash.VerifyAsync(
                model.CurrentPassword,
                _appExternalConfig.GetConfig().Security.AdminPasswordHash);
            
            if (!isCurrentPasswordCorrect)
            {
                // The error is keyed to the CurrentPassword field, so the 400 response points the
                // client at that input.
                ModelState.AddModelError("CurrentPassword", "Incorrect password");
                return BadRequest(ModelState);
            }

            // Only the hash of the new password is stored. No restart follows, unlike the
            // server-setting changes.
            var newPasswordHash = _passwordHash.CalculateHash(model.NewPassword);

            _appExternalConfig
                .PrepareChange()
                .SetAdminPasswordHash(newPasswordHash)
                .Save();

            return Ok();
        }

        [NonAction]
        private ActionResult ReturnResultAndRestartServer(ActionResult result)
        {
            // OnCompleted runs after the response has been sent, so the client receives the result
            // before the server restarts. Restarting inline could cut the response off.
            HttpContext.Response.OnCompleted(async () => await _serverRestarter.RestartServer());

            return result;
        }
    }
}
